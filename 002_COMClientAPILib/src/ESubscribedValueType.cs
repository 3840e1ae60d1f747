/*
 * Value types: 0 is unknown, then 101 is long and 102 is enum.
 */
namespace COMClientAPILib
{
    public enum ESubscribedValueType
    {
        eSubscribedAsUnknown = 0,
        eSubscribedAsLong = 101,
        eSubscribedAsEnum
    }
}
