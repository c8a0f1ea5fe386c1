using System.Linq;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.CC
{
#if OEM_ISYSTEMCONTROLLER // duplicate of nCounterHWInstrumentCC/ISystemController.cs (the fuller ISystemController); the return codes below are built
    /// <summary>
    /// Interface to OEM Boards.
    /// 
    /// Allows Instrument class to manage interaction with external hardware
    /// for simulation and actual instruments.
    /// </summary>
    public interface ISystemController
    {
        #region properties

        /// <summary>
        /// Return the error string (if any) that result
        /// from a failed OEM Boards call (or other method.)
        /// </summary>
        string Error { get;}

        /// <summary>
        /// Return the last boards error result code.
        /// </summary>
        /// <returns></returns>
        RESULT GetLastErrorCode();

        #endregion

        #region public methods

        /// <summary>
        /// Called at startup
        /// </summary>
        IRESULT_CODE SystemStart();

        /// <summary>
        /// Called at startup
        /// </summary>
        /// <param name="bLeaveDoorUnlocked"></param>
        IRESULT_CODE SystemStart(bool bLeaveDoorUnlocked);

        /// <summary>
        /// Called at instrument shutdown
        /// </summary>
        IRESULT_CODE SystemStop();

        /// <summary>
        /// Verify that the instrument is ready to run
        /// User keeps message box open until instrument is ready.
        /// Then the instrument continues running
        /// </summary>
        IRESULT_CODE SystemIsReady();

        /// <summary>
        /// Verify motion power supply turned on.
        /// </summary>
        /// <returns></returns>
        IRESULT_CODE SystemIsMotionPowerOn();

        /// <summary>
        /// Update with new module enable/disable setting
        /// </summary>
        /// <param name="module">system device</param>
        /// <param name="enable">power on = true</param>
        /// <returns></returns>
        IRESULT_CODE EnablePower(SystemLibrary.SYSTEM_DEVICE module, bool enable);

        /// <summary>
        /// Open the clamp
        /// </summary>
        IRESULT_CODE OpenClamp();


        /// <summary>
        /// Close the clamp
        /// </summary>

        IRESULT_CODE CloseClamp();

        /// <summary>
        /// Opens the drawer
        /// </summary>
        IRESULT_CODE OpenDrawer();

        /// <summary>
        /// Closes the drawer
        /// </summary>
        IRESULT_CODE CloseDrawer();

        /// <summary>
        /// Closes the drawer
        /// </summary>
        /// <param name="bReadBarcode"></param>
        /// <param name="barcode"></param>
        IRESULT_CODE CloseDrawer(bool bReadBarcode, ref string barcode);

        /// <summary>
        /// Is drawer open?
        /// </summary>
        ISTATE_CODE IsDrawerOpen();


        /// <summary>
        /// Is clamp engaged?
        /// </summary>
        ISTATE_CODE IsClampEngaged();


        /// <summary>
        /// Is drawer locked?
        /// </summary>
        /// <returns></returns>
        ISTATE_CODE IsDrawerLocked();


        /// <summary>
        /// Cancel bottle barcode reading process
        /// </summary>
        /// <returns></returns>
        IRESULT_CODE CancelBottleBarcodeRead();

        /// <summary>
        /// Enable or disable barcode reader automatic mode
        /// </summary>
        /// <param name="enable"></param>
        IRESULT_CODE EnableBottleBarcodeReader(bool enable);

        /// <summary>
        /// Read barcode from bottle
        /// </summary>
        /// <param name="barcode"></param>
        IRESULT_CODE ReadBottleBarcode(BOTTLE_TYPE type, out string barcode);

        /// <summary>
        /// Returns True if bottle is low
        /// </summary>
        /// <param name="type"></param>
        ISTATE_CODE IsBottleLow(BOTTLE_TYPE type);

        /// <summary>
        /// Returns true if waste bottle is full
        /// </summary>
        ISTATE_CODE IsWasteBottleFull();

        /// <summary>
        /// Returns True if the bottle is present
        /// </summary>
        /// <param name="type"></param>
        ISTATE_CODE IsBottlePresent(BOTTLE_TYPE type);

        #endregion


        /// <summary>
        /// Get boards firmware version for reporting
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        IRESULT_CODE GetFirmwareVersion(out string version);
    }
#endif

    // return codes
    public enum ISTATE_CODE
    {
        FAIL = -1,
        NO = 0,
        YES = 1
    }

    // return codes
    public enum IRESULT_CODE
    {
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
    }
}
