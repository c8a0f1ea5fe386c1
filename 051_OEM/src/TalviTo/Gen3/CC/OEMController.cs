/*
 * Wraps a SystemLibrary hardware interface behind the ISystemController contract, turning each
 * library RESULT into an IRESULT_CODE or ISTATE_CODE that callers test instead of catching
 * exceptions. Most operations forward to one or two SystemLibrary calls. On failure they leave a
 * text message in m_Error, readable through Error, and many of them also store the raw RESULT in
 * m_ErrorCodeLast for GetLastErrorCode. Connect must succeed, by calling Init, before the
 * controller reports itself connected, and a second Connect is refused until Disconnect clears the
 * flag. The door, drawer, clamp, bottle and barcode methods share one pattern: entry logging
 * through Logger where present, a null check on the library, the library call, then mapping of
 * specific failure codes to distinct results.
 */
using System;
using System.Diagnostics;
using TalviTo.AnalyzerLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;

namespace TalviTo.Gen3.CC
{
    public class OEMController : ISystemController
    {


        // Fields
        private string m_Error;
        /// <summary>
        /// Set only by a successful Connect and cleared only by a Disconnect whose Exit call does
        /// not throw; IsConnected and Connect read it.
        /// </summary>
        private bool m_IsConnected;
        private Core.Logger m_Logger;
        private SystemLibrary m_SystemLibrary;
        /// <summary>
        /// Raw library code from the most recent call that records it; starts at RESULT_OK so
        /// GetLastErrorCode is meaningful before any hardware call.
        /// </summary>
        private nCounterHW.Shared.Types.RESULT m_ErrorCodeLast;

        public static string NOREAD = "NOREAD";

        // Methods
        public OEMController(SystemLibrary systemLibrary)
        {
            // No hardware is touched here; the library stays uninitialised until Connect calls
            // Init, and logging stays off until Logger is assigned.
            m_SystemLibrary = systemLibrary; 
            m_IsConnected = false;
            m_Logger = null;
            m_ErrorCodeLast = nCounterHW.Shared.Types.RESULT.RESULT_OK;
        }

        // Properties
        public string Error
        {
            get { return m_Error; }
        }

        public nCounterHW.Shared.Types.RESULT GetLastErrorCode()
        {
            return m_ErrorCodeLast;
        }

        public Core.Logger Logger
        {
            // Assigning null turns logging off, because LogMessage returns early when no logger is
            // set.
            get { return m_Logger; }
            set { m_Logger = value; }
        }

        public SystemLibrary SystemLibrary
        {
            get { return m_SystemLibrary; }
            // The setter accepts null, which is why the device methods below check m_SystemLibrary
            // before use and return FAIL with a message instead of dereferencing it.
            set { m_SystemLibrary = value; }
        }

        // Methods
        internal void LogMessage(Core.MessageType type, string msg, string methodName)
        {
            // Does nothing when no logger is set, and catches any exception from the logger so
            // that a logging problem cannot abort the hardware operation that called it.
            if (m_Logger == null) return;
            try
            {
                m_Logger.LogMessage(type, msg, methodName);
            }
            catch (Exception)
            {
                // NO-OP intentionally
            }
        }

        /// <summary>
        /// Returns FAIL so callers can record the message and exit in one statement, as in return
        /// SetError(...).
        /// </summary>
        private IRESULT_CODE SetError(string sMessage)
        {
            m_Error = sMessage;
            return IRESULT_CODE.FAIL;
        }

        private IRESULT_CODE SetException(string sFailedTask, Exception ex)
        {
            // Joins task, exception message and stack trace with ". " separators, e.g. "Failed to
            // connect. Port busy. at ...", so the Error text also shows where the exception came
            // from.
            m_Error = string.Format("{0}. {1}. {2}", sFailedTask, ex.Message, ex.StackTrace);
            return IRESULT_CODE.FAIL;
        }

        private IRESULT_CODE GetPassFail(RESULT rc)
        {
            // helper to covert library call result code to our PassFail
            if (rc == nCounterHW.Shared.Types.RESULT.RESULT_OK) return IRESULT_CODE.OK;
            // Only RESULT_OK counts as success; every other code, including informational ones
            // such as RESULT_ON, maps to FAIL.
            return IRESULT_CODE.FAIL;
        }

        // ---------------- ISystemController STUFF
        public bool IsConnected()
        {
            // Has a side effect: a false answer also replaces m_Error, so a caller can read Error
            // right after getting false.
            if (m_IsConnected) return true;
            SetError("Not connected to scanner.");
            return false;
        }

