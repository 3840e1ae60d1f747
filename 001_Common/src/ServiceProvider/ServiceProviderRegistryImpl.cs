/*
 * Fixes the hooks for string-named providers. A ConstructOnLoadAttribute on an assembly names the
 * type to build and whether it is a singleton, and a ServiceProviderAttribute on that type gives
 * its name. ServiceProviderRegistry holds one shared instance, created by its static initializer,
 * which both GetInstance and Providers return.
 */
using System;
using Common.Attributes;

namespace Common.ServiceProvider
{
    public abstract class ServiceProviderRegistryImpl : AttributedTypedServiceProviderRegistryImpl<ConstructOnLoadAttribute, ServiceProviderAttribute, string>
    {
        #region Formalization of Inserted Generics
        protected override string GetAttributeInstanceKey(ServiceProviderAttribute pAttribute)
        {
            return pAttribute.Name;
        }
        protected override Type GetLoadAttributeTypeToConstruct(ConstructOnLoadAttribute pLoadAttribute)
        {
            return pLoadAttribute.Type;
        }
        protected override bool GetLoadAttributeIsSingleton(ConstructOnLoadAttribute pLoadAttribute)
        {
            return pLoadAttribute.Singleton;
        }
        #endregion Formalization of Inserted Generics
    }
    public class ServiceProviderRegistry : ServiceProviderRegistryImpl
    {
        /// <summary>
        /// Derives from the non-scanning base, so building this registry runs no assembly scan.
        /// </summary>
        protected ServiceProviderRegistry()
            : base()
        {
        }

        public static ServiceProviderRegistry GetInstance()
        { 
            return ServiceProviderRegistry.Providers; 
        }

        public static ServiceProviderRegistry Providers { get { return sProviderManager; } }



        private static ServiceProviderRegistry sProviderManager = new ServiceProviderRegistry();
    }
}
