/*
 * Wraps the AnalyzerLibrary singleton behind pass/fail calls for the scanner's light engine,
 * optical power meter, dichroic motor, XYZ stage and camera. The constructor only fills m_Options,
 * and ApplyOptions binds m_Controller and hands it those options, so ApplyOptions must run before
 * any hardware call: StartCommand's IsConnected dereferences m_Controller. Most public calls
 * follow one pattern: StartCommand checks the connection and clears the last error, the library's
 * RESULT becomes an IRESULT, ISTATE, NaN or null, exceptions are folded into an error string by
 * SetException, and a finally block maps the last RESULT into m_ErrorHelper's recovery level.
 * AxisQueryLimits caches stage limits in m_StageLimits, and both MoveAbsolute overloads check
 * targets against that cache before moving.
 */
namespace TalviTo.DigitalAnalyzer.IC2
{
    using TalviTo.AnalyzerLib;
    using TalviTo.IO;
    using ConfigNDA = TalviTo.IO.ConfigNDA;
    using nCounterHW.Shared.Types;
    using System;
    using System.Diagnostics;
    using System.Threading;

    public class NanoScannerIC : NanoScanner
    {
        /// <summary>
        /// RESULT value that MoveAbsolute casts and passes to MapErrorToRecovery when a target
        /// fails the stage limit check, so a limit violation gets a recovery level even though the
        /// library never ran.
        /// </summary>
        private const int StageLimitErrorCode = -9980;

        /// <summary>
        /// Null until ApplyOptions assigns AnalyzerLibrary.Instance; every hardware member
        /// dereferences it.
        /// </summary>
        private AnalyzerLibrary m_Controller;
        /// <summary>
        /// Built in the constructor, adjusted by Apply(NanoScannerConfig), and handed to the
        /// library by ApplyOptions.
        /// </summary>
        private AnalyzerLibrary.LibraryOptions m_Options;
        /// <summary>
        /// Holds the error text, hardware description, code and recovery level that the IError
        /// properties expose; StartCommand resets it at the start of each command.
        /// </summary>
        private NanoErrorHelper m_ErrorHelper;
        /// <summary>
        /// Cache of X, Y and Z software limits, refreshed only by AxisQueryLimits (through
        /// UpdateMetaDataCache or GetStageLimits); moves are checked against whatever it last
        /// stored.
        /// </summary>
        private NanoStageLimits m_StageLimits;

        /// <summary>
        /// Only prepares options and helpers and touches no hardware; the data and log paths go
        /// straight into the library options. Every simulation flag set here starts false, and
        /// error dialogs are suppressed so that failures come back as codes rather than as dialogs.
        /// </summary>
        public NanoScannerIC(string sDataPath, string sLogPath)
            : base()
        {
            m_ErrorHelper = new NanoErrorHelper();
            m_StageLimits = new NanoStageLimits();

            m_Options = new AnalyzerLibrary.LibraryOptions();
            m_Options.clientName = "TalviTo";
            m_Options.dataDir = sDataPath;
            m_Options.logDir = sLogPath;
            m_Options.simulatingBarcodeReader = false;
            m_Options.simulatingCamera = false;
            m_Options.simulatingFilterWheel = false;
            m_Options.simulatingLightengine = false;
            m_Options.simulatingXYMotion = false;
            m_Options.simulatingZMotion = false;
            m_Options.suppressErrorDialogs = true;
        }

        #region NanoScanner.IError Members

        public string Error
        {
            get { return m_ErrorHelper.Error; }
        }

        public string ErrorDescHW
        {
            get { return m_ErrorHelper.ErrorDescHW; }
        }

        /// <summary>
        /// The helper keeps the code as a number; it is cast back to the library's RESULT enum
        /// here.
        /// </summary>
        public RESULT ErrorCode
        {
            get { return (RESULT)m_ErrorHelper.ErrorCode; }
        }

        public ErrorRecoveryLevel ErrorLevel
        {
            get { return m_ErrorHelper.ErrorLevel; }
        }

        #endregion

        #region NanoScanner.IConnect Members

        /// <summary>
        /// Throws if ApplyOptions has not yet set m_Controller.
        /// </summary>
        public bool IsConnected()
        {
            return m_Controller.IsConnected();
        }

