/*
 * Drives one of two heaters through a system interface board driver, picking heater A or B from a
 * device index string. Each hardware request passes a callback, and the calling thread then sleeps
 * in 1 ms steps until the callback reports completion, so every public method blocks. SetTemp
 * reads a baseline temperature, sends the setpoint, and for rises of at least one degree polls
 * until the reading moves. Failures are logged and passed to the DeviceBase error message with a
 * short heater prefix, and callers get DEVICE_RESULT codes. The interface object and the powered
 * flag are static, so all instances share them, and each construction replaces the shared
 * interface.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using TalviTo.DeviceInterfaces;

namespace TalviTo.MicroFluidicsLib
{
    public class Heater : IThermal
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(Heater));
        private const string Heater1 = "1";
        private const string Heater2 = "2";
        /// <summary>
        /// Shared by all instances: the constructor sets it to the simulate value, EnablePower sets
        /// it after a successful call, and IsPowered reads it.
        /// </summary>
        private static bool _powered;

        private readonly bool _simulate;

        /// <summary>
        /// Set only by the DeviceIndex setter and left unchanged when the index is neither "1" nor
        /// "2".
        /// </summary>
        private HEATER _heaterType;

        /// <summary>
        /// Static, so each new Heater overwrites it and the last one constructed decides whether
        /// every instance talks to real or mock hardware.
        /// </summary>
        private static ISystemInterface SystemInterface;

        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="simulate">When true, doesn't perform any hardware actions.</param>
        public Heater(bool simulate)
        {
            // baseObj must exist before DeviceIndex is assigned, because the setter writes through
            // to it.
            baseObj = new DeviceBase();

            // Defaults to heater "1", which the setter maps to H_A.
            DeviceIndex = Heater1;

            // Chained assignment: simulate is stored per instance and also written into the shared
            // static powered flag.
            _powered = _simulate = simulate;
            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
        }

        /// <summary>
        /// Use this to map the DeviceIndex to a heater type.
        /// </summary>
        public string DeviceIndex
        {
            get { return baseObj.DeviceIndex; }
            set
            {
                // The raw index is stored even if it is unknown; in that case the previous heater
                // type is kept, and Init later rejects the index.
                baseObj.DeviceIndex = value;
                if (baseObj.DeviceIndex == Heater1)
                {
                    _heaterType = HEATER.H_A;
                }
                else if (baseObj.DeviceIndex == Heater2)
                {
                    _heaterType = HEATER.H_B;
                }
            }
        }

        public DeviceBase baseObj { get; private set; }

        public ushort Register { get; set; }

        /// <summary>
        /// Initialize.
        /// </summary>
        public DEVICE_RESULT Init()
        {
            // Init only validates the index; it sends nothing to the hardware.
            if (!(baseObj.DeviceIndex == Heater1 || baseObj.DeviceIndex == Heater2))
            {
                string msg = "Invalid Heater device index provided: " + baseObj.DeviceIndex;
                ReportError(msg);
                return DEVICE_RESULT.FAILURE;
            }

            return DEVICE_RESULT.SUCCESS;
        }

        public DEVICE_RESULT Close()
        {
            DEVICE_RESULT status = DEVICE_RESULT.GENERIC;

            try
            {
                var bComplete = false;
                AsyncResponse response = null;
                // Closing sends a disable request with a setpoint of 0 to this heater.
                SystemInterface.SetHeaterTemperature(responseParam =>
                {
                    if (responseParam.HasCompleted)
                    {
                        bComplete = true;
                        response = responseParam;
                    }
                }, _heaterType, false, 0);

                // There is no timeout, so the loop ends only once a response with HasCompleted
                // arrives; bComplete and response are assigned together, so response is non-null
                // after it.
                while (!bComplete)
                {
                    System.Threading.Thread.Sleep(1);
                }

                if (response.HasFailed)
                {
                    throw new Exception(response.GetErrorMessage());
                }

                status = DEVICE_RESULT.SUCCESS;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
                // status is still GENERIC here, so any exception in the request yields GENERIC.
                return status;
            }

            return status;
        }

        /// <summary>
        /// Confirms a heating command took effect. For example, with a baseline of 25.0 and a
        /// setpoint of 60.0, it polls up to 10 times at 2 s intervals (about 20 s at most) and
        /// succeeds once a reading such as 25.6 differs from 25.0 by more than 0.5.
        /// </summary>
        private DEVICE_RESULT VerifyThermalMove(float tempBefore, float tempSet)
        {
            var tempCurrent = 0.0f;
            var tempDelta = tempSet - tempBefore;

            // Exit if we're simulating.
            if (_simulate)
                return DEVICE_RESULT.SUCCESS;

            // Exit if cooling.
            if (tempSet < tempBefore)
            {
                Logger.Info("Exiting heater check: temperature decrease requested.");
                return DEVICE_RESULT.SUCCESS;
            }

            // Exit if change seems too small to verify.
            if (Math.Abs(tempDelta) < 1.0)
            {
                Logger.Info("Exiting heater check: small temperature increase requested.");
                return DEVICE_RESULT.SUCCESS;
            }

            Logger.InfoFormat("Temperature before set: {0:0.00}", tempBefore);

            const float changeThreshold = 0.5f;
            Logger.InfoFormat("Temperature change threshold: {0:0.00}", changeThreshold);

            for (var retries = 0; retries < 10; ++retries)
            {
                // Wait a while.
                System.Threading.Thread.Sleep(2000);

                // A failed read ends verification at once with the read's status, without using
                // the remaining retries.
                var status = GetTemp(out tempCurrent);
                if (status != DEVICE_RESULT.SUCCESS)
                {
                    return status;
                }

                var tempChange = tempCurrent - tempBefore;
                Logger.InfoFormat("Temperature change observed: {0:0.00}", tempChange);
                // Because the absolute change is used, a drop of more than 0.5 also counts as
                // moving.
                if (Math.Abs(tempChange) > changeThreshold)
                {
                    Logger.Info("Exiting heater check: temperature verified as moving.");
                    return DEVICE_RESULT.SUCCESS;
                }
            }

            ReportError("Exiting heater check: temperature failed to move.");
            // Reached only after all 10 polls saw a change of 0.5 or less.
            return DEVICE_RESULT.GENERIC;
        }

        public DEVICE_RESULT SetTemp(float tempC)
        {
            var bEnable = true;
            // Setpoints below 20.01 count as a request to switch off. For example, 20.0 sends
            // enable=false (the value is still passed along), and verification is skipped.
            if (tempC < 20.01)
            {
                bEnable = false;
            }
            var tempBefore = 0.0f;
            // The baseline is read before the command is sent, so VerifyThermalMove measures
            // change from the state before the setpoint was applied.
            var status = GetTemp(out tempBefore);
            if (status != DEVICE_RESULT.SUCCESS)
            {
                return status;
            }

            status = SetTempCore(bEnable, tempC);
            if (status != DEVICE_RESULT.SUCCESS)
            {
                return status;
            }

            return bEnable ? VerifyThermalMove(tempBefore, tempC) : DEVICE_RESULT.SUCCESS;
        }

        private DEVICE_RESULT SetTempCore(bool bEnable, float tempC)
        {
            DEVICE_RESULT status = DEVICE_RESULT.GENERIC;

            try
            {
                var bComplete = false;
                AsyncResponse response = null;
                SystemInterface.SetHeaterTemperature(responseParam =>
                {
                    if (responseParam.HasCompleted)
                    {
                        bComplete = true;
                        response = responseParam;
                    }
                }, _heaterType, bEnable, tempC);

                while (!bComplete)
                {
                    System.Threading.Thread.Sleep(1);
                }

                // Only errors that SystemInterfaceErrors classes as heater errors abort here;
                // other reported errors are ignored unless the response also HasFailed.
                if (response.HasErrors)
                {
                    var errors = response.Errors;
                    foreach (var error in errors)
                    {
                        if (SystemInterfaceErrors.IsHeater(error))
                        {
                            throw new Exception(SystemInterfaceErrors.GetErrorMessage(errors));
                        }
                    }
                }
                if (response.HasFailed)
                {
                    throw new Exception(response.GetErrorMessage());
                }
                status = DEVICE_RESULT.SUCCESS;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
                return status;
            }

            return status;
        }


        public DEVICE_RESULT GetTemp(out float tempC)
        {
            tempC = 0;

            var bEnabled = false;
            // Reuses GetState and discards the enabled flag.
            return GetState(out bEnabled, out tempC);
        }

        /// <summary>
        /// Read the heater status.
        /// </summary>
        /// <param name="bEnabled">When on, the heater is on.</param>
        /// <param name="tempC">Current temperature.</param>
        /// <returns>Result</returns>
        public DEVICE_RESULT GetState(out bool bEnabled, out float tempC)
        {
            DEVICE_RESULT status = DEVICE_RESULT.GENERIC;

            // Outputs are zeroed before the request so they hold defined values when the call
            // fails; the catch does not return early, and status then stays GENERIC.
            tempC = 0.0f;
            bEnabled = false;
            try
            {
                var bComplete = false;
                HeaterResponse response = null;
                SystemInterface.GetHeaterTemperature(
                    responseParam =>
                    {
                        if (responseParam.HasCompleted)
                        {
                            bComplete = true;
                            response = responseParam;
                        }
                    }, _heaterType);
                while (!bComplete)
                {
                    System.Threading.Thread.Sleep(1);
                }
                if (response.HasFailed)
                {
                    throw new Exception(response.GetErrorMessage());
                }
                // The response temperature is narrowed to float for the out parameter.
                tempC = (float)response.Temperature;
                bEnabled = response.Enabled;
                status = DEVICE_RESULT.SUCCESS;
            }

            catch (Exception ex)
            {
                ReportError(ex.Message);
            }
            return status;
        }

        public DEVICE_RESULT CheckTemp(float tempC, float rangeC)
        {
            float tempCurrent;
            var status = GetTemp(out tempCurrent);
            if (status != DEVICE_RESULT.SUCCESS)
            {
                ReportError("Failed to read temperature during CheckTemp.");
                return DEVICE_RESULT.GENERIC;
            }

            const float multiple = 100.0f;
            // Both temperatures and the range are scaled to hundredths and rounded, so the
            // comparison runs on integers. For example, a target of 37.0, a current reading of
            // 37.456 and a range of 0.5 give 3700, 3746 and 50; the difference of 46 is within 50,
            // so the check passes.
            var inequality4From = (int)Math.Round(tempC * multiple);
            var inequality4To = (int)Math.Round(tempCurrent * multiple);
            var inequality4Threshold = (int)Math.Round(rangeC * multiple);

            string message = string.Format("Heater Check ({0}): Currently at {1:0.00}; expecting {2:0.00} within {3:0.00}", _heaterType, tempCurrent, tempC, rangeC);
            Logger.Info(message);
            // The same text is logged and also sent to the DeviceBase status message on every
            // call, whether or not the check passes.
            baseObj.DoStatusMsg(message);

            // Strict comparison: a difference exactly equal to the range still passes.
            if (Math.Abs(inequality4From - inequality4To) > inequality4Threshold)
            {
                ReportError("Temperature is not within desired range.");
                return DEVICE_RESULT.GENERIC;
            }

            return DEVICE_RESULT.SUCCESS;
        }

        public DEVICE_RESULT GetHeaterBoardTemperature(out double temperatureInCelsius)
        {
            // Creates its own interface (real or mock, from this instance's simulate flag) rather
            // than using the shared static one.
            var systemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();

            var result = DEVICE_RESULT.GENERIC;
            temperatureInCelsius = 0.0;

            try
            {
                var bComplete = false;
                ModuleTemperatureResponse response = null;
                systemInterface.GetModuleTemperature(
                    responseParam =>
                    {
                        if (responseParam.HasCompleted)
                        {
                            bComplete = true;
                            response = responseParam;
                        }
                    }, SYSTEM_MODULE.HEATER);

                while (!bComplete)
                {
                    System.Threading.Thread.Sleep(1);
                }

                if (response.HasFailed)
                {
                    throw new Exception(response.GetErrorMessage());
                }

                var bHasTemp = false;
                var temperature = 0.0;
                response.GetTemperature(SYSTEM_MODULE.HEATER, out bHasTemp, out temperature);

                // If the response carries no heater module temperature, the output stays 0.0 while
                // the result is still SUCCESS.
                if (bHasTemp)
                {
                    temperatureInCelsius = temperature;
                }

                result = DEVICE_RESULT.SUCCESS;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
                return result;
            }

            return result;
        }

        private string GetShortName()
        {
            // The prefix comes from the heater type, not the raw index; "H*" is returned when the
            // type is neither H_A nor H_B.
            if (_heaterType == HEATER.H_A)
            {
                return "HA";
            }
            if (_heaterType == HEATER.H_B)
            {
                return "HB";
            }
            return "H*";
        }

        private void ReportError(string sMessage)
        {
            // For example, an error on heater A is reported as "HA: " followed by the message.
            var sFullMessage = GetShortName() + ": " + sMessage;
            Logger.Error(sFullMessage);
            baseObj.DoErrorMsg(sFullMessage);
        }

        internal static void EnablePower(bool enable)
        {
            // If no Heater has been constructed yet, a real (non-mock) interface is created here,
            // whatever simulation setting later instances use.
            if (SystemInterface == null) SystemInterface = new SystemInterfaceCreator().Create();

            var result = SystemInterface.EnablePower(DEVICES.HEATER, enable);
            // The powered flag changes only on success; on failure an exception is thrown and the
            // flag keeps its previous value.
            if (result == nCounterHW.Shared.Types.RESULT.SUCCESS)
            {
                _powered = enable;
                return;
            }

            throw new Exception("Failed Enabling power to the Heaters");
        }

        internal static bool IsPowered()
        {
            // Reflects either the last successful EnablePower call or the simulate value from the
            // most recent constructor, whichever happened later.
            return _powered;
        }

    }
}
