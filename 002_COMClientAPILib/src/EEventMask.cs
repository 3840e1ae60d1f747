/*
 * The values are distinct powers of two, so they combine: eAccessEvents | eAlarmEvents is 40.
 */
namespace COMClientAPILib
{
    public enum EEventMask
    {
        eGetEventCache = 1,
        eGenericEvents = 2,
        eDBEvents = 4,
        eAccessEvents = 8,
        eStateEvents = 16,
        eAlarmEvents = 32
    }
}
