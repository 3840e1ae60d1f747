/*
 * Wraps the creatable COM client class so .NET code can construct it and call its methods, which
 * the runtime forwards to the COM object. The query methods take enum keys from this library. They
 * return untyped Arrays, or an IUnknown object that the caller casts to a concrete interface. The
 * Array queries accept an optional AsynchLoad, such as AsynchLoadClass. Four events come from the
 * _ICOMClientEvents source interface, which _ICOMClientEvents_SinkHelper implements by forwarding
 * each call to a delegate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMClientAPILib
{
    [ComImport]
    [Guid("6155C0A7-CD1C-4AD1-8C0A-9BC7C3498E6E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_ICOMClientEvents))]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class COMClientClass : ICOMClient, COMClient, _ICOMClientEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Connect([MarshalAs(UnmanagedType.BStr)] string Operator, [MarshalAs(UnmanagedType.BStr)] string Password);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Disconnect();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Process([MarshalAs(UnmanagedType.IUnknown)] object Object);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object GetByID(EObjType Type, int ObjID);
        /// <summary>
        /// Loader defaults to null, so callers may omit it; when one is given, it is marshalled as
        /// a COM interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array GetByType(EObjType Type, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array GetBySubType(ESubType SubType, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array GetRelatives(EObjType Type, int ObjID, ERelation Relation, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);
        /// <summary>
        /// Both enum arguments start at 1, so passing default(0) matches no member of either.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool CheckPrivilege(EOpPriv Privilege, EPrivLevel Level);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Subscribe(EObjType pObjType, int pId);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Unsubscribe(EObjType pObjType, int pId);
        public virtual extern event _ICOMClientEvents_OnClientStateEventHandler OnClientState;
        public virtual extern event _ICOMClientEvents_OnEventEventHandler OnEvent;
        public virtual extern event _ICOMClientEvents_OnAlarmEventHandler OnAlarm;
        public virtual extern event _ICOMClientEvents_OnSubscriptionEventEventHandler OnSubscriptionEvent;
    }
}
