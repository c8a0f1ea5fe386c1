/*
 * Simulates the OEM boards behind ISystemController, answering hardware calls from an XML settings
 * file instead of real devices. The shutdown, clamp-open, drawer and bottle calls reread and check
 * that file through GetSimulation, SystemSimulate.ReadSettings and Deserialize. The commands among
 * them then sleep for the configured number of seconds, and each maps the configured flags and
 * strings onto IRESULT_CODE or ISTATE_CODE values; the other members return fixed results or only
 * log. Because the file is read afresh on each of those calls, editing it changes the simulated
 * hardware without a restart. Failure text goes into the shared m_Error field, exposed as Error,
 * and to the optional Logger. The remaining classes are plain XmlSerializer targets mirroring the
 * file's elements.
 */
using System;
using System.Linq;
using System.Threading;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.CC
{
    /// <summary>
    /// OEM boards simulator written in C#
    /// </summary>
    public class OEMControllerSimulate : ISystemController
    {
        #region fields

        // This is updated each time something happens
        private string m_Error; 
        // Are we connected?
        private bool m_IsConnected;
        // Is door locked?
        private bool m_Locked;
        // NanoLoggerSharp Logger
        private Logger m_Logger;
        // SystemLibrary object is set externally by Instrument object
        private SystemLibrary m_SystemLibrary;

        #endregion

        #region constructor(s)
        /// <summary>
        /// Starts disconnected, unlocked and without a logger; m_SystemLibrary stays null until the
        /// owner assigns the SystemLibrary property.
        /// </summary>
        public OEMControllerSimulate()
        {
            m_IsConnected = false;
            m_Logger = null;
            m_Locked = false;
        }
        #endregion
        
        #region public methods

        /// <summary>
        /// Get simulation object
        /// </summary>
        /// <param name="err"></param>
        public static SystemSimulate GetSimulation(ref string err)
        {
            // Static and stateless: each call reads the settings file again, so every simulated
            // operation sees the file as it is at that moment. Any error text is written through
            // err, and the result is null whenever reading or checking the file fails.
            try
            {
                // Only the directory is fixed here; Deserialize appends
                // SystemSimulate.Gen3ConfigName to form the full file name.
                string path = "C:\\TalviTo\\nCounter\\SystemData";
                return SystemSimulate.ReadSettings(path, ref err);
            }
            catch (Exception ex)
            {
                // ToString keeps the exception type, stack trace and inner exceptions, which is
                // more than the message-only text that ReadSettings and Deserialize write for the
                // errors they catch themselves.
                err = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Return the error string (if any) that result
        /// from a failed OEM Boards call (or other method.)
        /// </summary>
        public string Error
        {
            get
            {
                // Holds whatever text was last written to m_Error by any operation; successful
                // calls do not reset it, so read it only right after a call that reported failure.
                return m_Error;
            }
        }

        public RESULT GetLastErrorCode()
        {
            // Returns this constant whatever the last operation did; the detailed reason is only
            // available as text through Error.
            return RESULT.FAIL_DONT_KNOW;
        }


        /// <summary>
        /// TalviTo Logger
        /// </summary>
        public Logger Logger
        {
            get
            {
                return m_Logger;
            }
            set
            {
                m_Logger = value;
            }
        }

        /// <summary>
        /// SystemLibrary management object
        /// </summary>
        public SystemLibrary SystemLibrary
        {
            get
            {
                return m_SystemLibrary;
            }
            set
            {
                m_SystemLibrary = value;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Write message to Logger
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        /// <param name="methodName"></param>
        internal void LogMessage(MessageType type, string msg, string methodName)
        {
            // if Logger is null, then we 
            // don't do anything
            if (m_Logger == null)
                return;

            // provide try/catch around logging so 
            // we don't throw unexpected exceptions
            try
            {
                // Exceptions from the logger are swallowed so that a logging problem never changes
                // the result code a simulated hardware call returns; the null check above makes
                // the logger optional.
                m_Logger.LogMessage(type, msg, methodName);
            }
            catch (Exception)
            {   }
        }
        #endregion

        #region ISystemController Members

        public bool IsConnected()
        {
            // Only Connect and Disconnect change this flag, and no other member of this class
            // checks it, so simulated operations also work while disconnected.
            return m_IsConnected;
        }

        public IRESULT_CODE Connect()
        {
            // No settings file is read; connecting in simulation cannot fail.
            m_IsConnected = true;
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE Disconnect()
        {
            // Like Connect, this only clears the flag and returns OK.
            m_IsConnected = false;
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Called at startup
        /// </summary>
        public IRESULT_CODE SystemStart()
        {
            // The parameterless overload asks for the door to be left locked.
            return SystemStart(false);
        }

        /// <summary>
        /// Convert name into RESULT enum.
        /// </summary>
        /// <param name="eName"></param>
        /// <returns></returns>
        private RESULT ToRESULT(string eName)
        {
            // ignoreCase is false, so the name must match a RESULT member exactly; an unknown name
            // makes Enum.Parse throw ArgumentException rather than return a default.
            return (RESULT)Enum.Parse(typeof(RESULT), eName, false);
        }

        /// <summary>
        /// Called at startup
        /// </summary>
        /// <param name="bLeaveDoorUnlocked"></param>
        public IRESULT_CODE SystemStart(bool bLeaveDoorUnlocked)
        {
            // Only the requested door state is logged; nothing is read from the settings file and
            // the result is OK in every case.
            string state = bLeaveDoorUnlocked ? "unlocked" : "locked";
            LogMessage(MessageType.Info, "SystemStart called: door " + state, "SystemStart");
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Called at instrument shutdown
        /// </summary>
        public IRESULT_CODE SystemStop()
        {
            // These method-name strings are passed to the logger as the message source, so log
            // lines identify the simulated operation.
            string methodName = "OEMControllerSimulate.SystemStop";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            // ValidateSettings does not require a Shutdown element, so its absence is caught here;
            // a file without Shutdown makes SystemStop return FAIL.
            if (sim == null || sim.ShutdownInfo == null)
            {
                // This generic text replaces the more detailed reason GetSimulation may have
                // written into m_Error, so only this message reaches Error and the log.
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Wait the desired number of seconds
            for (int i = 0; i < sim.ShutdownInfo.Duration; i++)
            {
                // Blocks the calling thread for one second per unit of Duration: a duration of 5
                // waits about five seconds, while 0, a negative value or a missing duration
                // attribute (which deserializes as 0) skips the wait.
                Thread.Sleep(1000);
            }

            // Check simulated state
            if (sim.ShutdownInfo.Result)
                return IRESULT_CODE.OK;
            else
                return IRESULT_CODE.FAIL;
        }

        /// <summary>
        /// Verify that the instrument is ready to run
        /// User keeps message box open until instrument is ready.
        /// Then the instrument continues running
        /// </summary>
        public IRESULT_CODE SystemIsReady()
        {
            // Reports the instrument ready at once, without consulting the settings file.
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE SystemIsMotionPowerOn()
        {
            // Motion power is reported as on without reading any configuration.
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Returns true if the door is locked
        /// </summary>
        public ISTATE_CODE DoorIsLocked()
        {
            // m_Locked is assigned only in the constructor, where it is set to false, so this
            // reports NO.
            if (m_Locked)
                return ISTATE_CODE.YES;
            return ISTATE_CODE.NO;
        }

        public IRESULT_CODE LightEngineEnable(bool bOn)
        {
            // Light engine, logo LED and power switching calls are accepted and reported as
            // successful without any simulated state change.
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE EnableLogoLEDs(bool bOn)
        {
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE EnablePower(SystemLibrary.SYSTEM_DEVICE module, bool enable)
        {
            // The module and enable arguments are ignored; the call returns OK for every device.
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Returns clamp open success or failure
        /// </summary>
        public IRESULT_CODE OpenClamp()
        {
            // Only opening the clamp is simulated from the file: it waits for the clamp duration
            // and then succeeds or fails according to the resultOpen attribute.
            string methodName = "OEMControllerSimulate.OpenClamp";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            // ValidateSettings does not require a Clamp element, so a file without one makes
            // OpenClamp return FAIL here.
            if (sim == null || sim.ClampInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Wait the desired number of seconds
            for (int i = 0; i < sim.ClampInfo.Duration; i++)
            {
                // Uses the clamp's own duration attribute; one second per unit, as in SystemStop.
                Thread.Sleep(1000);
            }

            // Check simulated state
            if (sim.ClampInfo.ResultOpen)
                return IRESULT_CODE.OK;
            else
                return IRESULT_CODE.ClampOpenError;
        }

        /// <summary>
        /// Closing the clamp does not read the file, so the clamp's resultClose attribute has no
        /// effect on this call.
        /// </summary>
        public IRESULT_CODE CloseClamp()
        {
            return IRESULT_CODE.OK;
        }

        public IRESULT_CODE OpenDrawer()
        {
            // Opening the drawer waits for the drawer duration and then reports success from the
            // resultOpen attribute, or an error code chosen by the errorCode attribute.
            string methodName = "OEMControllerSimulate.OpenDrawer";
                                              
            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            // ReadSettings already rejects files without a Drawer element, so in practice this
            // guard mainly covers a null sim from a failed read.
            if (sim == null || sim.DrawerInfo == null )
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }
                                                      
            // Wait the desired number of seconds
            for (int i = 0; i < sim.DrawerInfo.Duration; i++)
            {
                // The same drawer duration is used for opening, for both close overloads and hence
                // for the close-with-barcode path.
                Thread.Sleep(1000);
            }

            // Check simulated state
            if( sim.DrawerInfo.ResultOpen )
                return IRESULT_CODE.OK;
            else
            {
                // The errorCode attribute lets the settings file choose which failure a refused
                // open reports, with DrawerOpenError as the fallback.
                IRESULT_CODE result = IRESULT_CODE.DrawerOpenError;
                // TryParse writes default(IRESULT_CODE), which is OK (0), into result when parsing
                // fails, so the fallback must be assigned again. Names and numbers both parse and
                // matching is case-sensitive: "JamSensorOnOpenError" or "-8" yields
                // JamSensorOnOpenError, while a null, empty or misspelled attribute yields
                // DrawerOpenError. A name such as OK is returned as it is.
                if (!Enum.TryParse<IRESULT_CODE>(sim.DrawerInfo.ErrorCode, out result))
                    result = IRESULT_CODE.DrawerOpenError;
                return result;
            }
        }

        /// <summary>
        /// Returns drawer close success or failure
        /// </summary>
        public IRESULT_CODE CloseDrawer()
        {
            // Mirrors OpenDrawer but reads resultClose; the single errorCode attribute is shared
            // by open and close failures, so one value in the file drives both.
            string methodName = "OEMControllerSimulate.CloseDrawer";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.DrawerInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Wait the desired number of seconds
            for (int i = 0; i < sim.DrawerInfo.Duration; i++)
            {
                Thread.Sleep(1000);
            }
            // Check simulated state
            if ( sim.DrawerInfo.ResultClose )
                return IRESULT_CODE.OK;
            else
            {
                IRESULT_CODE result = IRESULT_CODE.DrawerCloseError;
                // Same TryParse rule as in OpenDrawer: a failed parse leaves OK in result, so
                // DrawerCloseError is restored.
                if (!Enum.TryParse<IRESULT_CODE>(sim.DrawerInfo.ErrorCode, out result))
                    result = IRESULT_CODE.DrawerCloseError;
                return result;
            } 
        }

        /// <summary>
        /// Close drawer, optionally read the barcode
        /// </summary>
        /// <param name="bReadBarcode"></param>
        /// <param name="barcode"></param>
        public IRESULT_CODE CloseDrawer(bool bReadBarcode, ref string barcode)
        {
            // Closes the drawer as the plain overload does, then, if asked, fills barcode from the
            // shared top-level Barcode settings according to their mode. A drawer failure returns
            // before any barcode handling, leaving barcode as the caller passed it.
            string methodName = "OEMControllerSimulate.CloseDrawerReadBarcode";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Stays OK unless the drawer refuses to close or the barcode mode below selects Empty
            // or Timeout.
            IRESULT_CODE ret = IRESULT_CODE.OK;

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.DrawerInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Wait the desired number of seconds
            for (int i = 0; i < sim.DrawerInfo.Duration; i++)
            {
                // Only the drawer duration is waited here; the barcode element's own duration
                // attribute is not used on this path.
                Thread.Sleep(1000);
            }

            // Check simulated state
            if (!sim.DrawerInfo.ResultClose)
            {
                // Unlike the plain CloseDrawer overload, this path also records a failure message
                // in m_Error.
                m_Error = "Failed to close drawer.";
                ret = IRESULT_CODE.DrawerCloseError;
                // Same parse rule as the other drawer failures; an unparsable errorCode gives
                // DrawerCloseError.
                if (!Enum.TryParse<IRESULT_CODE>(sim.DrawerInfo.ErrorCode, out ret))
                    ret = IRESULT_CODE.DrawerCloseError;
                return ret;
            }

            // read barcode
            if (bReadBarcode)
            {
                // Reads the top-level Barcode element, which ValidateSettings requires, not any
                // per-bottle barcode settings.
                BarcodeReadMode mode = sim.BarcodeInfo.GetMode();
                if ( mode == BarcodeReadMode.InvalidProductCode )
                {
                    // return barcode string that will be considered
                    // invalid by hardware monitor
                    barcode = sim.BarcodeInfo.InvalidProductCode;
                }   
                else if ( mode == BarcodeReadMode.Empty )
                {
                    // An empty read returns the OEMController.NOREAD constant with BarcodeNotRead,
                    // a positive code that the IRESULT_CODE enum places among warnings rather than
                    // errors.
                    barcode = OEMController.NOREAD;
                    ret = IRESULT_CODE.BarcodeNotRead;
                } 
                else if ( mode == BarcodeReadMode.Timeout )
                {
                    // On timeout barcode is not assigned, so the caller's ref value is returned
                    // unchanged alongside BarcodeReadError.
                    ret = IRESULT_CODE.BarcodeReadError;
                }
                else if ( mode == BarcodeReadMode.Exists )
                {
                    // Exists and Expired return their configured strings with OK; telling these
                    // cases apart is left to whoever inspects the barcode.
                    barcode = sim.BarcodeInfo.Exists;
                }
                else if ( mode == BarcodeReadMode.Expired )
                {
                    barcode = sim.BarcodeInfo.Expired;
                }
                else
                {
                    // Reached for Valid and also for None, which GetMode returns when the mode
                    // attribute is missing or unparsable, so both give the configured valid
                    // barcode.
                    barcode = sim.BarcodeInfo.Valid;
                }
            }
            return ret;
        }

        /// <summary>
        /// Is drawer open?
        /// </summary>
        public ISTATE_CODE IsDrawerOpen()
        {
            // Reports the static isOpen attribute without any wait; it does not follow earlier
            // OpenDrawer or CloseDrawer calls, so the file alone decides the answer.
            string methodName = "OEMControllerSimulate.IsDrawerOpen";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.DrawerInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }
            // A Drawer element without isOpen deserializes as false, which gives NO.
            if ( sim.DrawerInfo.IsOpen )
                return ISTATE_CODE.YES;
            return ISTATE_CODE.NO;
            
        }

        /// <summary>
        /// Is clamp engaged?
        /// </summary> 
        public ISTATE_CODE IsClampEngaged()
        {
            // The clamp reports engaged in every case; the file is not read, so clamp settings do
            // not affect this answer.
            string methodName = "OEMControllerSimulate.IsClampEngaged";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Always engaged
            return ISTATE_CODE.YES;
        }

        public ISTATE_CODE IsDrawerLocked()
        {
            // Reports the drawer locked whenever the settings file loads with a Drawer element,
            // and FAIL when it does not; no drawer attribute is consulted.
            string methodName = "OEMControllerSimulate.IsDrawerLocked";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.DrawerInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }

            return ISTATE_CODE.YES;
        }

        /// <summary>
        /// Cancel bottle barcode reading process
        /// </summary>
        /// <returns></returns>
        public IRESULT_CODE CancelBottleBarcodeRead()
        {
            // Cancelling a bottle read only logs; there is no running read in the simulation to
            // stop.
            string methodName = "OEMControllerSimulate.CancelBottleBarcodeRead";
             

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Enable or disable barcode reader
        /// </summary>
        /// <param name="enable"></param>
        public IRESULT_CODE EnableBottleBarcodeReader(bool enable)
        {
            string methodName = "OEMControllerSimulate.EnableBottleBarcodeReader";


            // The enable flag is only logged; barcode reads below work whether or not the reader
            // was enabled.
            string infoMsg = string.Format("Enter Enable={0}", enable);
            LogMessage(MessageType.Info, infoMsg, methodName);

            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Bottle must be present
        /// </summary>
        /// <param name="type"></param>
        public IRESULT_CODE ReadBottleBarcode(BOTTLE_TYPE type, out string barcode)
        {
            // init output variable
            string methodName = "OEMControllerSimulate.ReadBottleBarcode";

            // Reads a bottle's barcode from that bottle's own Barcode element: it waits for that
            // element's duration and picks the returned string and code from its mode.
            string infoMsg = string.Format("BOTTLE_TYPE={0}", type);
            LogMessage(MessageType.Info, infoMsg, methodName);

            IRESULT_CODE ret = IRESULT_CODE.OK;
            // barcode is set to null before any early return, so every FAIL path hands back a null
            // barcode.
            barcode = null;

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            // Requires the top-level Barcode element as well as Bottles, although the read below
            // uses the chosen bottle's own Barcode element.
            if (sim == null || sim.BarcodeInfo == null || sim.BottlesInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Get a simulated state file
            Bottle bottle = null;
            // Only the immobilization, wash and elution bottles have barcodes here; WASTE and any
            // other type fall to the FAIL branch, unlike IsBottlePresent, which accepts WASTE.
            if (type == BOTTLE_TYPE.IMMOB)
                bottle = sim.BottlesInfo.ImmobilizationInfo;
            else if (type == BOTTLE_TYPE.WASH)
                bottle = sim.BottlesInfo.CleaningInfo;
            else if (type == BOTTLE_TYPE.ELUTION)
                bottle = sim.BottlesInfo.ElutionInfo;
            else
            {
                m_Error = string.Format("Invalid BOTTLE_TYPE.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return IRESULT_CODE.FAIL;
            }

            // Wait the desired number of seconds
            for (int i = 0; i < bottle.BarcodeInfo.Duration; i++)
            {
                // Waits one second per unit of this bottle's barcode duration; 0 or a missing
                // attribute means no wait.
                Thread.Sleep(1000);
            }

            // Each bottle has its own mode, so the three bottles can simulate different read
            // outcomes in the same run.
            BarcodeReadMode mode = bottle.BarcodeInfo.GetMode();
            if (mode == BarcodeReadMode.InvalidProductCode)
            {
                // An invalid product code is still a successful read; deciding that the string is
                // invalid is left to the caller.
                barcode = bottle.BarcodeInfo.InvalidProductCode;
                ret = IRESULT_CODE.OK;
            }
            else if (mode == BarcodeReadMode.Empty)
            {
                // Empty behaves as in CloseDrawer: the OEMController.NOREAD constant with the
                // BarcodeNotRead warning code.
                barcode = OEMController.NOREAD;
                ret = IRESULT_CODE.BarcodeNotRead;
            }
            else if (mode == BarcodeReadMode.Timeout)
            {
                // Unlike CloseDrawer, a timeout here sets barcode to an empty string rather than
                // leaving it untouched.
                barcode = string.Empty;
                ret = IRESULT_CODE.BarcodeReadError;
            }
            else if (mode == BarcodeReadMode.Exists)
            {
                barcode = bottle.BarcodeInfo.Exists;
                ret = IRESULT_CODE.OK;
            }
            else if (mode == BarcodeReadMode.Expired)
            {
                barcode = bottle.BarcodeInfo.Expired;
                ret = IRESULT_CODE.OK;
            }
            else
            {
                // Covers Valid and None alike, so a bottle with no usable mode returns its valid
                // barcode with OK.
                barcode = bottle.BarcodeInfo.Valid;
                ret = IRESULT_CODE.OK;
            }
            return ret;
        }

        /// <summary>
        /// Returns True if bottle is low
        /// </summary>
        /// <param name="type"></param>
        public ISTATE_CODE IsBottleLow(BOTTLE_TYPE type)
        {
            // Initialize result as false
            string methodName = "OEMControllerSimulate.IsBottleLow";

            // Answers from the bottle's triggerSensor attribute with no wait; a missing attribute
            // means false and therefore NO.
            string infoMsg = string.Format("Bottle={0}", type);
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.BottlesInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }
            // The initial NO is always overwritten once a bottle is chosen; early returns give
            // FAIL instead.
            ISTATE_CODE ret = ISTATE_CODE.NO;

            // Get a simulated state file
            Bottle bottle = null;
            // WASTE is rejected with FAIL here; the waste bottle's sensor is read by
            // IsWasteBottleFull instead.
            if (type == BOTTLE_TYPE.IMMOB)
                bottle = sim.BottlesInfo.ImmobilizationInfo;
            else if (type == BOTTLE_TYPE.WASH)
                bottle = sim.BottlesInfo.CleaningInfo;
            else if (type == BOTTLE_TYPE.ELUTION)
                bottle = sim.BottlesInfo.ElutionInfo;
            else
            {
                m_Error = string.Format("Invalid BOTTLE_TYPE.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }
                
            // Set simulated state
            if (bottle.TriggerSensor)
                ret = ISTATE_CODE.YES;
            else
                ret = ISTATE_CODE.NO;
            // Returns YES when triggerSensor is true and NO otherwise.
            return ret;
            
        }

        /// <summary>
        /// Returns true if waste bottle is full
        /// </summary>
        public ISTATE_CODE IsWasteBottleFull()
        {
            // Uses the same triggerSensor attribute as IsBottleLow, so for the Waste element that
            // flag means full rather than low.
            string methodName = "OEMControllerSimulate.IsWasteBottleFull";

            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.BottlesInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }
            ISTATE_CODE ret = ISTATE_CODE.NO;

            // Get a simulated state file
            Bottle bottle = null;
            // BottlesInfo is checked above, but the Waste child element is not.
            bottle = sim.BottlesInfo.WasteInfo;

            // Set simulated state 
            if (bottle.TriggerSensor)
                ret = ISTATE_CODE.YES;
            else
                ret = ISTATE_CODE.NO;
            return ret;
        }

        /// <summary>
        /// Returns True if the bottle is present
        /// </summary>
        /// <param name="type"></param>
        public ISTATE_CODE IsBottlePresent(BOTTLE_TYPE type)
        {
            // Initialize result as false
            string methodName = "OEMControllerSimulate.IsBottlePresent";

            // Reads triggerPresent instead of triggerSensor, and accepts all four bottle types,
            // including WASTE.
            string infoMsg = string.Format("Bottle={0}", type);
            LogMessage(MessageType.Info, infoMsg, methodName);

            // Read simulation config file
            SystemSimulate sim = GetSimulation(ref m_Error);
            if (sim == null || sim.BottlesInfo == null)
            {
                m_Error = string.Format("Invalid simulation configuration object.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }
            ISTATE_CODE ret = ISTATE_CODE.NO;

            // Get a simulated state file
            Bottle bottle = null;
            // Unknown types still return FAIL with an error message, matching the other bottle
            // queries.
            if (type == BOTTLE_TYPE.IMMOB)
                bottle = sim.BottlesInfo.ImmobilizationInfo;
            else if (type == BOTTLE_TYPE.WASH)
                bottle = sim.BottlesInfo.CleaningInfo;
            else if (type == BOTTLE_TYPE.ELUTION)
                bottle = sim.BottlesInfo.ElutionInfo;
            else if (type == BOTTLE_TYPE.WASTE)
                bottle = sim.BottlesInfo.WasteInfo;
            else
            {
                m_Error = string.Format("Invalid BOTTLE_TYPE.");
                LogMessage(MessageType.Error, m_Error, methodName);
                return ISTATE_CODE.FAIL;
            }

            // Set simulated state
            if (bottle.TriggerPresent)
                ret = ISTATE_CODE.YES;
            else
                ret = ISTATE_CODE.NO;
            return ret;
        }

        public IRESULT_CODE GetFirmwareVersion(out string version)
        {
            string methodName = "OEMControllerSimulate.GetFirmwareVersion";
            string infoMsg = string.Format("Enter");
            LogMessage(MessageType.Info, infoMsg, methodName);

            // A fixed version string is reported without reading the settings file.
            version = "1.0.0";
            return IRESULT_CODE.OK;
        }


        #endregion
   }


    #region Simulate hardware support
     
    /// <summary>
    /// Mode for barcode lookup
    /// </summary>
    public enum BarcodeReadMode
    {
        /// <summary>
        /// Default value 0, produced by GetMode when the mode attribute is absent or does not
        /// parse. Member order matters for numeric text: "3" parses as Valid and "6" as Timeout.
        /// </summary>
        None,
        InvalidProductCode,
        Empty,
        Valid,
        Expired,
        Exists,
        Timeout
    };

    /// <summary>
    /// XML shape of one bottle: two sensor flags as attributes and an optional Barcode child
    /// element.
    /// </summary>
    public class Bottle
    {
        #region fields
        // trigger bottle full sensor
        private bool m_TriggerSensor;
        // trigger bottle present sensor
        private bool m_TriggerPresent;
        // info about barcode
        private SimulateBarcode m_BarcodeInfo;
        #endregion

        #region constructor(s)
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; after deserialization, flags
        /// missing from the element stay false and BarcodeInfo stays null when there is no Barcode
        /// child.
        /// </summary>
        public Bottle()
        {

        }
        #endregion

        #region XML elements and attributes
        /// <summary>
        /// should bottle (low) sensor be triggered?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "triggerSensor", DataType = "boolean")]
        public bool TriggerSensor
        {
            get 
            {
                return m_TriggerSensor; 
            }
            set 
            {
                m_TriggerSensor = value; 
            }
        }

        /// <summary>
        /// should bottle sensor be triggered?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "triggerPresent", DataType = "boolean")]
        public bool TriggerPresent
        {
            get
            {
                return m_TriggerPresent;
            }
            set
            {
                m_TriggerPresent = value;
            }
        }

        /// <summary>
        /// Bottle barcode behaviors
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Barcode", IsNullable = false)]
        public SimulateBarcode BarcodeInfo
        {
            get
            {
                return m_BarcodeInfo;
            }
            set
            {
                m_BarcodeInfo = value;
            }
        }
        #endregion

    }


    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateBottles
    {
        #region fields
        // waste bottle info
        private Bottle m_WasteInfo;

        // cleaning (wash) info
        private Bottle m_CleaningInfo;

        // elution bottle info
        private Bottle m_ElutionInfo;

        // immobilization bottle info
        private Bottle m_ImmobilizationInfo;
        #endregion

        #region constructor(s)
        /// <summary>
        /// All four bottles stay null unless their elements appear in the file or Initialize is
        /// called.
        /// </summary>
        public SimulateBottles()
        {

        }
        #endregion

        #region methods


        /// <summary>
        /// Create new objects
        /// </summary>
        public void Initialize()
        {
            // Replaces every bottle with a fresh default Bottle: both flags false and BarcodeInfo
            // null.
            m_WasteInfo = new Bottle();
            m_CleaningInfo = new Bottle();
            m_ElutionInfo = new Bottle();
            m_ImmobilizationInfo = new Bottle();
        }

        #endregion


        #region XML elements

        /// <summary>
        /// IsNullable = false means a null bottle is left out when serializing; a missing element
        /// leaves the property null when reading.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Waste", IsNullable = false)]
        public Bottle WasteInfo
        {
            get
            {
                return m_WasteInfo;
            }
            set
            {
                m_WasteInfo = value;
            }
        }
        /// <summary>
        /// The Cleaning element supplies the bottle used for BOTTLE_TYPE.WASH.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Cleaning", IsNullable = false)]
        public Bottle CleaningInfo
        {
            get
            {
                return m_CleaningInfo;
            }
            set
            {
                m_CleaningInfo = value;
            }
        }

        [System.Xml.Serialization.XmlElement(ElementName = "Elution", IsNullable = false)]
        public Bottle ElutionInfo
        {
            get
            {             
                return m_ElutionInfo;
            }
            set
            {             
                m_ElutionInfo = value;
            }
        }

        /// <summary>
        /// The Immobilization element supplies the bottle used for BOTTLE_TYPE.IMMOB.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Immobilization", IsNullable = false)]
        public Bottle ImmobilizationInfo
        {
            get
            {
                return m_ImmobilizationInfo;
            }
            set
            {
                m_ImmobilizationInfo = value;
            }
        }
        #endregion
       

    }

    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateDrawer
    {

        #region fields
        // should drawer open?
        private bool m_IsOpen;
        // simulated result of drawer open
        private bool m_ResultOpen;
        // simulated result of drawer close
        private bool m_ResultClose;

        /// <summary>
        /// Text parsed as an IRESULT_CODE name or number when a drawer open or close is set to
        /// fail; null or unparsable text falls back to the operation's own drawer error.
        /// </summary>
        private string m_ErrorCode;
        // operation duration
        private int m_Duration;
        
        #endregion

        #region constructor(s)
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; missing attributes leave false, 0
        /// and null defaults.
        /// </summary>
        public SimulateDrawer()
        {

        }
        #endregion

        #region XML attributes
        /// <summary>
        /// should the drawer be open?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "isOpen", DataType = "boolean")]
        public bool IsOpen
        {
            get
            { 
                return m_IsOpen; 
            }
            set 
            {               
                m_IsOpen = value; 
            }
        }

        /// <summary>
        /// should drawer open command succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "resultOpen", DataType = "boolean")]
        public bool ResultOpen
        {
            get
            {
                return m_ResultOpen;
            }
            set
            {
                m_ResultOpen = value;
            }
        }

        /// <summary>
        /// should drawer close command succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "resultClose", DataType = "boolean")]
        public bool ResultClose
        {
            get
            {
                return m_ResultClose;
            }
            set
            {
                m_ResultClose = value;
            }
        }

        /// <summary>
        /// How long should the operation take?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "duration", DataType = "int")]
        public int Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }

        /// <summary>
        /// ErrorCode resulting from operation
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "errorCode", DataType = "string")]
        public string ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }
        #endregion

    }

    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateClamp
    {

        #region fields
        // should clamp engage?
        private bool m_IsOpen;
        // simulated result of clamp engage
        private bool m_ResultOpen;
        // simulated result of clamp disengage
        private bool m_ResultClose;
        // operation duration
        private int m_Duration;
        #endregion

        #region constructor(s)
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; the controller reads only
        /// resultOpen and duration from this element.
        /// </summary>
        public SimulateClamp()
        {

        }
        #endregion

        #region XML attributes
        /// <summary>
        /// should the clamp be open?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "isOpen", DataType = "boolean")]
        public bool IsOpen
        {
            get
            {
                return m_IsOpen;
            }
            set
            {
                m_IsOpen = value;
            }
        }

        /// <summary>
        /// should clamp engage command succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "resultOpen", DataType = "boolean")]
        public bool ResultOpen
        {
            get
            {
                return m_ResultOpen;
            }
            set
            {
                m_ResultOpen = value;
            }
        }
 
        /// <summary>
        /// should clamp disengage command succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "resultClose", DataType = "boolean")]
        public bool ResultClose
        {
            get
            {
                return m_ResultClose;
            }
            set
            {
                m_ResultClose = value;
            }
        }

        /// <summary>
        /// How long should the operation take?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "duration", DataType = "int")]
        public int Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateBarcode
    {

        #region fields
        // number of read attempts
        private int m_Attempts;
        // Simulated result of barcode read
        private string m_Mode;      
        // invalid product code barcode
        private string m_InvalidProductCode;
        // valid bottle barcode
        private string m_Valid;
        // empty bottle barcode
        private string m_Empty;
        // already existing bottle barcode
        private string m_Exists;
        // expired bottle barcode
        private string m_Expired;
        // operation duration
        private int m_Duration;
        /// <summary>
        /// Written only by GetMode when parsing throws; it is not serialized because the property
        /// has no setter.
        /// </summary>
        private string m_Error;
        #endregion
        #region constructor(s)
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; all strings start null and numbers
        /// 0.
        /// </summary>
        public SimulateBarcode()
        {

        }
        #endregion

        #region properties
        /// <summary>
        /// last error
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        #endregion

        #region XML attributes
        /// <summary>
        /// number of read attempts
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "attempts", DataType = "int")]
        public int Attempts
        {
            get
            {
                return m_Attempts; 
            }
            set
            {
                m_Attempts = value;
            }
        }

        /// <summary>
        /// Raw mode text; GetMode turns it into a BarcodeReadMode, so misspellings silently become
        /// None.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "mode", DataType = "string")]
        public string Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }

        /// <summary>
        /// Returned as the barcode when the mode is InvalidProductCode.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "invalidProductCode", DataType = "string")]
        public string InvalidProductCode
        {
            get
            {
                return m_InvalidProductCode;
            }
            set
            {
                m_InvalidProductCode = value;
            }
        }

        /// <summary>
        /// Returned for Valid mode and also for None.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "valid", DataType = "string")]
        public string Valid
        {
            get
            {
                return m_Valid;
            }
            set
            {
                m_Valid = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "empty", DataType = "string")]
        public string Empty
        {
            get
            {
                return m_Empty;
            }
            set
            {
                m_Empty = value;
            }
        }

        /// <summary>
        /// barcode of an already existing bottle
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "exists", DataType = "string")]
        public string Exists
        {
            get
            {
                return m_Exists;
            }
            set
            {
                m_Exists = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "expired", DataType = "string")]
        public string Expired
        {
            get
            {
                return m_Expired;
            }
            set
            {
                m_Expired = value;
            }
        }


        /// <summary>
        /// How long should the operation take?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "duration", DataType = "int")]
        public int Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }

        #endregion


        #region methods

        /// <summary>
        /// Converts the mode attribute into a BarcodeReadMode, never throwing: any failure yields
        /// None, which callers treat like Valid.
        /// </summary>
        public BarcodeReadMode GetMode()
        {
            // Init result
            bool parse = false;
            BarcodeReadMode mode = BarcodeReadMode.None;
            try
            {
                // This TryParse overload is case-sensitive and returns false for null, so "valid"
                // or a missing attribute gives None. Numeric text also parses, even values outside
                // the named members, which then match no named branch in the callers.
                parse = Enum.TryParse<BarcodeReadMode>(m_Mode, out mode);
                if (parse)
                    return mode;
                return BarcodeReadMode.None;
            }
            catch(Exception ex)
            {
                // Keeps the full exception text for the Error property instead of letting it
                // escape.
                m_Error = ex.ToString();
                return BarcodeReadMode.None;
            }
        }

        #endregion

    }

    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateStartup
    {

        #region fields
        /// <summary>
        /// Whether the startup simulation should run; nothing in the controller reads this flag.
        /// </summary>
        private bool m_IsEnabled;
        // startup result
        private bool m_Result;
        #endregion

        #region constructor(s)
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public SimulateStartup()
        {

        }
        #endregion

        #region XML attributes

        /// <summary>
        /// Should we run the startup simulation?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "isEnabled", DataType = "boolean")]
        public bool IsEnabled
        {
            get
            {
                return m_IsEnabled;
            }
            set
            {
                m_IsEnabled = value; 
            }
        }

        /// <summary>
        /// should startup succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "result", DataType = "boolean")]
        public bool Result
        {
            get
            {
                return m_Result; 
            }
            set
            {
                m_Result = value; 
            }
        }

        #endregion

    }
    /// <summary>
    /// XML managment class
    /// </summary>
    public class SimulateShutdown
    {
        #region fields
        // should the system shutdown simulate be enabled?
        private bool m_IsEnabled;
        // the shutdown success (or failure)
        private bool m_Result;
        // How long does it take?
        private int m_Duration;
        #endregion

        #region constructor(s)
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; a missing duration means SystemStop
        /// does not wait, and a missing result means it returns FAIL.
        /// </summary>
        public SimulateShutdown()
        {

        }
        #endregion

        #region XML attributes

        /// <summary>
        /// Should we run the shutdown simulation?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "isEnabled", DataType = "boolean")]
        public bool IsEnabled
        {
            get
            {
                return m_IsEnabled; 
            }
            set
            {
                m_IsEnabled = value; 
            }
        }

        /// <summary>
        /// should shutdown succeed?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "result", DataType = "boolean")]
        public bool Result
        {
            get
            {
                return m_Result; 
            }
            set
            {
                m_Result = value; 
            }
        }

        /// <summary>
        /// How long should the shutdown take?
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "duration", DataType = "int")]
        public int Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }
        #endregion

    }

    /// <summary>
    /// XML managment class
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Simulate", IsNullable = false)]
    public class SystemSimulate
    {
        #region fields
        // Keep instrument start up info simple
        private SimulateStartup m_StartupInfo;

        // Shutdown sequences should also be simple to
        // reproduce
        private SimulateShutdown m_ShutdownInfo;

        // Barcode read info shared across all bottles
        private SimulateBarcode m_BarcodeInfo;

        // Drawer info
        private SimulateDrawer m_DrawerInfo;

        // Clamp info
        private SimulateClamp m_ClampInfo;

        // Bottle simulation
        private SimulateBottles m_BottlesInfo;

        #endregion

        /// <summary>
        /// File location info
        /// </summary>
        public static string Gen3ConfigName = "SimulateOEM.xml";

        #region XML elements"
        /// <summary>
        /// XML element 
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Startup", IsNullable = false)]
        public SimulateStartup StartupInfo
        {
            get
            {
                return m_StartupInfo;
            }
            set
            {
                m_StartupInfo = value;
            }
        }

        /// <summary>
        /// Not required by ValidateSettings; SystemStop checks it for null itself.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Shutdown", IsNullable = false)]
        public SimulateShutdown ShutdownInfo
        {
            get
            {
                return m_ShutdownInfo;
            }
            set
            {
                m_ShutdownInfo = value;
            }
        }

        [System.Xml.Serialization.XmlElement(ElementName = "Barcode", IsNullable = false)]
        public SimulateBarcode BarcodeInfo
        {
            get
            {
                return m_BarcodeInfo;
            }
            set
            {
                m_BarcodeInfo = value;
            }

        }
        /// <summary>
        /// Not required by ValidateSettings; OpenClamp checks it for null itself.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Clamp", IsNullable = false)]
        public SimulateClamp ClampInfo
        {
            get
            {
                return m_ClampInfo;
            }
            set
            {
                m_ClampInfo = value;
            }
        }

        [System.Xml.Serialization.XmlElement(ElementName = "Drawer", IsNullable = false)]
        public SimulateDrawer DrawerInfo
        {
            get
            {
                return m_DrawerInfo;
            }
            set
            {
                m_DrawerInfo = value;
            }
        }

        [System.Xml.Serialization.XmlElement(ElementName = "Bottles", IsNullable = false)]
        public SimulateBottles BottlesInfo
        {
            get
            {
                return m_BottlesInfo;
            }
            set
            {
                m_BottlesInfo = value;
            }
        }
        #endregion

        #region static methods

        /// <summary>
        /// Write exception chain to a string
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static string GetInnerException(Exception ex)
        {
            // Returns the message of the deepest exception among at most three levels: when
            // XmlSerializer's InvalidOperationException wraps an XmlException, the XmlException
            // message, which names the bad line and position, is returned. A null exception gives
            // a fixed placeholder.
            string text = "No Exception";
            if (ex == null)
                return text;
            text = ex.Message;
            if (ex.InnerException == null)
                return text;
            text = ex.InnerException.Message;
            if (ex.InnerException.InnerException == null)
                return text;
            text = ex.InnerException.InnerException.Message;
            return text;
        }

        /// <summary>
        /// Open the file stream and call deserialize to create the settings objects
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns></returns>
        public static SystemSimulate Deserialize(string path, ref string err)
        {
            // Init result
            SystemSimulate settingsObj = null;

            try
            {
                // The file name comes from the static Gen3ConfigName field, so assigning that
                // field changes which file every later read uses.
                string fname = string.Format("{0}\\{1}", path, Gen3ConfigName);
                // Opens read-only and allows other readers, so the file can be read while another
                // process also has it open for reading.
                using (System.IO.FileStream file =
                        new System.IO.FileStream(fname, System.IO.FileMode.Open,
                                                 System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // A new serializer is built on each read, matching the read-every-call design
                    // of the controller.
                    System.Xml.Serialization.XmlSerializer settingsSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SystemSimulate));
                    settingsObj = (SystemSimulate)settingsSerializer.Deserialize(file);
                }
                // A file that parses but lacks elements still returns an object here; ReadSettings
                // decides whether it is usable.
                return settingsObj;
            }
            catch (Exception err1)
            {
                // get xml exceptions
                err = GetInnerException(err1);
                // Any failure, including a missing file or malformed XML, becomes null plus the
                // innermost message in err.
                return null;
            }
        }

        /// <summary>
        /// Read OEM board simulation settings (if any)
        /// </summary>
        /// <returns></returns>
        public static SystemSimulate ReadSettings(string path, ref string err)
        {
            // Init result
            string methodName = "ReadSettings";
            SystemSimulate simInfo = null;

            try
            {
                // make sure we can see the Gen3Simulation XML file
                if (string.IsNullOrEmpty(path))
                {
                    // An empty or null directory is rejected before any file access.
                    err = string.Format("{0}: Invalid executing assembly location path.", methodName);
                    return null;
                }

                // Read from the the Simulation.xml file (if any) 
                simInfo = Deserialize(path, ref err);
                // Deserialize has already written the reason into err, so it is passed up
                // untouched.
                if (simInfo == null)
                    return null;

                // Validate configuration object
                if (!ValidateSettings(simInfo, ref err))
                {
                    // ValidateSettings has written the reason into err.
                    return null;
                }
                return simInfo;
            }
            catch (Exception ex)
            {
                // Keeps only the message; Deserialize catches its own exceptions, so this mainly
                // guards ValidateSettings.
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Requires only the top-level Barcode and Drawer elements; Shutdown, Clamp and Bottles may
        /// be missing, and each controller method that uses them checks for null itself.
        /// </summary>
        private static bool ValidateSettings(SystemSimulate simInfo, ref string err)
        {
            if (simInfo == null)
            {
                err = "Invalid system configuration object.";
                return false;
            }
            if (simInfo.BarcodeInfo == null)
            {
                err = string.Format("Invalid simulate barcode object.");
                return false;
            }
            if (simInfo.DrawerInfo == null)
            {
                err = string.Format("Invalid simulate draw object.");
                return false;
            }

            // A true result guarantees non-null BarcodeInfo and DrawerInfo, which CloseDrawer's
            // barcode path relies on.
            return true;
        }

      

        #endregion
    }

    #endregion
}
