/*
 * Holds two heater drift values as floats, both starting at zero.
 */
namespace TalviTo.IO.ConfigNDA
{
    public class FluidicsKey
    {
        public float Heater1Drift;
        public float Heater2Drift;

        public FluidicsKey()
        {
            Heater1Drift = 0.0f;
            Heater2Drift = 0.0f;
        }
    }
}
