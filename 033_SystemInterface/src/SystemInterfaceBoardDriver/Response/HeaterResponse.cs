/*
 * Holds one heater's reading (which heater, whether it is enabled, and its temperature), plus
 * static helpers that map a heater to its command type and convert the enabled flag to and from
 * the strings "1" and "0". A new instance starts disabled with the below-absolute-zero sentinel
 * temperature, so IsTemperatureValid is false until a real reading is stored.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class HeaterResponse : AsyncResponse
    {
        private const double DefaultInvalidTemperature = -274;
        private const double FailedReadTemperature = 999.9;
        private const string EnableString = "1";
        private const string DisableString = "0";

        public HeaterResponse()
        {
            Enabled = false;
            Temperature = DefaultInvalidTemperature;
        }

        public HEATER Heater { get; set; }
        public bool Enabled { get; set; }
        public double Temperature { get; set; }

        public bool IsTemperatureValid()
        {
            // Valid only strictly between the two sentinels, and the 0.1 margin also rejects
            // readings just under 999.9: 999.85 fails because 999.95 is not below 999.9, while
            // 999.7 passes.
            if (Temperature > DefaultInvalidTemperature && Temperature + 0.1 < FailedReadTemperature)
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            return String.Format("Heater={0}, Enabled={1}, Temperature={2:0.0}", Heater, Enabled, Temperature);
        }

        public static SIBCommandType GetCommandType(HEATER heater)
        {
            switch (heater)
            {
                case HEATER.HEATER_A:
                    return SIBCommandType.HA;
                case HEATER.HEATER_B:
                    return SIBCommandType.HB;
                default:
                    // Any heater other than HEATER_A or HEATER_B ends here.
                    throw new ArgumentException("Invalid Heater command type: " + heater);
            }
        }

        public static bool DecodeEnabledString(string sValue)
        {
            // Only the exact strings "1" and "0" are accepted; null, padded text or "true" fall
            // through to the exception.
            if (sValue == EnableString)
            { return true; }
            else if (sValue == DisableString)
            { return false; }

            string sMessage = "Invalid heater 'enabled' string: " + sValue;
            throw new Exception(sMessage);
        }

        public static string EncodeEnabledString(bool bEnabled)
        {
            return ((bEnabled) ? EnableString : DisableString);
        }
    }
}
