/*
 * Drives the three system fans through the system interface board driver, recording for each fan
 * its hardware channel and whether it may be switched fully off. Init builds the fan records,
 * Start switches all three to high, Stop returns fans 3 and 1 to low, and Exit drops the records,
 * so Init must run before Start, Stop or ChangeFanState can reach a fan. Every state change goes
 * through SetFanState, which reduces the requested state to a single on/off flag, calls EnableFan
 * asynchronously and spins until the driver callback reports a final state.
 */
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;

namespace TalviTo.SystemLib {
    public class FanControl {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FanControl));
        /// <summary>
        /// Static, so each new FanControl replaces the interface used by all instances; the
        /// simulate flag picks the mock or the real creator.
        /// </summary>
        private static ISystemInterface SystemInterface;
        private bool _simulate;

        private Fan _fan1;
        private Fan _fan2;
        private Fan _fan3;

        /// <summary>
        /// The aliases share the underlying values, so FAN_1 and Fan1 compare equal everywhere
        /// below.
        /// </summary>
        public enum Fans {
            Fan1,
            Fan2,
            Fan3
            , FAN_1 = Fan1, FAN_2 = Fan2, FAN_3 = Fan3 // names the API test harness (016) uses
        }

        public enum FanState {
            FanOff,
            FanLow,
            FanHigh,
            FanError
            , OFF = FanOff, HALF = FanLow, MAX = FanHigh // names the API test harness (016) uses
        }

        private static AsyncToken Token { get; set; }

        internal FanControl (bool simulate) {
            _simulate = simulate;

            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
        }

        /// <summary>
        /// Fans 1 and 3 are marked AlwaysOn, which makes SetFanState reject FanOff for them; fan 2
        /// may be switched off.
        /// </summary>
        internal RESULT Init () {
            _fan1 = new Fan {
                FanHardware = SYSTEM_FAN.FAN1,
                State = FanState.FanLow,
                AlwaysOn = true,
                FanLowThreshold = Properties.Settings.Default.Fan1LowTemperatureThresholdC,
                FanHighThreshold = Properties.Settings.Default.Fan1HighTemperatureThresholdC
            };

            _fan2 = new Fan {
                FanHardware = SYSTEM_FAN.FAN2,
                State = FanState.FanOff,
                AlwaysOn = false,
                FanLowThreshold = Properties.Settings.Default.Fan2LowTemperatureThresholdC,
                FanHighThreshold = Properties.Settings.Default.Fan2HighTemperatureThresholdC
            };

            _fan3 = new Fan {
                FanHardware = SYSTEM_FAN.FAN3,
                State = FanState.FanLow,
                AlwaysOn = true,
                FanLowThreshold = Properties.Settings.Default.Fan3LowTemperatureThresholdC,
                FanHighThreshold = Properties.Settings.Default.Fan3HighTemperatureThresholdC
            };

            return RESULT.SUCCESS;
        }

        internal RESULT Start () {
            // set the initial power controlled fan states
            RESULT rs = SetFanState(_fan1, FanState.FanHigh);
            if (rs != RESULT.SUCCESS)
                return rs;
            rs = SetFanState(_fan2, FanState.FanHigh);
            if (rs != RESULT.SUCCESS)
                return rs;
            rs = SetFanState(_fan3, FanState.FanHigh);
            return rs;
        }

        /// <summary>
        /// Returns SUCCESS without doing anything when Init has not run or Exit has cleared the
        /// fans. Fan 2 keeps whatever state Start or ChangeFanState last set.
        /// </summary>
        internal RESULT Stop () {
            if (_fan1 == null || _fan2 == null || _fan3 == null)
                return RESULT.SUCCESS;

            var rs = SetFanState(_fan3, FanState.FanLow);
            if (rs != RESULT.SUCCESS)
                return rs;

            rs = SetFanState(_fan1, FanState.FanLow);
            if (rs != RESULT.SUCCESS)
                return rs;

            return RESULT.SUCCESS;
        }

        /// <summary>
        /// A fan value outside the three known ones, or a call before Init, leaves fanIod null and
        /// yields E_TEMP_SENSOR_BARCODE_ERROR.
        /// </summary>
        public RESULT ChangeFanState (FanState state, Fans fan) {
            Fan fanIod = null;
            if (fan == Fans.Fan1)
                fanIod = _fan1;
            else if (fan == Fans.Fan2)
                fanIod = _fan2;
            else if (fan == Fans.Fan3)
                fanIod = _fan3;

            if (fanIod != null)
                return SetFanState(fanIod, state);

            return RESULT.E_TEMP_SENSOR_BARCODE_ERROR;
        }

        internal void Exit () {
            _fan1 = null;
            _fan2 = null;
            _fan3 = null;
        }

        private RESULT SetFanState (Fan fan, FanState state) {
            var fanOn = false;
            // Only an on/off flag reaches the hardware. FanHigh always sends on; FanLow sends the
            // inverse of AlwaysOn, so fans 1 and 3 get off and fan 2 gets on, which means fan 2
            // receives the same flag for low and high. FanError is never accepted as a request.
            switch (state) {
                case FanState.FanOff:
                    if (fan.AlwaysOn) {
                        Logger.Error("Invalid Fan State Request: " + state);
                        return RESULT.E_INTERNAL_ERROR;
                    }
                    fanOn = false;
                    break;
                case FanState.FanHigh:
                    fanOn = true;
                    break;
                case FanState.FanLow:
                    fanOn = !fan.AlwaysOn;
                    break;
                case FanState.FanError:
                    Logger.Error("Invalid Fan State Request: " + state);
                    return RESULT.E_INTERNAL_ERROR;
            }

            try {
                var completedSuccessfully = false;
                var completedFailed = false;

                // The callback only sets the two local flags; New and Pending are interim states
                // that keep the loop below waiting.
                SystemInterface.EnableFan(response => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.InternalError:
                        case AsyncResponse.State.HardwareError:
                            completedFailed = true;
                            break;
                        case AsyncResponse.State.New:
                        case AsyncResponse.State.Pending:
                            break;
                    }
                }, fan.FanHardware, fanOn);

                // Polls every millisecond with no time limit, so the calling thread blocks until
                // the driver reports Success, InternalError or HardwareError.
                while (!completedSuccessfully && !completedFailed)
                    Thread.Sleep(1);

                // A hardware failure is raised as an exception so that it and any driver exception
                // land in the same catch and both map to E_FAN_ERROR.
                if (completedFailed)
                    throw new System.Exception("Failed Set the Fan state:" + state);

                return RESULT.SUCCESS;
            } catch (System.Exception e) {
                Logger.DebugFormat("Exception occurred during setting of Fan state: " + e.Message);
                return RESULT.E_FAN_ERROR;
            }
        }

        private class Fan {
            public SYSTEM_FAN FanHardware { get; set; }
            public FanState State { get; set; }
            public double FanLowThreshold { get; set; }
            public double FanHighThreshold { get; set; }
            public bool AlwaysOn { get; set; }
        }
    }
}
