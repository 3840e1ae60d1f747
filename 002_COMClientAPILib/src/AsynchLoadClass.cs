/*
 * Wraps a creatable COM class, identified by the Guid, as a .NET type: Pass and CancelLoad are
 * forwarded by the runtime to the COM object, and OnLoad is raised from the _IAsynchLoadEvents
 * source interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMClientAPILib
{
    [ComImport]
    [Guid("2CE3644A-861A-40FA-B0F4-C3E26A450A9B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_IAsynchLoadEvents))]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class AsynchLoadClass : IAsynchLoad, AsynchLoad, _IAsynchLoadEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool Pass(ref Array Objects);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CancelLoad();
        public virtual extern event _IAsynchLoadEvents_OnLoadEventHandler OnLoad;
    }
}
