/*
 * Drives one of two air pumps, vacuum or pressure, through a board interface; the DeviceIndex
 * string "0" or "1" chooses which. Each hardware call is asynchronous: a callback sets a success
 * or failure flag, and the calling thread polls every millisecond until one is set, so every
 * public method blocks. The pump dictionary, the board interface and the power flag are static and
 * shared by all instances. Set records the enabled state there, and GetPumpInfoAll records the
 * pressures read back for both pumps, which State then reports for the selected pump. DeviceIndex
 * must be set before Init, Set or State is called.
 */
using Microsoft.VisualBasic;
using TalviTo.DeviceInterfaces;
using nCounterHW.Shared.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using log4net;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using TalviTo.Utility;

namespace TalviTo.MicroFluidicsLib {
    public class AirPump : IAirPump {
        /// <summary>
        /// These are the only accepted DeviceIndex values. GetPumpType maps "0" to VACUUM and "1"
        /// to PRESSURE, and throws for anything else.
        /// </summary>
        private const string PumpIndexVacuum = "0";
        private const string PumpIndexPressure = "1";
        /// <summary>
        /// Kept per instance so GetPumpManifoldTemperature can build a matching mock or real
        /// interface on each call.
        /// </summary>
        private readonly bool _simulate;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AirPump));

        //======================================================================

        class PumpInformation {
            public bool Enabled { get; set; }

            public double Pressure { get; set; }
        }

        /// <summary>
        /// Static, so each AirPump constructor replaces the interface used by every instance and by
        /// EnablePower. EnablePower creates a real, non-mock interface only when none exists yet.
        /// </summary>
        private static ISystemInterface SystemInterface;
        /// <summary>
        /// Starts false and changes only when the board call in EnablePower returns SUCCEEDED.
        /// </summary>
        private static bool _powered = false;

        public string DeviceIndex { get { return this.baseObj.DeviceIndex; } set { this.baseObj.DeviceIndex = value; } }

        /// <summary>
        /// Filled with both PUMP entries by the first constructor only; later instances reuse it,
        /// so the pumps[...] lookups in Set, State and GetPumpInfoAll find an entry for either
        /// pump.
        /// </summary>
        private static ConcurrentDictionary<PUMP, PumpInformation> pumps;

        public AirPump(bool simulate) {
            baseObj = new DeviceBase();
            _simulate = simulate;
            SystemInterface = _simulate ? new SystemInterfaceBoardDriver.MockSystemInterfaceCreator().Create() : new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
            // The null check keeps a second instance from resetting the cached state that the
            // first instance recorded.
            if (pumps == null) {
                pumps = new ConcurrentDictionary<PUMP, PumpInformation>();
                var pressurePumpInfo = new PumpInformation { Enabled = false, Pressure = 0.0 };
                pumps.TryAdd(PUMP.PRESSURE, pressurePumpInfo);
                var vacuumPumpInfo = new PumpInformation { Enabled = false, Pressure = 0.0 };
                pumps.TryAdd(PUMP.VACUUM, vacuumPumpInfo);
            }
            baseObj = new DeviceBase();
        }

        public DeviceBase baseObj { get; private set; }

        /// <summary>
        /// Checks DeviceIndex without touching hardware. For any value other than "0" or "1" it
        /// logs, reports and returns INACTIVE.
        /// </summary>
        public DEVICE_RESULT Init() {
            if (this.baseObj.DeviceIndex != AirPump.PumpIndexVacuum && this.baseObj.DeviceIndex != AirPump.PumpIndexPressure) {
                string strErr = "Invalid Pump device index provided: " + this.baseObj.DeviceIndex;
                Logger.Error(strErr);
                this.baseObj.DoStatusMsg(strErr);
                return DEVICE_RESULT.INACTIVE;
            }
            return DEVICE_RESULT.SUCCEEDED;
        }

        /// <summary>
        /// Sends the enable or disable command for the selected pump and waits for the board
        /// callback. On success it caches Enabled and clears the cached pressure to 0.0 until
        /// GetPumpInfoAll reads it again. On failure or timeout the error codes become the
        /// exception message, e.g. codes 3 and 7 give "3,7". It logs, reports and rethrows rather
        /// than returning a failure result, and an invalid index also throws, from GetPumpType.
        /// </summary>
        public DEVICE_RESULT Set(bool enable = true) {
            DEVICE_RESULT ret;
            try {
                var pumpType = this.GetPumpType(this.baseObj.DeviceIndex);
                Logger.Debug("AirPump set Type:" + pumpType + " Enable: " + enable);
                this.baseObj.DoStatusMsg("AirPump set Type:" + pumpType + " Enable: " + enable);

                var completedSuccessfully = false;
                var completedFailed = false;
                var errors = new List<int>();
                SystemInterface.ActivateAirPump((response) => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.TimedOut:
                        case AsyncResponse.State.Failed:
                            completedFailed = true;
                            break;
                    }
                    // Overwritten by every callback, so the message uses the error list carried by
                    // the last reported response.
                    errors = response.Errors;
                }, pumpType, enable);

                // This loop has no timeout of its own. It ends only when the callback reports
                // Success, TimedOut or Failed; any other state leaves both flags false and the
                // thread keeps polling.
                while (!completedSuccessfully && !completedFailed) { Thread.Sleep(1); }

                if (completedSuccessfully) {
                    pumps[pumpType].Enabled = enable;
                    pumps[pumpType].Pressure = 0.0;


                    ret = DEVICE_RESULT.SUCCEEDED;
                }
                else {
                    var errorStr = string.Join(",", errors.ToArray());
                    throw new Exception(errorStr);
                }
            }
            catch (Exception Ex) {
                string strErr = Ex.Message;
                Logger.Error(strErr);
                this.baseObj.DoStatusMsg(strErr);

                throw;
            }

            return ret;
        }

        // Gets current state, but only the information for the selected pump!
        public DEVICE_RESULT State(out double setPressure, out bool enable) {
            setPressure = 0.0;
            enable = false;

            double pressureAir;
            double pressureVac;
            var ret = this.GetPumpInfoAll(out pressureAir, out pressureVac);
            var pumpType = this.GetPumpType(this.baseObj.DeviceIndex);
            if (ret == DEVICE_RESULT.SUCCEEDED) {
                setPressure = pumps[pumpType].Pressure;
                enable = pumps[pumpType].Enabled;
            }
            Logger.Debug("AirPump State Type:" + pumpType + " SetPressure: " + setPressure + " Enable: " + enable);
            this.baseObj.DoStatusMsg("AirPump State Type:" + pumpType + " SetPressure: " + setPressure + " Enable: " + enable);
            return ret;
        }

        // Gat info for both pumps and stash it (in the pumps Dictionary)
        public DEVICE_RESULT GetPumpInfoAll(out double pressureAir, out double pressureVac) {
            pressureAir = pressureVac = 0.0;
            DEVICE_RESULT ret;
            try {
                this.Init();
                var pumpType = this.GetPumpType(this.baseObj.DeviceIndex);

                // Locals are needed because a lambda cannot capture out parameters. They are
                // copied to the outputs only after the success flag is seen.
                var localPressureAir = 0.0;
                var localPressureVac = 0.0;

                var completedSuccessfully = false;
                var completedFailed = false;

                SystemInterface.GetAirPumpPressure((response) => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            localPressureAir = response.PressurePumpPressureInPSI;
                            localPressureVac = response.VacuumPumpPressureInPSI;
                            break;
                        case AsyncResponse.State.TimedOut:
                        case AsyncResponse.State.Failed:
                            completedFailed = true;
                            break;
                        default:
                            break;
                    }
                });
                while (!completedSuccessfully && !completedFailed) { Thread.Sleep(1); }

                if (completedSuccessfully) {
                    pressureAir = localPressureAir;
                    pressureVac = localPressureVac;

                    pumps[PUMP.PRESSURE].Pressure = localPressureAir;
                    pumps[PUMP.VACUUM].Pressure = localPressureVac;

                    ret = DEVICE_RESULT.SUCCEEDED;
                }
                else {
                    throw new Exception("Unsuccessful Air Pump data retrieval!");
                }
            }
            catch (Exception ex) {
                string strErr = ex.Message;
                Logger.Error(strErr);
                this.baseObj.DoStatusMsg(strErr);
                ret = DEVICE_RESULT.FAILED;
            }

            return ret;
        }

        /// <summary>
        /// Switches the MANIFOLD_PUMP power line, the same device BinaryValve.EnablePower switches
        /// first. If the board call fails, _powered keeps its old value and an exception is thrown.
        /// </summary>
        internal static void EnablePower(bool enable) {
            if (SystemInterface == null) {
                SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
            }

            var ret = SystemInterface.EnablePower(DEVICES.MANIFOLD_PUMP, enable);
            if (ret == RESULT.SUCCEEDED) {
                _powered = enable;
            }
            else {
                throw new Exception("Failed Enabling power to the Air Pumps");
            }
        }

        internal static bool IsPowered() {
            return _powered;
        }

        /// <summary>
        /// Throws for anything but the two index constants, so every caller fails before any
        /// hardware command is sent for a bad index.
        /// </summary>
        private PUMP GetPumpType(string pumpTypeIndex) {
            switch (pumpTypeIndex) {
                case AirPump.PumpIndexVacuum:
                    return PUMP.VACUUM;
                case AirPump.PumpIndexPressure:
                    return PUMP.PRESSURE;
                default:
                    throw new Exception("AirPump invalid pump type value provided: " + pumpTypeIndex);
            }
        }

        /// <summary>
        /// Builds its own board interface for each call instead of using the shared static field,
        /// choosing mock or real from _simulate. It returns FAILED only on timeout, failure or an
        /// exception. When the board marks the reading invalid it still returns SUCCEEDED with 0.
        /// </summary>
        public DEVICE_RESULT GetPumpManifoldTemperature(out double temperatureInCelsius) {
            DEVICE_RESULT ret;
            ISystemInterface SystemInterface = _simulate ? new SystemInterfaceBoardDriver.MockSystemInterfaceCreator().Create() : new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
            ret = DEVICE_RESULT.SUCCEEDED;
            temperatureInCelsius = 0;
            var validTemperature = false;
            var dummyTemperature = 0.0;

            try {
                var completedSuccessfully = false;
                var completedFailed = false;
                var errors = new List<int>();

                SystemInterface.GetModuleTemperature((response) => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            response.GetTemperature(SYSTEM_MODULE.PUMP_MANIFOLD, out validTemperature, out dummyTemperature);
                            break;
                        case AsyncResponse.State.TimedOut:
                        case AsyncResponse.State.Failed:
                            completedFailed = true;
                            break;
                        // BufferWasFull and InProgress only log. Neither sets a flag, so the wait
                        // loop keeps polling until a final state arrives.
                        case AsyncResponse.State.BufferWasFull:
                            Logger.Debug("Async Command: Get Pump Manifold Temperature - Buffer Was Full");
                            break;
                        case AsyncResponse.State.InProgress:
                            Logger.Debug("Async Command: Get Pump Manifold Temperature - In Progress");
                            break;
                        default:
                            Logger.Warn("Unknown Async State reported");
                            break;
                    }

                    errors = response.Errors;
                }, SYSTEM_MODULE.PUMP_MANIFOLD);
                while (!completedSuccessfully && !completedFailed) { Thread.Sleep(1); }

                if (completedFailed) {
                    throw new Exception("Unsuccessful Pump Manifold Temperature Status retrieval");
                }
                // validTemperature becomes true only through the GetTemperature call in the
                // success branch, so any other outcome leaves the output at 0.
                if (validTemperature) {
                    temperatureInCelsius = dummyTemperature;
                }
            }
            catch (Exception ex) {
                Logger.Error(ex.Message);
                this.baseObj.DoStatusMsg(ex.Message);
                ret = DEVICE_RESULT.FAILED;
            }
            return ret;
        }
    }
}
