using System.Linq;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.CC
{
    /// <summary>
    /// Interface to OEM Boards.
    /// 
    /// Allows Instrument class to manage interaction with external hardware
    /// for simulation and actual instruments.
    /// </summary>
    public partial interface ISystemController
    {
    }

    // return codes
    public enum ISTATE_CODE
    {
        /// <summary>
        /// FAIL is -1 and the yes/no answers are 0 and 1. The aliases reuse these values so that
        /// other tools' names compile against the same codes.
        /// </summary>
        FAIL = -1,
        NO = 0,
        YES = 1,
        FAILED = FAIL,
        ON = YES,
        /// <summary>
        /// These aliases share values, so DrawerOpened == TRUE == YES. Two aliases of one value
        /// cannot both be switch cases.
        /// </summary>
        TRUE = YES, FALSE = NO, DrawerOpened = YES, DrawerClosed = NO, ISTATE_SYSTEM_HOME = YES, ISTATE_UNKNOWN_STATE = FAIL, SET = YES, UNKNOWN = FAIL // the service tool's (026, 035) names
    }

    // return codes
    public enum IRESULT_CODE
    {
        /// <summary>
        /// Negative values are errors, 0 is success and positive values are warnings. A "&lt; 0"
        /// failure test lets CardNotDetected, BarcodeNotRead and R_CANCELLED pass.
        /// </summary>
        BarcodeReadError = -10,
        JamSensorOnCloseError = -9,
        JamSensorOnOpenError = -8,
        ClampCloseError = -7,
        ClampOpenError = -6,
        DrawerCloseError = -5,
        DrawerOpenError = -4,
        WasteBottleSensorError = -3,
        ReagentBottleSensorError = -2,
        FAIL = -1,
        OK = 0,
        // errors below here are considered warnings, not errors
        CardNotDetected = 1,
        BarcodeNotRead = 2,
        IRESULT_SUCCESS = OK,
        /// <summary>
        /// R_CANCELLED = 3 is the only name here with a value of its own rather than an alias.
        /// </summary>
        SUCCESS = OK, R_OK = OK, R_FAILED = FAIL, R_CANCELLED = 3, IRC_Success = OK, NOERROR = OK, ERR_COMMAND_FAILED = FAIL // the service tool's (026, 035) names
    }
}
