/*
 * Tests for reflection helpers, run against this test assembly's own types. They cover finding
 * concrete subtypes of a class or open generic, reading member metadata from lambda expressions,
 * and resolving an assembly's dependency from a directory outside the application base. The last
 * test builds two assemblies with Reflection.Emit, saves them to a temporary directory and deletes
 * the directory afterward.
 */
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
        /// <summary>
        /// Animal is abstract, so the search over this hierarchy must return only Dog and Puppy.
        /// </summary>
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
            // An open generic interface matches DogKeeper through its closed IKeeper<Dog>.
            Assert.Equal(new[] { typeof(DogKeeper) }, lReflector.GetConcreteDerivedTypes(typeof(IKeeper<>)));
            Assert.Contains(typeof(DogBox), lReflector.GetConcreteDerivedTypes(typeof(Box<>)));
        }

        public int mField;
        public string Name { get; set; }
        public void Run() { }

        [Fact]
        public void MemberInfoGetterReadsMembersFromExpressions()
        {
            // The closure form and the typed-parameter form both resolve to the same property
            // name.
            Assert.Equal("Name", MemberInfoGetter.GetProperty(() => Name).Name);
            Assert.Equal("Name", MemberInfoGetter.GetProperty<ReflectionTests, string>(r => r.Name).Name);
            Assert.Equal("mField", MemberInfoGetter.GetField(() => mField).Name);
            Assert.Equal("Run", MemberInfoGetter.GetMethod(() => Run()).Name);
        }

        [Fact]
        public void DynamicAssemblyResolverResolvesAReferencedAssembly()
        {
            // Outside the application base, and with upper-case letters in its name.
            string lDir = Path.Combine(Path.GetTempPath(), "Resolver" + Guid.NewGuid().ToString("N").ToUpper());
            Directory.CreateDirectory(lDir);
            string lDepName = "Dep" + Guid.NewGuid().ToString("N");
            string lMainName = "Main" + Guid.NewGuid().ToString("N");
            // Save access with lDir writes the assemblies into the temporary directory. MainType
            // derives from DepType, so Main references Dep.
            AssemblyBuilder lDep = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(lDepName), AssemblyBuilderAccess.Save, lDir);
            Type lDepType = lDep.DefineDynamicModule(lDepName, lDepName + ".dll").DefineType("DepType", TypeAttributes.Public).CreateType();
            AssemblyBuilder lMain = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(lMainName), AssemblyBuilderAccess.Save, lDir);
            lMain.DefineDynamicModule(lMainName, lMainName + ".dll").DefineType("MainType", TypeAttributes.Public, lDepType).CreateType();
            lDep.Save(lDepName + ".dll");
            lMain.Save(lMainName + ".dll");
            try
            {
                Assembly lLoaded = Assembly.LoadFrom(Path.Combine(lDir, lMainName + ".dll"));
                // lDir is outside the application base, so the test relies on this registration
                // for the Assembly.Load by full name at 261 to find Dep there.
                DynamicAssemblyResolver.Instance.RegisterForResolution(AppDomain.CurrentDomain, lDir, lLoaded);
                AssemblyName lDepRef = lLoaded.GetReferencedAssemblies().Single(a => a.Name == lDepName);
                Assembly lResolved = Assembly.Load(lDepRef.FullName);
                Assert.Equal(lDepRef.FullName, lResolved.FullName);
                Assert.NotNull(lResolved.GetType("DepType"));
            }
            finally
            {
                // IO and access errors are ignored, because the loaded assemblies may still hold
                // their files open.
                try { Directory.Delete(lDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
