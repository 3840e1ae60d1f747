/*
 * Declares the COM interop surface for an access-control client: the ICOMClient connection and
 * query interface, a device interface, two event-source interfaces with matching delegates, and
 * the eObjState codes for object states. The interfaces have no managed bodies; the runtime
 * forwards each call through the COM object's vtable. Callers connect first, then query objects by
 * ID, type, subtype or relation, or pass objects to Process. They can also check privileges and
 * subscribe to objects. Updates arrive as callbacks on _ICOMClientEvents, and result sets can be
 * delivered to a loader as _IAsynchLoadEvents.OnLoad calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace COMClientAPILib
{
    /// <summary>
    /// As an IUnknown-based interface, each method takes the vtable slot after QueryInterface,
    /// AddRef and Release in the order declared here, so reordering or inserting members would bind
    /// calls to the wrong native method.
    /// </summary>
    [ComImport]
    [Guid("DEF9C730-C13E-4886-86BF-38B1643ED3B2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICOMClient
    {
        /// <summary>
        /// Both strings cross as BSTRs; because the method returns void, a failing HRESULT from the
        /// server surfaces as a COMException rather than a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([MarshalAs(UnmanagedType.BStr)] string Operator, [MarshalAs(UnmanagedType.BStr)] string Password);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect();

        /// <summary>
        /// The argument is passed as a raw IUnknown pointer, so any COM object obtained from the
        /// query methods can be handed back here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Process([MarshalAs(UnmanagedType.IUnknown)] object Object);

        /// <summary>
        /// The result comes back as IUnknown; the caller must cast it to the interface that matches
        /// the requested EObjType before using it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetByID(EObjType Type, int ObjID);

        /// <summary>
        /// Loader defaults to null, so callers that omit it pass a null interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        Array GetByType(EObjType Type, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);

        [MethodImpl(MethodImplOptions.InternalCall)]
        Array GetBySubType(ESubType SubType, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);

        /// <summary>
        /// Selects objects linked to the one identified by Type and ObjID through the given
        /// ERelation, with the same optional loader as the other query methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        Array GetRelatives(EObjType Type, int ObjID, ERelation Relation, [MarshalAs(UnmanagedType.Interface)] AsynchLoad Loader = null);

        /// <summary>
        /// The bool result uses default interop marshaling, a 4-byte Win32 BOOL, so zero maps to
        /// false and any other value to true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool CheckPrivilege(EOpPriv Privilege, EPrivLevel Level);

        /// <summary>
        /// Subscribe and Unsubscribe take the same type and ID pair, which lets an unsubscribe name
        /// exactly what an earlier subscribe registered.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Subscribe(EObjType pObjType, int pId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Unsubscribe(EObjType pObjType, int pId);
    }
    
    /// <summary>
    /// Adds door-set retrieval to the members inherited from IGenericObj.
    /// </summary>
    [ComImport]
    [Guid("6BBB9103-518E-40A6-9BEE-1865D9F083D3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDevice : IGenericObj
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        Array GetDoorSets();
    }

    /// <summary>
    /// Callback interface through which loaded object arrays are delivered by calls to OnLoad.
    /// </summary>
    [ComImport]
    [Guid("3510DCD2-6CA1-43B0-B3DC-C7D3C3E4BD48")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _IAsynchLoadEvents
    {
        /// <summary>
        /// Objects is passed by reference, so the callee can replace the array it receives; the
        /// bool result is handed back to the caller of OnLoad.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool OnLoad(ref Array Objects);
    }

    /// <summary>
    /// Delegate with the same signature as OnLoad, so a handler can be attached to that event.
    /// </summary>
    [ComVisible(false)]
    public delegate bool _IAsynchLoadEvents_OnLoadEventHandler(ref Array Objects);

    /// <summary>
    /// Outgoing event interface for client state changes, event batches, alarms and subscription
    /// updates.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7693BC24-6C0A-41A8-A697-09F1B8920C46")]
    public interface _ICOMClientEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnClientState(EClientState State);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEvent(Array Events);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnAlarm([MarshalAs(UnmanagedType.Interface)] Alarm Alarm);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSubscriptionEvent([MarshalAs(UnmanagedType.Interface)] SubscriptionEvent SubEvent);
    }

    /// <summary>
    /// Each delegate below mirrors one _ICOMClientEvents method parameter for parameter, including
    /// the interface marshaling of Alarm and SubscriptionEvent.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ICOMClientEvents_OnAlarmEventHandler([MarshalAs(UnmanagedType.Interface)] Alarm Alarm);

    [ComVisible(false)]
    public delegate void _ICOMClientEvents_OnClientStateEventHandler(EClientState State);

    [ComVisible(false)]
    public delegate void _ICOMClientEvents_OnEventEventHandler(Array Events);

    [ComVisible(false)]
    public delegate void _ICOMClientEvents_OnSubscriptionEventEventHandler([MarshalAs(UnmanagedType.Interface)] SubscriptionEvent SubEvent);

    /// <summary>
    /// Values fall into blocks of a thousand whose names share a theme, for example 7000 to 7007
    /// all name intrusion area states and 8000 to 8013 area capacity and mode states; eNoState is
    /// 0, so a zero-initialised field reads as no state.
    /// </summary>
    public enum eObjState
    {
        eNoState = 0,
        eStateUnknown = 1,
        eCommsLost = 1000,
        eCommsBack = 1001,
        eDailyCode = 2000,
        eLowBattery = 2001,
        eGoodAccess = 2002,
        eDuress = 2003,
        eSoftAPMode = 2004,
        eHardAPMode = 2005,
        eCardAtDisabled = 2006,
        eGroupError = 2007,
        eVoidCard = 2008,
        eInvalidFacility = 2009,
        eCardLimit = 2010,
        eInvalidPIN = 2011,
        eBadDailyCode = 2012,
        eAccessToAPArea = 2013,
        eIndependentService = 2014,
        eElevatorAlarm = 2015,
        eCardAPAreaOn = 2016,
        eCardAPAreaOff = 2017,
        eCardActFloor = 2018,
        eCardNotActFloor = 2019,
        eDoorTSActive = 2020,
        eDoorFree = 2021,
        eDoorSecured = 2022,
        eTamperActive = 2023,
        eTamperInactive = 2024,
        eReaderOffline = 2025,
        eReaderOnline = 2026,
        eChecksumError = 2027,
        eReaderTimeout = 2028,
        eBadgeCollision = 2029,
        eAccessGranted = 2030,
        eAccessNotGranted = 2031,
        eDoorLocked = 2032,
        eDoorUnlocked = 2033,
        eReentryError = 2034,
        eHardAPError = 2035,
        eSoftAPError = 2036,
        eNotYetActive = 2037,
        eCardExpired = 2038,
        eTSViolation = 2039,
        eAccessDenied = 2040,
        eInputPassback = 3000,
        ePointNormal = 3001,
        ePointAlarm = 3002,
        ePointTamper = 3003,
        eDoorClosed = 3004,
        eDoorHeld = 3005,
        eDoorForced = 3006,
        eFireOverrideOff = 3007,
        eFireOverrideOn = 3008,
        eBatteryOK = 3009,
        eBatteryFailed = 3010,
        eBatteryLow = 3011,
        eACPowerBack = 3012,
        eACPowerFailed = 3013,
        eInputTamper = 3014,
        eInputClosed = 3015,
        eInputOpen = 3016,
        eCardLimitReached = 3017,
        ePassbackTamper = 3018,
        eInputDisabled = 3019,
        eInputEnabled = 3020,
        eInputFaulty = 3021,
        ePhysicallyDisabled = 3022,
        ePhysicallyEnabled = 3023,
        eFaultCleared = 3024,
        eLocked = 4000,
        eUnlocked = 4001,
        eUnitCommsLost = 5000,
        eUnitCommsBack = 5001,
        eUnitReset = 5002,
        eUnitTamperActive = 5003,
        eUnitTamperInactive = 5004,
        eMemoryFull = 5005,
        ePowerLost = 5006,
        ePowerBack = 5007,
        eMemoryWarning = 5008,
        eMemoryOverflow = 5009,
        eBusAlive = 6000,
        eBusDown = 6001,
        eIntrusionAreaArmed = 7000,
        eIntrusionAreaDisarmed = 7001,
        eIntrusionAreaAlarm = 7002,
        eIntrusionAreaNormal = 7003,
        eIntrusionAreaArmingFailed = 7004,
        eIntrusionAreaArmingActionComplete = 7005,
        eIntrusionAreaPartArmed = 7006,
        eIntrusionAreaPartBArmed = 7007,
        eAPBAreaCapacityFull = 8000,
        eAPBAreaCapacityExceeded = 8001,
        eAPBAreaCapacityNotFull = 8002,
        eAPBAreaCapacityEmpty = 8003,
        eAPBAreaCapacityNotEmpty = 8004,
        eAPBAreaFourEyesAccessAlarm = 8005,
        eAPBAreaFourEyesAccessNormal = 8006,
        eAPBAreaWorkgroupCapacityFull = 8007,
        eAPBAreaWorkgroupCapacityExceeded = 8008,
        eAPBAreaWorkgroupCapacityNotFull = 8009,
        eAPBAreaWorkgroupCapacityEmpty = 8010,
        eAPBAreaWorkgroupCapacityNotEmpty = 8011,
        eAPBAreaCountReset = 8012,
        eAPBAreaModeChanged = 8013,
        eFlagStateTrue = 9000,
        eFlagStateFalse = 9001
    }
}
