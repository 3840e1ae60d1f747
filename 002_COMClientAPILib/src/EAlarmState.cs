/*
 * Alarm states with explicit values 0 to 5, where 0 means unknown.
 */
namespace COMClientAPILib
{
    public enum EAlarmState
    {
        eAlarmUnknown = 0,
        eAlarmActive = 1,
        eAlarmActioned = 2,
        eAlarmRestored = 3,
        eAlarmTimedOff = 4,
        eAlarmNormal = 5
    }
}
