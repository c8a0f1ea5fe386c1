namespace EvnoLiaActivities.Imaging
{
    using TalviTo.AnalyzerLib;
    using TalviTo.Imaging;
    using TalviTo.IO;
    using System;
    using System.Activities;
    using System.Linq;

    public sealed class AutoFocus : EvnoLiaNativeActivity
    {
        public AutoFocus()
        {
            DeviceIndexRequired = false;
        }

        /// <summary>
        /// Gets or sets Range parameter for auto focus.
        /// </summary>
        [RequiredArgument] public InArgument<int> Range { get; set; }

        /// <summary>
        /// Gets or sets StepSize parameter for auto focus.
        /// </summary>
        [RequiredArgument] public InArgument<double> StepSize { get; set; }

        /// <summary>
        /// Gets or sets EmissionFilterColor parameter for auto focus.
        /// </summary>
        public TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR EmissionFilterColor { get; set; }

        /// <summary>
        /// Gets or sets ExcitationFilterColor parameter for auto focus.
        /// </summary>
        public TalviTo.AnalyzerLib.LightEngine.EXCITATION_FILTER_COLOR ExcitationFilterColor { get; set; }

        /// <summary>
        /// Gets or sets LEDColor parameter for auto focus.
        /// </summary>
        public TalviTo.AnalyzerLib.LightEngine.LED_COLOR LEDColor { get; set; }

        /// <summary>
        /// Gets or sets BestZ parameter for auto focus.
        /// </summary>
        public OutArgument<double> BestZ { get; set; }

        /// <summary>
        /// Auto focus activity implementation.
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                base.OutputStatus(base.ActivityInfo());

                // Perform AF operation
                AutoFocusResults results = ImagingController.Instance.AutoFocus(Range.Get(this._Context), StepSize.Get(this._Context), EmissionFilterColor, ExcitationFilterColor, LEDColor);

                // When there is no slice array or it is empty, BestZ is left unassigned and the
                // activity still succeeds.
                if (results.sliceArray != null && results.sliceArray.Count() > 0)
                {
                    // This assumes bestScoreIndex lies inside sliceArray. Otherwise indexing
                    // throws.
                    this.OutputStatus("Auto Focus Result Best Score: " + results.sliceArray[results.bestScoreIndex].score);
                    this.OutputStatus("Auto Focus Result Best Z: " + results.sliceArray[results.bestScoreIndex].z);
                    BestZ.Set(this._Context, results.sliceArray[results.bestScoreIndex].z);
                }
                else
                {
                    this.OutputStatus("Auto Focus did not return a slice array");
                }
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
