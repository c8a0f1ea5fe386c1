/*
 * Holds the air pump and vacuum pump pressures, in PSI, from an air pressure read. Both start at
 * InvalidPressure (-1) until a value is set, and GetDataOverview prints each to one decimal place,
 * so an unset reading shows as -1.0.
 */
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class AirPressureResponse: AsyncResponse
    {
        public AirPressureResponse()
        {
            PressurePumpPressureInPSI = InvalidPressure ;
            VacuumPumpPressureInPSI = InvalidPressure;
        }

        private const double InvalidPressure = -1;

        public double PressurePumpPressureInPSI { get; set; }

        public double VacuumPumpPressureInPSI { get; set; }

        public override string GetDataOverview()
        {
            return string.Format("PressureAir={0:0.0}, PressureVac={1:0.0}", PressurePumpPressureInPSI,
                VacuumPumpPressureInPSI);
        }
    }
}
