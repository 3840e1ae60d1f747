/*
 * Builds providers from attributes and registers them in a keyed registry; subclasses decide what
 * the attributes mean through three abstract hooks. ConstructAndRegister<T> makes a T on demand.
 * If T carries the ATTR_TYPE attribute, the instance is registered under its key and reused later;
 * otherwise a new, unregistered one is made on every call.
 * DynamicallyRegisterInstancesFromAttributes reads LOAD_ATTR_TYPE attributes from assemblies,
 * including ones loaded later. It constructs each named type and registers it under the key of
 * that type's ATTR_TYPE attribute.
 */
using System;
using System.Reflection;
using Common.Attributes;
using Common.Logging;

namespace Common.ServiceProvider
{
	public abstract class AttributedTypedServiceProviderRegistryImpl<LOAD_ATTR_TYPE, ATTR_TYPE, KEY> : TypedServiceProviderRegistryImpl<KEY>
		where LOAD_ATTR_TYPE : Attribute
		where ATTR_TYPE : Attribute
	{
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(AttributedTypedServiceProviderRegistryImpl<LOAD_ATTR_TYPE, ATTR_TYPE, KEY>));
        /// <summary>
        /// Guards only the lookup-then-register step in ConstructAndRegister; the assembly scan
        /// does not take it.
        /// </summary>
        private readonly object mConstructLock = new object();

		#region Formalization of Inserted Generics
		protected abstract KEY GetAttributeInstanceKey(ATTR_TYPE pAttribute);
		protected abstract Type GetLoadAttributeTypeToConstruct(LOAD_ATTR_TYPE pLoadAttribute);
		protected abstract bool GetLoadAttributeIsSingleton(LOAD_ATTR_TYPE pLoadAttribute);
		#endregion Formalization of Inserted Generics

		#region Instance Construct And Register<T>
        public virtual T ConstructAndRegister<T>() where T : class
        {
            return ConstructAndRegister<T>(DefaultConstruct<T>);
        }
        public virtual T ConstructAndRegister<T>(ConstructDelegate<T> pConstructDel) where T : class
        {
            T lInstance;
            lInstance = null;
            // Only attributes declared on T itself count, not inherited ones, and the first one
            // returned supplies the key.
            object[] lAttributes = typeof(T).GetCustomAttributes(typeof(ATTR_TYPE), false);
            if (lAttributes.Length > 0)
            {
                ATTR_TYPE lActiveAttribute = lAttributes[0] as ATTR_TYPE;
                KEY lKey = this.GetAttributeInstanceKey(lActiveAttribute);

                // One caller at a time looks up, builds and registers, so concurrent callers for
                // one key get the same instance.
                lock (mConstructLock)
                {
                    lInstance = this.TryQueryProvider<T>(lKey);

                    if (lInstance != null)
                    {
                        return lInstance;
                    }

                    lInstance = pConstructDel.Invoke();
                    this.RegisterProvider<T>(lKey, lInstance);
                }
            }
            else
            {
                lInstance = pConstructDel.Invoke();
            }
            return lInstance;
        }
		#endregion

		protected void DynamicallyRegisterInstancesFromAttributes()
		{
            // Subscribed before the current list is taken, so an assembly loaded during the scan
            // is still handled through the event. The handler stays attached for the domain's
            // lifetime and keeps this registry reachable.
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) => DynamicallyRegisterInstancesFromAttributesLoadEvent(args.LoadedAssembly);

