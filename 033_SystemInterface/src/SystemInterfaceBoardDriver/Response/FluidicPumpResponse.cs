using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class FluidicPumpResponse : AsyncResponse
    {
        /// <summary>
        /// Marks a pressure that was never filled in; the constructor sets it on both pumps.
        /// </summary>
        private const double InvalidPressure = -1;
        /// <summary>
        /// -274 °C is below absolute zero (-273.15), so no real reading equals it. It marks an
        /// unread temperature.
        /// </summary>
        private const double DefaultInvalidTemperature = -274;

        /// <summary>
        /// Every value starts at its marker, so a field still at -1 or -274 afterwards was never
        /// set.
        /// </summary>
        public FluidicPumpResponse() : base()
        {
            BufferPumpPressureInPSI = InvalidPressure;
            ImmobilizePumpPressureInPSI = InvalidPressure;
            BufferPumpTemperatureInDegreesC = DefaultInvalidTemperature;
            ImmobilizePumpTemperatureInDegreesC = DefaultInvalidTemperature;
        }

        /// <summary>
        /// Gets or sets the pump pressure in p.s.i. for the Buffer Pump.
        /// </summary>
        /// <value>
        /// The buffer pump pressure in p.s.i.
        /// </value>
        public double BufferPumpPressureInPSI { get; set; }
        /// <summary>
        /// Gets or sets the pump pressure in p.s.i. for the Immobilize Pump.
        /// </summary>
        /// <value>
        /// The immobilize pump pressure in p.s.i.
        /// </value>
        public double ImmobilizePumpPressureInPSI { get; set; }
        /// <summary>
        /// Gets or sets the pump temperature in Celsius for the Buffer Pump.
        /// </summary>
        /// <value>
        /// The buffer pump temperature in C.
        /// </value>
        public double BufferPumpTemperatureInDegreesC { get; set; }
        /// <summary>
        /// Gets or sets the pump temperature in Celsius for the Immobilize Pump.
        /// </summary>
        /// <value>
        /// The immobilize pump temperature in C.
        /// </value>
        public double ImmobilizePumpTemperatureInDegreesC { get; set; }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            // Pressures print with three decimals and temperatures with two. An unset pump shows
            // as "PressureBP=-1.000" and "TempBP=-274.00".
            return string.Format("PressureBP={0:0.000}, PressureIP={1:0.000}, TempBP={2:0.00}, TempIP={3:0.00}",
                BufferPumpPressureInPSI, ImmobilizePumpPressureInPSI, BufferPumpTemperatureInDegreesC, ImmobilizePumpTemperatureInDegreesC);
        }
    }
}
