/*
 * Lists the concrete classes in one assembly that derive from or implement a given type,
 * optionally narrowed by a caller's filter. By default it scans the exported types, and callers
 * can supply another query. An open generic ancestor is matched against the generic definitions of
 * a class's interfaces or base classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Common.Reflection
{
    public class AssemblyReflector
	{
		public delegate bool FilterEntityDel(Type pType);

		private Assembly mAssembly;
		private static readonly Common.Logging.ILog cLog = Common.Logging.LogFactory.GetLogger(typeof(AssemblyReflector));

		public AssemblyReflector(Assembly pAssembly)
		{
			mAssembly = pAssembly;
		}
		public Type[] GetConcreteDerivedTypes(Type pAncestor)
		{
			return this.GetConcreteDerivedTypes(pAncestor, null);
		}
		public Type[] GetConcreteDerivedTypes(Type pAncestor, FilterEntityDel pFilterDel)
		{
			// GetExportedTypes yields only public types, so internal implementations are not found
			// through this overload.
			return this.GetConcreteDerivedTypes(pAncestor, delegate(Assembly pAssembly) { return pAssembly.GetExportedTypes() as Type[]; }, pFilterDel);
		}
		public Type[] GetConcreteDerivedTypes(Type pAncestor, Func<Assembly, Type[]> pAssemblyQueryAction, FilterEntityDel pFilterDel )
		{
			List<Type> lList = new List<Type>();

			try
			{
				Type[] lEntityTypes = pAssemblyQueryAction.Invoke(mAssembly);
				foreach(Type iType in lEntityTypes)
				{
					if(iType.IsClass && (!iType.IsAbstract))
					{
						Type lInstType = null;
						if(pAncestor.IsGenericTypeDefinition)
						{
							if(pAncestor.IsInterface)
							{
								// Finds the interface by its generic name, such as IFoo`1, and
								// then confirms that its generic definition is the requested one.
								Type lGenType = iType.GetInterface(pAncestor.Name);
								if((lGenType != null) && (pAncestor.IsAssignableFrom(lGenType.GetGenericTypeDefinition())))
								{
									lInstType = iType;
								}
							}
							else
							{
								// Walks up the base chain. For class Repo : Store<Customer> with
								// ancestor Store<>, the first step already reaches
								// Store<Customer>, whose definition Store<> matches.
								for(Type lDerivedBaseType = iType; lDerivedBaseType != typeof(object);
									lDerivedBaseType = lDerivedBaseType.BaseType)
								{
									if(lDerivedBaseType.IsGenericType && pAncestor.IsAssignableFrom(lDerivedBaseType.GetGenericTypeDefinition()))
									{
										lInstType = iType;
										break;
									}
								}
							}
						}
						else if(pAncestor.IsAssignableFrom(iType))
						{
							lInstType = iType;
						}
						
						if(lInstType != null)
						{
							if(pFilterDel == null || pFilterDel(lInstType))
							{
								lList.Add( lInstType );
							}
						}
					}
				}
			}
			catch (NotSupportedException lEx)
			{
				// GetExportedTypes throws NotSupportedException for dynamic assemblies, and that
				// exception is only logged here; whatever was collected before it is returned,
				// often an empty array.
				if (cLog.IsDebugEnabled)
				{
					cLog.DebugFormat("Exception calling GetConcreteDerivedTypes() for Assembly {0}",
										lEx, mAssembly.FullName);
				}
			}
			return lList.ToArray();
		}
    }
}
