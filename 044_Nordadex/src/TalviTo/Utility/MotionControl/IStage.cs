using nCounterHW.Shared.Types;


namespace TalviTo.Utility.MotionControl
{
    /// <summary>
    /// Motion calls report their outcome as a RESULT, and values come back through out parameters.
    /// </summary>
    public interface IStage
    {
        /// <summary>
        /// Get or Set the name used to identify the stage
        /// </summary>
        string ShortName { get; set; }

        /// <summary>
        /// Flip the relationship between homing and negLimit
        /// </summary>
        bool FlipAxis { get; }

        /// <summary>
        /// Reports the software travel limits through out parameters. Unlike the other calls it
        /// returns no RESULT, so it cannot signal failure.
        /// </summary>
        void GetSWLimits(out double negLimit, out double posLimit);

        RESULT Enable();

        RESULT IsEnabled(out bool enabled);

        /// <summary>
        /// Starts the move but does not block.
        /// </summary>
        RESULT StartMoveTo(double pos);

        /// <summary>
        /// Synchronous move, doesn't return until motion is done.
        /// </summary>
        RESULT MoveTo(double pos);

        /// <summary>
        /// Blocks on incomplete motion.
        /// </summary>
        RESULT Mwait();
        
        /// <summary>
        /// Motion-aware call to get current position (waits for motion to complete before returning)
        /// </summary>
        RESULT Where(out double pos);

        /// <summary>
        /// Motion-unaware call to get position (doesn't wait for motion)
        /// </summary>
        RESULT WhereNow(out double pos);
        RESULT Home();

        /// <summary>
        /// A plain bool rather than a RESULT, so reading the homed state reports no error.
        /// </summary>
        bool IsHomed { get;}

        /// <summary>
        /// For simulation
        /// </summary>
        bool AllowUnreferencedMoves { get; set; }
    }
}