        public bool IsCameraAlive()
        {
            return m_Controller.camera.IsStillAlive();
        }

        /// <summary>
        /// Template for most commands below: rc starts at _OK, so if the library call throws before
        /// rc is assigned, the finally block maps _OK; otherwise it maps the returned code.
        /// </summary>
        public IRESULT ResetCamera()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.ResetCamera();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to reset camera", ex);
            }
            finally
            {
                // The finally block runs on every exit after StartCommand succeeded, including
                // returns from inside try and handled exceptions, so the recovery level always
                // follows the last rc.
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        #endregion

        /// <summary>
        /// Only SimulationMode.Partial changes anything, copying each device's simulate flag from
        /// the config, dichroic included; any other mode leaves the flags as they already are.
        /// </summary>
        public void Apply(NanoScannerConfig config)
        {
            if (config.Settings.SimulateHW == ConfigNDA.SettingsKey.SimulationMode.Partial)
            {
                m_Options.simulatingBarcodeReader = config.Simulation.Partial.BarcodeReader;
                m_Options.simulatingCamera = config.Simulation.Partial.Camera;
                m_Options.simulatingDichroic = config.Simulation.Partial.Dichroic;
                m_Options.simulatingFilterWheel = config.Simulation.Partial.FilterWheel;
                m_Options.simulatingLightengine = config.Simulation.Partial.LightEngine;
                m_Options.simulatingXYMotion = config.Simulation.Partial.XY;
                m_Options.simulatingZMotion = config.Simulation.Partial.Z;
            }
        }

        /// <summary>
        /// Binds the shared library instance and gives it this object's options; it must come
        /// before any call that goes through StartCommand.
        /// </summary>
        public void ApplyOptions()
        {
            m_Controller = AnalyzerLibrary.Instance;
            m_Controller.libraryOptions = m_Options;
        }

        /// <summary>
        /// Gate for every command: when not connected it returns false without touching
        /// m_ErrorHelper, so the previous error stays readable; when connected it clears the error
        /// state before the command runs.
        /// </summary>
        private bool StartCommand()
        {
            if (IsConnected() == false)
                return false;
            m_ErrorHelper.InitError();
            return true;
        }

        /// <summary>
        /// Refreshing the metadata cache currently means re-reading the three axis limits into
        /// m_StageLimits.
        /// </summary>
        public IRESULT UpdateMetaDataCache()
        {
            return AxisQueryLimits();
        }

        /// <summary>
        /// Only RESULT._OK counts as success; every other code, warnings included, becomes FAIL.
        /// </summary>
        private IRESULT GetPassFail(RESULT rc)
        {
            return rc == RESULT._OK ? IRESULT.OK : IRESULT.FAIL;
        }

        /// <summary>
        /// Lets callers feed a RESULT from elsewhere into the same recovery mapping the commands
        /// use.
        /// </summary>
        public void ApplySystemErrorCode(RESULT result)
        {
            m_ErrorHelper.MapErrorToRecovery(result);
        }

        /// <summary>
        /// Returns null both when not connected and when reading the version throws, so null alone
        /// does not tell the two cases apart.
        /// </summary>
        public string GetVersion()
        {
            if (!StartCommand())
                return null;
            try
            {
                return m_Controller.version;
            }
            catch (Exception ex)
            {
                SetException("Failed to get embedded scanner software version", ex);
                return null;
            }
        }

        /// <summary>
        /// Sets only the message; the recovery level stays as StartCommand left it.
        /// </summary>
        private IRESULT SetError(string sMessage)
        {
            m_ErrorHelper.Error = sMessage;
            return IRESULT.FAIL;
        }

        /// <summary>
        /// Used where the fault is in the caller's arguments rather than the hardware, so the level
        /// is set directly instead of being mapped from a RESULT.
        /// </summary>
        private IRESULT SetError(string sMessage, ErrorRecoveryLevel recoveryLevel)
        {
            m_ErrorHelper.Error = sMessage;
            m_ErrorHelper.ErrorLevel = recoveryLevel;
            return IRESULT.FAIL;
        }

        /// <summary>
        /// Joins the task, the exception message and the stack trace with ". ", for example "Failed
        /// to focus. Timeout. at ...", and always returns FAIL so callers can return its result
        /// directly.
        /// </summary>
        private IRESULT SetException(string sFailedTask, Exception ex)
        {
            string error = string.Format("{0}. {1}. {2}",
                sFailedTask, ex.Message, ex.StackTrace);
            m_ErrorHelper.SetException(error);
            return IRESULT.FAIL;
        }

        /// <summary>
        /// Carries the camera's acquire, autofocus and camera parameter objects from
        /// GetConnectPersistance to Apply(ConnectPersistance).
        /// </summary>
        public class ConnectPersistance
        {
            public AcquireParams acqParams;
            public AutoFocusParams focParams;
            public CameraParams camParams;
        }

        /// <summary>
        /// Each parameter object is cloned, so the snapshot holds objects separate from the ones
        /// the camera keeps using; later replacement of the camera's parameters does not reach it.
        /// </summary>
        public ConnectPersistance GetConnectPersistance()
        {
            ConnectPersistance cp = new ConnectPersistance();
            cp.acqParams = (AcquireParams)m_Controller.camera.acquireParams.Clone();
            cp.focParams = (AutoFocusParams)m_Controller.camera.autoFocusParams.Clone();
            cp.camParams = (CameraParams)m_Controller.camera.cameraParams.Clone();
            return cp;
        }

        /// <summary>
        /// Assigns the stored objects directly, with no clone, no null check and no StartCommand,
        /// so the snapshot's objects become the camera's live parameters.
        /// </summary>
        public void Apply(ConnectPersistance persistance)
        {
            m_Controller.camera.acquireParams = persistance.acqParams;
            m_Controller.camera.autoFocusParams = persistance.focParams;
            m_Controller.camera.cameraParams = persistance.camParams;
        }

        public IRESULT SetPowerMeterAmbient()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                // On a non-OK code this returns FAIL without setting a message; the finally block
                // still maps rc to a recovery level.
                rc = m_Controller.OpticalPowerMeter_SetToAmbientMeasurement();
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;

                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to set power meter ambient state", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT GetPowerMeterCalDate(out string sCalDate)
        {
            // The out value is set to an empty string first, so callers get "" rather than an
            // unassigned value when not connected.
            sCalDate = "";
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.OpticalPowerMeter_ReadCalibrationDateConfigurationValue(out sCalDate);
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;

                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to get power meter calibration date", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT GetPowerMeterSerialNumber(out string sSerialNumber)
        {
            sSerialNumber = "";
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.OpticalPowerMeter_ReadSerialNumberConfigurationValue(out sSerialNumber);
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;

                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to get power meter serial number", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// The LED current reported by the library is read into a local and dropped; only the power
        /// value goes back to the caller.
        /// </summary>
        public IRESULT GetPowerMeterReading(TalviTo.AnalyzerLib.LightEngine.LED_COLOR ledColor, out int powerInNanowatts)
        {
            powerInNanowatts = 0;
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                int milliampsApplied;
                rc = m_Controller.OpticalPowerMeter_GetLedMeasurement(
                    ledColor, out milliampsApplied, out powerInNanowatts);
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;

                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to get power meter reading", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Three outcomes: OK when ready, NO when the library answers but the engine is not ready,
        /// and FAIL when the query fails or throws.
        /// </summary>
        public IRESULT LightEngineIsReady()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            bool bReady = false;
            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.Ready(out bReady);
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;

                return bReady ? IRESULT.OK : IRESULT.NO;
            }
            catch (Exception ex)
            {
                return SetException("Failed to check light engine ready state", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Reports one age as the plain mean of the blue, green and red LED ages: ages 100, 200 and
        /// 300 give 200.
        /// </summary>
        public double LightEngineGetAge()
        {
            double dAge = Double.NaN;
            if (!StartCommand())
                return dAge;

            try
            {
                // The device no longer calculates an overall age
                double ageBlue = m_Controller.lightEngine.Age(LightEngine.LED_COLOR.BLUE);
                double ageGreen = m_Controller.lightEngine.Age(LightEngine.LED_COLOR.GREEN);
                double ageRed = m_Controller.lightEngine.Age(LightEngine.LED_COLOR.RED);
                dAge = (ageBlue + ageGreen + ageRed) / 3.0;
                return dAge;
            }
            catch (NotImplementedException)
            {
                // NotImplementedException from the library gives 0 rather than NaN, and no error
                // is recorded; any other exception gives NaN and sets the error.
                return 0;
            }
            catch (Exception ex)
            {
                SetException("Failed to determine age of light engine", ex);
                return Double.NaN;
            }
        }

        /// <summary>
        /// Resets blue, green, then red; an exception at a later color leaves the earlier ones
        /// already reset. The library's return codes are not checked here, and no recovery level is
        /// mapped.
        /// </summary>
        public IRESULT LightEngineAgeReset()
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            try
            {
                m_Controller.lightEngine.AgeReset(LightEngine.LED_COLOR.BLUE);
                m_Controller.lightEngine.AgeReset(LightEngine.LED_COLOR.GREEN);
                m_Controller.lightEngine.AgeReset(LightEngine.LED_COLOR.RED);
                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to set light engine age", ex);
            }
        }

        public IRESULT LightEngineTurnOff()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.TurnOff();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to turn off light engine channels", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Runs intensity, filter color, LED on, a wait, then LED off, stopping at the first step
        /// that does not return _OK. TurnOff is reached only when TurnOn succeeded, and the final
        /// rc is the first failing code or TurnOff's result.
        /// </summary>
        public IRESULT LightEngineBleach(ChannelParams channel)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.SetIntensity(channel.ledColor, channel.ledIntensity);
                if (rc == RESULT._OK)
                {
                    rc = m_Controller.lightEngine.SetFilterColor(channel.emissionColor);
                    if (rc == RESULT._OK)
                    {
                        rc = m_Controller.lightEngine.TurnOn(channel.ledColor);
                        if (rc == RESULT._OK)
                        {
                            // Blocks the calling thread for the exposure time, cast to int with
                            // truncation, so 150.7 becomes 150 milliseconds.
                            Thread.Sleep((int)channel.exposureTime);
                            rc = m_Controller.lightEngine.TurnOff();
                        }
                    }
                }
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to bleach sample", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineTurnOnLed(LightEngine.LED_COLOR ledColor)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.TurnOn(ledColor);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(string.Format("Failed to turn on light engine led {0}.", ledColor), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// NaN marks both a failed read and a missing connection; the two per-LED overloads below
        /// follow the same rule except the out-parameter form, which reports through IRESULT and
        /// leaves zeros.
        /// </summary>
        public double LightEngineGetTemperature()
        {
            double dTemp = Double.NaN;
            if (!StartCommand())
                return dTemp;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.ReadTemperature(out dTemp);
                if (rc != RESULT._OK)
                    return Double.NaN;
                return dTemp;
            }
            catch (Exception ex)
            {
                SetException("Failed to read light engine temperature", ex);
                return Double.NaN;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public double LightEngineGetTemperature(LightEngine.LED_COLOR ledColor)
        {
            double dTemp = Double.NaN;
            if (!StartCommand())
                return dTemp;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.ReadTemperature(ledColor, out dTemp);
                if (rc != RESULT._OK)
                    return Double.NaN;
                return dTemp;
            }
            catch (Exception ex)
            {
                SetException(string.Format("Failed to read LED {0} temperature", ledColor), ex);
                return Double.NaN;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineGetTemperature(out double tempBlueC, out double tempGreenC, out double tempRedC)
        {
            // Zeroed up front so all three outs are assigned even on the early return when not
            // connected.
            tempBlueC = 0;
            tempGreenC = 0;
            tempRedC = 0;
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.GetLedTemperature(out tempBlueC, out tempGreenC, out tempRedC);
                if (rc != RESULT._OK)
                    return IRESULT.FAIL;
                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                SetException("Failed to read LED temperatures", ex);
                return IRESULT.FAIL;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineSetIntensityLed(LightEngine.LED_COLOR ledColor, byte ledIntensity)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.SetIntensity(ledColor, ledIntensity);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(
                    string.Format("Failed to set light engine intensity for led {0}", ledColor), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineGetExcitationFilterColor(out LightEngine.EXCITATION_FILTER_COLOR color)
        {
            // OPEN is the value callers see when not connected; on a library failure the out value
            // is whatever the library wrote.
            color = LightEngine.EXCITATION_FILTER_COLOR.OPEN;
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.GetExcitationFilterColor(out color);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to get light engine excitation filter color", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineGetEmissionFilterColor(out LightEngine.EMISSION_FILTER_COLOR color)
        {
            color = LightEngine.EMISSION_FILTER_COLOR.OPEN;
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.GetEmissionFilterColor(out color);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to get light engine emission filter color", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT LightEngineSetFilterColors(
            LightEngine.EXCITATION_FILTER_COLOR exColor,
            LightEngine.EMISSION_FILTER_COLOR emColor)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.lightEngine.SetFilterColors(exColor, emColor);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(
                    string.Format("Failed to set light engine filter colors EX={0}, EM={1}", exColor, emColor), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// The dichroic position is chosen by LED color and moved through the dichroic motor, not
        /// through the light engine.
        /// </summary>
        public IRESULT LightEngineSetDichroic(LightEngine.LED_COLOR ledColor)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.dichroicMotor.MoveTo(ledColor);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(
                    string.Format("Failed to set dichroic filter position for {0}", ledColor), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Returns null on a missing connection or any exception, including an unknown axis type
        /// whose null Axis is dereferenced here.
        /// </summary>
        private NanoMotorLimit AxisGetLimits(StageAxisType nAxisType)
        {
            if (!StartCommand())
                return null;
            try
            {
                double dMin, dMax;
                GetAxis(nAxisType).GetSWLimits(out dMin, out dMax);
                NanoMotorLimit limit = new NanoMotorLimit();
                limit.Lower = dMin;
                limit.Upper = dMax;
                return limit;
            }
            catch (Exception ex)
            {
                SetException(string.Format("Failed to get {0} axis stage limit", nAxisType), ex);
                return null;
            }
        }

        /// <summary>
        /// Always re-queries the hardware first, and returns the shared cached object rather than a
        /// copy, so later refreshes change what callers hold.
        /// </summary>
        public NanoStageLimits GetStageLimits()
        {
            IRESULT irc = AxisQueryLimits();
            if (irc != IRESULT.OK)
                return null;
            return m_StageLimits;
        }

        /// <summary>
        /// All three axes are queried even when an earlier one returned null; the combined check
        /// afterwards turns any null into FAIL. Each AxisGetLimits call runs StartCommand again, so
        /// the error state is reset between axes.
        /// </summary>
        private IRESULT AxisQueryLimits()
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            try
            {
                m_StageLimits.XLimit = AxisGetLimits(StageAxisType.X);
                m_StageLimits.YLimit = AxisGetLimits(StageAxisType.Y);
                m_StageLimits.ZLimit = AxisGetLimits(StageAxisType.Z);
                if (m_StageLimits.XLimit == null ||
                    m_StageLimits.YLimit == null ||
                    m_StageLimits.ZLimit == null)
                {
                    return IRESULT.FAIL;
                }
                return IRESULT.OK;
            }
            catch (Exception ex)
            {
                return SetException("Failed to stage limits", ex);
            }
        }

        public IRESULT EnableAxis(StageAxisType nAxisType)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = GetAxis(nAxisType).Enable();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(string.Format("Failed to enable {0} axis", nAxisType), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// For an unrecognised axis type this records an error and returns null; callers
        /// dereference the result, so that case ends in their catch block and becomes a
        /// SetException message.
        /// </summary>
        private Axis GetAxis(StageAxisType axisType)
        {
            if (axisType == StageAxisType.X)
                return m_Controller.xyzTable.xAxis;
            else if (axisType == StageAxisType.Y)
                return m_Controller.xyzTable.yAxis;
            else if (axisType == StageAxisType.Z)
                return m_Controller.xyzTable.zAxis;
            SetError("Invalid axis type specified.");
            return null;
        }

        public double GetAxisPosition(StageAxisType nAxisType)
        {
            double dPosition = Double.NaN;
            if (!StartCommand())
                return dPosition;
            RESULT rc = RESULT._OK;
            try
            {
                rc = GetAxis(nAxisType).Where(out dPosition);
                if (rc != RESULT._OK)
                    return Double.NaN;

                return dPosition;
            }
            catch (Exception ex)
            {
                SetException(string.Format("Failed to get {0} axis position", nAxisType), ex);
                return Double.NaN;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Reads X, Y then Z with WhereNow and returns null at the first axis whose code is not
        /// _OK, so a partial coordinate is never returned.
        /// </summary>
        public NanoCoordinate GetEncoderPosition()
        {
            if (!StartCommand())
                return null;

            RESULT rc = RESULT._OK;
            try
            {
                double x, y, z;
                rc = m_Controller.xyzTable.xAxis.WhereNow(out x);
                if (rc != RESULT._OK)
                    return null;

                rc = m_Controller.xyzTable.yAxis.WhereNow(out y);
                if (rc != RESULT._OK)
                    return null;

                rc = m_Controller.xyzTable.zAxis.WhereNow(out z);
                if (rc != RESULT._OK)
                    return null;

                NanoCoordinate position = new NanoCoordinate();
                position.X = x;
                position.Y = y;
                position.Z = z;

                return position;
            }
            catch (Exception ex)
            {
                SetException("Failed to query current stage position", ex);
                return null;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// The safe position comes from the table's cartridgeAccessLoc and is copied into a new
        /// NanoCoordinate.
        /// </summary>
        public NanoCoordinate GetSafePosition()
        {
            if (!StartCommand())
                return null;

            RESULT rc = RESULT._OK;
            try
            {
                Position position = m_Controller.xyzTable.cartridgeAccessLoc;
                return new NanoCoordinate(position.X, position.Y, position.Z);
            }
            catch (Exception ex)
            {
                SetException("Failed to query safe stage position", ex);
                return null;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public NanoCoordinate GetParkingPosition()
        {
            if (!StartCommand())
                return null;

            RESULT rc = RESULT._OK;
            try
            {
                Position position = m_Controller.xyzTable.GetParkingPosition();
                return new NanoCoordinate(position.X, position.Y, position.Z);
            }
            catch (Exception ex)
            {
                SetException("Failed to query parking pin position", ex);
                return null;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Same per-axis pattern as GetEncoderPosition, but each axis is read with Where instead of
        /// WhereNow.
        /// </summary>
        public NanoCoordinate GetStagePosition()
        {
            if (!StartCommand())
                return null;

            RESULT rc = RESULT._OK;
            try
            {
                double x, y, z;
                rc = m_Controller.xyzTable.xAxis.Where(out x);
                if (rc != RESULT._OK)
                    return null;

                rc = m_Controller.xyzTable.yAxis.Where(out y);
                if (rc != RESULT._OK)
                    return null;

                rc = m_Controller.xyzTable.zAxis.Where(out z);
                if (rc != RESULT._OK)
                    return null;

                NanoCoordinate position = new NanoCoordinate();
                position.X = x;
                position.Y = y;
                position.Z = z;

                return position;
            }
            catch (Exception ex)
            {
                SetException("Failed to query desired stage position", ex);
                return null;
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// The three helpers decide which axes a MoveAxisType touches: XY sets X and Y, XYZ sets
        /// all three, and a single-axis value sets just its own axis.
        /// </summary>
        private bool HasX(MoveAxisType axisType)
        {
            return ((axisType == MoveAxisType.X) || (axisType == MoveAxisType.XY) || (axisType == MoveAxisType.XYZ));
        }

        private bool HasY(MoveAxisType axisType)
        {
            return (axisType == MoveAxisType.Y) || (axisType == MoveAxisType.XY || axisType == MoveAxisType.XYZ);
        }

        private bool HasZ(MoveAxisType axisType)
        {
            return (axisType == MoveAxisType.Z) || (axisType == MoveAxisType.XYZ);
        }

        /// <summary>
        /// Three outcomes like LightEngineIsReady: YES or NO from the axis, FAIL when the query
        /// fails or throws.
        /// </summary>
        public ISTATE IsAxisEnabled(StageAxisType nAxisType)
        {
            if (!StartCommand())
                return ISTATE.FAIL;
            try
            {
                Axis axis = GetAxis(nAxisType);
                bool bIsEnabled = false;
                RESULT rc = axis.IsEnabled(out bIsEnabled);
                if (rc == RESULT._OK)
                {
                    return bIsEnabled ? ISTATE.YES : ISTATE.NO;
                }
                return ISTATE.FAIL;
            }
            catch (Exception ex)
            {
                SetException("Failed to query if axis is enabled", ex);
                return ISTATE.FAIL;
            }
        }

        /// <summary>
        /// Safe means every axis of the encoder position lies strictly within 50 of the cartridge
        /// access location, the unit being the one the constant's name gives. With safe X at 1000,
        /// actual X 1030 passes, while 1050 does not, because the comparison is strict. The nested
        /// GetEncoderPosition and GetSafePosition calls each run StartCommand and map their own rc.
        /// </summary>
        public ISTATE IsStageSafe()
        {
            if (!StartCommand())
                return ISTATE.FAIL;
            try
            {
                NanoCoordinate actual = GetEncoderPosition();
                if (actual == null)
                    return ISTATE.FAIL;
                NanoCoordinate safe = GetSafePosition();
                if (safe == null)
                    return ISTATE.FAIL;
                const double MaxDeltaFromSafeMicrons = 50;
                // Subtract changes actual in place, so from here on it holds the difference, not
                // the position.
                actual.Subtract(safe);
                if (Math.Abs(actual.X) < MaxDeltaFromSafeMicrons &&
                    Math.Abs(actual.Y) < MaxDeltaFromSafeMicrons &&
                    Math.Abs(actual.Z) < MaxDeltaFromSafeMicrons)
                {
                    return ISTATE.YES;
                }
                return ISTATE.NO;
            }
            catch (Exception ex)
            {
                SetException("Failed to query stage position safety", ex);
                return ISTATE.FAIL;
            }
        }

        /// <summary>
        /// Axes that nDirType leaves out are neither limit checked nor moved, so with XY the z
        /// argument is ignored.
        /// </summary>
        public IRESULT MoveAbsolute(MoveAxisType nDirType, double x, double y, double z)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            bool bX = HasX(nDirType);
            bool bY = HasY(nDirType);
            bool bZ = HasZ(nDirType);

            RESULT rc = RESULT._OK;
            IRESULT irc = IRESULT.OK;
            // Limits are checked in X, Y, Z order and the checks stop at the first failure, so the
            // error message names only that axis.
            if (bX && irc == IRESULT.OK)
                irc = m_StageLimits.CheckLimits(StageAxisType.X, x);
            if (bY && irc == IRESULT.OK)
                irc = m_StageLimits.CheckLimits(StageAxisType.Y, y);
            if (bZ && irc == IRESULT.OK)
                irc = m_StageLimits.CheckLimits(StageAxisType.Z, z);

            // A limit failure returns before any axis starts moving. StageLimitErrorCode sets the
            // recovery level, and the limits object's message replaces the generic one.
            if (irc != IRESULT.OK)
            {
                // Update m_ErrorHelper.ErrorLevel.
                rc = (RESULT)StageLimitErrorCode;
                m_ErrorHelper.MapErrorToRecovery(rc);
                m_ErrorHelper.Error = m_StageLimits.Error;
                return irc;
            }

            try
            {
                // Merely move to specified positions
                if (bX && rc == RESULT._OK)
                    rc = m_Controller.xyzTable.xAxis.StartMoveTo(x);
                if (bY && rc == RESULT._OK)
                    rc = m_Controller.xyzTable.yAxis.StartMoveTo(y);
                if (bZ && rc == RESULT._OK)
                    rc = m_Controller.xyzTable.zAxis.StartMoveTo(z);
                if (rc == RESULT._OK)
                {
                    // Wait for move to complete
                    if (bX && rc == RESULT._OK)
                        rc = m_Controller.xyzTable.xAxis.Mwait();
                    if (bY && rc == RESULT._OK)
                        rc = m_Controller.xyzTable.yAxis.Mwait();
                    if (bZ && rc == RESULT._OK)
                        rc = m_Controller.xyzTable.zAxis.Mwait();
                }
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to move axis", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Single-axis form: checks only this axis against the cached limits and uses the blocking
        /// MoveTo instead of a start-then-wait pair. On a limit failure only the message is set and
        /// the limit result is returned.
        /// </summary>
        public IRESULT MoveAbsolute(StageAxisType axisType, double axisPosition)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;

            IRESULT irc = m_StageLimits.CheckLimits(axisType, axisPosition);
            if (irc != IRESULT.OK)
            {
                m_ErrorHelper.Error = m_StageLimits.Error;
                return irc;
            }

            try
            {
                rc = GetAxis(axisType).MoveTo(axisPosition);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException(string.Format("Failed to move {0} axis", axisType), ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Goes through the table's MoveToSafePosition, the same library call that
        /// MoveToSafePosition below makes.
        /// </summary>
        public IRESULT MoveHome()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.xyzTable.MoveToSafePosition();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to home stage", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT MoveToSafePosition()
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            RESULT rc = RESULT._OK;
            try
            {
                rc = m_Controller.xyzTable.MoveToSafePosition();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to move stage to safe position", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Waits on one axis, for example after a move that was started elsewhere.
        /// </summary>
        public IRESULT MWait(StageAxisType axisType)
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                rc = GetAxis(axisType).Mwait();
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed while waiting on axis movement", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        public IRESULT CartridgeIsDetected()
        {
            if (!StartCommand())
                return IRESULT.FAIL;

            RESULT rc = RESULT._OK;
            try
            {
                throw new Exception("Cartridge detection is not implemented.");
            }
            catch (Exception ex)
            {
                return SetException("Failed cartridge detection sensor", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Only a null check is done; the object is stored as given, so later changes by the caller
        /// reach the camera too.
        /// </summary>
        public IRESULT SetupCamera(CameraParams input)
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            if (input == null)
                return SetError("Invalid input object.");
            m_Controller.camera.cameraParams = input;
            return IRESULT.OK;
        }

        /// <summary>
        /// Every channel is checked before anything is assigned, so one bad channel leaves the
        /// camera's previous acquire parameters in place. The exposure test rejects zero and any
        /// negative time.
        /// </summary>
        public IRESULT SetupAcquire(AcquireParams input)
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            if (input == null)
                return SetError("Invalid acquire object.");
            foreach (ChannelParams channel in input.channelParams)
            {
                if (channel == null)
                    return SetError("Invalid channel object.");
                if (channel.exposureTime < Single.Epsilon)
                    return SetError("Exposure time must be greater than zero.");
            }
            m_Controller.camera.acquireParams = input;
            return IRESULT.OK;
        }

        /// <summary>
        /// Same exposure rule as SetupAcquire, applied to the single autofocus exposure.
        /// </summary>
        public IRESULT SetupFocus(AutoFocusParams input)
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            if (input == null)
                return SetError("Invalid input object.");
            if (input.exposureTime < Single.Epsilon)
                return SetError("Exposure time must be greater than zero.");
            m_Controller.camera.autoFocusParams = input;
            return IRESULT.OK;
        }

        /// <summary>
        /// A null results object is reported as a software-level error and never reaches the
        /// library; otherwise the library fills results at the given x, y, z position.
        /// </summary>
        public IRESULT Acquire(double x, double y, double z, AcquireResults results)
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            if (results == null)
                return SetError("Invalid results object.", ErrorRecoveryLevel.SW);

            RESULT rc = RESULT._OK;

            try
            {
                rc = m_Controller.Acquire(x, y, z, results);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to acquire", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }

        /// <summary>
        /// Asks the library to autofocus between zMin and zMax and fill results; a null results
        /// object fails first, with a software recovery level.
        /// </summary>
        public IRESULT Focus(double zMin, double zMax, AutoFocusResults results)
        {
            if (!StartCommand())
                return IRESULT.FAIL;
            if (results == null)
                return SetError("Invalid results object.", ErrorRecoveryLevel.SW);
            
            RESULT rc = RESULT._OK;

            try
            {
                rc = m_Controller.AutoFocus(zMin, zMax, results);
                return GetPassFail(rc);
            }
            catch (Exception ex)
            {
                return SetException("Failed to focus", ex);
            }
            finally
            {
                m_ErrorHelper.MapErrorToRecovery(rc);
            }
        }
    }
}