        public IRESULT_CODE Connect()
        {
            // A repeated Connect returns FAIL without calling Init a second time; the existing
            // connection and flag are left as they are.
            if (m_IsConnected)
            {
                return SetError("Already connected to scanner.");
            }

            try
            {
                RESULT nRC = m_SystemLibrary.Init();
                // The raw Init code is kept even on success so GetLastErrorCode reflects this
                // call.
                m_ErrorCodeLast = nRC;
                IRESULT_CODE nResult = GetPassFail(nRC);
                // The connected flag is set only when Init maps to OK; a failing code or an
                // exception leaves it false so Connect can be retried.
                if (nResult == IRESULT_CODE.OK) m_IsConnected = true;
                return nResult;
            }
            catch (Exception ex)
            {
                return SetException("Failed to connect", ex);
            }
        }

        public IRESULT_CODE Disconnect()
        {
            try
            {
                // Exit is called whether or not Connect ever succeeded; the flag is cleared only
                // if Exit returns without throwing.
                m_SystemLibrary.Exit();
                m_IsConnected = false;
                return IRESULT_CODE.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to disconnect", ex);
            }
        }

        // -------------------------------------------------------------

        public IRESULT_CODE SystemStart()
        {
            // Passes false for the door-unlock flag to the overload below.
            return SystemStart(false);
        }

        public IRESULT_CODE SystemStart(bool bLeaveDoorUnlocked)
        {
            try
            {
                RESULT nRC = m_SystemLibrary.Start(bLeaveDoorUnlocked);
                m_ErrorCodeLast = nRC;
                if (nRC != nCounterHW.Shared.Types.RESULT.RESULT_OK)
                {
                    // Embeds the RESULT name in the message, e.g. "Failed to initialize hardware:
                    // RESULT_ERR_TIMEOUT", rather than going through SetError.
                    m_Error = string.Format("Failed to initialize hardware: {0}", nRC);
                    return IRESULT_CODE.FAIL;
                }
                return IRESULT_CODE.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to initialize hardware", ex);
            }
        }

        public IRESULT_CODE SystemStop()
        {
            // Initialised to RESULT_OK so the finally block below has a defined value even when
            // Stop throws before assigning nRC.
            RESULT nRC = RESULT.RESULT_OK;
            try
            {
                nRC = m_SystemLibrary.Stop();
                m_ErrorCodeLast = nRC;
                return GetPassFail(nRC);
            }
            catch (Exception ex)
            {
                return SetException("Failed to shutdown scanner subsystems", ex);
            }
            finally
            {
                // Runs on every exit path, after the return value has been computed, so m_Error
                // ends up as the library description of nRC.
                m_Error = AnalyzerLibrary.GetErrorDescription(nRC);
            }
        }

        public IRESULT_CODE SystemIsReady()
        {
            RESULT nRC = RESULT.RESULT_OK;
            try
            {
                // The readiness code is mapped to pass or fail but is not stored in
                // m_ErrorCodeLast, so GetLastErrorCode still shows the previous call.
                nRC = m_SystemLibrary.ReadyForUse();
                return GetPassFail(nRC);
            }
            catch (Exception ex)
            {
                return SetException("Failed to check if scanner subsystems ready", ex);
            }
            finally
            {
                m_Error = AnalyzerLibrary.GetErrorDescription(nRC);
            }
        }

        public IRESULT_CODE SystemIsMotionPowerOn()
        {
            RESULT nRC = RESULT.RESULT_OK;
            try
            {
                // Power state is read through the RESULT value itself: RESULT_ON means powered.
                // The XY stage motor is checked first, and if it is not on the focus motor is
                // never queried.
                nRC = m_SystemLibrary.GetPower(SystemLibrary.SYSTEM_DEVICE.DEVICE_XYSTAGE_MOTOR);
                // Any code other than RESULT_ON, including RESULT_OK, counts as not powered here.
                if (nRC != RESULT.RESULT_ON) return IRESULT_CODE.FAIL;
                nRC = m_SystemLibrary.GetPower(SystemLibrary.SYSTEM_DEVICE.DEVICE_FOCUS_MOTOR);
                if (nRC != RESULT.RESULT_ON) return IRESULT_CODE.FAIL;

                return IRESULT_CODE.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to check motion subsystem power state", ex);
            }
            finally
            {
                m_Error = AnalyzerLibrary.GetErrorDescription(nRC);
            }
        }

