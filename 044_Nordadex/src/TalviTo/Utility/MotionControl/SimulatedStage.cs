/*
 * Implements IStage without moving anything: every RESULT method returns SUCCESS, Where and
 * WhereNow always report 0, and the stage always reads as enabled and homed. The only state it
 * keeps is the pair of software limits fixed at construction, which GetSWLimits hands back
 * unchanged.
 */
using nCounterHW.Shared.Types;
using log4net;

namespace TalviTo.Utility.MotionControl
{
    // Mimics the "Stage" class so that we can develop in our office.
    public class SimulatedStage : IStage
    {
        private double _negLimit;
        private double _posLimit;

        /// <summary>
        /// Both limits default to 0, so GetSWLimits then reports an empty range.
        /// </summary>
        public SimulatedStage()
        {
            _negLimit = 0;
            _posLimit = 0;
        }

        /// <summary>
        /// Limits are stored as given, with no check that negLimit is below posLimit.
        /// </summary>
        public SimulatedStage(double negLimit, double posLimit)
        {
            _negLimit = negLimit;
            _posLimit = posLimit;
        }

        #region IStage Members

        public string ShortName { get; set; }

        /// <summary>
        /// Not part of IStage and not read by any member here.
        /// </summary>
        public bool AutoEnable { get; set; }

        /// <summary>
        /// Never set in this class, so it stays false.
        /// </summary>
        public bool FlipAxis { get; private set; }

        public void GetSWLimits(out double negLimit, out double posLimit)
        {
            negLimit = _negLimit;
            posLimit = _posLimit;
        }

        public RESULT Enable()
        {
            return RESULT.SUCCESS;
        }


        public nCounterHW.Shared.Types.RESULT IsEnabled(out bool enabled)
        {
            enabled = true;

            return RESULT.SUCCESS;
        }

        public RESULT StartMoveTo(double pos)
        {
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// The target is ignored, so a later Where still reads 0 rather than pos.
        /// </summary>
        public RESULT MoveTo(double pos)
        {
            return RESULT.SUCCESS;
        }

        public RESULT Mwait()
        {
            return RESULT.SUCCESS;
        }

        public RESULT Where(out double pos)
        {
            pos = 0;
            return RESULT.SUCCESS;
        }

        public RESULT WhereNow(out double pos)
        {
            pos = 0;
            return RESULT.SUCCESS;
        }

        public RESULT Home()
        {
            return RESULT.SUCCESS;
        }


        public bool IsHomed
        {
            get { return true; }
        }

        /// <summary>
        /// Not declared on IStage, so callers holding only the interface cannot reach it.
        /// </summary>
        public RESULT Initialize()
        {
            return RESULT.SUCCESS;
        }

        public bool AllowUnreferencedMoves { get; set; }

        #endregion
    }
}
