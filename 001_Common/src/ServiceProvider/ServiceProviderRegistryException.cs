using System;

namespace Common.ServiceProvider
{
    /// <summary>
    /// Thrown when a provider cannot be registered: its key is null or already taken.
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
