/*
 * Presents the system interface board as one shared singleton that turns each request into a task
 * object, gives it the shared Driver and the shared FifoTaskScheduler, starts it and returns its
 * AsyncToken, with results delivered to the caller's callback. A few methods block instead, either
 * by starting the asynchronous version and polling flags set in the callback, or by calling
 * StartAndWait on the scheduler. Valve bytes last requested are cached in private fields so they
 * can be read back without a task. Copley error lists live in a static object behind their own
 * lock, and one power path follows up with readiness reads that absorb over-current errors which
 * clear on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using TalviTo.Utility;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.MockTask;
using SystemInterfaceBoardDriver.Response;
using SystemInterfaceBoardDriver.Tasks;

namespace SystemInterfaceBoardDriver
{
    public sealed class SystemInterface : ISystemInterface, ICopleyErrorsInterface
    {
        #region Fields

        /// <summary>
        /// Every task started by this class is queued on this one scheduler, fetched once in the
        /// constructor.
        /// </summary>
        private readonly FifoTaskScheduler _taskScheduler;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SystemInterface));
        /// <summary>
        /// Guards only the creation of the singleton in Instance; Copley errors use the separate
        /// CopleyLockObject.
        /// </summary>
        private static readonly object LockObject = new object();

        private static SystemInterface _instance;

        /// <summary>
        /// Last valve bytes passed to ActivateCardManifoldValves; GetValveStatus returns these
        /// without asking the board, and ResetValveStatus zeroes them.
        /// </summary>
        private byte _cardManifoldByte1;
        private byte _cardManifoldByte2;
        private byte _cardManifoldByte3;

        /// <summary>
        /// The same cache for the pump manifold, which has only two valve bytes.
        /// </summary>
        private byte _pumpManifoldByte1;
        private byte _pumpManifoldByte2;
        #endregion

        #region Public Properties

        private bool ConfigConsumed { get; set; }
        #endregion

        /// <summary>
        /// Private so that Instance is the only way to build the object. The settings file is
        /// applied before Driver is created; a failed update is only logged, and construction still
        /// goes on to create the Driver and take the scheduler.
        /// </summary>
        private SystemInterface()
        {
            if (!ConfigConsumed)
            {
                ConfigConsumed = true;
                var config = new DllAppConfigFile();
                config.SetCustomNamespace("SystemInterfaceBoardDriver.Properties.Settings");
                // The settings file is located from this assembly's code base path, which Update
                // receives together with the default settings object.
                var absolutePathWithFilename = Assembly.GetExecutingAssembly().CodeBase;
               
                if (!config.Update(Properties.Settings.Default, absolutePathWithFilename))
                {
                    Logger.Error("Unable to load SystemInterface config file.");
                }
            }
            // Driver is static, so this single assignment serves every task created by any method
            // of the class.
            Driver = new Driver();
           
            _taskScheduler = FifoTaskScheduler.Instance;
            _cardManifoldByte1 = 0;
            _cardManifoldByte2 = 0;
            _cardManifoldByte3 = 0;
            _pumpManifoldByte1 = 0;
            _pumpManifoldByte2 = 0;
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each constructing one.
        /// </summary>
        public static SystemInterface Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Lock the class object while checking to see if an instance already
                    // exists. This allows the singleton to support a multithreaded
                    // application.
                    // 
                    lock (LockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new SystemInterface();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Handed to every task constructor below; set once by the constructor.
        /// </summary>
        private static IDriver Driver { get; set; }
        #region ICopleyErrorsInterface methods
        
         
        /// <summary>
        /// Starts with an empty device list and is replaced as a whole by SetCopleyErrors; read and
        /// written only while holding CopleyLockObject.
        /// </summary>
        private static CopleyErrors CopleyErrors { get; set; } = new CopleyErrors(new List<COPLEY_DEVICE>());
        private static object CopleyLockObject { get; set; } = new object();

        /// <summary>
        /// Builds a new CopleyErrors from the stored Errors while the lock is held, so callers
        /// never receive the stored object itself and a concurrent SetCopleyErrors cannot swap it
        /// partway through.
        /// </summary>
        public CopleyErrors GetCopleyErrors()
        {
            CopleyErrors copleyErrors;
            lock (CopleyLockObject)
            {
                copleyErrors = new CopleyErrors(CopleyErrors.Errors);
            }
            return copleyErrors;
        }

        /// <summary>
        /// Replaces the stored object instead of changing it in place, under the same lock that
        /// GetCopleyErrors takes.
        /// </summary>
        public void SetCopleyErrors(List<COPLEY_DEVICE> copleyErrorsIn)
        {
            lock (CopleyLockObject)
            {
                CopleyErrors = new CopleyErrors(copleyErrorsIn);
            }
        }
        #endregion

        #region ISystemInterface Methods

        /// <summary>
        /// Reports the cached bytes, not a live board reading. A pump manifold request always gets
        /// zero in byte3, and any module other than the two manifolds throws.
        /// </summary>
        public void GetValveStatus(SYSTEM_MODULE module, out byte byte1, out byte byte2, out byte byte3)
        {
            if (module == SYSTEM_MODULE.CARD_MANIFOLD)
            {
                byte1 = _cardManifoldByte1;
                byte2 = _cardManifoldByte2;
                byte3 = _cardManifoldByte3;
            }
            else if (module == SYSTEM_MODULE.PUMP_MANIFOLD)
            {
                byte1 = _pumpManifoldByte1;
                byte2 = _pumpManifoldByte2;
                byte3 = byte.MinValue; // Because Pump manifold doesn't have byte 3
            }
            else
            {
                throw new Exception("GetValveStatus() - Invalid Module Requested:" + module);
            }
        }

        /// <summary>
        /// Unlike the out-parameter overload, this reads the valve state through a task for the
        /// chosen manifold; other modules throw before any task is created.
        /// </summary>
        public AsyncToken GetValveStatus(Action<ValveResponse> callback, SYSTEM_MODULE module)
        {
            if (module == SYSTEM_MODULE.CARD_MANIFOLD)
            {
                var task = new GetCardValveTask(callback, Driver) { TaskScheduler = _taskScheduler };
                return task.Start();
            }
            if (module == SYSTEM_MODULE.PUMP_MANIFOLD)
            {
                var task = new GetPumpValveTask(callback, Driver) { TaskScheduler = _taskScheduler };
                return task.Start();
            }
            throw new Exception("GetValveStatus() - Invalid Module Requested:" + module);
        }

        /// <summary>
        /// Only clears the cached bytes; no task is started, so nothing is sent to the board by
        /// this call.
        /// </summary>
        public void ResetValveStatus(SYSTEM_MODULE module)
        {
            if (module == SYSTEM_MODULE.CARD_MANIFOLD)
            {
                _cardManifoldByte1 = 0;
                _cardManifoldByte2 = 0;
                _cardManifoldByte3 = 0;
            }
            else if (module == SYSTEM_MODULE.PUMP_MANIFOLD)
            {
                _pumpManifoldByte1 = 0;
                _pumpManifoldByte2 = 0;
            }
            else
            {
                throw new Exception("ResetValveStatus() - Invalid Module Requested:" + module);
            }
        }

        /// <summary>
        /// The device and on/off flag go to a PowerTask, and the outcome arrives through the
        /// callback.
        /// </summary>
        public AsyncToken EnablePower(Action<PowerResponse> callback, DEVICES device, bool enable)
        {
            var task = new PowerTask(callback, Driver, device, enable) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Blocking wrapper over the asynchronous EnablePower. Returns SUCCESS, or else
        /// POWER_ON_ERROR when enable is true and POWER_OFF_ERROR when it is false, both when the
        /// task ends badly and when starting it throws.
        /// </summary>
        public RESULT EnablePower(DEVICES device, bool enable)
        {
            var resultNegative = enable ? RESULT.POWER_ON_ERROR : RESULT.POWER_OFF_ERROR;
            var desiredState = enable ? "on" : "off";
            try
            {
                var completedSuccessfully = false;
                var completedFailed = false;
                //Append if exist..
                var errors = new List<int>();

                // The callback sets one of two flags that the loop below polls; Unknown and
                // InProgress updates leave both false, so the wait goes on.
                EnablePower(response =>{
                    switch (response.CurrentState)
                    {
                        case AsyncResponse.State.Completed:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.Canceled:
                        case AsyncResponse.State.Error:
                            completedFailed = true;
                            break;
                        case AsyncResponse.State.Unknown:
                        case AsyncResponse.State.InProgress:
                            break;
                    }
                    errors = response.Errors;
                }, device, enable);

                // Sleeps one millisecond per pass with no time limit, holding the caller's thread
                // until the task reports Completed, Canceled or Error.
                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                // Canceled and Error both end here, logged as a task that failed to complete.
                if (completedFailed)
                {
                    var sMsg = $"Failed to power {desiredState} {device}: Task failed to complete.";
                    Logger.Error(sMsg);
                    return resultNegative;
                }
                
                Logger.DebugFormat("Power to {0} successfully turned {1}", device, desiredState);

                return RESULT.SUCCESS;
            }
            catch (Exception ex)
            {
                var sMsg = $"Failed to power {desiredState} {device}: {ex.Message}";
                Logger.Error(sMsg);
                return resultNegative;
            }
        }
        
        /// <summary>
        /// This will consume transient over-current events and keep trying
        /// until we give up.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public RESULT EnablePowerSafe(DEVICES device, bool enable)
        {
            // A failed power call is returned as is, skipping the over-current checks.
            var result = EnablePower(device, enable);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }
            // Only after a successful switch does the caller wait through the readiness checks,
            // about ten seconds or more.
            return ConsumeTransientOverCurrentEvents();
        }

        /// <summary>
        /// This will attempt to consume transient over-current events
        /// and return them with out propagating to caller.  We should
        /// log summary results indicating the transient was resolved.
        /// If it cannot be resolved, we will return the over-current
        /// event to caller.
        /// </summary>
        /// <returns></returns>
        private RESULT ConsumeTransientOverCurrentEvents()
        {
            // Pause 10 seconds before first read, these
            // will go away after enable.
            Thread.Sleep(10*1000);
            // Keeps the latest readiness reading so that, after both attempts, the returned error
            // comes from the second read.
            SystemReadinessResponse response = null;

            // Attempt to evaluate the system readiness
            // several times consuming the over-current event
            // if possible.  We will return the original error 
            // to the caller if we cannot resolve the transient 
            // events.
            for (int iTry = 0; iTry < 2; iTry++)
            {
                // wait 50 ms to let the over-current flag from the
                // ADC reset if it was asserted
                Thread.Sleep(50); 
                // Blocking readiness read through StartAndWait on the shared scheduler.
                response = GetSystemReadiness();
                if (response.HasErrors)
                {             
                    // We want over-current events to be transient
                    // To this end, if there is only 1 over-current event
                    // we can consume it.
                    var overCurrentErrorCodeCount = GetOverCurrentErrorCodeCount(response);
                    // Example: Errors holding one over-current code and one other code gives 2 >
                    // 1, so the method returns at once with the RESULT for Errors[0], whichever of
                    // the two is first. With only over-current codes the counts are equal, so it
                    // sleeps one second and reads again.
                    if (response.Errors.Count > overCurrentErrorCodeCount)
                    {
                        // We have at least one over-current event and one other
                        // error.  We must return the other error and let caller
                        // decide.
                        return SystemInterfaceErrors.GetRESULT(response.Errors[0]);
                    } 
                    
                    // We have an over-current event and nothing else, we can consume
                    // this method and check it again later before deciding on returning
                    // the over-current event to caller.
                    Thread.Sleep(1*1000);
                }
                else
                {
                    // A clean read on the second attempt means an over-current seen on the first
                    // read has cleared, and only that case is logged; a clean first read returns
                    // silently.
                    if (iTry > 0)
                    {
                        Logger.Info("Transient over-current event ignored.");
                    }
                    return RESULT.SUCCESS;
                }
            }
            
            // Reached only when both reads held nothing but over-current codes; the worst-case
            // time in this method is about 10 s plus 2 × (50 ms + 1 s).
            Logger.Error("Over-current event did not go away.");
            return SystemInterfaceErrors.GetRESULT(response.Errors[0]);
        }

        /// <summary>
        /// Counts the codes that SystemInterfaceErrors.IsOverCurrent accepts, each occurrence
        /// separately; null Errors counts as zero.
        /// </summary>
        private int GetOverCurrentErrorCodeCount(AsyncResponse response)
        {
            var overCurrentErrorCodeCount = 0;
            if (response.Errors != null)
            {
                foreach (var value in response.Errors)
                {
                    if (SystemInterfaceErrors.IsOverCurrent(value))
                    {
                        overCurrentErrorCodeCount++;
                    }
                }
            }
            return overCurrentErrorCodeCount;
        }

        public AsyncToken GetPower(Action<GetPowerResponse> callback)
        {
            var task = new GetPowerTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// The cache is written before the task runs, so GetValveStatus reports these bytes even if
        /// the task later fails or is canceled.
        /// </summary>
        public AsyncToken ActivateCardManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2, byte valveSet3)
        {
            _cardManifoldByte1 = valveSet1;
            _cardManifoldByte2 = valveSet2;
            _cardManifoldByte3 = valveSet3;

            var task = new ActivateCardManifoldValvesTask(callback, Driver, valveSet1, valveSet2, valveSet3) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Caches the pump bytes the same way before the task starts.
        /// </summary>
        public AsyncToken ActivatePumpManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2)
        {
            _pumpManifoldByte1 = valveSet1;
            _pumpManifoldByte2 = valveSet2;

            var task = new ActivatePumpManifoldTask(callback, Driver, valveSet1, valveSet2) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken ActivateLED(Action<AsyncResponse> callback, LED_COLOR color)
        {
            var task = new ActivateLEDTask(callback, Driver, color) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetLEDStatus(Action<LEDStatusResponse> callback)
        {
            var task = new LEDStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetLEDTemperature(Action<LEDTemperatureResponse> callback)
        {
            var task = new LEDTemperatureTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// The enable flag and target temperature go to the task unchanged; no range check is made
        /// here.
        /// </summary>
        public AsyncToken SetHeaterTemperature(Action<AsyncResponse> callback, HEATER heater, bool enable, double temperature)
        {
            var task = new SetHeaterTemperatureTask(callback, Driver, heater, enable, temperature) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetHeaterTemperature(Action<HeaterResponse> callback, HEATER heater)
        {
            var task = new GetHeaterTemperatureTask(callback, Driver, heater) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken ActivateAirPump(Action<AsyncResponse> callback, PUMP pump, bool enable)
        {
            var task = new ActivateAirPumpTask(callback, Driver, pump, enable) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetAirPumpPressure(Action<AirPressureResponse> callback)
        {
            var task = new AirPressureTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// The closed flag picks the target clamp position, and the resulting clamp state comes
        /// back in a ClampStatusResponse.
        /// </summary>
        public AsyncToken SetClampMotor(Action<ClampStatusResponse> callback, bool closed)
        {
            var task = new ClampMoveTask(callback, Driver, closed) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetClampStatus(Action<ClampStatusResponse> callback)
        {
            var task = new GetClampStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetFluidicPumpPressure(Action<FluidicPumpResponse> callback)
        {
            var task = new ReadFluidicPressureTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// The module goes to the task without the manifold check that the valve methods apply.
        /// </summary>
        public AsyncToken GetModuleTemperature(Action<ModuleTemperatureResponse> callback, SYSTEM_MODULE module)
        {
            var task = new ModuleTemperatureTask(callback, Driver, module) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetBottleLevelStatus(Action<BottleLevelStatusResponse> callback)
        {
            var task = new BottleLevelStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        public AsyncToken GetSystemInterfaceBoardDriverInfo(Action<SystemInterfaceBoardDriverInfoResponse> callback)
        {
            var task = new SystemInterfaceBoardDriverInfoTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        #endregion

        #region ISystemInterfaceV8 Methods

        public AsyncToken EnableFan(Action<AsyncResponse> callback, SYSTEM_FAN fan, bool enable)
        {
            var task = new EnableFanTask(callback, Driver, fan, enable) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        public AsyncToken GetFanStatus(Action<FanStatusResponse> callback)
        {
            var task = new GetFanStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken ResetControlBoard(Action<AsyncResponse> callback)
        {
            var task = new ResetControlBoardTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Blocking wrapper over the asynchronous EnableCopleyController. Returns the RESULT of the
        /// first Copley-control error code found, otherwise UNKNOWN_ERROR if the task failed or
        /// starting it threw, otherwise SUCCESS.
        /// </summary>
        public RESULT EnableCopleyController(COPLEY_DEVICE device, bool enable)
        {
            var resultNegative = RESULT.UNKNOWN_ERROR;
            var enableStr = enable ? "enable" : "disable";
            // Shared message builder, so every failure path logs the same prefix followed by its
            // own detail.
            Func<string, string> errorMsg = sDetails =>
            {
                return $"Failed to {enableStr} {device}: {sDetails}";
            };
            try
            {
                var bComplete = false;
                AsyncResponse response = null;
                // Only a callback with HasCompleted set stores the response and releases the wait;
                // earlier callbacks are ignored.
                EnableCopleyController(responseParam =>
                {
                    if (responseParam.HasCompleted)
                    {
                        bComplete = true;
                        response = responseParam;
                    }
                }, device, enable);
                // The same unbounded one-millisecond poll; response is set in the same step as
                // bComplete, so it is non-null once the loop ends.
                while (!bComplete)
                {
                    Thread.Sleep(1);
                }
                if (response.HasErrors)
                {
                    var errorCodes = response.Errors;
                    // Example: with codes [X, C] where only C passes IsCopleyControl, X is skipped
                    // and GetRESULT(C) is returned, while the logged message is built from both
                    // codes. Errors with no Copley-control code fall through to the HasFailed
                    // check.
                    foreach (var errCode in errorCodes)
                    {
                        if (SystemInterfaceErrors.IsCopleyControl(errCode))
                        {
                            var sMsg = errorMsg(SystemInterfaceErrors.GetErrorMessage(errorCodes));
                            Logger.Error(sMsg);
                            return SystemInterfaceErrors.GetRESULT(errCode);
                        }
                    }
                }

                if (response.HasFailed)
                {
                    var sMsg = errorMsg("Task failed to complete.");
                    Logger.Error(sMsg);
                    return resultNegative;
                }
                
                // The "{1}d" format turns "enable" or "disable" into "enabled" or "disabled".
                Logger.DebugFormat("{0} successfully {1}d", device, enableStr);
                return RESULT.SUCCESS;
            }
            catch (Exception ex)
            {
                var sMsg = errorMsg(ex.Message);
                Logger.Error(sMsg);
            }
            // Reached only from the catch block, since every path in the try returns.
            return resultNegative;
        }

        public AsyncToken EnableCopleyController(Action<AsyncResponse> callback, COPLEY_DEVICE device, bool enable)
        {
            var task = new EnableCopleyControllerTask(callback, Driver, device, enable) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        public AsyncToken GetCopleyStatus(Action<CopleyStatusResponse> callback)
        {
            var task = new GetCopleyStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        
        /// <summary>
        /// Uses the EnableCopleyControllerTask constructor that takes neither a device nor an
        /// enable flag.
        /// </summary>
        public AsyncToken DisableAllCopleyControllers(Action<AsyncResponse> callback)
        {
            var task = new EnableCopleyControllerTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        #endregion

        #region ISystemInterfaceV9+ Methods

        /// <summary>
        /// Picks the exception worth reporting: an nCounterHWException is returned as is, and for
        /// an AggregateException the first inner nCounterHWException wins.
        /// </summary>
        private static Exception GetKeyException(Exception ex)
        {
            if (ex is nCounterHWException)
            {
                return ex;
            }
            if (ex is AggregateException)
            {
                var aex = ex as AggregateException;
                if (aex.InnerExceptions != null)
                {
                    foreach (var it in aex.InnerExceptions)
                    {
                        if (it is nCounterHWException)
                        {
                            return it;
                        }
                    }
                }

                // With no hardware exception inside, the aggregate's InnerException is used if its
                // message is non-empty; otherwise the original exception is returned.
                if (aex.InnerException != null && !string.IsNullOrEmpty(aex.InnerException.Message))
                {
                    return aex.InnerException;
                }
            }
            return ex;
        }

        public AsyncToken GetSystemSensorStatus(Action<SystemSensorStatusResponse> callback)
        {
            var task = new SystemSensorStatusTask(callback, Driver) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// Blocking read: the callback does nothing because the value is taken from the response
        /// returned by StartAndWait.
        /// </summary>
        public int GetSystemSensorStatus()
        {
            var task = new SystemSensorStatusTask(x => { }, Driver);
            var response = task.StartAndWait(_taskScheduler, true);
            return response.SystemSensorsStatus;
        }

        /// <summary>
        /// resetSensor goes to the task, and the answer is the response's CardJammed() verdict.
        /// </summary>
        public bool CheckCardSensorTilt(bool resetSensor)
        {
            var task = new CardSensorTiltTask(Driver, resetSensor);
            var response = task.StartAndWait(_taskScheduler, true);
            return response.CardJammed();
        }

        /// <summary>
        /// Runs the same task without a reset and returns the raw CardTilt value instead of the
        /// jammed verdict.
        /// </summary>
        public int CheckCardSensorTiltValue()
        {
            var task = new CardSensorTiltTask(Driver, false);
            var response = task.StartAndWait(_taskScheduler, true);
            return response.CardTilt;
        }

        public AsyncToken GetSystemReadiness(Action<SystemReadinessResponse> callback)
        {
            var task = new SystemReadinessStatusTask(callback, Driver) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// Blocking readiness read, used by ConsumeTransientOverCurrentEvents; the returned
        /// response carries the error codes.
        /// </summary>
        public SystemReadinessResponse GetSystemReadiness()
        {
            var task = new SystemReadinessStatusTask(x => {}, Driver);
            return task.StartAndWait(_taskScheduler, true);
        }

        /// <summary>
        /// Both oversampling settings go to the task unchanged.
        /// </summary>
        public AsyncToken SetFluidicSensors(Action<AsyncResponse> callback, OSR_SETTING osrTemperatureSetting,
            OSR_SETTING osrPressureSetting)
        {
            var task = new FluidicSensorsOverSamplingRatioTask(callback, Driver, osrTemperatureSetting, osrPressureSetting)
            {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// The wavelength string is passed through without any parsing or checks here.
        /// </summary>
        public AsyncToken OpticalPowerMeterWrite(Action<OpticalPowerMeterResponse> callback, string requestedWavelength)
        {
            var task = new OpticalPowerMeterWriteTask(callback, Driver, requestedWavelength) {TaskScheduler = _taskScheduler};
            return task.Start();
        }

        /// <summary>
        /// The request and data strings are passed through to the task as given.
        /// </summary>
        public AsyncToken OpticalPowerMeterMemory(Action<OpmConfigurationResponse> callback, string configurationRequest, string configurationData)
        {
            var task = new OpticalPowerMeterMemoryTask(callback, Driver, configurationRequest, configurationData) { TaskScheduler = _taskScheduler };
            return task.Start();
        }

        /// <summary>
        /// The three strings reach the task unchanged and in the same order.
        /// </summary>
        public AsyncToken OpticalPowerMeterCalibration(Action<OPMCalibrationResponse> callback, string val1, string val2, string val3)
        {
            var task = new OpticalPowerMeterCalibrationTask(callback, Driver, val1, val2, val3) { TaskScheduler = _taskScheduler };
            return task.Start();
        }
        #endregion
    }
}