        // ----------------------------------------- lights
        public IRESULT_CODE LightEngineEnable(bool bOn)
        {
            RESULT nRC = RESULT.RESULT_OK;

            try
            {
                // The light engine is switched through the generic EnablePower call with its
                // device id; bOn selects on or off.
                nRC = m_SystemLibrary.EnablePower(SystemLibrary.SYSTEM_DEVICE.DEVICE_LIGHTENG_POWER, bOn);
                m_ErrorCodeLast = nRC;
                return GetPassFail(nRC);
            }
            catch (Exception ex)
            {
                return SetException("Failed to control power to light engine", ex);
            }
            finally
            {
                m_Error = AnalyzerLibrary.GetErrorDescription(nRC);
            }
        }

        public IRESULT_CODE EnableLogoLEDs(bool bOn)
        {
            RESULT nRC = RESULT.RESULT_OK;

            try
            {
                // Same pattern as LightEngineEnable, aimed at the logo LED power device.
                nRC = m_SystemLibrary.EnablePower(SystemLibrary.SYSTEM_DEVICE.DEVICE_LOGO_LED_POWER, bOn);
                m_ErrorCodeLast = nRC;
                return GetPassFail(nRC);
            }
            catch (Exception ex)
            {
                return SetException("Failed to control power to logo LEDs", ex);
            }
            finally
            {
                m_Error = AnalyzerLibrary.GetErrorDescription(nRC);
            }
        }

        // ------------------------------ power control
        public IRESULT_CODE EnablePower(SystemLibrary.SYSTEM_DEVICE module, bool enable)
        {
            // The methods from here on log an "Enter" line and check for a null library, but they
            // have no try/catch, so an exception from SystemLibrary reaches the caller.
            string methodName = @"OEMController.EnablePower";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // The requested module is passed through unchanged, so any SYSTEM_DEVICE value the
            // library accepts can be switched here.
            rc = m_SystemLibrary.EnablePower(module, enable);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                // The message names both the device and the raw code, e.g. "Failed to enable power
                // for device DEVICE_LOGO_LED_POWER. RESULT_CODE=...".
                m_Error = string.Format("Failed to enable power for device {0}. RESULT_CODE={1}",
                                        module, rc);
                return IRESULT_CODE.FAIL;
            }
            return IRESULT_CODE.OK;
        }

