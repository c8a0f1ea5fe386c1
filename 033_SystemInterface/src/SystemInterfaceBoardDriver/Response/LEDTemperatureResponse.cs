using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class LEDTemperatureResponse : AsyncResponse
    {
        /// <summary>
        /// -274 °C lies below absolute zero, so it marks a channel that was never filled in.
        /// </summary>
        private const double DefaultInvalidTemperature = -274;

        public LEDTemperatureResponse()
        {
            TemperatureCelsiusRedLed = DefaultInvalidTemperature;
            TemperatureCelsiusGreenLed = DefaultInvalidTemperature;
            TemperatureCelsiusBlueLed = DefaultInvalidTemperature;
            Errors = null;
        }

        public double TemperatureCelsiusRedLed { get; set; }
        public double TemperatureCelsiusGreenLed { get; set; }
        public double TemperatureCelsiusBlueLed { get; set; }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            // Order is blue, green, red. An unset channel prints as -274.0, e.g. "TempBlue=-274.0,
            // TempGreen=41.3, TempRed=-274.0".
            return string.Format("TempBlue={0:0.0}, TempGreen={1:0.0}, TempRed={2:0.0}",
                TemperatureCelsiusBlueLed, TemperatureCelsiusGreenLed, TemperatureCelsiusRedLed);
        }
    }
}
