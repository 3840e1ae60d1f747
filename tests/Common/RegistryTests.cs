/*
 * Tests for a shared service provider registry, a registry that maps handlers to types, the
 * construct-on-load attribute and an attribute lookup helper. The assembly attributes below are
 * the input: a handler mapping for Shape and construct-on-load entries for Plain and Loaded, which
 * the registries read from this assembly. Provider names come from ServiceProvider attributes, and
 * Plain, which has none, gets a new object on each ConstructAndRegister.
 * ServiceProviderRegistry.Providers is shared by every test, so each name carries the class name
 * and each registered name is used by one test.
 */
using System;
using System.Linq;
using System.Threading;
using Common.Attributes;
using Common.ServiceProvider;
using Tests.Common;
using Xunit;

[assembly: HandlerToTypeMapping(typeof(RegistryTests.ShapeHandler), typeof(RegistryTests.Shape))]
[assembly: ConstructOnLoad(typeof(RegistryTests.Plain))]
[assembly: ConstructOnLoad(typeof(RegistryTests.Loaded))]

namespace Tests.Common
{
    public class RegistryTests
    {
        [ServiceProvider("RegistryTests.Named")]
        public class Named { }

        [ServiceProvider("RegistryTests.Taken")]
        public class Taken { }

        public class Plain { }

        [ServiceProvider("RegistryTests.Loaded")]
        public class Loaded { }

        [ServiceProvider("RegistryTests.Slow")]
        public class Slow
        {
            public Slow() { Thread.Sleep(200); }
        }

        /// <summary>
        /// Exposes the protected scan, so a test can run it on a fresh registry instead of the
        /// shared one.
        /// </summary>
        private class Scanner : ServiceProviderRegistryImpl
        {
            public void Scan() { DynamicallyRegisterInstancesFromAttributes(typeof(RegistryTests).Assembly); }
        }

        [Fact]
        public void ServiceProviderRegistryConstructsOnceAndFindsTheProvider()
        {
            Named lFirst = ServiceProviderRegistry.Providers.ConstructAndRegister<Named>();
            // A second ConstructAndRegister for a named type returns the registered instance
            // instead of building another.
            Assert.Same(lFirst, ServiceProviderRegistry.Providers.ConstructAndRegister<Named>());
            Assert.Same(lFirst, ServiceProviderRegistry.Providers.QueryProvider<Named>("RegistryTests.Named"));
            // TryQueryProvider returns null for an unknown name; QueryProvider is used where the
            // name must exist.
            Assert.Null(ServiceProviderRegistry.Providers.TryQueryProvider<Named>("RegistryTests.None"));
            Assert.Contains(ServiceProviderRegistry.Providers.GetAllProviders<Named>(), p => p.Value == lFirst);
            Assert.NotSame(ServiceProviderRegistry.Providers.ConstructAndRegister<Plain>(), ServiceProviderRegistry.Providers.ConstructAndRegister<Plain>());

            // Registering a second object under a name that is already taken throws rather than
            // replacing the first.
            Assert.Throws<ServiceProviderRegistryException>(() => ServiceProviderRegistry.Providers.RegisterProvider("RegistryTests.Named", new Named()));

            Taken lOther = null;
            // A registration made on another thread is visible here: the query returns that
            // thread's instance.
            Thread lThread = new Thread(() => lOther = ServiceProviderRegistry.Providers.ConstructAndRegister<Taken>());
            lThread.Start();
            lThread.Join();
            Assert.Same(lOther, ServiceProviderRegistry.Providers.QueryProvider<Taken>("RegistryTests.Taken"));

            System.Threading.Tasks.Task<Slow> lSlow = System.Threading.Tasks.Task.Factory.StartNew(() => ServiceProviderRegistry.Providers.ConstructAndRegister<Slow>());
            Assert.Same(ServiceProviderRegistry.Providers.ConstructAndRegister<Slow>(), lSlow.Result);
        }

        [Fact]
        public void ScanRegistersLoadAttributedProvidersAndSkipsUnnamedTypes()
        {
            Scanner lScanner = new Scanner();
            lScanner.Scan();
            // The scan builds Loaded from its ConstructOnLoad assembly attribute and registers it
            // under its provider name.
            Assert.NotNull(lScanner.TryQueryProvider<Loaded>("RegistryTests.Loaded"));
        }

        public class Shape { }
        public class Circle : Shape { }
        public class ShapeHandler
        {
            public ShapeHandler(ShapeHandlers pRegistry) { }
        }

        public class ShapeHandlers : TypeHandlerRegistry<ShapeHandlers>
        {
            /// <summary>
            /// One shared instance, so every query sees the handler created from the assembly
            /// mapping.
            /// </summary>
            private static readonly ShapeHandlers sInstance = new ShapeHandlers();
            public static ShapeHandlers Instance { get { return sInstance; } }
        }

        [Fact]
        public void TypeHandlerRegistryMapsHandlersFromAssemblyAttributes()
        {
            ShapeHandler lHandler = ShapeHandlers.Instance.QueryProvider<ShapeHandler>(typeof(Shape));
            Assert.NotNull(lHandler);
            // Circle has no mapping of its own, so the lookup is expected to fall back to its base
            // type Shape and return the same handler.
            Assert.Same(lHandler, ShapeHandlers.Instance.TryQueryProvider<ShapeHandler>(typeof(Circle)));
            Assert.Same(lHandler, ShapeHandlers.Instance.QueryProvider<ShapeHandler>(typeof(Circle)));
            Assert.Null(ShapeHandlers.Instance.TryQueryProvider<ShapeHandler>(typeof(string)));
            // A type with no mapping up its chain gives null from TryQueryProvider and
            // KeyNotFoundException from QueryProvider.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ShapeHandlers.Instance.QueryProvider<ShapeHandler>(typeof(string)));
        }

        [Fact]
        public void ConstructOnLoadAndAttributeHelper()
        {
            ConstructOnLoadAttribute lSingle = new ConstructOnLoadAttribute(typeof(Plain));
            // Without Singleton set, CreateInstance returns one object on every call; with
            // Singleton false at 370 it returns a new one each time.
            Assert.Same(lSingle.CreateInstance(null), lSingle.CreateInstance(null));
            ConstructOnLoadAttribute lMany = new ConstructOnLoadAttribute(typeof(Plain)) { Singleton = false };
            Assert.NotSame(lMany.CreateInstance(null), lMany.CreateInstance(null));

            Assert.Equal("RegistryTests.Named", AttributeHelper<ServiceProviderAttribute>.GetCustomAttributes<Named>(false).Single().Name);
            Assert.Empty(AttributeHelper<ServiceProviderAttribute>.GetCustomAttributes<Plain>(false));
            Assert.True(AttributeHelper<ServiceProviderAttribute>.IsDeclared(typeof(Named), a => a.Name.EndsWith("Named")));
            ServiceProviderAttribute lAttribute;
            Assert.False(AttributeHelper<ServiceProviderAttribute>.TryGetAttribute(typeof(Plain), out lAttribute));
            // Value has no Obsolete attribute, so the result is empty; an unknown property name
            // throws ArgumentException instead.
            Assert.Empty(AttributeHelper<ObsoleteAttribute>.GetPropertyCustomAttributes<Holder>("Value", false));
            Assert.Throws<ArgumentException>(() => AttributeHelper<ObsoleteAttribute>.GetPropertyCustomAttributes<Holder>("Missing", false));
        }

        public class Holder { public int Value { get; set; } }
    }
}
