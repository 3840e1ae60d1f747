/*
 * Counter modes numbered 0 to 2, with 0 as the unknown mode.
 */
namespace COMClientAPILib
{
    public enum ECounterMode
    {
        eCounterModeUnknown,
        eWrapAround,
        eEndLimit
    }
}
