using System;
using System.Linq;
using System.Threading.Tasks;
using nCounterHW.Shared.Types;
using System.Diagnostics.CodeAnalysis;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using SystemInterfaceBoardDriver.MockTask;


namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// ISystemInterface with no board behind it. Valve bytes are held in memory, the synchronous
    /// calls return fixed results and the async calls start mock tasks on the shared scheduler.
    /// </summary>
    public class MockSystemInterface : ISystemInterface
    {
        private readonly FifoTaskScheduler _taskScheduler;
        /// <summary>
        /// The constructor is public, so instances other than Instance can exist. Each one has its
        /// own valve bytes but shares the static Driver and the scheduler.
        /// </summary>
        private static MockSystemInterface _instance;
        private static readonly object LockObject = new Object();

        /// <summary>
        /// These hold the last bytes given to ActivateCardManifoldValves and
        /// ActivatePumpManifoldValves. The synchronous GetValveStatus reads them and
        /// ResetValveStatus sets them back to 0.
        /// </summary>
        private byte _cardManifoldByte1;
        private byte _cardManifoldByte2;
        private byte _cardManifoldByte3;
        private byte _pumpManifoldByte1;
        private byte _pumpManifoldByte2;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MockSystemInterface()
        {
            // Driver is static, so every construction replaces the driver used by the tasks of all
            // instances.
            Driver = new MockDriver();
            // All instances queue their tasks on the one FifoTaskScheduler.Instance.
            _taskScheduler = FifoTaskScheduler.Instance;
            _cardManifoldByte1 = 0;
            _cardManifoldByte2 = 0;
            _cardManifoldByte3 = 0;
            _pumpManifoldByte1 = 0;
            _pumpManifoldByte2 = 0;
        }

        /// <summary>
        /// Return the singleton instance.
        /// </summary>
        /// <returns>The singleton instance.</returns>
        public static MockSystemInterface Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (LockObject)
                    {
                        // The inner check stops two threads that both found null from each
                        // creating an instance.
                        if (_instance == null)
                        {
                            _instance = new MockSystemInterface();
                        }
                    }
                }

                return _instance;
            }
        }

        private static IDriver Driver { get; set; }

        /// <summary>
        /// A new CopleyErrors is returned on each call. No Copley errors are stored between calls.
        /// </summary>
        public CopleyErrors GetCopleyErrors()
        {
            return new CopleyErrors();
        }

        /// <summary>
        /// Retrieve valve indicator status from the UI board.
        /// </summary>
        /// <param name="byte1">valve indicator byte</param>
        /// <param name="byte2">valve indicator byte</param>
        /// <param name="byte3">valve indicator byte</param>
        /// <param name="module">the module to get the valve status</param>
        public void GetValveStatus(SYSTEM_MODULE module, out byte byte1, out byte byte2, out byte byte3)
        {
            // Only the card and pump manifolds hold valve bytes. Any other module throws.
            switch (module)
            {
                case SYSTEM_MODULE.CARD_MANIFOLD:
                    byte1 = _cardManifoldByte1;
                    byte2 = _cardManifoldByte2;
                    byte3 = _cardManifoldByte3;
                    break;

                case SYSTEM_MODULE.PUMP_MANIFOLD:
                    byte1 = _pumpManifoldByte1;
                    byte2 = _pumpManifoldByte2;
                    // The pump manifold holds two bytes, so byte3 is always 0 for it.
                    byte3 = 0;
                    break;

                default:
                    throw new Exception("GetValveStatus() - Invalid Module Requested:" + module);
            }
        }

        /// <summary>
        /// Retrieve valve indicator status from the UI board.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="module">the module to get the valve status</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetValveStatus(Action<ValveResponse> callback, SYSTEM_MODULE module)
        {
            // The stored bytes are not passed to these tasks. They get only the callback and
            // Driver.
            switch (module)
            {
                case SYSTEM_MODULE.CARD_MANIFOLD:
                {
                    var task = new MockGetCardValveTask(callback, Driver) {TaskScheduler = _taskScheduler};
                    return task.Start();
                }
                case SYSTEM_MODULE.PUMP_MANIFOLD:
                {
                    var task = new MockGetPumpValveTask(callback, Driver) {TaskScheduler = _taskScheduler};
                    return task.Start();
                }
                default:
                    throw new Exception("GetValveStatus() - Invalid Module Requested:" + module);
            }
        }
        
        /// <summary>
        /// Reset the stored valve indicator status.
        /// </summary>
        /// <param name="module">the module to reset the valve status</param>
        public void ResetValveStatus(SYSTEM_MODULE module)
        {
            // Only the stored bytes are cleared. Other modules throw, as in GetValveStatus.
            switch (module)
            {
                case SYSTEM_MODULE.CARD_MANIFOLD:
                    _cardManifoldByte1 = 0;
                    _cardManifoldByte2 = 0;
                    _cardManifoldByte3 = 0;
                    break;

                case SYSTEM_MODULE.PUMP_MANIFOLD:
                    _pumpManifoldByte1 = 0;
                    _pumpManifoldByte2 = 0;
                    break;

                default:
                    throw new Exception("ResetValveStatus() - Invalid Module Requested:" + module);
            }
        }

        /// <summary>
        /// Enable/disables/toggles power delivery to device.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="device">Device to enable/disable/toggle.</param>
        /// <param name="enable">Enable/disable/toggle bit.</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken EnablePower(Action<PowerResponse> callback, DEVICES device, bool enable)
        {
            // Only enable reaches the task. device is not used.
            var task = new MockPowerTask(callback, Driver, enable) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        
        /// <summary>
        /// Enable/disables/toggles power delivery to device.
        /// </summary>
        /// <param name="device">Device to enable/disable/toggle.</param>
        /// <param name="enable">Enable/disable/toggle bit.</param>
        /// <returns>RESULT.SUCCESS</returns>
        public RESULT EnablePower(DEVICES device, bool enable)
        {
            // Both arguments are ignored, and the result is always SUCCESS.
            return RESULT.SUCCESS;
        }
        
        /// <summary>
        /// Enable/disables/toggles power delivery to device. Sets the bit selected under the device requested, and retains all 
        /// the other prior set bit states.
        /// </summary>
        /// <param name="device">Device to enable/disable/toggle.</param>
        /// <param name="enable">Enable/disable/toggle bit.</param>
        /// <returns>RESULT.SUCCESS</returns>
        public RESULT EnablePowerSafe(DEVICES device, bool enable)
        {
            // Both arguments are ignored, and the result is always SUCCESS.
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Retrieves the enabled state for all devices that are taken in by the system interface board.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetPower(Action<GetPowerResponse> callback)
        {
            // The task gets only the callback and Driver. Nothing held by this class is passed to
            // it.
            var task = new MockGetPowerTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Method to set the system's valves.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="valveSet1">Valve set code.</param>
        /// <param name="valveSet2">Valve set code.</param>
        /// <param name="valveSet3">Valve set code.</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken ActivateCardManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2, byte valveSet3)
        {
            // The bytes are stored before the task starts and whatever its outcome, so a
            // synchronous GetValveStatus right after this returns them.
            _cardManifoldByte1 = valveSet1;
            _cardManifoldByte2 = valveSet2;
            _cardManifoldByte3 = valveSet3;

            var task = new MockTask.MockTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        /// <summary>
        /// Method to set the system's valves.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="valveSet1">Valve set code.</param>
        /// <param name="valveSet2">Valve set code.</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken ActivatePumpManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2)
        {
            // Only two bytes are kept for the pump manifold, matching its two-byte read in
            // GetValveStatus.
            _pumpManifoldByte1 = valveSet1;
            _pumpManifoldByte2 = valveSet2;

            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }
        
        /// <summary>
        /// Method to set the LED state
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="color">LED color to drive</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken ActivateLED(Action<AsyncResponse> callback, LED_COLOR color)
        {
            // color is not used.
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve LED status
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetLEDStatus(Action<LEDStatusResponse> callback)
        {
            var task = new MockLEDStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        /// <summary>
        /// Retrieve LED temperature
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>Task</returns>
        public AsyncToken GetLEDTemperature(Action<LEDTemperatureResponse> callback)
        {
            var task = new MockLEDTemperatureTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Method to set a heater temperature 
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="heater">Heater to set.</param>
        /// <param name="enable">true to enable</param>
        /// <param name="temperature">The target temperature</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken SetHeaterTemperature(Action<AsyncResponse> callback, HEATER heater, bool enable, double temperature)
        {
            // None of heater, enable or temperature reaches the task.
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve heater data.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="heater">The target heater</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetHeaterTemperature(Action<HeaterResponse> callback, HEATER heater)
        {
            var task = new MockHeaterTask(callback, Driver) {TaskScheduler = _taskScheduler};
            // Heater is set on the response before Start, so the callback can see which heater was
            // asked for.
            task.Response.Heater = heater;
            return task.Start();
        }

        /// <summary>
        /// Turn the air pump on/off.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="pump">Air pump to turn on/off.</param>
        /// <param name="enable">true to enable pump activity</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken ActivateAirPump(Action<AsyncResponse> callback, PUMP pump, bool enable)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve the air pressure sensor data.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>Task</returns>
        public AsyncToken GetAirPumpPressure(Action<AirPressureResponse> callback)
        {
            var task = new MockAirPressureTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Method to set the clamp motor
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="closed"> true for engage, false otherwise</param>
        /// <returns>Task</returns>
        public AsyncToken SetClampMotor(Action<ClampStatusResponse> callback, bool closed)
        {
            // closed is passed on to the task, unlike most arguments in this class.
            var task = new MockClampStatusTask(callback, Driver, closed) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve the clamp motor status
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken for the clamp task</returns>
        public AsyncToken GetClampStatus(Action<ClampStatusResponse> callback)
        {
            // A generic MockTask is used here, and no clamp state is passed to it.
            var task = new MockTask.MockTask<ClampStatusResponse>(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve pumps data
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetFluidicPumpPressure(Action<FluidicPumpResponse> callback)
        {
            var task = new MockFluidicPumpTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve temperature sensors data.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="module">the target module</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetModuleTemperature(Action<ModuleTemperatureResponse> callback, SYSTEM_MODULE module)
        {
            // module is not used. Every module gets the same task.
            var task = new MockTemperatureResponseTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Retrieve the bottle level sensors data.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetBottleLevelStatus(Action<BottleLevelStatusResponse> callback)
        {
            var task = new MockBottleLevelStatusTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve the SystemInterface Board Driver info.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetSystemInterfaceBoardDriverInfo(Action<SystemInterfaceBoardDriverInfoResponse> callback)
        {
            var task = new MockSystemInterfaceBoardDriverInfoTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Enable/disable/toggle a fan.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="fan">the target fan</param>
        /// <param name="enable">the target state</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken EnableFan(Action<AsyncResponse> callback, SYSTEM_FAN fan, bool enable)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Retrieve the fan status.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetFanStatus(Action<FanStatusResponse> callback)
        {
            var task = new MockTask.MockTask<FanStatusResponse>(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Resets the Control Board (via WDOG timeout)
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken ResetControlBoard(Action<AsyncResponse> callback)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }
        
        /// <summary>
        /// Enable the copley controllers.
        /// </summary>
        /// <returns>RESULT.SUCCESS</returns>
        public RESULT EnableCopleyController(COPLEY_DEVICE device, bool enable)
        {
            // Both arguments are ignored, and the result is always SUCCESS.
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Method to set the copley controllers to power off/on.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <param name="enable">powers on(true) / powers off(false) the copley device</param>
        /// <param name="device">the target device</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken EnableCopleyController(Action<AsyncResponse> callback, COPLEY_DEVICE device, bool enable)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }
        
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetCopleyStatus(Action<CopleyStatusResponse> callback)
        {
            var task = new MockTask.MockTask<CopleyStatusResponse>(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Disable the power to all copley motor controllers.
        /// </summary>
        /// <param name="callback">callback method for async responses</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken DisableAllCopleyControllers(Action<AsyncResponse> callback)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Method to get the system's sensor status.
        /// </summary>
        /// <param name="callback">Method to call when task is complete</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetSystemSensorStatus(Action<SystemSensorStatusResponse> callback)
        {
            var task = new MockTask.MockTask<SystemSensorStatusResponse>(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }


        /// <summary>
        /// Method to get the system's sensor status.
        /// </summary>
        /// <returns>the sensor status bits</returns>
        public int GetSystemSensorStatus()
        {
            // DoWork runs on the caller's thread and does not go through the scheduler.
            var task = new MockSystemSensorStatusTask(Driver);
            return task.DoWork();
        }


        /// <summary>
        /// Method to check card door sensor.
        /// </summary>
        /// <returns>the sensor check result</returns>
        public bool CheckCardSensorTilt(bool resetSensor)
        {
            // This also runs on the caller's thread. resetSensor is passed on to the task.
            var task = new MockCardSensorTiltTask(Driver, resetSensor);
            return task.DoWork();
        }

        /// <summary>
        /// Method to check the board's card sensor value.
        /// </summary>
        /// <returns>current sensor value</returns>
        public int CheckCardSensorTiltValue()
        {
            // Always 0x800, whatever the state of the board.
            return 0x800;
        }

        /// <summary>
        /// Method to get the system's readiness status.
        /// </summary>
        /// <param name="callback">Method to call when task is complete</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken GetSystemReadiness(Action<SystemReadinessResponse> callback)
        {
            var task = new MockSystemReadinessStatusTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        
        /// <summary>
        /// Method to get the system's readiness status.
        /// </summary>
        /// <returns>the readiness response</returns>
        public SystemReadinessResponse GetSystemReadiness()
        {
            // The callback is empty because the response is returned directly. StartAndWait blocks
            // the caller until the task has run on the shared scheduler.
            var task = new MockSystemReadinessStatusTask(x => {}, Driver);
            return task.StartAndWait(_taskScheduler, true);
        }

        /// <summary>
        ///  Method to turn off/on the fluidic sensors.  Used on boot-up and then turn
        ///  off for protection when waiting.
        /// </summary>
        /// <param name="callback">Method to call when task is complete</param>
        /// <param name="osrTemperatureSetting">The osr temperature stetting.</param>
        /// <param name="osrPressureSetting">The osr pressure setting.</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken SetFluidicSensors(Action<AsyncResponse> callback, OSR_SETTING osrTemperatureSetting, OSR_SETTING osrPressureSetting)
        {
            var task = new MockTask.MockTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Send an ASCII message to the optical power meter.
        /// </summary>
        /// <param name="callback">Callback method to call when task is complete</param>
        /// <param name="requestedWavelength">requested wavelength data</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken OpticalPowerMeterWrite(Action<OpticalPowerMeterResponse> callback, string requestedWavelength)
        {
            // The request string is passed on to the task unchanged, as are the arguments of the
            // other optical power meter calls below.
            var task = new MockOpticalPowerMeterWriteTask(callback, Driver, requestedWavelength) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        /// <summary>
        /// OPM - module memory usage.
        /// </summary>
        /// <param name="callback">Callback method to call when task is complete</param>
        /// <param name="configurationRequest">requested configuration</param>
        /// <param name="configurationData">data to write</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken OpticalPowerMeterMemory(Action<OpmConfigurationResponse> callback, string configurationRequest, string configurationData)
        {
            var task = new MockOpticalPowerMeterMemoryTask(callback, Driver, configurationRequest, configurationData) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        /// <summary>
        /// OPM - calibration routines.
        /// </summary>
        /// <param name="callback">Callback method to call when task is complete</param>
        /// <param name="val1">calibration routine setting</param>
        /// <param name="val2">calibration routine setting</param>
        /// <param name="val3">calibration routine setting</param>
        /// <returns>AsyncToken from the operation started.</returns>
        public AsyncToken OpticalPowerMeterCalibration(Action<OPMCalibrationResponse> callback, string val1, string val2, string val3)
        {
            var task = new MockOpticalPowerMeterCalibrationTask(callback, Driver, val1, val2, val3) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
    }
}
