/*
 * Runs the assembly attribute scan as soon as an instance is built, so the overridden hooks are
 * called before any derived constructor body has run.
 */
namespace Common.ServiceProvider
{
    public abstract class DynamicallyRegisteringAttributedTypedServiceProviderRegistryImpl<LOAD_ATTR_TYPE, ATTR_TYPE, KEY> : AttributedTypedServiceProviderRegistryImpl<LOAD_ATTR_TYPE, ATTR_TYPE, KEY>
        where LOAD_ATTR_TYPE : System.Attribute
        where ATTR_TYPE : System.Attribute
    {
        protected DynamicallyRegisteringAttributedTypedServiceProviderRegistryImpl()
        {
            DynamicallyRegisterInstancesFromAttributes();
        }
    }
}
