/*
 * Converts VolumeUL into syringe steps and sends them as a Cavro "D" command.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroDispense : CavroBase
    {
        public double VolumeUL { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // 100 uL with a syringe Size of 250 gives 100 × 12 = 1200 steps, "D1200";
                // Math.Round rounds halves to the even neighbour.
                double Steps = this.VolumeUL * (Convert.ToDouble(MAX_STEPS) / base.ReadSyringeSize(this.DeviceIndex).Size);
                this.CommandText = "D" + Math.Round(Steps, 0);
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