			Assembly[] lAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly iAssembly in lAssemblies)
			{
				this.DynamicallyRegisterInstancesFromAttributes(iAssembly);
			}
		}
		protected void DynamicallyRegisterInstancesFromAttributesLoadEvent(Assembly pAssembly)
		{
			this.DynamicallyRegisterInstancesFromAttributes(pAssembly);
		}
		protected void DynamicallyRegisterInstancesFromAttributes(Assembly pAssembly)
		{
			//
			// Get All Custom Attributes
			//
			Attribute[] lGenericQueryListArray = Attribute.GetCustomAttributes(pAssembly, typeof(LOAD_ATTR_TYPE), true);
			// These are assembly-level attributes, not type attributes; an assembly without any
			// adds nothing.
			foreach (Attribute iInitializedQueryListAttribute in lGenericQueryListArray)
			{
				LOAD_ATTR_TYPE iGenericAttribute = (LOAD_ATTR_TYPE) (object) iInitializedQueryListAttribute;
				Type lInstanceType = this.GetLoadAttributeTypeToConstruct(iGenericAttribute);
				// The first attempt passes this registry as the only constructor argument. A type
				// without such a constructor throws MissingMethodException and is then built with
				// its parameterless constructor, public or not.
				object[] lConstructorParams = new object[] { this };
				object lInstance = null;
				// For singleton entries, an existing provider under the same key is reused and
				// nothing is built. Non-singleton entries are always constructed.
				if (this.GetLoadAttributeIsSingleton(iGenericAttribute))
				{
					ATTR_TYPE lAttribute = GetServiceProviderAttribute(iGenericAttribute, lInstanceType);

					// Without the attribute the key stays default(KEY), which the check below
					// skips.
					KEY lServiceName = (lAttribute != null) ? this.GetAttributeInstanceKey(lAttribute) : default(KEY);
					if (lAttribute != null && lServiceName != null)
					{
						// The service provider already exists, don't recreate it.
						lInstance = this.TryQueryProvider<object>(lServiceName);
					}
				}
				
				// The service was not found, then construct it.
				if (lInstance == null)
				{
					//
					// This first search was added to substitute ApplicationController parameter with an actual
					// derivation of this type, this way tests can be run within the context of a test app controller
					//
					try
					{
						lInstance = lInstanceType.InvokeMember(null,
																BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
																null, null, lConstructorParams);

						if (cLog.IsDebugEnabled)
						{
							cLog.DebugFormat("Dynamically constructed {0} instance using constructor with ApplicationController parameter", null,
																	lInstanceType.AssemblyQualifiedName);
						}
					}
					catch (MissingMethodException)
					{
						lInstance = null;
					}

					if (lInstance == null)
					{
                        lInstance = lInstanceType.InvokeMember(null,
																BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
																null, null, new object[] {});
                        
						if (cLog.IsDebugEnabled)
						{
							cLog.DebugFormat("Dynamically constructed {0} instance using default constructor", null,
								                                    lInstanceType.AssemblyQualifiedName);
						}
					}

					if (lInstance != null)
					{
						// Read again because the singleton branch may not have run. An instance
						// whose type has no ATTR_TYPE attribute is built but never registered.
						ATTR_TYPE lAttribute = GetServiceProviderAttribute(iGenericAttribute, lInstanceType);
						if (lAttribute != null)
						{
							KEY lServiceName = this.GetAttributeInstanceKey(lAttribute);
							// InsertIntoDictionary throws for a key already present, so a second
							// non-singleton entry with the same key fails here.
							this.RegisterProvider<object>(lServiceName, lInstance);
							if (cLog.IsDebugEnabled)
							{
								cLog.DebugFormat("Added {0} instance as \"{1}\" service provider", null, lInstanceType.AssemblyQualifiedName, lServiceName.ToString());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the requried Attribute used to regeister the type
		/// Derived classes can override to allow LOAD_ATTR_TYPE to be different from ATTR_TYPE
		/// without the requirement that LOAD_ATTR_TYPE have access fields for ATTR_TYPE
		/// </summary>
		protected virtual ATTR_TYPE GetServiceProviderAttribute(LOAD_ATTR_TYPE pLoadAttr, Type pType)
		{
            // Reads only attributes declared on the type itself and returns the first one, or null
            // when there is none.
            ATTR_TYPE[] lAttributes = AttributeHelper<ATTR_TYPE>.GetCustomAttributes(pType, false);

            if (lAttributes.Length > 0)
            {
                return lAttributes[0];
            }
            return null;
		}


		private static T DefaultConstruct<T>() where T : class
		{
            // Non-public constructors are included, so a type with a private parameterless
            // constructor can still be built.
            ConstructorInfo lConstructInfo = typeof(T).GetConstructor(   BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                                            null, new Type[0], null);
            T lServiceProvider = lConstructInfo.Invoke(null) as T;
			return lServiceProvider;
		}
	}
}
