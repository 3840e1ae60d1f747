using System;
using Common.Attributes;
using Common.Logging;
using Common.Utility;

namespace Common.ServiceProvider
{
    /// <summary>
    /// Maps a Type to a handler. RT is the concrete registry, which the base constructor stores as
    /// the shared instance.
    /// </summary>
    public abstract class TypeHandlerRegistry<RT> : DynamicallyRegisteringAttributedTypedServiceProviderRegistryImpl<HandlerToTypeMappingAttribute, HandlerToTypeMappingAttribute, Type>
        where RT : TypeHandlerRegistry<RT>
    {
        private static RT sProviderManager = null;
		private bool mRecursiveSearch = true;

        protected TypeHandlerRegistry() : base()
        {
            // Set after the base scan has finished, so Providers is still null while that scan
            // runs.
            sProviderManager = this as RT;
			mRecursiveSearch = true;
        }

        public static RT GetInstance()
        { 
            return TypeHandlerRegistry<RT>.Providers; 
        }

        public static RT Providers { get { return sProviderManager; } }

        #region Implement Generic Formatters
        protected override HandlerToTypeMappingAttribute GetServiceProviderAttribute(HandlerToTypeMappingAttribute pLoadAttr, Type pType)
        {
            return pLoadAttr;
        }
        protected override Type GetAttributeInstanceKey(HandlerToTypeMappingAttribute pAttribute)
        {
            return pAttribute.MappedType;
        }
        protected override Type GetLoadAttributeTypeToConstruct(HandlerToTypeMappingAttribute pLoadAttribute)
        {
            return pLoadAttribute.HandlerType;
        }
        protected override bool GetLoadAttributeIsSingleton(HandlerToTypeMappingAttribute pLoadAttribute)
        {
            // Handlers are never treated as singletons and are always constructed on load.
            return false;
        }
		public override T TryQueryProvider<T>(Type pKey)
		{
			return this.RecursiveProviderQuery<T>(pKey, base.TryQueryProvider<T>);
		}
		public override T QueryProvider<T>(Type pKey)
		{
			// The types are tried without throwing; the exact key's own query throws only when no
			// base class has a provider either.
			return this.TryQueryProvider<T>(pKey) ?? base.QueryProvider<T>(pKey);
		}


		/// <summary>
		/// Tries the exact type, then each base class in turn, and returns the first hit.
		/// Interfaces are never tried.
		/// </summary>
		protected T RecursiveProviderQuery<T>(Type pKey, ParameterizedReturnDelegate<T, Type> pQueryDel)
		{
			// Search for exact first
			T lInstance = pQueryDel(pKey);
			if (mRecursiveSearch == false)
			{
				return lInstance;
			}
			Type lCurrentType = null;
			if (lInstance == null && pKey != null)
			{
				lCurrentType = pKey.BaseType;
			}
			// Switch to BaseType
			while (lInstance == null && lCurrentType != null)
			{
				lInstance = pQueryDel(lCurrentType);
				lCurrentType = lCurrentType.BaseType;
			}
			return lInstance;
		}

        #endregion Implement Generic Formatters
    }
}
