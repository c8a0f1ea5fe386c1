/*
 * Wraps one IStage motion axis, forwarding name, limit, enable, move and position calls and
 * returning the stage's RESULT or values unchanged. It keeps no state of its own: every property
 * reads or writes the stage directly, so Axis objects sharing a stage see each other's changes.
 */
using System;
using TalviTo.Utility.MotionControl;
using nCounterHW.Shared.Types;

namespace TalviTo.AnalyzerLib
{
    public class Axis
    {
        internal IStage Stage;

        /// <summary>
        /// Internal, so Axis objects can only be built inside this assembly, around an existing
        /// stage.
        /// </summary>
        internal Axis(IStage stage)
        {
            Stage = stage;
            // Goes through the property, so creating an Axis resets the stage's
            // AllowUnreferencedMoves flag to false even if it was set before.
            this.AllowUnreferencedMoves = false;
        }

        public String ShortName
        {
            get { return Stage.ShortName; }
            set { Stage.ShortName = value; }
        }

        public Boolean AllowUnreferencedMoves
        {
            get { return Stage.AllowUnreferencedMoves; }
            set { Stage.AllowUnreferencedMoves = value; }
        }

        public void GetSWLimits(out Double negLimit, out Double posLimit)
        {
            Stage.GetSWLimits(out negLimit, out posLimit);
        }

        public RESULT Enable()
        {
            return Stage.Enable();
        }

        public RESULT IsEnabled(out Boolean enabled)
        {
            return Stage.IsEnabled(out enabled);
        }

        public RESULT StartMoveTo(Double pos)
        {
            return Stage.StartMoveTo(pos);
        }

        public RESULT MoveTo(Double pos)
        {
            return Stage.MoveTo(pos);
        }

        public RESULT Mwait()
        {
            return Stage.Mwait();
        }

        public RESULT Where(out Double pos)
        {
            return Stage.Where(out pos);
        }

        public RESULT WhereNow(out Double pos)
        {
            return Stage.WhereNow(out pos);
        }
    }
}
