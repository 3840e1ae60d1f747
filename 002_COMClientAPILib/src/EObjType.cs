/*
 * Object and event kinds numbered 0 to 25 in order; COMClientClass takes them to select objects by
 * ID, by type or by relation, and for subscription.
 */
namespace COMClientAPILib
{
    public enum EObjType
    {
        eNoType,
        eAllObjects,
        eServer,
        eBus,
        eUnit,
        eFLN,
        eDevice,
        ePoint,
        eGenericEvent,
        eDBEvent,
        eAccessEvent,
        eObjState,
        eAlarm,
        eAlarmClass,
        eArea,
        eAreas,
        eFlag,
        eFlags,
        eCounter,
        eCounters,
        eTimer,
        eTimers,
        eAPBCluster,
        eAPBArea,
        eAPBAreas,
        eSubscriptionEvent
    }
}
