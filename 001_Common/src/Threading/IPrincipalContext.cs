using System;
using System.Security.Principal;

namespace Common.Threading
{
    /// <summary>
    /// A principal that the thread pools and transactions carry to the threads that do the work.
    /// </summary>
    public interface IPrincipalContext : IPrincipal, ICloneable
    {
        bool IsFullyAuthorized();
        IDisposable ConstructThreadGuard();
    }
}
