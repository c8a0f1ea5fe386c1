using System;

namespace TalviTo.DeviceInterfaces
{
    /// <summary>
    /// Velocities, accelerations, currents and step resolution are nullable so that any of them can
    /// be left unset. Per the summaries, Init() reads DeviceIndex and these settings, so assign
    /// them first. Motion() returns without waiting unless waitForMoveCompletion is true; call
    /// WaitAfterMove() afterwards when completion matters. The delay runs after the move whether or
    /// not Motion() waited. IOOne and IOTwo take "H" or "L".
    /// </summary>
    public interface ISingleAxisMotor
    {
        /// <summary>
        /// A human understandable index that indentifies a specific instnace of an object implementing this interface
        /// </summary>
        string DeviceIndex { set; }

        /// <summary>
        /// Initial velocity applied at start of move
        /// </summary>
        Nullable<double> InitialVelocity { get; set; }

        /// <summary>
        /// Maximum velocity for a move
        /// </summary>
        Nullable<double> MaxVelocity { get; set; }

        /// <summary>
        /// Acceleration rate
        /// </summary>
        Nullable<double> Acceleration { get; set; }

        /// <summary>
        /// Deceleration rate
        /// </summary>
        Nullable<double> Deceleration { get; set; }

        /// <summary>
        /// Run current (motor-specific option)
        /// </summary>
        Nullable<int> RunCurrent { get; set; }
        /// <summary>
        /// Holding current (motor-specific option).
        /// </summary>
        Nullable<int> HoldCurrent { get; set; }
        /// <summary>
        /// Acceleration current (motor-specific option). Set to 0 if not used.
        /// </summary>
        Nullable<int> AccelCurrent { get; set; }
        /// <summary>
        /// Deceleration current (motor-specific option). Set to 0 if not used.
        /// </summary>
        Nullable<int> DecelCurrent { get; set; }
        
        /// <summary>
        /// Set the step pulse resolution. (This has something to do with half-step, quarter-step, micro-stepping)
        /// </summary>
        Nullable<int> StepResolution { get; set; }

        /// <summary>
        /// Set to "H" for default high value or "L" for low value
        /// </summary>
        string IOOne { get; set; }
        /// <summary>
        /// Set to "H" for default high value or "L" for low value
        /// </summary>
        string IOTwo { get; set; }

        /// <summary>
        /// Optional support of the The Base Interface for Devices
        /// </summary>
        DeviceBase baseObj { get; }

        /// <summary>
        /// Initialize the motor using the device index to find it plus the motor parameters previously set in this object's properties
        /// </summary>
        /// <returns>Device result</returns>
        DEVICE_RESULT Init();

        /// <summary>
        /// Move the motor using the previously set motor parameters
        /// </summary>
        /// <param name="position">Target position</param>
        /// <param name="delay">Delay in milliseconds to wait after completion of the move (whether or not we wait for completion)</param>
        /// <param name="absolute">Absolute (true) or relative move (false)</param>
        /// <param name="waitForMoveCompletion">If false, don't wait for move completion - wait later with WaitAfterMove() if move completion is desired.</param>
        /// <returns>Device result</returns>
        DEVICE_RESULT Motion(double position, Nullable<int> delay, bool absolute = true, bool waitForMoveCompletion = false);

        /// <summary>
        /// Waits for completion of the previous move
        /// <returns> DEVICE_RESULT for the operation</returns>
        /// </summary>
        DEVICE_RESULT WaitAfterMove();

    }
}
