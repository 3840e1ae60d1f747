/*
 * Declares the dual COM interface with this Guid, callable through its vtable or through
 * IDispatch; AsynchLoadClass implements it, and Pass takes its array by reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMClientAPILib
{
    [ComImport]
    [Guid("20A88255-A6B4-4C98-A212-74BAFF2DCC51")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAsynchLoad
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool Pass(ref Array Objects);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CancelLoad();
    }
}
