using System;

using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    /// <summary>
    /// Contains a representation of the Clamp status for the SIB controller
    /// </summary>
    /// <seealso cref="SystemInterfaceBoardDriver.Concurrency.AsyncResponse" />
    public class ClampStatusResponse : AsyncResponse
    {
        public ClampStatusResponse()
            : base()
        {
            // Stays Invalid (0) until a decoded status is assigned.
            ClampStatus = ClampMotorStatus.Invalid;
        }
        public ClampMotorStatus ClampStatus { get; set; }

        /// <summary>
        /// Decodes the encoded clamp status.
        /// </summary>
        /// <param name="encodedValue">The encoded value.</param>
        /// <returns>Decoded ClampMotorStatus</returns>
        /// <exception cref="System.ArgumentException">Invalid ClampMotorStatus value:  + encodedValue</exception>
        public static ClampMotorStatus Decode(int encodedValue)
        {
            // Only 0-4 and 8 are accepted. They map to enum members of the same value. 5-7, 9 and
            // anything else throw ArgumentException.
            switch (encodedValue)
            {
                case 0: return ClampMotorStatus.Invalid;
                case 1: return ClampMotorStatus.UpperLimit;
                case 2: return ClampMotorStatus.LowerLimit;
                case 3: return ClampMotorStatus.Error;
                case 4: return ClampMotorStatus.MovingUp;
                // Moving states use the single bits 4 and 8, so 8 is not a contiguous follow-on
                // from 4.
                case 8: return ClampMotorStatus.MovingDown;
                default:
                    throw new ArgumentException("Invalid ClampMotorStatus value: " + encodedValue);
            }
        }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            // The enum has aliases with equal values. Enum.ToString picks one of the names and
            // does not define which, so this can print UpperLimit or CLAMP_UP.
            return string.Format("ClampStatus={0}", ClampStatus);
        }

        #region Enums
        /// <summary>
        /// Represents the status of the clamp motor.
        /// Values are derived from Tcl invoking the UpperLimit and LowerLimit statuses,
        /// but this status status also has an Invalid state too (at value 0).
        /// </summary>
        public enum ClampMotorStatus
        {
            Invalid = 0,
            UpperLimit = 1,
            LowerLimit = 2,
            Error = 3,
            MovingUp = 4,
            MovingDown = 8,
            // names the clamp code (012) uses
            CLAMP_UP = UpperLimit,
            CLAMP_DOWN = LowerLimit,
            MOVING_UP = MovingUp,
            MOVING_DOWN = MovingDown,
            ERROR = Error
        }
        #endregion
    }
}
