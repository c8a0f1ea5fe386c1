/*
 * Reads and switches power for the analyzer's devices, either against hardware or in a simulated
 * mode that touches no hardware. GetPower asks the system interface board driver for enable
 * states, polls until the driver's asynchronous callback reports a terminal state, and translates
 * the board's device keys into ANALYZER_DEVICE entries. EnablePower hands each device to its own
 * class's EnablePower, and the parameterless-device overload chains all six devices in a fixed
 * order. The only shared state is the simulate flag, fixed at construction, and a system interface
 * that GetPower creates on first use and then reuses.
 */
namespace TalviTo.AnalyzerLib
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.Threading;

    using log4net;
    using SystemInterfaceBoardDriver;
    using nCounterHW.Shared.Types;
    using SystemInterfaceBoardDriver.Concurrency;
    using SystemInterfaceBoardDriver.Response;

    #endregion

    /// <summary>
    /// Class that manages power on/off to Analyzer devices.
    /// </summary>
    public class PowerManager
    {
        #region declarations

        /// <summary>
        /// Analyzer devices that require managed power control.
        /// </summary>
        public enum ANALYZER_DEVICE
        {
            /// <summary>Analyzer power device for Camera.</summary>
            Camera,
            /// <summary>Analyzer power device for Clamp.</summary>
            Clamp,
            /// <summary>Analyzer power device for Dichroic Motor.</summary>
            Dichroic,
            /// <summary>Analyzer power device for LE.</summary>
            LightEngine,
            /// <summary>Analyzer power device for XY Motors.</summary>
            XYMotors,
            /// <summary>Analyzer power device for XYZ Table Z-Motor.</summary>
            ZMotor,
            // names the system library (023) uses
            CAMERA = Camera,
            /// <summary>
            /// Each upper-case alias has the same underlying value as its mixed-case counterpart,
            /// so the two names compare equal. A switch cannot list both names as separate cases.
            /// Formatting a value, as the simulated log line does, may print either name.
            /// </summary>
            CLAMP = Clamp,
            DICHROIC = Dichroic,
            LIGHT_ENGINE = LightEngine,
            XY_MOTORS = XYMotors,
            Z_MOTOR = ZMotor
        };

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(PowerManager));

        /// <summary>
        /// System Interface object
        /// </summary>
        private SystemInterfaceBoardDriver.ISystemInterface _systemInterface;

        /// <summary>
        /// Simulation mode flag
        /// </summary>
        private readonly bool _simulate;
        #endregion

        #region constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="simulate">Sets Simulate flag.</param>
        public PowerManager(bool simulate)
        {
            // No system interface is created here; GetPower creates it on its first non-simulated
            // call.
            this._simulate = simulate;
        }
        #endregion

        /// <summary>
        /// Retrieve current power states for all Analyzer Power-capable devices.
        /// </summary>
        /// <param name="devicesOn">
        /// Receives a Dictionary of type [Device[ANALYZER_DEVICE], Powered[Bool]].
        /// </param>
        public void GetPower(out Dictionary<ANALYZER_DEVICE, bool> devicesOn)
        {
            // In simulated mode the result is an empty dictionary, so every device reads as off.
            devicesOn = null;

            if (this._simulate)
            {
                this._logger.DebugFormat("Simulated: getPower.");
                devicesOn = new Dictionary<ANALYZER_DEVICE, bool>();
            }
            else
            {
                    try
                {
                    bool completedSuccessfully = false;
                    bool completedFailed = false;
                    devicesOn = new Dictionary<ANALYZER_DEVICE, bool>();

                    // Created once and kept in the field, so later calls reuse the same driver
                    // instance.
                    if (this._systemInterface == null)
                    {
                        SystemInterfaceBoardDriver.ISystemInterfaceCreator creator;
                        if (this._simulate)
                        {
                            creator = new MockSystemInterfaceCreator();
                        }
                        else
                        {
                            creator = new SystemInterfaceCreator();
                        }

                        this._systemInterface = creator.Create();
                    }

                    // Replaced by the driver's own dictionary when the callback runs; until then
                    // it stays empty.
                    Dictionary<SystemInterfaceBoardDriver.DEVICES, bool> localDevices = new Dictionary<SystemInterfaceBoardDriver.DEVICES, bool>();

                    this._systemInterface.GetPower(
                            response =>
                            {
                                localDevices = response.Enabled;
                                // Publishes the dictionary write before either completion flag is
                                // set, so the polling thread cannot see a finished state with a
                                // stale dictionary.
                                Thread.MemoryBarrier();
                                switch (response.CurrentState)
                                {
                                    case AsyncResponse.State.Completed:
                                        completedSuccessfully = true;
                                        break;
                                    case AsyncResponse.State.Failed:
                                    case AsyncResponse.State.TimedOut:
                                        completedFailed = true;
                                        break;
                                }
                            });

                    // Polls every millisecond and has no deadline of its own. It ends only when
                    // the callback reports Completed, Failed or TimedOut.
                    while (!completedSuccessfully && !completedFailed)
                    {
                        Thread.Sleep(1);
                    }

                    if (completedFailed)
                    {
                        devicesOn = new Dictionary<ANALYZER_DEVICE, bool>();
                        throw new Exception("Failed Getting power.");
                    }

                    // Only enabled devices get an entry, always with the value true; a disabled or
                    // missing board key adds nothing. For example, Camera true, DichroicLElaser
                    // false and StageXYZ true yield {Camera, XYMotors, ZMotor}. Clamp never
                    // appears.
                    bool _isEnabled;
                    if (localDevices.TryGetValue(SystemInterfaceBoardDriver.DEVICES.Camera, out _isEnabled))
                    {
                        if (_isEnabled)
                        {
                            devicesOn.Add(ANALYZER_DEVICE.Camera, true);
                        }
                    }
                    // One board key covers two analyzer devices, so Dichroic and LightEngine
                    // always appear together or not at all.
                    if (localDevices.TryGetValue(SystemInterfaceBoardDriver.DEVICES.DichroicLElaser, out _isEnabled))
                    {
                        if (_isEnabled)
                        {
                            devicesOn.Add(ANALYZER_DEVICE.Dichroic, true);
                            devicesOn.Add(ANALYZER_DEVICE.LightEngine, true);
                        }
                    }
                    // Likewise, StageXYZ being enabled reports both XYMotors and ZMotor.
                    if (localDevices.TryGetValue(SystemInterfaceBoardDriver.DEVICES.StageXYZ, out _isEnabled))
                    {
                        if (_isEnabled)
                        {
                            devicesOn.Add(ANALYZER_DEVICE.XYMotors, true);
                            devicesOn.Add(ANALYZER_DEVICE.ZMotor, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    this._logger.DebugFormat("Exception occurred during Get Power: " + e.Message);
                    // The exception is logged and then rethrown, so unlike EnablePower this method
                    // signals failure by throwing rather than by a RESULT.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the power on or off for all possible Analyzer devices.
        /// </summary>
        /// <param name="enable">Power On if true; Power Off if false.</param>
        /// <returns>If success: returns RESULT.SUCCESS; else RESULT.FAIL.</returns>
        public RESULT EnablePower(bool enable)
        {
            // Devices are switched in this order, stopping at the first non-success. Devices
            // earlier in the order stay in their new state, and the failing result is returned
            // unchanged. On hardware, each successful step waits one second, so a full run takes
            // at least six seconds.
            RESULT result = EnablePower(ANALYZER_DEVICE.Camera, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }
            
            result = EnablePower(ANALYZER_DEVICE.Clamp, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            result = EnablePower(ANALYZER_DEVICE.Dichroic, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            result = EnablePower(ANALYZER_DEVICE.LightEngine, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            result = EnablePower(ANALYZER_DEVICE.XYMotors, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            result = EnablePower(ANALYZER_DEVICE.ZMotor, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Sets the power on or off for one Analyzer device.
        /// </summary>
        /// <param name="device">The Analyzer device to be set.</param>
        /// <param name="enable">Power On if true; Power Off if false.</param>
        /// <returns>If success: returns RESULT.SUCCESS; else RESULT.FAIL.</returns>
        public RESULT EnablePower(ANALYZER_DEVICE device, bool enable)
        {
            // Returning SUCCESS unless a device call fails means the default branch also reports
            // SUCCESS.
            RESULT result = RESULT.SUCCESS;
            if (this._simulate)
            {
                // Simulated calls return at once, without the one-second pause.
                this._logger.DebugFormat("Simulated: {0} power via AnalyzerLib: {1}", enable ? "Enable" : "Disable", device);
                return result;
            }

            switch (device)
            {
                case ANALYZER_DEVICE.Camera:
                    result = Camera.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;
                case ANALYZER_DEVICE.Clamp:
                    result = Clamp.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;
                case ANALYZER_DEVICE.Dichroic:
                    result = DichroicMotor.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;
                case ANALYZER_DEVICE.LightEngine:
                    result = LightEngine.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;
                case ANALYZER_DEVICE.XYMotors:
                    // XYMotors go through XYZTable, while ZMotor goes through NPointStage.
                    result = XYZTable.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;
                case ANALYZER_DEVICE.ZMotor:
                    result = NPointStage.EnablePower(enable);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                    break;

                // Only a value outside the six named devices reaches here; it is logged, not
                // rejected.
                default:
                    this._logger.DebugFormat("Invalid attempt to enable power via AnalyzerLib: {0}", device);
                    break;
            }

            // Runs after every successful or unmatched non-simulated call, so consecutive power
            // changes from the bulk overload are at least one second apart. Failures return
            // earlier and skip this pause.
            Thread.Sleep(1000);
            return result;
        }
    }
}
