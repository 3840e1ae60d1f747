/*
 * Subscription kinds: 0 is unknown, then 101 to 103 are counter, timer and APB area.
 */
namespace COMClientAPILib
{
    public enum ESubscriptionType
    {
        eUnknownType,
        eCounterState = 101,
        eTimerState,
        eAPBAreaState
    }
}
