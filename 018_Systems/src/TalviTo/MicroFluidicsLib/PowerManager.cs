/*
 * Switches power to the fluidics devices and reads back which of them are on, using the system
 * interface board driver unless simulation was chosen at construction. The whole-set EnablePower
 * calls the per-device overload once per device, and that overload maps each device to a static
 * EnablePower on its device class and then waits one second. GetPower starts an asynchronous
 * driver request and polls flags, guarded by a lock, until the callback reports an outcome or a
 * ten-second deadline passes. It then converts the board's DEVICES map into FLUIDICS_DEVICE
 * entries. In simulation both paths only log.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.MicroFluidicsLib
{
    public class PowerManager
    {
        /// <summary>
        /// The upper-case members are aliases that share the underlying values of the first eight,
        /// so a switch case or dictionary key matches either spelling.
        /// </summary>
        public enum FLUIDICS_DEVICE
        {
            BufferPump,
            CardManifoldValves,
            Heater1,
            Heater2,
            ImmobilizePump,
            PumpManifoldValves,
            PressurePump,
            VacuumPump,
            // names the system library (023) uses
            BUFFER_PUMP = BufferPump,
            CARD_MANIFOLD_VALVES = CardManifoldValves,
            HEATER_1 = Heater1,
            HEATER_2 = Heater2,
            IMMOBILIZATION_PUMP = ImmobilizePump,
            PUMP_MANIFOLD_VALVES = PumpManifoldValves,
            PRESSURE_PUMP = PressurePump,
            VACUUM_PUMP = VacuumPump
        }

        /// <summary>
        /// Upper bound on how long GetPower waits for the asynchronous power response before it
        /// raises a TimeoutException.
        /// </summary>
        private const int PowerReadyTimeoutMs = 10000;

        private readonly bool _simulate;
        private ILog _logger = LogManager.GetLogger(typeof(PowerManager));

        public PowerManager(bool simulate)
        {
            _simulate = simulate;
        }

        /// <summary>
        /// Eight devices are switched in a fixed order. Outside simulation each call ends with a
        /// one-second sleep, so a full pass takes about eight seconds. If one device throws, those
        /// already handled keep their new state, and the failure is logged and rethrown unchanged.
        /// </summary>
        public void EnablePower(bool enable)
        {
            try
            {
                EnablePower(FLUIDICS_DEVICE.BufferPump, enable);
                EnablePower(FLUIDICS_DEVICE.CardManifoldValves, enable);
                EnablePower(FLUIDICS_DEVICE.Heater1, enable);
                EnablePower(FLUIDICS_DEVICE.Heater2, enable);
                EnablePower(FLUIDICS_DEVICE.ImmobilizePump, enable);
                EnablePower(FLUIDICS_DEVICE.PumpManifoldValves, enable);
                EnablePower(FLUIDICS_DEVICE.PressurePump, enable);
                EnablePower(FLUIDICS_DEVICE.VacuumPump, enable);
            }
            catch (Exception)
            {
                _logger.ErrorFormat("Failure during Microfluidics power {0} ", enable ? "enable" : "disable");
                throw;
            }
        }

        /// <summary>
        /// Reports powered devices as a dictionary that holds only true entries; devices that are
        /// off are absent rather than mapped to false. Errors are logged and not rethrown, so the
        /// caller gets an empty or partly filled dictionary instead of an exception.
        /// </summary>
        public void GetPower(
            out Dictionary<FLUIDICS_DEVICE, bool> devicesOn)
        {
            devicesOn = null;

            if (_simulate)
            {
                _logger.DebugFormat("Simulated: getPower via MicroFluidicsLib.");
                devicesOn = new Dictionary<FLUIDICS_DEVICE, bool>();
                return;
            }

            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;
                devicesOn = new Dictionary<FLUIDICS_DEVICE, bool>();
                Dictionary<DEVICES, bool> localDevices = new Dictionary<DEVICES, bool>();
                object sync = new object();

                ISystemInterface driver;
                if (_simulate)
                {
                    var realBoardFactory = new MockSystemInterfaceCreator();
                    driver = realBoardFactory.Create();
                }
                else
                {
                    var realBoardFactory = new SystemInterfaceCreator();
                    driver = realBoardFactory.Create();
                }
                // The callback may run on another thread, so the flags and the device map are
                // written under the same lock the polling loop reads. Waiting and StaleResponse
                // set no flag, so polling goes on, although the latest map is still stored.
                driver.GetPower(response =>
                {
                    lock (sync)
                    {
                        switch (response.CurrentState)
                        {
                            case AsyncResponse.State.Succeeded:
                                completedSuccessfully = true;
                                break;
                            case AsyncResponse.State.Cancelled:
                            case AsyncResponse.State.FailedError:
                                completedFailed = true;
                                break;
                            case AsyncResponse.State.StaleResponse:
                            case AsyncResponse.State.Waiting:
                                break;
                        }
                        localDevices = response.Enabled;
                    }
                });

                // Polls every millisecond and releases the lock before each sleep so the callback
                // can enter. With the 10000 ms limit, a response that never succeeds or fails ends
                // in a TimeoutException, which the catch below logs.
                var deadline = DateTime.UtcNow.AddMilliseconds(PowerReadyTimeoutMs);
                while (true)
                {
                    lock (sync)
                    {
                        if (completedSuccessfully || completedFailed) break;
                    }
                    if (DateTime.UtcNow >= deadline)
                    {
                        throw new TimeoutException("Timed out getting power.");
                    }
                    Thread.Sleep(1);
                }
                if (completedFailed)
                {
                    // A cancelled or failed response drops the map and leaves an empty result.
                    devicesOn = new Dictionary<FLUIDICS_DEVICE, bool>();
                    throw new Exception("Failed Getting power.");
                }

                bool enabled;
                if (localDevices.TryGetValue(DEVICES.BP, out enabled))
                {
                    if (enabled) { devicesOn.Add(FLUIDICS_DEVICE.BufferPump, true); }
                }
                // One board flag stands for three devices: when CM is on, the card manifold valves
                // and both heaters are all reported on.
                if (localDevices.TryGetValue(DEVICES.CM, out enabled))
                {
                    if (enabled)
                    {
                        devicesOn.Add(FLUIDICS_DEVICE.CardManifoldValves, true);
                        devicesOn.Add(FLUIDICS_DEVICE.Heater1, true);
                        devicesOn.Add(FLUIDICS_DEVICE.Heater2, true);
                    }
                }
                if (localDevices.TryGetValue(DEVICES.BP, out enabled) && enabled)
                {
                    devicesOn.Add(FLUIDICS_DEVICE.ImmobilizePump, true);
                    devicesOn.Add(FLUIDICS_DEVICE.PressurePump, true);
                    devicesOn.Add(FLUIDICS_DEVICE.PumpManifoldValves, true);
                    devicesOn.Add(FLUIDICS_DEVICE.VacuumPump, true);
                }
            }
            catch (Exception e)
            {
                _logger.DebugFormat("Exception occurred during Get Power for Camera: " + e.Message);
            }
        }

        public void EnablePower(FLUIDICS_DEVICE device, bool enable)
        {
            if (_simulate)
            {
                _logger.DebugFormat("Simulated: {0} power via MicroFluidicsLib: {1}",
                    enable ? "Enable" : "Disable", device);
                return;
            }

            // The static calls carry no device, so each pair reaches the same control: both liquid
            // pumps go to LiquidPump, both valve manifolds to BinaryValve, both heaters to Heater
            // and both air pumps to AirPump.
            switch (device)
            {
                case FLUIDICS_DEVICE.BufferPump:
                    LiquidPump.EnablePower(enable);
                    break;
                case FLUIDICS_DEVICE.CardManifoldValves:
                    BinaryValve.EnablePower(enable);
                    break;
                case FLUIDICS_DEVICE.Heater1:
                case FLUIDICS_DEVICE.Heater2:
                    Heater.EnablePower(enable);
                    break;
                case FLUIDICS_DEVICE.ImmobilizePump:
                    LiquidPump.EnablePower(enable);
                    break;
                case FLUIDICS_DEVICE.PumpManifoldValves:
                    BinaryValve.EnablePower(enable);
                    break;
                case FLUIDICS_DEVICE.PressurePump:
                case FLUIDICS_DEVICE.VacuumPump:
                    AirPump.EnablePower(enable);
                    break;
                default:
                    _logger.DebugFormat("Invalid attempt to enable power via MicroFluidicsLib: {0}",
                        device);
                    break;
            }
            // Fixed one-second pause after every real call, including an unrecognised device that
            // falls to the default branch.
            Thread.Sleep(1000);
        }
    }
}
