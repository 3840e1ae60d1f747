/*
 * Two state types: eStateNormal is 0 and eStateAlarm is 1.
 */
namespace COMClientAPILib
{
    public enum EStateType
    {
        eStateNormal,
        eStateAlarm
    }
}
