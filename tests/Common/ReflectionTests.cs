using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Common.Reflection;
using Xunit;

namespace Tests.Common
{
    public class ReflectionTests
    {
        public abstract class Animal { }
        public class Dog : Animal { }
        public class Puppy : Dog { }
        public interface IKeeper<T> { }
        public class DogKeeper : IKeeper<Dog> { }
        public class Box<T> { }
        public class DogBox : Box<Dog> { }

        [Fact]
        public void AssemblyReflectorFindsConcreteDerivedTypes()
        {
            AssemblyReflector lReflector = new AssemblyReflector(typeof(ReflectionTests).Assembly);
            Assert.Equal(new[] { typeof(Dog), typeof(Puppy) }, lReflector.GetConcreteDerivedTypes(typeof(Animal)).OrderBy(t => t.Name));
            Assert.Equal(new[] { typeof(Puppy) }, lReflector.GetConcreteDerivedTypes(typeof(Animal), t => t.Name.StartsWith("P")));
            Assert.Equal(new[] { typeof(DogKeeper) }, lReflector.GetConcreteDerivedTypes(typeof(IKeeper<>)));
            Assert.Contains(typeof(DogBox), lReflector.GetConcreteDerivedTypes(typeof(Box<>)));
        }

        public int mField;
        public string Name { get; set; }
        public void Run() { }

        [Fact]
        public void MemberInfoGetterReadsMembersFromExpressions()
        {
            Assert.Equal("Name", MemberInfoGetter.GetProperty(() => Name).Name);
            Assert.Equal("Name", MemberInfoGetter.GetProperty<ReflectionTests, string>(r => r.Name).Name);
            Assert.Equal("mField", MemberInfoGetter.GetField(() => mField).Name);
            Assert.Equal("Run", MemberInfoGetter.GetMethod(() => Run()).Name);
        }

        [Fact]
        public void DynamicAssemblyResolverResolvesARegisteredAssembly()
        {
            string lDir = Path.Combine(Path.GetTempPath(), "Resolver" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lDir);
            string lName = "Gen" + Guid.NewGuid().ToString("N");
            AssemblyBuilder lBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(lName), AssemblyBuilderAccess.Save, lDir);
            lBuilder.DefineDynamicModule(lName, lName + ".dll").DefineType("Generated", TypeAttributes.Public).CreateType();
            lBuilder.Save(lName + ".dll");
            Assembly lLoaded = Assembly.ReflectionOnlyLoadFrom(Path.Combine(lDir, lName + ".dll"));

            // Runs before the resolver's handler and shows that the name went to resolution.
            List<string> lAsked = new List<string>();
            ResolveEventHandler lWatch = (s, a) => { lAsked.Add(a.Name); return null; };
            AppDomain.CurrentDomain.AssemblyResolve += lWatch;
            DynamicAssemblyResolver.Instance.RegisterForResolution(AppDomain.CurrentDomain, lDir, lLoaded);
            try
            {
                Assembly lResolved = Assembly.Load(lLoaded.FullName);
                Assert.Equal(lLoaded.FullName, lResolved.FullName);
                Assert.NotNull(lResolved.GetType("Generated"));
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= lWatch;
            }
            Assert.Contains(lLoaded.FullName, lAsked);
        }
    }
}
