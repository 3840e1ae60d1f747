using System;

namespace Common.ServiceProvider
{
    /// <summary>
    /// Thrown when a provider cannot be registered because its key is already taken.
    /// </summary>
    [Serializable]
    public class ServiceProviderRegistryException : ApplicationException
    {
        public ServiceProviderRegistryException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
