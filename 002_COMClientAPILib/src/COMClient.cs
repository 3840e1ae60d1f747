using System.Runtime.InteropServices;

namespace COMClientAPILib
{
    /// <summary>
    /// Coclass interface of the client: its default interface and its events, created as
    /// COMClientClass. The Guid is that of the default interface, ICOMClient.
    /// </summary>
    [ComImport]
    [Guid("DEF9C730-C13E-4886-86BF-38B1643ED3B2")]
    [CoClass(typeof(COMClientClass))]
    public interface COMClient : ICOMClient, _ICOMClientEvents_Event
    {
    }

    /// <summary>
    /// Coclass interface of the loader, created as AsynchLoadClass; the Guid is that of IAsynchLoad.
    /// </summary>
    [ComImport]
    [Guid("20A88255-A6B4-4C98-A212-74BAFF2DCC51")]
    [CoClass(typeof(AsynchLoadClass))]
    public interface AsynchLoad : IAsynchLoad, _IAsynchLoadEvents_Event
    {
    }

    /// <summary>
    /// Coclass interface of a device, created as DeviceClass; the Guid is that of IDevice.
    /// </summary>
    [ComImport]
    [Guid("6BBB9103-518E-40A6-9BEE-1865D9F083D3")]
    [CoClass(typeof(DeviceClass))]
    public interface Device : IDevice
    {
    }

    /// <summary>
    /// Base of the server's objects. None of its members is used here, and its interface
    /// identifier is not known from these files.
    /// </summary>
    public interface IGenericObj
    {
    }

    /// <summary>
    /// An alarm as the server passes it to OnAlarm; none of its members is used here.
    /// </summary>
    public interface Alarm
    {
    }

    /// <summary>
    /// A change of a subscribed object as the server passes it to OnSubscriptionEvent; none of its
    /// members is used here.
    /// </summary>
    public interface SubscriptionEvent
    {
    }

    /// <summary>
    /// The client's events; handlers added here are advised on the _ICOMClientEvents connection
    /// point through _ICOMClientEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_ICOMClientEvents), typeof(_ICOMClientEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _ICOMClientEvents_Event
    {
        event _ICOMClientEvents_OnClientStateEventHandler OnClientState;
        event _ICOMClientEvents_OnEventEventHandler OnEvent;
        event _ICOMClientEvents_OnAlarmEventHandler OnAlarm;
        event _ICOMClientEvents_OnSubscriptionEventEventHandler OnSubscriptionEvent;
    }

    /// <summary>
    /// The loader's event; handlers added here are advised on the _IAsynchLoadEvents connection
    /// point through _IAsynchLoadEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IAsynchLoadEvents), typeof(_IAsynchLoadEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IAsynchLoadEvents_Event
    {
        event _IAsynchLoadEvents_OnLoadEventHandler OnLoad;
    }
}
