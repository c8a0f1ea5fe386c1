/*
 * Computes an offset volume from the spread of the pressure readings and writes it to Offset,
 * clamped between BaseVolume and OffsetMax. Only the keys of PressureReadings are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Activities;

namespace EvnoLiaActivities.Fluidic
{
    public class CalculateOffsetVolume : EvnoLiaNativeActivity
    {
        [RequiredArgument]
        public InArgument<SortedList<double, int>> PressureReadings { get; set; }
        [RequiredArgument]
        public InArgument<double> BaseOffset { get; set; }
        [RequiredArgument]
        public InArgument<double> BaseVolume { get; set; }

        public OutArgument<double> Offset { get; set; }

        private const double OffsetMax = 5; //uL;

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                SortedList<double, int> pressureReadings = PressureReadings.Get(_Context);
                // The keys are the pressures; an empty list makes Min throw, and that error is
                // reported and rethrown.
                double minPressure = pressureReadings.Keys.Min();
                double maxPressure = pressureReadings.Keys.Max();
                double pressureRange = maxPressure - minPressure;
                double baseVolume = BaseVolume.Get(_Context);
                double baseDeltaP = BaseOffset.Get(_Context);

                double newOffsetVolume = 0;
                // The volume grows with the pressure range relative to BaseOffset: range 4, base
                // volume 2 and base offset 8 give 4*2/8+2 = 3. A zero BaseOffset leaves 0, which
                // the clamp below raises to BaseVolume.
                if (baseDeltaP != 0)
                    newOffsetVolume = pressureRange * baseVolume / baseDeltaP + baseVolume;

                // The range is never negative, so with a positive BaseOffset the result is at
                // least BaseVolume and only the upper clamp can apply.
                if (newOffsetVolume < baseVolume)
                {
                    newOffsetVolume = baseVolume;
                    OutputStatus("Warning: offset limited to the min volume.");
                }
                else if (newOffsetVolume > OffsetMax)
                {
                    newOffsetVolume = OffsetMax;
                    OutputStatus("Warning: offset limited to the max volume.");
                }
                Offset.Set(_Context, newOffsetVolume);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
