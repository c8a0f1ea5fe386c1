using nCounterHW.Shared.Types;
using TalviTo.Gen3.Core;
using TalviTo.SystemLib;

namespace TalviTo.Gen3.CC
{
    public partial interface ISystemController
    {
        /// <summary>
        /// The error related to last result.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Get the last result code.
        /// </summary>
        /// <returns>result code</returns>
        RESULT GetLastErrorCode();

        /// <summary>
        /// OEMController accepts null here and then skips logging.
        /// </summary>
        Logger Logger { get; set; }

        /// <summary>
        /// Every hardware call in OEMController is forwarded to this library. Replacing it does not
        /// change the connected flag.
        /// </summary>
        SystemLibrary SystemLibrary { get; set; }

        /// <summary>
        /// Turn Light Engine on/off.
        /// </summary>
        /// <param name="bOn">if true, LightEngine is on</param>
        /// <returns>true on success</returns>
        IRESULT_CODE LightEngineEnable(bool bOn);

        /// <summary>
        /// Turn "KLEE on name tag" LEDs on/off.
        /// </summary>
        /// <param name="bOn">if true, LEDs are on</param>
        /// <returns>true on success</returns>
        IRESULT_CODE EnableLogoLEDs(bool bOn);

        /// <summary>
        /// Enable power for a system device.
        /// </summary>
        /// <param name="module">device</param>
        /// <param name="enable">if true, power is enabled</param>
        /// <returns>true on success</returns>
        IRESULT_CODE EnablePower(SystemLibrary.SYSTEM_DEVICE module, bool enable);

        /// <summary>
        /// Opens the cartridge clamp.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE OpenClamp();

        /// <summary>
        /// Closes the cartridge clamp.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE CloseClamp();

        /// <summary>
        /// Unlocks the the door.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE OpenDrawer();

        /// <summary>
        /// Closes the door.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE CloseDrawer();

        /// <summary>
        /// Closes the door. Optionally tells CC to read the cartridge barcode after door is closed.
        /// </summary>
        /// <param name="bReadBarcode">if true, CC will also read the cartridge barcode</param>
        /// <param name="barcode">the cartridge barcode</param>
        /// <returns>true on success</returns>
        IRESULT_CODE CloseDrawer(bool bReadBarcode, ref string barcode);

        /// <summary>
        /// Checks if the door is open.
        /// </summary>
        /// <returns>true if the door is open, false otherwise</returns>
        ISTATE_CODE IsDrawerOpen();

        /// <summary>
        /// Checks if the clamp is engaged.
        /// </summary>
        /// <returns>true if the clamp is engaged, false otherwise</returns>
        ISTATE_CODE IsClampEngaged();

        /// <summary>
        /// Checks if the door is locked.
        /// </summary>
        /// <returns>true if the door is locked, false otherwise</returns>
        ISTATE_CODE IsDrawerLocked();

        /// <summary>
        /// Is instrument connected.
        /// </summary>
        /// <returns>true if connected</returns>
        bool IsConnected();

        /// <summary>
        /// Connect to instrument.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE Connect();

        /// <summary>
        /// Disconnect to instrument.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE Disconnect();

        /// <summary>
        /// System start operation.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE SystemStart();

        /// <summary>
        /// System start operation with optional parameter to leave the door unlocked.
        /// </summary>
        /// <param name="bLeaveDoorUnlocked">if true, leave the door unlocked</param>
        /// <returns>true on success</returns>
        IRESULT_CODE SystemStart(bool bLeaveDoorUnlocked);

        /// <summary>
        /// System stop operation.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE SystemStop();

        /// <summary>
        /// System is ready.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE SystemIsReady();

        /// <summary>
        /// Checks to see if the system is powered.
        /// </summary>
        /// <returns>true if the system is powered, false otherwise</returns>
        IRESULT_CODE SystemIsMotionPowerOn();

        /// <summary>
        /// Checks if the door is locked.
        /// </summary>
        /// <returns>true if the door is locked, false otherwise</returns>
        ISTATE_CODE DoorIsLocked();

        /// <summary>
        /// Cancel a bottle barcode read that's in progress.
        /// </summary>
        /// <returns>true on success</returns>
        IRESULT_CODE CancelBottleBarcodeRead();

        /// <summary>
        /// Power on / off the common inlet barcode reader.
        /// </summary>
        /// <param name="enable">if true, reader is powered</param>
        /// <returns>true on success</returns>
        IRESULT_CODE EnableBottleBarcodeReader(bool enable);

        /// <summary>
        /// Checks the barcode on the specified bottle.
        /// </summary>
        /// <param name="bottle">the bottle position</param>
        /// <param name="barcode">the bottle barcode</param>
        /// <returns>true on success</returns>
        IRESULT_CODE ReadBottleBarcode(BOTTLE_TYPE bottle, out string barcode);

        /// <summary>
        /// Checks if the bottle fluid is low.
        /// </summary>
        /// <param name="type">the bottle position</param>
        /// <returns>true if low, false otherwise</returns>
        ISTATE_CODE IsBottleLow(BOTTLE_TYPE type);

        /// <summary>
        /// Checks if the waste bottle is higher than a certain volume point
        /// </summary>
        /// <returns>true if the waste bottle is higher than a certain volume point, false otherwise</returns>
        ISTATE_CODE IsWasteBottleFull();

        /// <summary>
        /// Checks if the specified bottle is present. 
        /// </summary>
        /// <param name="type">the bottle position</param>
        /// <returns>true if present, false otherwise</returns>
        ISTATE_CODE IsBottlePresent(BOTTLE_TYPE type);

        /// <summary>
        /// Reads the current firmware version.
        /// </summary>
        /// <param name="version">the firmware version</param>
        /// <returns>true on success</returns>
        IRESULT_CODE GetFirmwareVersion(out string version);
    }
}
