/*
 * Controls and reports power for the instrument's devices at two levels: whole power rails on the
 * system interface board, and single devices routed to the analyzer or fluidics power managers or
 * to the reader and logo helpers. Successful power changes are followed by a blocking 10 second
 * settle wait. GetPower reads the board's rail states asynchronously, waits for the driver
 * callback and expands each enabled rail into the devices it feeds; the single-device overload
 * answers from that list. The board interface sits in a static field that EnablePower refreshes
 * and GetPower creates on first use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.SystemLib {
    internal class PowerManager {
        private const int PowerSettleDelayMs = 10000; // 10sec
        /// <summary>
        /// Both child managers receive this manager's simulate flag in the constructor.
        /// </summary>
        private readonly TalviTo.AnalyzerLib.PowerManager _analyzerPowerManager;
        private readonly TalviTo.MicroFluidicsLib.PowerManager _fluidicsPowerManager;

        private readonly ILog _logger = LogManager.GetLogger(typeof(PowerManager));
        private readonly bool _simulate;
        /// <summary>
        /// Shared by every PowerManager; EnablePower(bool) replaces it on each call, and GetPower
        /// creates one only while it is still null.
        /// </summary>
        private static ISystemInterface _systemInterface;

        public PowerManager (bool simulate = false) {
            _simulate = simulate;
            _analyzerPowerManager = new AnalyzerLib.PowerManager(simulate);
            _fluidicsPowerManager = new MicroFluidicsLib.PowerManager(simulate);
        }

        /// <summary>
        /// Switches the main POWER1 rail through EnablePowerSafe. A successful call blocks the
        /// thread for PowerSettleDelayMs before returning; a failure returns at once with the
        /// driver's code. Simulation skips the board entirely.
        /// </summary>
        public RESULT EnablePower (bool enable) {
            if (_simulate)
                return RESULT.SUCCESS;

            _systemInterface = new SystemInterfaceCreator().Create();
            RESULT rs = _systemInterface.EnablePowerSafe(DEVICES.POWER1, enable);

            if (rs == RESULT.SUCCESS)
                Thread.Sleep(PowerSettleDelayMs);
            return rs;
        }

        /// <summary>
        /// Returns VALID_DATA when the device is listed as on and INVALID_DATA when it is off or
        /// absent; since only powered devices are ever added, absence means off. Exceptions from
        /// the reading are not caught here. In simulation the list is empty, so every device reads
        /// INVALID_DATA.
        /// </summary>
        public RESULT GetPower (SystemLibrary.SYSTEM_DEVICE device) {
            Dictionary<SystemLibrary.SYSTEM_DEVICE, bool> devices;
            GetPower(out devices);

            if (devices.ContainsKey(device)) {
                var isOn = devices[device];

                if (isOn)
                    return RESULT.VALID_DATA;

                return RESULT.INVALID_DATA;
            }
            return RESULT.INVALID_DATA;
        }

        /// <summary>
        /// Fills devicesOn with an entry set to true for each device whose rail reports enabled;
        /// devices on disabled or unreported rails are left out rather than stored as false.
        /// </summary>
        public void GetPower (out Dictionary<SystemLibrary.SYSTEM_DEVICE, bool> devicesOn) {
            devicesOn = null;

            // Simulation returns an empty map, meaning no device is reported on.
            if (_simulate) {
                _logger.DebugFormat("Simulated: getPower.");
                devicesOn = new Dictionary<SystemLibrary.SYSTEM_DEVICE, bool>();
                return;
            }

            try {
                var completedSuccessfully = false;
                var completedFailed = false;

                devicesOn = new Dictionary<SystemLibrary.SYSTEM_DEVICE, bool>();

                // Only reached when not simulating, so this builds the real interface whenever
                // none exists yet.
                if (_systemInterface == null)
                    _systemInterface = (_simulate ? (ISystemInterfaceCreator) new MockSystemInterfaceCreator() : new SystemInterfaceCreator()).Create();

                Dictionary<DEVICES, bool> localDevices = new Dictionary<DEVICES, bool>();
                // The callback copies the driver's rail map on Success and flags failure on
                // InternalError or HardwareError; New and Pending leave both flags false.
                _systemInterface.GetPower(response => {
                    switch (response.CurrentState) {
                        case SystemInterfaceBoardDriver.Concurrency.AsyncResponse.State.Success:
                            localDevices = response.Enabled;
                            completedSuccessfully = true;
                            break;
                        case SystemInterfaceBoardDriver.Concurrency.AsyncResponse.State.InternalError:
                        case SystemInterfaceBoardDriver.Concurrency.AsyncResponse.State.HardwareError:
                            completedFailed = true;
                            break;
                        case SystemInterfaceBoardDriver.Concurrency.AsyncResponse.State.New:
                        case SystemInterfaceBoardDriver.Concurrency.AsyncResponse.State.Pending:
                            break;
                    }
                });

                // No time limit: the caller blocks until the driver reaches a final state.
                while (!completedSuccessfully && !completedFailed)
                    Thread.Sleep(1);

                // devicesOn is reset to an empty map before the exception is thrown and then
                // rethrown by the catch below.
                if (completedFailed) {
                    devicesOn = new Dictionary<SystemLibrary.SYSTEM_DEVICE, bool>();
                    throw new Exception("Failed Getting power.");
                }
                // Each rail maps to one or more devices. Example: if the board reports FLUIDICS
                // true and IMAGER false, devicesOn gets the five pump and valve entries and no
                // Camera entry, so GetPower(Camera) returns INVALID_DATA.
                var deviceOn = false;
                if (localDevices.TryGetValue(DEVICES.BOTTLE_READER, out deviceOn))
                    if (deviceOn)
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.BottleReader, true);

                if (localDevices.TryGetValue(DEVICES.CARD_READER, out deviceOn))
                    if (deviceOn)
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.CardReader, true);

                if (localDevices.TryGetValue(DEVICES.FLUIDICS, out deviceOn))
                    if (deviceOn) {
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.BufferPump, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.ImmobilizePump, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.PressurePump, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.PumpManifoldValves, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.VacuumPump, true);
                    }

                if (localDevices.TryGetValue(DEVICES.IMAGER, out deviceOn))
                    if (deviceOn)
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Camera, true);

                // Heater1, Heater2 and CardManifoldValves are reported from this rail, not from
                // FLUIDICS.
                if (localDevices.TryGetValue(DEVICES.MOTORS_AND_DRAWER, out deviceOn))
                    if (deviceOn) {
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.CardManifoldValves, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Clamp, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Heater1, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Heater2, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.XYMotors, true);
                    }

                if (localDevices.TryGetValue(DEVICES.Z_MOTOR, out deviceOn))
                    if (deviceOn)
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.ZMotor, true);

                if (localDevices.TryGetValue(DEVICES.OPTICS, out deviceOn))
                    if (deviceOn) {
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Dichroic, true);
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.LightEngine, true);
                    }

                if (localDevices.TryGetValue(DEVICES.LOGO1, out deviceOn))
                    if (deviceOn)
                        devicesOn.Add(SystemLibrary.SYSTEM_DEVICE.Logo, true);
            } catch (Exception e) {
                // Logged and rethrown, so GetPower failures always surface to the caller as
                // exceptions.
                _logger.DebugFormat("Exception occurred during Get Power: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Routes one device to the component that owns its power: the readers and logo through
        /// their static helpers, camera, clamp, optics and motors through the analyzer manager, and
        /// pumps, valves and heaters through the fluidics manager. Simulation returns SUCCESS at
        /// once. An unrecognised device yields E_INVALID_DEVICE_NAME.
        /// </summary>
        public RESULT EnablePower (SystemLibrary.SYSTEM_DEVICE device, bool enable) {
            var rs = RESULT.SUCCESS;

            if (_simulate)
                return rs;

            try {
                switch (device) {
                    case SystemLibrary.SYSTEM_DEVICE.BottleReader:
                        rs = BottleReader.EnablePower(enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.CardReader:
                        rs = CardReader.EnablePower(enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Logo:
                        rs = Logo.EnablePower(enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Camera:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.CAMERA, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Clamp:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.CLAMP, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.LightEngine:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.LIGHT_ENGINE, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Dichroic:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.DICHROIC, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.XYMotors:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.XY_MOTORS, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.ZMotor:
                        rs = _analyzerPowerManager.EnablePower(AnalyzerLib.PowerManager.ANALYZER_DEVICE.Z_MOTOR, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.BufferPump:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.BUFFER_PUMP, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.CardManifoldValves:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.CARD_MANIFOLD_VALVES, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Heater1:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.HEATER_1, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.Heater2:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.HEATER_2, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.ImmobilizePump:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.IMMOBILIZATION_PUMP, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.PumpManifoldValves:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.PUMP_MANIFOLD_VALVES, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.PressurePump:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.PRESSURE_PUMP, enable);
                        break;
                    case SystemLibrary.SYSTEM_DEVICE.VacuumPump:
                        _fluidicsPowerManager.EnablePower(MicroFluidicsLib.PowerManager.FLUIDICS_DEVICE.VACUUM_PUMP, enable);
                        break;
                    default:
                        rs = RESULT.E_INVALID_DEVICE_NAME;
                        break;
                }
                // The settle wait runs after every case, including an unrecognised device, so each
                // non-simulated call takes at least 10 seconds.
                Thread.Sleep(PowerSettleDelayMs);
            } catch (Exception e) {
                // Any exception from the routed call becomes E_INTERNAL_ERROR and skips the settle
                // wait.
                _logger.DebugFormat("Exception during Enable Power: {0} " + e.Message, device);
                rs = RESULT.E_INTERNAL_ERROR;
            }
            return rs;
        }
    }
}
