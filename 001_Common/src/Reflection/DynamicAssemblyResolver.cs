/*
 * Lets an application domain find the assemblies that a given assembly references, directly or
 * indirectly, when normal probing fails. RegisterForResolution first walks the reference graph
 * with reflection-only loads. It records by simple name each reference that could only be found by
 * path under the base path, plus the root assembly. It then hooks an AssemblyResolve handler that
 * loads a requested recorded name, first by name and then from the root's folder. The handler
 * drops each loaded name from the record and unhooks itself once the record is empty. The handler
 * and the walk share the record and lock it on each use.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Common.Logging;
using Common.Patterns.Singleton;

namespace Common.Reflection
{
	public class DynamicAssemblyResolver : Common.Patterns.Singleton.Singleton<DynamicAssemblyResolver, ActivatorSingletonFactory<DynamicAssemblyResolver>>
	{
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(DynamicAssemblyResolver));

        /// <summary>
        /// Set while this thread's handler loads by name, so the resolve event that a failed load
        /// raises again is declined instead of re-entering the handler.
        /// </summary>
        [ThreadStatic]
        private static bool tLoadingByName;

        private DynamicAssemblyResolver()
		{
		}
        public void RegisterForResolution(AppDomain pDomain, string pBasePath, Assembly pAssembly)
        {
            cLog.DebugFormat("DynamicAssemblyResolver::RegisterForResolution() Trying to resolve \n BasePath:({0}) Assembly:({1})", null, pBasePath, pAssembly.FullName);

			// Lower-cased once so that the collector's substring test against lower-cased
			// locations ignores case.
			string lBasePathLower = pBasePath.ToLower();
			Dictionary<string, AssemblyName> lAssmNameDict = new Dictionary<string, AssemblyName>();
			// The visited map is new for each call, so every registration walks the whole graph
			// again.
			RegisterForResolutionReferencedAssemblyCollector(lBasePathLower, pAssembly, lAssmNameDict, new Dictionary<string, bool>());
			// The root is recorded after the walk, keyed by its simple name like the other
			// entries.
			lAssmNameDict[pAssembly.GetName().Name] = pAssembly.GetName();
			if (lAssmNameDict.Count > 0)
			{
				// Assigned null first so that the anonymous method can refer to itself when it
				// unsubscribes.
				ResolveEventHandler lResolveHandler = null;
				lResolveHandler = delegate(object sender, ResolveEventArgs args)
									{
										AssemblyName lFoundAssmName;
										bool lExists = false;
										lock(lAssmNameDict)
										{
											// The lock is needed because resolve events can fire
											// on any thread. The lookup uses only the simple name,
											// so a request for any version of a recorded name gets
											// the recorded AssemblyName.
											lExists = lAssmNameDict.TryGetValue(new AssemblyName(args.Name).Name, out lFoundAssmName);
										}
										if (lExists && !tLoadingByName)
										{
											#region Retrieve Assembly From Disk
											Assembly lFoundAssembly = null;
											string lAssemblyLocation = null;
											try
											{
                                                cLog.DebugFormat("DynamicAssemblyResolver::RegisterForResolution() trying to load\nAssembly:({0})", null, lFoundAssmName);
												// Set just before the load and cleared in finally,
												// so only resolve events raised by this load on this
												// thread are declined.
												tLoadingByName = true;
												lFoundAssembly = Assembly.Load(lFoundAssmName);
											}
											catch (Exception ex)
											{
												// The fallback is a file named after the simple name
												// plus .dll in the root assembly's directory. If the
												// root has no location, the path stays null, and the
												// LoadFrom attempt below throws and is logged.
												lAssemblyLocation = pAssembly.Location;
												if (lAssemblyLocation != null)
												{
													lAssemblyLocation = Path.GetDirectoryName(lAssemblyLocation);
													lAssemblyLocation = Path.Combine(lAssemblyLocation, lFoundAssmName.Name + ".dll");
												}
												cLog.DebugFormat("Exception attempting to load assembly {0}, trying to load from {1} location", ex, lFoundAssmName.FullName, lAssemblyLocation);
											}
											finally
											{
												tLoadingByName = false;
											}
											if (lFoundAssembly == null)
											{
												try
												{
													lFoundAssembly = Assembly.LoadFrom(lAssemblyLocation);
												}
												catch (Exception ex)
												{
													cLog.DebugFormat("Failed load assembly {0}, from {1} location", ex, lFoundAssmName.FullName, lAssemblyLocation);
												}
											}
											if (lFoundAssembly != null)														
											{
												// Remove it from the dictionary, once all required assemblies have been resolved
												//   remove the handler
												int lResolveCountRemaining = 0;
												lock(lAssmNameDict)
												{
													// Removing the name stops this handler from serving
													// it again. When nothing remains, the handler
													// detaches itself.
													lAssmNameDict.Remove(new AssemblyName(args.Name).Name);
													lResolveCountRemaining = lAssmNameDict.Count;
												}
												if (lResolveCountRemaining <= 0)
												{
													pDomain.AssemblyResolve -= lResolveHandler;
												}
											}

											// Null tells the runtime that this handler could not
											// resolve the request.
											return lFoundAssembly;
											#endregion Retrieve Assembly From Disk
										}
										return null;
									};
				pDomain.AssemblyResolve  += lResolveHandler;
			}
        }

        /// <summary>
        /// Walks pAssembly's references depth first and marks each by full name, so shared and
        /// cyclic references are handled once. A reference that the reflection-only context loads
        /// by name is not recorded, but its own references are walked. Otherwise its code base, or
        /// a .dll beside pAssembly, is tried. It is recorded only if the lower-cased path contains
        /// the base path as a substring and the file loads.
        /// </summary>
        protected void RegisterForResolutionReferencedAssemblyCollector(string pBasePath, Assembly pAssembly, Dictionary<string, AssemblyName> pAssmNameDict, Dictionary<string, bool> pVisitedAssemblies)
        {
            if (pAssembly == null) { return; }

            string lAssemblyLocation = pAssembly.Location;
            if (lAssemblyLocation != null)
            {
                lAssemblyLocation = Path.GetDirectoryName(lAssemblyLocation);
            }

            foreach (AssemblyName iAssemblyName in pAssembly.GetReferencedAssemblies())
            {
                if (!pVisitedAssemblies.ContainsKey(iAssemblyName.FullName))
                {
                    pVisitedAssemblies[iAssemblyName.FullName] = true;
                    bool lExists = false;
                    lock (pAssmNameDict)
                    {
                        lExists = pAssmNameDict.ContainsKey(iAssemblyName.Name);
                    }
                    if (!lExists)
                    {
                        Assembly lFoundAssembly = null;
                        try
                        {
                            cLog.DebugFormat("DynamicAssemblyResolver::RegisterForResolutionReferencedAssemblyCollector() Trying to reflection only load\nAssembly:({0})", null, iAssemblyName.FullName);
                            lFoundAssembly = Assembly.ReflectionOnlyLoad(iAssemblyName.FullName);
                        }
                        catch (Exception ex)
                        {
                            cLog.DebugFormat("Exception attempting to reflection load assembly {0}", ex, iAssemblyName.FullName);
                        }

                        if (lFoundAssembly == null)
                        {
                            // couldn't find, from current application domain, look in location too
                            string lAssemblyLocationName = iAssemblyName.CodeBase;
                            if (lAssemblyLocationName == null)
                            {
                                // Used when the reference carries no code base. The file name is
                                // the simple name plus .dll in pAssembly's directory.
                                lAssemblyLocationName = Path.Combine(lAssemblyLocation, iAssemblyName.Name + ".dll");
                            }

                            // But if our assembly location or code base are not in the base path, we will not consider it
                            if (lAssemblyLocationName.ToLower().Contains(pBasePath))
                            {
                                try
                                {
                                    lFoundAssembly = Assembly.ReflectionOnlyLoadFrom(lAssemblyLocationName);
                                    lock (pAssmNameDict)
                                    {
                                        pAssmNameDict[iAssemblyName.Name] = iAssemblyName;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    cLog.DebugFormat("Exception attempting to reflection load assembly {0} from location {1}", ex, iAssemblyName.FullName, lAssemblyLocationName);
                                }	// End try/catch block
                            }	// End if
                        }	// End if
                        // Called with null when no load succeeded, and that call returns at once.
                        // The reference then stays marked as visited, and its own references are
                        // never walked.
                        RegisterForResolutionReferencedAssemblyCollector(pBasePath, lFoundAssembly, pAssmNameDict, pVisitedAssemblies);
                    }
                }
            }
        }
    }
}
