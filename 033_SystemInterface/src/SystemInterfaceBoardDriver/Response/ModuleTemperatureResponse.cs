/*
 * Holds one temperature per module in an array indexed by SYSTEM_MODULE up to
 * TEMPERATURE_RESPONSE_NUM. Every slot starts at a -274.0 sentinel. SetTemperature fills slots and
 * the getters read them back. IsValid rejects the sentinel and any reading near the 0.1 error
 * value.
 */
using System;

namespace SystemInterfaceBoardDriver.Response
{
    using Concurrency;

    public class ModuleTemperatureResponse : AsyncResponse
    {
        private const double DefaultInvalidTemperature = -274.0;
        /// <summary>
        /// Readings within 0.1 of this value, that is 0.0 to 0.2, count as invalid in IsValid.
        /// </summary>
        private const double ErrorTemperature = 0.1;

        private readonly double[] _temperatures;


        public ModuleTemperatureResponse()
        {
            _temperatures = new double[(int) SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM];
            for (var i = 0; i < (int)SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM; ++i)
                _temperatures[i] = ModuleTemperatureResponse.DefaultInvalidTemperature;
        }


        public void GetTemperature(SYSTEM_MODULE module, out bool valid, out double temperature)
        {
            valid = false;
            temperature = ModuleTemperatureResponse.DefaultInvalidTemperature;

            // Modules at or past TEMPERATURE_RESPONSE_NUM leave valid false and return the
            // sentinel temperature.
            if (module < SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM)
            {
                temperature = _temperatures[(int) module];
                valid = IsValid(temperature);
            }
        }

        public double GetTemperature(SYSTEM_MODULE module)
        {
            if (module < SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM)
            {
                return _temperatures[(int) module];
            }

            return ModuleTemperatureResponse.DefaultInvalidTemperature;
        }

        /// <summary>
        /// Example: 25.0 gives diff 24.9, which is valid; 0.15 gives 0.05 and 0.0 gives exactly
        /// 0.1, and both are invalid because the test is strictly greater.
        /// </summary>
        public static bool IsValid(double dTemperature)
        {
            if (ModuleTemperatureResponse.DefaultInvalidTemperature != dTemperature)
            {
                var diff = Math.Abs(dTemperature - ModuleTemperatureResponse.ErrorTemperature);
                if (diff > ModuleTemperatureResponse.ErrorTemperature)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetTemperature(SYSTEM_MODULE module, double temperature)
        {
            // Out-of-range modules are ignored silently rather than throwing.
            if (module < SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM)
            {
                _temperatures[(int) module] = temperature;
            }
        }

        /// <summary>
        /// Reports only the first slot that differs from the sentinel. It does not call IsValid, so
        /// a stored 0.1 would still appear.
        /// </summary>
        public override string GetDataOverview()
        {
            var module = "None";
            var temp = "NA";
            for (var i = 0; i < (int) SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM; ++i)
            {
                var value = _temperatures[i];
                if (ModuleTemperatureResponse.DefaultInvalidTemperature != value)
                {
                    module = ((SYSTEM_MODULE) i).ToString();
                    temp = value.ToString("0.0");
                    break;
                }
            }
            return string.Format("Module={0}, Temperature={1}", module, temp);
        }
    }
}
