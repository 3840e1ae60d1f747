/*
 * Timer modes numbered 0 to 3, with 0 as the unknown mode.
 */
namespace COMClientAPILib
{
    public enum ETimerMode
    {
        eTimerModeUnknown,
        eOnDelayTimer,
        eRetentiveOnDelayTimer,
        ePeriodicTimer
    }
}
