/*
 * Command codes grouped into ranges by thousand; each range starts at an explicit value and later
 * members count up by one, and eNoCommand is 0.
 */
namespace COMClientAPILib
{
    public enum ECommand
    {
        eNoCommand,
        eSirenOn = 1000,
        eSirenOff,
        /// <summary>
        /// Input commands run from 2000 to 2003, so eInpCancelPA is 2003.
        /// </summary>
        eInpDisable = 2000,
        eInpEnable,
        eInpReturn,
        eInpCancelPA,
        eOutReturn = 3000,
        eOutCancelPA,
        eOutLock,
        eOutUnlock,
        eOutAllowAccess,
        eToggle,
        eSlowPulse,
        eFastPulse,
        eSinglePulse,
        /// <summary>
        /// The access range starts at 4001, not 4000, and runs to eBuzzerOff at 4021.
        /// </summary>
        eAccDisable = 4001,
        eAccReturn,
        eAccCancelPA,
        eAccLock,
        eAccUnlock,
        eAccAllowAccess,
        eModeCardOnly,
        eModeCardPin,
        eModeHVCardOnly,
        eModeHVCardPin,
        eModeVOCardOnly,
        eModeVOCardPin,
        eModeDRCardOnly,
        eModeDRCardPin,
        eModeDisabled,
        eModeRestore,
        eBlockDoor,
        eUnblockDoor,
        eRestoreTamper,
        eBuzzerOn,
        eBuzzerOff,
        /// <summary>
        /// Unlisted members take the previous value plus one, e.g. eIntrusionPartArmB is 5009.
        /// </summary>
        eIntrusionArm = 5001,
        eIntrusionClearAlarms,
        eIntrusionDisarm,
        eIntrusionForceArm,
        eIntrusionForcePartArm,
        eIntrusionIsolatePoint,
        eIntrusionPartArm,
        eIntrusionSilenceAllBells,
        eIntrusionPartArmB,
        /// <summary>
        /// eFlagSetFalse is 6002; eAPBAreaResetCount stands alone at 7000.
        /// </summary>
        eFlagSetTrue = 6001,
        eFlagSetFalse,
        eAPBAreaResetCount = 7000
    }
}
