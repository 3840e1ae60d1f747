/*
 * Subtypes grouped by thousand; each group starts at an explicit value and counts up by one. 0
 * means no subtype and eGeneric is 1. GetBySubType takes these values.
 */
namespace COMClientAPILib
{
    public enum ESubType
    {
        eNoSubType,
        eGeneric = 1,
        eACCBus = 1001,
        eDialupBus,
        eCerPassBus,
        eACCUnit = 2001,
        eCCZ3124,
        eCCZ3128,
        eCCZ3134,
        eCCZ3138,
        eCCZ3330,
        eACCUnit_4,
        eACCUnit_8,
        eACCUnit_16,
        eACCUnit_32,
        eACCUnit_Lite,
        eACCUnit_G2,
        /// <summary>
        /// eACCUnit_Granta ends the unit range at 2013.
        /// </summary>
        eACCUnit_Granta,
        eACCFLN = 3001,
        eNTFLN,
        eCerPassFLN,
        eEntroFLN,
        eGrantaFLN,
        eSRI = 4001,
        eDRI,
        eERI,
        eOPM,
        eIPM,
        eSMI,
        e8IO,
        eCX8,
        eCX23,
        eNT8,
        eNT8LC,
        eNT161,
        eNT182,
        eNT190,
        eDC12,
        eDC22,
        eGrantaCotag,
        eGrantaSwipe,
        eGrantaIO,
        eGrantaBackboard,
        /// <summary>
        /// eIAT ends the device range at 4021.
        /// </summary>
        eIAT,
        eInputPoint = 5001,
        eOutputPoint,
        eAccessPoint,
        eDBCreate = 6001,
        eDBModify,
        eDBDelete,
        /// <summary>
        /// Status and state subtypes run from 7001 to 7009, ending with eFlagState.
        /// </summary>
        eBusStatus = 7001,
        eUnitStatus,
        eDeviceStatus,
        eInputPointState,
        eOutputPointState,
        eAccessPointState,
        eAPBAreaPointState,
        eIntrusionAreaState,
        eFlagState,
        eIntrusionArea = 8001,
        eSintonyIntrusionArea,
        eSPCIntrusionArea,
        /// <summary>
        /// The anti-passback range runs from 9001 to 9007, with eAPBAreaModeValue last.
        /// </summary>
        eHardAntiPassbackArea = 9001,
        eSoftAntiPassbackArea,
        eFailSoftAntiPassbackArea,
        eTimedReEntryArea,
        eNoAntiPassbackArea,
        eAPBAreaCounterValue,
        eAPBAreaModeValue,
        /// <summary>
        /// Flag, counter and timer take 10001, 10002 and 10003.
        /// </summary>
        eFlagGeneric = 10001,
        eCounterGeneric,
        eTimerGeneric
    }
}