        // ------------------------------ door and drawer control
        public IRESULT_CODE OpenClamp()
        {
            string methodName = @"OEMController.OpenClamp";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // Opening uses the library's open-with-move call, while CloseClamp below uses a plain
            // close.
            rc = m_SystemLibrary.OpenClampWithMove();
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to open clamp with move. RESULT_CODE={0}", rc);
                return IRESULT_CODE.FAIL;
            }
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE CloseClamp()
        {
            string methodName = @"OEMController.CloseClamp";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            rc = m_SystemLibrary.CloseClamp();
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to close clamp. RESULT_CODE={0}", rc);
                return IRESULT_CODE.FAIL;
            }
            return IRESULT_CODE.OK;
        }

        public ISTATE_CODE DoorIsLocked()
        {
            // rc is never reassigned in this method, so the finally block always writes the
            // description of RESULT_OK into m_Error.
            RESULT rc = RESULT.RESULT_OK;
            try
            {
                bool isLocked = m_SystemLibrary.IsDoorLocked();
                // IsDoorLocked returns a bool, so the only failure path is an exception, which
                // yields ISTATE_CODE.FAIL.
                return isLocked ? ISTATE_CODE.YES : ISTATE_CODE.NO;
            }
            catch (Exception ex)
            {
                SetException("Failed to check door lock status door", ex);
                return ISTATE_CODE.FAIL;
            }
            finally
            {
                m_Error = AnalyzerLibrary.GetErrorDescription(rc);
            }
        }

        public IRESULT_CODE OpenDrawer()
        {
            string methodName = @"OEMController.OpenDrawer";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            rc = m_SystemLibrary.OpenDrawer();
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to open drawer. RESULT_CODE={0}", rc);
                // A jam sensor tripping during opening gets its own code so callers can tell it
                // apart from other open failures, which all become DrawerOpenError.
                if (rc == RESULT.RESULT_JAM_SENSOR_ON_OPEN)
                {
                    return IRESULT_CODE.JamSensorOnOpenError;
                }
                else
                {
                    return IRESULT_CODE.DrawerOpenError;
                }
            }
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE CloseDrawer()
        {
            string methodName = @"OEMController.CloseDrawer";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // do not read barcode.
            string barcode = "";
            // Passing false asks the library to skip the barcode read; the barcode output is
            // discarded.
            rc = m_SystemLibrary.CloseDrawer(false, out barcode);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to close drawer. RESULT_CODE={0}", rc);
                // A jam sensor hit and a sensor timeout are both reported as a close jam; every
                // other failure becomes DrawerCloseError.
                if (rc == RESULT.RESULT_JAM_SENSOR_ON_CLOSE ||
                    rc == RESULT.RESULT_SENSOR_TIMEOUT)
                {
                    return IRESULT_CODE.JamSensorOnCloseError;
                }
                else
                {
                    return IRESULT_CODE.DrawerCloseError;
                }
            }
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE CloseDrawer(bool bReadBarcode, ref string barcode)
        {
            // Without a barcode read this delegates to the plain CloseDrawer, which does not touch
            // the caller's barcode, so the ref value comes back unchanged.
            if (!bReadBarcode) return CloseDrawer();

            string methodName = @"OEMController.CloseDrawer";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // The ref parameter is passed as the library's out argument, so on return it holds
            // whatever the library wrote, even when rc is a failure.
            rc = m_SystemLibrary.CloseDrawer(true, out barcode);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to close drawer with barcode read. RESULT_CODE={0}", rc);
                // Checked in order: jam or sensor timeout first, then RESULT_ERR_TIMEOUT or
                // RESULT_READING_BARCODE as a barcode failure, and anything else as a drawer close
                // failure.
                if (rc == RESULT.RESULT_JAM_SENSOR_ON_CLOSE ||
                    rc == RESULT.RESULT_SENSOR_TIMEOUT)
                {
                    return IRESULT_CODE.JamSensorOnCloseError;
                }
                else if (rc == RESULT.RESULT_ERR_TIMEOUT ||
                         rc == RESULT.RESULT_READING_BARCODE)
                {
                    return IRESULT_CODE.BarcodeReadError;
                }
                else
                {
                    return IRESULT_CODE.DrawerCloseError;
                }
            }

            // this is where we return NO_READ error
            barcode = barcode.Trim();
            // A successful close can still carry the NOREAD marker. After trimming, an exact,
            // case-sensitive match to NOREAD returns BarcodeNotRead, so " NOREAD " counts but
            // "noread" is returned as an OK barcode.
            if (String.Compare(barcode, NOREAD) == 0)
                return IRESULT_CODE.BarcodeNotRead;
            else return IRESULT_CODE.OK;
        }

        public ISTATE_CODE IsDrawerOpen()
        {
            string methodName = @"OEMController.IsDrawerOpen";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            bool isDoorClosed = false;
            // The drawer state is taken from the library's door-closed query; its bool is read
            // only when rc is RESULT_OK.
            RESULT rc = m_SystemLibrary.IsDoorClosed(out isDoorClosed);

            // The answer is the inverse of the closed flag, so closed gives NO and not closed
            // gives YES. Any failing rc gives FAIL, and that rc is not stored in m_ErrorCodeLast.
            if (rc == RESULT.RESULT_OK)
            {
                // invert result code
                if (isDoorClosed) return ISTATE_CODE.NO;  //not open
                return ISTATE_CODE.YES;
            }
            m_Error = "Failed to query door status.";
            return ISTATE_CODE.FAIL;
        }

        public ISTATE_CODE IsClampEngaged()
        {
            string methodName = @"OEMController.IsClampEngaged";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            // The library answers with a bare bool, so this method never yields FAIL except for a
            // missing library.
            if (m_SystemLibrary.IsClampEngaged())
                return ISTATE_CODE.YES;
            return ISTATE_CODE.NO;
        }

        public ISTATE_CODE IsDrawerLocked()
        {
            string methodName = @"OEMController.IsDrawerLocked";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            // Lock state comes from the library's door-lock query, the same call DoorIsLocked
            // uses, but here without a try/catch.
            if (m_SystemLibrary.IsDoorLocked())
                return ISTATE_CODE.YES;
            return ISTATE_CODE.NO;
        }

        public IRESULT_CODE CancelBottleBarcodeRead()
        {
            string methodName = @"OEMController.CancelBottleBarcodeRead";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // The result is OK only when the library confirms the cancel with RESULT_OK.
            rc = m_SystemLibrary.CancelBottleBarcodeRead();
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to cancel bottle barcode reader. RESULT_CODE={0}", rc);
                return IRESULT_CODE.FAIL;
            }
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE EnableBottleBarcodeReader(bool enable)
        {
            string methodName = @"OEMController.EnableBottleBarcodeReader";
            string sInputInfo = string.Format(@"Enter Enable={0}", enable);
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // The reader is switched through the generic EnablePower call with the bottle barcode
            // device id; the enable flag is also written to the log line.
            rc = m_SystemLibrary.EnablePower(SystemLibrary.SYSTEM_DEVICE.DEVICE_BOTTLE_BARCODE, enable);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to enable bottle barcode reader. RESULT_CODE={0}", rc);
                return IRESULT_CODE.FAIL;
            }
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE ReadBottleBarcode(BOTTLE_TYPE type, out string barcode)
        {
            // Set before the null check so the out parameter is defined on every return path,
            // including the early FAIL.
            barcode = "";

            RESULT rc = RESULT.RESULT_OK;
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // type is used only in messages; the library read call does not receive it.
            rc = m_SystemLibrary.ReadBottleBarcode(out barcode);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to read {0} bottle barcode. RESULT_CODE={1}", type, rc);
                // Timeouts and read errors become BarcodeReadError so callers can retry the read;
                // other library failures are plain FAIL.
                if (rc == RESULT.RESULT_ERR_TIMEOUT || rc == RESULT.RESULT_READING_BARCODE)
                {
                    return IRESULT_CODE.BarcodeReadError;
                }
                else
                {
                    return IRESULT_CODE.FAIL;
                }
            }

            // The library's NOREAD marker is handled as in CloseDrawer: trimmed, matched exactly,
            // and returned as BarcodeNotRead, while the trimmed text stays in barcode.
            barcode = barcode.Trim();
            if (string.Compare(barcode, NOREAD) == 0)
            {
                m_Error = string.Format("No barcode read in allotted time. RESULT_CODE={0}", type);
                return IRESULT_CODE.BarcodeNotRead;
            }

            return IRESULT_CODE.OK;
        }

        public ISTATE_CODE IsBottleLow(BOTTLE_TYPE type)
        {
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            bool isLow = false;
            // The library reports two things: rc says whether the query worked, and isLow is read
            // only when rc is RESULT_OK.
            RESULT rc = m_SystemLibrary.IsBottleLow(type, out isLow);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to check if {0} bottle is low. RESULT_CODE={1}", type, rc);
                return ISTATE_CODE.FAIL;
            }
            
            // The three-way result keeps a failed query (FAIL) apart from a definite low (YES) or
            // not-low (NO) answer.
            if (isLow)
                return ISTATE_CODE.YES;
            return ISTATE_CODE.NO;

        }

        public ISTATE_CODE IsWasteBottleFull()
        {
            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            bool isFull = false;
            // Same three-way pattern as IsBottleLow, for the waste bottle, with no bottle type
            // argument.
            RESULT rc = m_SystemLibrary.IsWasteBottleFull(out isFull);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to check if waste is full. RESULT_CODE={0}", rc);
                return ISTATE_CODE.FAIL;
            }

            if (isFull)
            {
                return ISTATE_CODE.YES;
            }

            return ISTATE_CODE.NO;
        }

        public ISTATE_CODE IsBottlePresent(BOTTLE_TYPE type)
        {
            string methodName = @"OEMController.IsBottlePresent";
            // Unlike the other bottle queries, this one logs the bottle type on entry.
            string sInputInfo = string.Format(@"Bottle={0}", type);
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);

            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return ISTATE_CODE.FAIL;
            }

            bool isPresent = false;
            // A failed query yields FAIL, so a caller must not treat FAIL as meaning the bottle is
            // absent.
            RESULT rc = m_SystemLibrary.IsBottlePresent(type, out isPresent);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to check if {0} bottle is present. RESULT_CODE={1}", type, rc);
                return ISTATE_CODE.FAIL;
            }

            if (isPresent)
            {
                return ISTATE_CODE.YES;
            }
            return ISTATE_CODE.NO;
        }

        // ---------------- Utilities
        public IRESULT_CODE GetFirmwareVersion(out string version)
        {
            string methodName = @"OEMController.GetFirmwareVersion";
            string sInputInfo = string.Format(@"Enter");
            LogMessage(Core.MessageType.Function, sInputInfo, methodName);
            // version is cleared before the null check so callers get an empty string rather than
            // an unassigned value on the early FAIL path.
            version = "";

            if (m_SystemLibrary == null)
            {
                m_Error = "Invalid system library object.";
                return IRESULT_CODE.FAIL;
            }

            // On failure the returned version is whatever the library wrote to its out argument;
            // only the FAIL result tells the caller not to use it.
            RESULT rc = m_SystemLibrary.GetFirmwareVersion(out version);
            m_ErrorCodeLast = rc;
            if (rc != RESULT.RESULT_OK)
            {
                m_Error = string.Format("Failed to check firmware version. RESULT_CODE={0}", rc);
                return IRESULT_CODE.FAIL;
            }

            return IRESULT_CODE.OK;
        }



    }
}
