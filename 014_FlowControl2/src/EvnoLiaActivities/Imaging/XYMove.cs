/*
 * Moves the XY table's X and/or Y axis to absolute positions taken from two optional nullable
 * arguments. CacheMetadata rejects the activity at validation time when neither argument is bound.
 * Execute moves X first and then Y, skipping any axis whose argument is unbound or evaluates to
 * null. A RESULT other than OK on either axis stops the activity with an exception.
 */
namespace EvnoLiaActivities.Imaging
{
    using System;
    using System.Activities;
    using EvnoLiaActivities.Motor;
    using TalviTo.IO;
    using TalviTo.SystemLib;
    using TalviTo.DeviceInterfaces;
    using nCounterHW.Shared.Types;
    using TalviTo.AnalyzerLib;

    public sealed class XYMove : EvnoLiaNativeActivity
    {
        public XYMove()
        {
            DeviceIndexRequired = false;
        }

        /// <summary>
        /// Nullable arguments let a bound expression still yield "no move" for an axis at run time.
        /// </summary>
        public InArgument<double?> XValue { get; set; }
        public InArgument<double?> YValue { get; set; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // This check only ensures that one argument is bound. A bound argument that evaluates
            // to null passes validation and then causes no move.
            if (XValue == null && YValue == null)
            {
                metadata.AddValidationError("X OR Y Value is required.");
            }
        }

        /// <summary>
        /// Motor Move activity implementation.
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                // The argument is read twice, once for the HasValue check and once for the move.
                if (XValue != null && XValue.Get(this._Context).HasValue)
                {
                    // Do the X-axis move
                    RESULT eRes;
                    eRes =  AnalyzerLibrary.Instance.xyzTable.xAxis.MoveTo(Convert.ToDouble(XValue.Get(this._Context)));
                    if (eRes != RESULT.OK)
                    {
                        throw new Exception("Error during X Move: " + eRes);
                    }
                }

                // Y is attempted only if the X step did not throw. An X failure therefore leaves Y
                // unmoved.
                if (YValue != null && YValue.Get(this._Context).HasValue)
                {
                    RESULT eRes;
                    // Do the Y-axis move
                    eRes = AnalyzerLibrary.Instance.xyzTable.yAxis.MoveTo(Convert.ToDouble(YValue.Get(this._Context)));
                    if (eRes != RESULT.OK)
                    {
                        throw new Exception("Error during Y Move: " + eRes);
                    }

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
