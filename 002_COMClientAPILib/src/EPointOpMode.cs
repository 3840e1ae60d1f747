/*
 * Point operating modes: 0 and 1 mean none and not set, then inputs start at 101, outputs at 201
 * and access modes at 301, each counting up by one.
 */
namespace COMClientAPILib
{
    public enum EPointOpMode
    {
        eNoOpMode,
        eOpModeNotSet,
        eInpPassback = 101,
        eInpPassbackNoMsg,
        eInpDCDualTimer,
        eInpDCSensor,
        eInpAlarmNormal,
        eInpReportDisable,
        eInpFireStair,
        eInpPIR,
        eInpInputDisabled,
        eInpDCAutoPreAlarm,
        eInpDCManualPreAlarm,
        eInpPassbackReport,
        eInpPassbackNoReport,
        eInpElevatorInputMode,
        eInpNormalOnlyMode,
        eInpAlarmOnlyMode,
        eInpIAEntryExit,
        eInpIANoSealCheck,
        eInpIAInstantaneous,
        eInpIAHandOver,
        eInpTurnstileDC,
        /// <summary>
        /// The input range ends at eInpTurnstileDC, which is 121; outputs take 201 to 203.
        /// </summary>
        eOutSinglePulse = 201,
        eOutputDelay,
        eOutputToggle,
        eAccCardOnly = 301,
        eAccCardAndPin,
        eAccHVCardOnly,
        eAccHVCardAndPin,
        eAccVOCardOnly,
        eAccVOCardAndPin,
        eAccLiftController,
        eAccArming,
        eAccDRCardOnly,
        eAccDRCardAndPin,
        eAccDisabledMode,
        eAccPinOnly,
        eAccCardOrPin,
        eAccCardPinArmDisarm,
        eAccArmDisarmOnly,
        /// <summary>
        /// These last two access modes are 316 and 317.
        /// </summary>
        eAccProgrammableAuthCardOnly,
        eAccProgrammableAuthCardAndPin
    }
}
