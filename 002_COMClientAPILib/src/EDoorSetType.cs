/*
 * Door set types numbered 0 to 17 in order, with 0 as unknown; eIAT010_StandAlone jumps to 20 and
 * eIAT010_Linked follows at 21.
 */
namespace COMClientAPILib
{
    public enum EDoorSetType
    {
        eUnknownDoorSet,
        eSRI_1Single_0Dual,
        eDRI_2Single_0Dual,
        eDRI_0Single_1Dual,
        eERI_8Single_0Dual,
        eERI_6Single_1Dual,
        eERI_4Single_2Dual,
        eERI_2Single_3Dual,
        eERI_0Single_4Dual,
        eALL_0Single_0Dual,
        eCX8_1Single_0Dual,
        eCX23_1Single_0Dual,
        eNT8_1Single_0Dual,
        eNT8_0Single_1Dual,
        eDRI_TS_2Single_0Dual,
        eDRI_TS_0Single_1Dual,
        eDC12_0Single_1Dual,
        eDC22_0Single_1Dual,
        /// <summary>
        /// Values 18 and 19 belong to no member.
        /// </summary>
        eIAT010_StandAlone = 20,
        eIAT010_Linked
    }
}
