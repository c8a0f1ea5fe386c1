using System;
using System.Diagnostics;
using FTD2XX_NET;
using log4net;
using nCounterHW.Shared.Types;
using TalviTo.Utility.MotionControl;
using SystemInterfaceBoardDriver;
using FT_STATUS = FTD2XX_NET.FTDI.FT_STATUS;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// A Z-drive stage for moving to carousel positions.
    /// </summary>
    internal class NPointStage : IStage, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NPointStage));

        // Limit constants
        private const double NmPerUm = 1000.0;
        private const int SensorRange = 1048574;
        private const int SensorMin = -524287;
        private const int SensorMax = 524287;
        private const int MicronRangeType = 0;

        // Address constants
        private const int BaseAddress = 0x11831000;
        private const int LoopCountAddress = 0x11830414;
        private const int RangeOffset = 0x78;
        private const int RangeTypeOffset = 0x44;
        private const int DigitalPositionCommandOffset = 0x218;
        private const int DigitalSensorReadingOffset = 0x334;

        // Message constants
        private const byte WriteCommand = 0xA2;
        private const byte ReadCommand = 0xA0;
        private const byte CommandTerminator = 0x55;
        private const int WriteCommandLength = 10;
        private const int ReadCommandLength = 6;
        private const int ReadResponseLength = WriteCommandLength;
        private const int DeviceIntegerLength = 4;

        // Program constants
        private const int RxBufferSize = 1024;
        private const int RxPayloadIndex = 5;
        private const int DelayNPointReadyWaitMs = 1000;

        /// <summary>
        /// Used to indicate whether low-level serial port communication should be logged. If
        /// logging is enabled, a motion profile can usually be seen to evolve using these logs.
        /// </summary>
        private bool _LogLowLevelIO = false;
        
        /// <summary>
        /// Gets or sets the configuration of this instance.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// Represents an FTDI chip instance.
        /// </summary>
        private FTDI _ftdiDevice;

        /// <summary>
        /// The device reading value when a z move is complete.
        /// </summary>
        private int _moveTargetPosition;

        /// <summary>
        /// The range actually in use by the N-Point controller. Should always be microns. 
        /// </summary>
        private int _unitRange;

        /// <summary>
        /// A tolerance in counts of the device, used to determine whether a move has completed.
        /// </summary>
        private int _toleranceCounts;

        /// <summary>
        /// The number of microns per count.
        /// </summary>
        private double _unitsPerCount;

        /// <summary>
        /// The number of counts per micron.
        /// </summary>
        private double _countsPerUnit;

        /// <summary>
        /// Whether we're enabled.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Whether we've been homed.
        /// </summary>
        private bool _homed;

        /// <summary>
        /// A reference to the NPoint SystemInterface.
        /// </summary>
        private static ISystemInterface SystemInterface;

        /// <summary>
        /// True if the N-Point controller has been powered.
        /// </summary>
        private static bool _powered;

        /// <summary>
        /// Initializes a new instance of <see cref="NPointStage"/>.
        /// </summary>
        /// <param name="settings"><inheritdoc cref="NPointStage"/></param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="settings"/> is null.</exception>
        public NPointStage(Settings settings)
        {
            // Everything else reads _settings without null checks, so null is rejected here.
            if (settings == null)
            {
                throw new ArgumentException("Z: settings");
            }

            _settings = settings;
            ShortName = "Z";
        }

        /// <summary>
        /// Gets or sets the short name. This is used when preparing pathnames, for example.
        /// </summary>
        public string ShortName
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets or sets whether to auto-enable this stage when it is needed.
        /// </summary>
        public bool AutoEnable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether to flip the axis, relative to the rest of the motion system.
        /// </summary>
        public bool FlipAxis
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the hardware limits on where the stage can move.
        /// </summary>
        /// <param name="negLimit">Returns the low limit in microns.</param>
        /// <param name="posLimit">Returns the high limit in microns.</param>
        public void GetSWLimits(out double negLimit, out double posLimit)
        {
            // SensorMax - SensorMin equals SensorRange (524287 - -524287 = 1048574), so the limits
            // are ±half the device range. For example, a 100 µm range gives [-50, 50]. Before
            // Start the factor is zero, so both limits come back as 0.
            negLimit = CountsToUnits(SensorMin);
            posLimit = CountsToUnits(SensorMax);

            Logger.Info("Z: Range = [" + negLimit.ToString("0") + "," + posLimit.ToString("0") + "]");
        }

        /// <summary>
        /// Enables the stage.
        /// </summary>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT Enable()
        {
            // We are always enabled
            Logger.Info("Z: Enable called.");
            // The stage does not use this call. Only Start sets the enabled state that IsEnabled
            // reports.
            return RESULT.PASS;
        }

        /// <summary>
        /// Returns a value indicating the current enabled state of the stage.
        /// </summary>
        /// <param name="enabled">Receives the enabled state. True = enabled; False = not ready.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT IsEnabled(out bool enabled)
        {
            enabled = _enabled;
            Logger.Info("Z: IsEnabled = " + enabled);
            return RESULT.PASS;
        }

        /// <summary>
        /// Starts the move operation and returns immediately.
        /// </summary>
        /// <param name="pos">The target position, in microns.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT StartMoveTo(double pos)
        {
            try
            {
                // Convert.ToInt32 throws OverflowException for NaN or for values beyond the int
                // range. That lands in the catch below as MOTION_INTERFACE_ERROR, before any
                // command is sent. If Start has not set the factors, every position converts to 0
                // counts.
                int devicePosition = UnitsToCounts(pos);

                LogDebug("Z: Converted move position from " + pos.ToString("0.00") + " um to digital position 0x" + (devicePosition).ToString("X"));

                // Clamp
                if (devicePosition > SensorMax)
                {
                    Logger.Debug("Z: Z position clamped to + limit.");
                    devicePosition = SensorMax;
                }
                else if (devicePosition < SensorMin)
                {
                    Logger.Debug("Z: Z position clamped to - limit.");
                    devicePosition = SensorMin;
                }

                // Save the current target position for polling during MWait()
                _moveTargetPosition = devicePosition;

                LogDebug("Z: Move position after clamp = 0x" + (devicePosition).ToString("X"));

                // Send the command
                WriteDeviceInteger(BaseAddress + DigitalPositionCommandOffset, devicePosition);

                Logger.Info("Z: Started Move To " + pos.ToString("0.00") + " um");
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Z: Failure during StartMoveTo(): {0}.", e.Message);
                return RESULT.MOTION_INTERFACE_ERROR;
            }

            return RESULT.PASS;
        }

        /// <summary>
        /// Moves to the target position and waits until it gets there.
        /// </summary>
        /// <param name="pos">The target position, in microns.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT MoveTo(double pos)
        {
            RESULT result = StartMoveTo(pos);
            if (result != RESULT.PASS)
            {
                return result;
            }

            return Mwait();
        }

        /// <summary>
        /// Returns after the current move is complete.
        /// </summary>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT Mwait()
        {
            int maxRetries = _settings.MoveMaxRetries;
            int moveRetryTimeoutMs = _settings.MoveRetryTimeoutMs;

            // Poll for a while
            try
            {
                for (int i = 0; i < maxRetries; i++)
                {
                    // Depending on the response time of the controller, we'll loop just to express when the final move really did complete.
                    for (int j = 0; j < 5; j++)
                    {
                        int deviceReadPosition = ReadDeviceInteger(BaseAddress + DigitalSensorReadingOffset);
                        double devicePosition = CountsToUnits(deviceReadPosition);
                        LogDebug(string.Format("Z: MWait now at {0:0.00} um", devicePosition));
                        // Both tolerance bounds are inclusive. The target is the clamped count
                        // stored by StartMoveTo, not the requested microns.
                        if (deviceReadPosition >= _moveTargetPosition - _toleranceCounts &&
                            deviceReadPosition <= _moveTargetPosition + _toleranceCounts)
                        {
                            LogDebug("Z: Wait complete. Retries = " + i);
                            return RESULT.PASS;
                        }

                        // Abort condition if we approach the control loop limit but never get where we're going.
                        // Big throttle moves can experience real `lag` through the NPoint system.
                        if (System.Math.Abs(deviceReadPosition - _moveTargetPosition) > 2 * _toleranceCounts)
                        {
                            break;
                        }
                    }

                    // The total wait is roughly MoveMaxRetries × MoveRetryTimeoutMs plus the read
                    // time. A limit of zero or less fails at once with MOTION_NO_RESPONSE.
                    System.Threading.Thread.Sleep(moveRetryTimeoutMs);
                }
            }
            catch (Exception e)
            {
                // Any read failure leaves the loop and is reported as the same timeout result
                // below.
                Logger.ErrorFormat("Z: Failure during Mwait(): {0}.", e.Message);
            }

            Logger.Error("Z: Failure during Mwait(): Move Timeout.");
            return RESULT.MOTION_NO_RESPONSE;
        }

        /// <summary>
        /// Gets the last-commanded position of the stage.
        /// </summary>
        /// <param name="pos">The last-commanded position.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT Where(out double pos)
        {
            try
            {
                // This reads the command register, so it returns the last target sent, clamped,
                // not the sensor reading.
                int devicePosition = ReadDeviceInteger(BaseAddress + DigitalPositionCommandOffset);
                pos = CountsToUnits(devicePosition);

                Logger.Info("Z: Read digital position 0x" + devicePosition.ToString("X") + " - Where Last Commanded = " + pos.ToString("0.00"));
            }
            catch (Exception e)
            {
                // On failure pos is 0, which is also a valid position. Callers must check the
                // result.
                pos = 0;

                Logger.ErrorFormat("Z: Failure during Where(): {0}.", e.Message);
                return RESULT.FINAL_POS_CHECK_FAIL;
            }

            return RESULT.PASS;
        }

        /// <summary>
        /// Gets the position currently read from the stage sensor.
        /// </summary>
        /// <param name="pos">Returns the current position.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT WhereNow(out double pos)
        {
            try
            {
                // This reads the sensor register, the same one Mwait polls.
                int devicePosition = ReadDeviceInteger(BaseAddress + DigitalSensorReadingOffset);
                pos = CountsToUnits(devicePosition);

                Logger.Info("Z: Read digital position 0x" + devicePosition.ToString("X") + " - WhereNow = " + pos.ToString("0.00"));
            }
            catch (Exception e)
            {
                pos = 0;

                Logger.ErrorFormat("Z: Failure during WhereNow(): {0}.", e.Message);
                return RESULT.CURRENT_POS_CHECK_FAIL;
            }

            return RESULT.PASS;
        }

        /// <summary>
        /// Moves the axis to the home position.
        /// </summary>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT Home()
        {
            try
            {
                RESULT returnValue;
                double homePosition = _settings.HomePositionUm;
                // MoveTo failures are returned unchanged. MOTION_HOME_FAIL is returned only for an
                // exception.
                returnValue = MoveTo(homePosition);

                if (returnValue == RESULT.PASS)
                {
                    // Once set, _homed is never cleared here, even if a later Home fails.
                    _homed = true;
                }
                else
                {
                    Logger.ErrorFormat("Z: Failure during Home(): {0}.", returnValue);
                    return returnValue;
                }

                Logger.Info("Z: Homed.");
                return RESULT.PASS;
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Z: Failure during Home(): {0}.", e.Message);
                return RESULT.MOTION_HOME_FAIL;
            }
        }

        public bool IsHomed
        {
            get
            {
                return _homed;
            }
        }

        /// <summary>
        /// Gets or sets whether moves can happen without a preceding Home().
        /// </summary>
        public bool AllowUnreferencedMoves
        {
            get; 
            set;
        }
        
        /// <summary>
        /// Enables TalviTo Hardware Board power to the NPoint controller.
        /// </summary>
        /// <param name="enable">True to enable power to the NPoint.</param>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        internal static RESULT EnablePower(bool enable)
        {
            // A new system interface is created on every call and kept in the shared static field.
            SystemInterface = new SystemInterfaceCreator().Create();
            RESULT result = SystemInterface.EnablePowerSafe(DEVICES.PIEZO, enable);
            if (result == RESULT.PASS)
            {
                // The flag is static and changes only when the power call passes. On failure it
                // keeps its previous value.
                _powered = enable;
            }

            return result;
        }

        /// <summary>
        /// Returns the hardware state of power to the N-Point.
        /// </summary>
        /// <returns>True if the N-Point is powered.</returns>
        internal static bool IsPowered()
        {
            // This returns the last state set by a successful EnablePower, not a fresh hardware
            // read.
            return _powered;
        }

        #region IDispose Interface Implementation

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this class and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources
                if (_ftdiDevice != null)
                {
                    // The wrapper is closed without catching errors, unlike Stop.
                    _ftdiDevice.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Logs a message to the debug logger, if low-level I/O logging is enabled.
        /// </summary>
        /// <param name="sMessage"></param>
        private void LogDebug(string sMessage)
        {
            if (_LogLowLevelIO)
            {
                Logger.Debug(sMessage);
            }
        }

        /// <summary>
        /// Searches for the 3202-420, opens it for communication and puts it into microns mode.
        /// Also waits for the device to settle after being placed in microns mode.
        /// </summary>
        /// <returns>Returns RESULT.PASS if function succeeds, otherwise a different RESULT value.</returns>
        public RESULT Start()
        {
            try
            {
                uint ftdiDeviceCount;
                string serialNumber = string.Empty;
                FT_STATUS ftStatus;

                // On first invocation of AutoIndex NPoint has encountered timeouts during detection
                // so this begins with a dummy call to allow for the device to come ready.
                FindDevice(out ftdiDeviceCount, out ftStatus);

                // Quick detect FTDI device with retry
                bool detected = false;
                int retryCount = TalviTo.AnalyzerLib.Properties.Settings.Default.NPointDetectionRetries;
                // A retry count of zero or less leaves detected false, and Start fails without
                // further tries.
                for (int i = 0; i < retryCount; i++)
                {
                    // Each FindDevice call replaces _ftdiDevice with a new FTDI wrapper. The list
                    // and open calls below therefore use the instance from the last successful
                    // call.
                    if (FindDevice(out ftdiDeviceCount, out ftStatus))
                    {
                        detected = true;
                        break;
                    }

                    System.Threading.Thread.Sleep(DelayNPointReadyWaitMs);
                }

                if (!detected)
                {
                    return RESULT.MEAS_DETECT_ERROR;
                }    

                // Allocate storage for device info list
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

                // Populate our device list
                ftStatus = _ftdiDevice.GetDeviceList(ftdiDeviceList);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    Logger.Error("Z: " + ftStatus.ToString());
                    return RESULT.MEAS_DETECT_ERROR;
                }

                // Find the right device by its description
                string deviceName = _settings.DeviceSearchKey;
                foreach (FTDI.FT_DEVICE_INFO_NODE ftdiDeviceInfo in ftdiDeviceList)
                {
                    // Only an exact description match counts, and the first match wins.
                    if (ftdiDeviceInfo.Description == deviceName)
                    {
                        serialNumber = ftdiDeviceInfo.SerialNumber;
                        break;
                    }
                }

                // An empty serial number here means no description matched.
                if (serialNumber == string.Empty)
                {
                    Logger.Error("Z: Could not find controller.");
                    return RESULT.MEAS_DETECT_ERROR;
                }

                // Open the FTDI device
                Logger.Info("Z: Found controller with SN = " + serialNumber);
                ftStatus = _ftdiDevice.OpenBySerialNumber(serialNumber);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    // Unlike the other steps, this throws. The catch below still turns it into
                    // MEAS_DETECT_ERROR.
                    throw new Exception("Z: " + ftStatus.ToString());
                }

                Logger.Info("Z: Opened device.");

                // Set latency timer, reset the device and purge the buffer
                ftStatus = _ftdiDevice.SetLatency(_settings.DeviceLatencyMs);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    Logger.Error("Z: " + ftStatus.ToString());
                    return RESULT.MEAS_DETECT_ERROR;
                }

                Logger.Info("Z: Set latency.");

                ftStatus = _ftdiDevice.ResetDevice();
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    Logger.Error("Z: " + ftStatus.ToString());
                    return RESULT.MEAS_DETECT_ERROR;
                }
                Logger.Info("Z: Reset device.");

                ftStatus = _ftdiDevice.Purge(3);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    Logger.Error("Z: " + ftStatus.ToString());
                    return RESULT.MEAS_DETECT_ERROR;
                }
                Logger.Info("Z: Purged device.");

                int bufferPurgeMs = _settings.DeviceBufferPurgeMs;
                // This gives the purge and reset time to finish before the first register read.
                System.Threading.Thread.Sleep(bufferPurgeMs);
               
                // Poll the device to make sure the control loop is running
                int[] loopCountSamples = new int[3];
                int retries = 0;
                bool loopRunning = false;
                int maxRetries = _settings.ControlLoopMaxRetries;
                int controlLoopRetryTimeoutMs = _settings.ControlLoopRetryTimeoutMs;
                // Runs at least once, and because the test is a post-increment compared with <=,
                // it makes ControlLoopMaxRetries + 2 attempts in all. For example, a limit of 3
                // gives five passes, each with three reads. The sleep also follows the last failed
                // attempt.
                do
                {
                    // Note that we have to read this counter three times to get repeatable
                    // values to the counter. The read message is the same as the write message,
                    // but the controller increments the counter on ANY message sent to it.
                    loopCountSamples[0] = ReadDeviceInteger(LoopCountAddress);
                    loopCountSamples[1] = ReadDeviceInteger(LoopCountAddress);
                    loopCountSamples[2] = ReadDeviceInteger(LoopCountAddress); 
                    // A running loop must change the counter between each pair of reads. Two equal
                    // neighbouring samples count as not running for this pass.
                    if (loopCountSamples[0] != loopCountSamples[1] && loopCountSamples[1] != loopCountSamples[2])
                    {
                        loopRunning = true;
                        break; // Tests good, so stop testing
                    }

                    // Delay to give the control loop a chance to execute
                    System.Threading.Thread.Sleep(controlLoopRetryTimeoutMs);
                } while (retries++ <= maxRetries);

                // By this point we should be talking
                if (!loopRunning)
                {
                    Logger.Error("Z: Timeout on control loop");
                    return RESULT.MEAS_DETECT_ERROR;
                }
                else
                {
                    Logger.Info("Z: Device control loop is running.");
                }

                // Now wait for device to boot up or switch from nanometers to microns.
                // We're going to switch from Nanometers to Microns, so let's give it time to settle.
                int deviceSpinUpMs = _settings.DeviceSpinUpMs;
                // The unit mode is checked only after this delay, so a short delay can make the
                // microns check fail.
                System.Threading.Thread.Sleep(deviceSpinUpMs);
              
                // Perform one last check to confirm the unit mode is microns
                int modeRange = ReadDeviceInteger(BaseAddress + RangeTypeOffset);
                if (modeRange != MicronRangeType)
                {
                    Logger.Error("Z: Controller is not running in microns.");
                    return RESULT.MEAS_DETECT_ERROR;
                }
                else
                {
                    Logger.Info("Z: Confirmed controller is working in microns.");
                }
                            
                // Save the device range, and compute units-counts conversions  
                _unitRange = ReadDeviceInteger(BaseAddress + RangeOffset);
                // _unitRange is read as a plain integer count of microns. If the device reports 0,
                // _countsPerUnit becomes infinity.
                _unitsPerCount = _unitRange / (double)SensorRange;
                _countsPerUnit = SensorRange / (double)_unitRange;
                // Worked numbers, taking a range of 100 µm: units/count = 100 / 1048574 ≈ 9.537e-5
                // µm and counts/unit ≈ 10485.74. A 10 nm tolerance is 0.01 µm, so 10485.74 × 0.01
                // = 104.86, which rounds to ±105 counts.
                _toleranceCounts = Convert.ToInt32(System.Math.Round(_countsPerUnit * (_settings.MoveToleranceNm / NmPerUm)));

                Logger.Info("Z: Unit Range = " + _unitRange);
                Logger.Info("Z: Counts/Unit = " + _countsPerUnit);
                Logger.Info("Z: Units/Count = " + _unitsPerCount);
                Logger.Info("Z: Tolerance Counts = +/-" + _toleranceCounts);

                Logger.Info("Z: Initialization complete."); 
                // Only a full, successful Start sets _enabled. Enable() does not change it.
                _enabled = true;
            }
            catch (Exception e)
            {
                // Output the exception to the log file
                Logger.Debug("Z: Exception occurred during Start(): " + e.Message);
                return RESULT.MEAS_DETECT_ERROR;
            }
            
            return RESULT.PASS;
        }

        /// <summary>
        /// Creates the FTDI wrapper and queries the number of FTDI devices.
        /// Also reports the number of FTDI devices found.
        /// </summary>
        /// <param name="deviceCount">The number of FTDI devices found</param>
        /// <param name="status">The FTDI status of the device</param>
        /// <returns>True if function succeeds, otherwise False</returns>
        private bool FindDevice(out uint deviceCount, out FT_STATUS status)
        {
            status = FT_STATUS.FT_OK;
            deviceCount = 0;

            try
            {
                // Device object actually represents the .NET class wrapper
                _ftdiDevice = new FTDI();

                // Get number of FTDI devices
                uint ftdiDeviceCount = 0;
                status = _ftdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
                if (status != FT_STATUS.FT_OK)
                {
                    Logger.Error("Z: " + status.ToString());
                    return false;
                }

                // A device count of zero is treated as not detected, so Start retries.
                if (ftdiDeviceCount <= 0)
                {
                    Logger.Error("Z: Could not find any FTDI devices.");
                    return false;
                }

                deviceCount = ftdiDeviceCount;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops communication with the N-Point controller.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_ftdiDevice != null)
                {
                    _ftdiDevice.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Z: Failure occurred during Stop()." + e.Message);
                // The exception is rethrown after logging so the caller sees the close failure.
                throw; // Because we need to know if the application quits so we can disable the piezo.
            }

        }

        /// <summary>
        /// Convert a piezo calibration from counts to microns.
        /// </summary>
        /// <param name="counts"></param>
        /// <returns>pos</returns>
        private double CountsToUnits(int counts)
        {
            double pos = counts * _unitsPerCount;
            return pos;
        }

        /// <summary>
        /// Convert a piezo calibration from microns to counts.
        /// </summary>
        /// <param name="units"></param>
        /// <returns>counts</returns>
        private int UnitsToCounts(double units)
        {
            // Rounds to the nearest count. Convert.ToInt32 throws if the product is outside the
            // int range or NaN.
            int counts = Convert.ToInt32(Math.Round(units * _countsPerUnit));
            return counts;
        }

        /// <summary>
        /// Write a 32 bit integer to the NPoint controller at the specified address.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        private void WriteDeviceInteger(int address, int value)
        {
            // Allocate a buffer for the message
            byte[] message = new byte[WriteCommandLength];

            // Convert the address into individual bytes
            byte[] addressBytes = new byte[DeviceIntegerLength];
            // The preallocated array is replaced here. GetBytes of an int always returns four
            // bytes in host byte order.
            addressBytes = System.BitConverter.GetBytes(address);

            // Prepare the payload
            message[0] = WriteCommand;
            message[1] = addressBytes[0];
            message[2] = addressBytes[1];
            message[3] = addressBytes[2];
            message[4] = addressBytes[3];

            // Convert the value into individual bytes
            byte[] valueBytes = new byte[DeviceIntegerLength];
            valueBytes = System.BitConverter.GetBytes(value);

            // Prepare the value and terminator
            message[5] = valueBytes[0];
            message[6] = valueBytes[1];
            message[7] = valueBytes[2];
            message[8] = valueBytes[3];
            message[9] = CommandTerminator;

            // Write the command to the device serial port
            WriteDevice(message);
        }

        /// <summary>
        /// Read a 32 bit integer from the NPoint controller at the specified address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private int ReadDeviceInteger(int address)
        {
            // Allocate a buffer for the message
            byte[] message = new byte[ReadCommandLength];

            // Convert the address into individual bytes
            byte[] addressBytes = new byte[DeviceIntegerLength];
            addressBytes = System.BitConverter.GetBytes(address);

            // Prepare the payload
            message[0] = ReadCommand;
            message[1] = addressBytes[0];
            message[2] = addressBytes[1];
            message[3] = addressBytes[2];
            message[4] = addressBytes[3];
            message[5] = CommandTerminator;

            // Write the command out to the serial port
            WriteDevice(message);

            // Read the N-Point response from the hardware board's serial port.
            byte[] readBuffer = ReadDevice(ReadResponseLength);

            // Do some validation of the response before parsing it
            for (int i = 0; i < RxPayloadIndex; i++)
            {
                if (readBuffer[i] != message[i])
                {
                    throw new Exception("Z: Unexpected message header on read.");
                }
            }
            if (readBuffer[ReadResponseLength - 1] != CommandTerminator)
            {
                throw new Exception("Z: Message not terminated as expected on read.");
            }

            // Parse the value from the device response
            return System.BitConverter.ToInt32(readBuffer, RxPayloadIndex);
        }

        /// <summary>
        /// Writes a message to the N-Point controller's serial port. It assumes the message is already correctly packaged for
        /// the device.
        /// </summary>
        /// <param name="message">The raw message to write.</param>
        private void WriteDevice(byte[] message)
        {
            // Do the write
            FT_STATUS ftStatus = FT_STATUS.FT_OK;
            uint bytesWritten = 0;
            ftStatus = _ftdiDevice.Write(message, message.Length, ref bytesWritten);

            // Check status
            if (ftStatus != FT_STATUS.FT_OK)
            {
                throw new Exception(ftStatus.ToString());
            }
            // A partial write is treated as a failure, because the controller needs the whole
            // frame up to its terminator.
            if ((ulong)message.Length != (ulong)bytesWritten)
            {
                throw new Exception("Z: Did not write all the bytes to the device.");
            }
        }

        /// <summary>
        /// Reads a response from the N-Point controller's serial port, based on an expectation of how many bytes to expect.
        /// Throws an exception if it does not get the expected number of bytes within the configured read timeout.
        /// </summary>
        /// <param name="bytesExpected">The expected number of bytes.</param>
        /// <returns>An array of the read bytes.</returns>
        private byte[] ReadDevice(int bytesExpected)
        {
            // Defines a buffer to return
            FT_STATUS ftStatus = FT_STATUS.FT_OK;
            Stopwatch sw = new Stopwatch();
            byte[] responseBuffer = new byte[bytesExpected];
            byte[] readBuffer = new byte[RxBufferSize]; // 1024 is the Rx buffer size of the FTDI chip
            uint bytesAvailable = 0;
            uint bytesRead = 0;
            uint bytesFound = 0;
            int distilledTimeout = _settings.ReadTimeoutMs;
            do
            {
                sw.Restart();
                while (true)
                {
                    ftStatus = _ftdiDevice.GetRxBytesAvailable(ref bytesAvailable);
                    if (ftStatus != FT_STATUS.FT_OK)
                    {
                        throw new Exception("Z: " + ftStatus.ToString());
                    }

                    // The stopwatch restarts for each chunk, so ReadTimeoutMs limits each wait for
                    // new bytes, not the whole message. The timeout only throws while the message
                    // is still short.
                    if (sw.ElapsedMilliseconds > distilledTimeout && (ulong)(bytesAvailable + bytesFound) < (ulong)bytesExpected)
                    {
                        sw.Stop();
                        // Emptying Rx keeps late bytes from this reply from being taken as the
                        // header of the next read.
                        ftStatus = _ftdiDevice.Purge(1); // Clear Rx, leave Tx
                        throw new Exception("Z: Read timeout.");
                    }

                    if (bytesAvailable > 0)
                    {
                        break;
                    }
                    else
                    {
                        // This yields the rest of the time slice instead of spinning hard while no
                        // bytes are pending.
                        System.Threading.Thread.Sleep(0); // Necessary to restore CPU in Debug mode
                    }
                }

                // We read more than expected
                if ((ulong)(bytesAvailable + bytesFound) > (ulong)bytesExpected)
                {
                    throw new Exception("Z: Found more data than expected on read.");
                }

                // Do the read
                ftStatus = _ftdiDevice.Read(readBuffer, bytesAvailable, ref bytesRead);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    throw new Exception("Z: " + ftStatus.ToString());
                }

                // Copy all the received data after any existing data
                Array.Copy(readBuffer, 0, responseBuffer, bytesFound, Convert.ToInt32(bytesRead));
                bytesFound += bytesRead;
            }
            while (bytesFound != (ulong)bytesExpected);

            LogDebug("Z: Read from Device: " + BitConverter.ToString(responseBuffer));
            return responseBuffer;
        }

        #region Settings management

        /// <summary>
        /// A bag of Z stage settings.
        /// </summary>
        internal class Settings
        {
            public string DeviceSearchKey { get; set; }

            public double HomePositionUm { get; set; }

            public int MoveMaxRetries { get; set; }

            public int MoveRetryTimeoutMs { get; set; }

            public double MoveToleranceNm { get; set; }

            public byte DeviceLatencyMs { get; set; }

            public int DeviceBufferPurgeMs { get; set; }

            public int DeviceSpinUpMs { get; set; }

            public int ControlLoopMaxRetries { get; set; }

            public int ControlLoopRetryTimeoutMs { get; set; }

            public int ReadTimeoutMs { get; set; }
        }

        #endregion

    };

}
