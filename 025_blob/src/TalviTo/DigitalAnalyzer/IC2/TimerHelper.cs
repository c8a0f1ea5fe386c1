using System;


namespace TalviTo.DigitalAnalyzer.IC2
{
    /// <summary>
    /// Holds the error state for one operation: a message, a hardware description, the raw result
    /// code and the recovery level derived from it. InitError clears all of it. SetException
    /// records a message that MapErrorToRecovery then leaves in place. MapErrorToRecovery
    /// classifies a code and fills in the text fields.
    /// </summary>
    public class NanoErrorHelper 
    {
        /// <summary>
        /// Set only by SetException and cleared only by InitError; while it is true,
        /// MapErrorToRecovery leaves m_Error and m_ErrorDescHW untouched for non-OK codes.
        /// </summary>
        private bool m_Exception;
        private string m_Error;
        private string m_ErrorDescHW;
        private nCounterHW.Shared.Types.RESULT m_ErrorCode;
        private ErrorRecoveryLevel m_ErrorLevel;

        /// <summary>
        /// Starts in the same cleared state that InitError produces, so a new helper reports level
        /// None and null texts.
        /// </summary>
        public NanoErrorHelper()
        {
            InitError();

        }

        /// <summary>
        /// Holds either the text from SetException or the "IC failure" text that MapErrorToRecovery
        /// builds for non-OK codes.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }

            set
            {
                m_Error = value;
            }
        }

        /// <summary>
        /// Filled with the library description for a non-OK code, or with "NA" on success when a
        /// message already exists.
        /// </summary>
        public string ErrorDescHW
        {
            get
            {
                return m_ErrorDescHW;
            }

            set
            {
                m_ErrorDescHW = value;
            }
        }

        public nCounterHW.Shared.Types.RESULT ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }

            set
            {
                m_ErrorCode = value;
            }
        }

        /// <summary>
        /// Normally the outcome of MapErrorToRecovery; the setter lets a caller override that
        /// classification directly.
        /// </summary>
        public ErrorRecoveryLevel ErrorLevel
        {
            get
            {
                return m_ErrorLevel;
            }

            set
            {
                m_ErrorLevel = value;
            }
        }


        /// <summary>
        /// Called only from MapErrorToRecovery, for non-OK codes when no exception message is held.
        /// </summary>
        private string GetErrorDescription(nCounterHW.Shared.Types.RESULT rc)                                      
        {
            return TalviTo.AnalyzerLib.AnalyzerLibrary.GetErrorDescription(rc);
        }

        /// <summary>
        /// Call between operations to reuse the helper; it is the only place the exception flag is
        /// cleared, so skipping it lets an earlier SetException message mask the messages later
        /// codes would produce.
        /// </summary>
        public void InitError()
        {
            m_Exception = false;
            m_Error = null;
            m_ErrorDescHW = null;
            // A literal zero converts implicitly to any enum type, so this compiles without a
            // cast.
            m_ErrorCode = 0;
            m_ErrorLevel = ErrorRecoveryLevel.None;
        }

        /// <summary>
        /// Membership test against a fixed list; these codes, including RC_OK and the positive
        /// values 1 through 6, map to level None. Each check casts the enum to int, so codes with
        /// no named enum member still match.
        /// </summary>
        bool IsNoRecovery(nCounterHW.Shared.Types.RESULT rc)
        {
            if (rc == nCounterHW.Shared.Types.RESULT.RC_OK) return true;
            if ((int)rc == -9980) return true;
            if ((int)rc == -9982) return true;
            if ((int)rc == -9981) return true;
            if ((int)rc == -9984) return true;
            if ((int)rc == -9983) return true;
            if ((int)rc == -9988) return true;
            if ((int)rc == -9987) return true;
            if ((int)rc == -9986) return true;
            if ((int)rc == -9985) return true;
            if ((int)rc == 5) return true;
            if ((int)rc == 6) return true;
            if ((int)rc == 4) return true;
            if ((int)rc == 3) return true;
            if ((int)rc == -9858) return true;
            if ((int)rc == -9857) return true;
            if ((int)rc == -9895) return true;
            if ((int)rc == -9897) return true;
            if ((int)rc == -9885) return true;
            if ((int)rc == -9996) return true;
            if ((int)rc == -9997) return true;
            if ((int)rc == -9896) return true;
            if ((int)rc == -10000) return true;
            if ((int)rc == 2) return true;
            if ((int)rc == 1) return true;
            if ((int)rc == -9856) return true;
            if ((int)rc == -9992) return true;
            if ((int)rc == -9815) return true;
            if ((int)rc == -9818) return true;
            if ((int)rc == -9819) return true;
            if ((int)rc == -9827) return true;
            if ((int)rc == -9826) return true;
            if ((int)rc == -9816) return true;
            if ((int)rc == -9817) return true;
            if ((int)rc == -9894) return true;
            if ((int)rc == -9843) return true;
            if ((int)rc == -9831) return true;
            if ((int)rc == -9835) return true;
            if ((int)rc == -9812) return true;
            if ((int)rc == -9811) return true;
            return false;
        }

        /// <summary>
        /// Second list in MapErrorToRecovery's chain; a code is tested here only after IsNoRecovery
        /// rejects it, so a value placed in both lists would take the earlier list's level.
        /// </summary>
        bool IsCmdRecovery(nCounterHW.Shared.Types.RESULT rc)
        {
            if ((int)rc == -9965) return true;
            if ((int)rc == -9813) return true;
            if ((int)rc == -9995) return true;
            if ((int)rc == -9898) return true;
            if ((int)rc == -9990) return true;
            if ((int)rc == -9962) return true;
            if ((int)rc == -9855) return true;
            if ((int)rc == -9854) return true;
            if ((int)rc == -9851) return true;
            if ((int)rc == -9852) return true;
            if ((int)rc == -9880) return true;
            if ((int)rc == -9881) return true;
            if ((int)rc == -9876) return true;
            if ((int)rc == -9873) return true;
            if ((int)rc == -9879) return true;
            if ((int)rc == -9889) return true;
            if ((int)rc == -9869) return true;
            if ((int)rc == -9870) return true;
            if ((int)rc == -9864) return true;
            if ((int)rc == -9878) return true;
            if ((int)rc == -9886) return true;
            if ((int)rc == -9868) return true;
            if ((int)rc == -9867) return true;
            if ((int)rc == -9866) return true;
            if ((int)rc == -9872) return true;
            if ((int)rc == -9882) return true;
            if ((int)rc == -9865) return true;
            if ((int)rc == -9863) return true;
            if ((int)rc == -9849) return true;
            if ((int)rc == -9840) return true;
            if ((int)rc == -9824) return true;
            if ((int)rc == -9830) return true;
            if ((int)rc == -9829) return true;
            if ((int)rc == -9977) return true;
            if ((int)rc == -9974) return true;
            if ((int)rc == -9975) return true;
            if ((int)rc == -9972) return true;
            if ((int)rc == -9883) return true;
            if ((int)rc == -9877) return true;
            if ((int)rc == -9908) return true;
            if ((int)rc == -9906) return true;
            if ((int)rc == -9909) return true;
            if ((int)rc == -9907) return true;
            if ((int)rc == -9978) return true;
            if ((int)rc == -9900) return true;
            if ((int)rc == -9899) return true;
            if ((int)rc == -9904) return true;
            if ((int)rc == -9912) return true;
            if ((int)rc == -9973) return true;
            if ((int)rc == -9846) return true;
            if ((int)rc == -9845) return true;
            if ((int)rc == -9940) return true;
            if ((int)rc == -9944) return true;
            if ((int)rc == -9961) return true;
            if ((int)rc == -9959) return true;
            if ((int)rc == -9943) return true;
            if ((int)rc == -9942) return true;
            if ((int)rc == -9941) return true;
            if ((int)rc == -9934) return true;
            if ((int)rc == -9958) return true;
            if ((int)rc == -9939) return true;
            if ((int)rc == -9957) return true;
            if ((int)rc == -9960) return true;
            if ((int)rc == -9945) return true;
            if ((int)rc == -9938) return true;
            if ((int)rc == -9937) return true;
            if ((int)rc == -9936) return true;
            if ((int)rc == -9935) return true;
            if ((int)rc == -9933) return true;
            if ((int)rc == -9920) return true;
            if ((int)rc == -9919) return true;
            if ((int)rc == -9918) return true;
            if ((int)rc == -9915) return true;
            if ((int)rc == -9916) return true;
            if ((int)rc == -9929) return true;
            if ((int)rc == -9928) return true;
            if ((int)rc == -9927) return true;
            if ((int)rc == -9925) return true;
            if ((int)rc == -9926) return true;
            if ((int)rc == -9838) return true;
            if ((int)rc == -9994) return true;
            if ((int)rc == -9836) return true;
            if ((int)rc == -9833) return true;
            if ((int)rc == -9814) return true;
            if ((int)rc == -9828) return true;
            if ((int)rc == -9837) return true;
            if ((int)rc == -9841) return true;
            if ((int)rc == -9842) return true;
            if ((int)rc == -9844) return true;
            if ((int)rc == -9847) return true;
            if ((int)rc == -9901) return true;
            if ((int)rc == -9839) return true;
            if ((int)rc == -9963) return true;
            if ((int)rc == -9832) return true;
            return false;
        }

        /// <summary>
        /// Third list, consulted only when the code is in neither the None list nor the Cmd list; a
        /// match yields level HW.
        /// </summary>
        bool IsHWRecovery(nCounterHW.Shared.Types.RESULT rc)
        {
            if ((int)rc == -9969) return true;
            if ((int)rc == -9820) return true;
            if ((int)rc == -9821) return true;
            if ((int)rc == -9853) return true;
            if ((int)rc == -9893) return true;
            if ((int)rc == -9871) return true;
            if ((int)rc == -9890) return true;
            if ((int)rc == -9875) return true;
            if ((int)rc == -9891) return true;
            if ((int)rc == -9874) return true;
            if ((int)rc == -9825) return true;
            if ((int)rc == -9976) return true;
            if ((int)rc == -9888) return true;
            if ((int)rc == -9910) return true;
            if ((int)rc == -9911) return true;
            if ((int)rc == -9905) return true;
            if ((int)rc == -9903) return true;
            if ((int)rc == -9902) return true;
            if ((int)rc == -9892) return true;
            if ((int)rc == -9971) return true;
            if ((int)rc == -9970) return true;
            if ((int)rc == -9955) return true;
            if ((int)rc == -9953) return true;
            if ((int)rc == -9952) return true;
            if ((int)rc == -9956) return true;
            if ((int)rc == -9947) return true;
            if ((int)rc == -9946) return true;
            if ((int)rc == -9948) return true;
            if ((int)rc == -9950) return true;
            if ((int)rc == -9954) return true;
            if ((int)rc == -9951) return true;
            if ((int)rc == -9922) return true;
            if ((int)rc == -9924) return true;
            if ((int)rc == -9923) return true;
            if ((int)rc == -9917) return true;
            if ((int)rc == -9921) return true;
            if ((int)rc == -9914) return true;
            if ((int)rc == -9913) return true;
            if ((int)rc == -9848) return true;
            if ((int)rc == -9850) return true;
            if ((int)rc == -9834) return true;
            if ((int)rc == -9823) return true;
            if ((int)rc == -9822) return true;
            return false;
        }

        /// <summary>
        /// Fourth list in the chain; a code found here yields level SW.
        /// </summary>
        bool IsSWRecovery(nCounterHW.Shared.Types.RESULT rc)
        {
            if ((int)rc == -9979) return true;
            if ((int)rc == -9887) return true;
            if ((int)rc == -9989) return true;
            if ((int)rc == -9967) return true;
            if ((int)rc == -9993) return true;
            if ((int)rc == -9884) return true;
            if ((int)rc == -9968) return true;
            if ((int)rc == -9998) return true;
            if ((int)rc == -9964) return true;
            if ((int)rc == -9999) return true;
            if ((int)rc == -9859) return true;
            if ((int)rc == -9861) return true;
            if ((int)rc == -9860) return true;
            if ((int)rc == -9966) return true;
            if ((int)rc == -9991) return true;
            if ((int)rc == -9862) return true;
            if ((int)rc == -9949) return true;
            if ((int)rc == -9932) return true;
            if ((int)rc == -9931) return true;
            if ((int)rc == -9930) return true;
            return false;
        }

        bool IsOSRecovery(nCounterHW.Shared.Types.RESULT rc)
        {
            return false;
        }

        /// <summary>
        /// Tests the lists in the fixed order None, Cmd, HW, SW, OS and takes the first match; a
        /// code in no list keeps the None set just before. For example, -9965 is absent from the
        /// None list and present in the Cmd list, so the level becomes Cmd. The code and level are
        /// updated even when an exception message is held.
        /// </summary>
        public void MapErrorToRecovery( nCounterHW.Shared.Types.RESULT rc )
        {
			m_ErrorCode = rc;
            // Reset first, so a level left by an earlier call cannot survive when rc matches no
            // list.
            m_ErrorLevel = ErrorRecoveryLevel.None;

            if (IsNoRecovery(rc))
            {
                m_ErrorLevel = ErrorRecoveryLevel.None;
            }
            else if (IsCmdRecovery(rc))
            {
                m_ErrorLevel = ErrorRecoveryLevel.Cmd;
            }
            else if (IsHWRecovery(rc))
            {
                m_ErrorLevel = ErrorRecoveryLevel.HW;
            }

            else if (IsSWRecovery(rc))
            {
                m_ErrorLevel = ErrorRecoveryLevel.SW;
            }

            else if (IsOSRecovery(rc))
            {
                m_ErrorLevel = ErrorRecoveryLevel.OS;
            }

            // On success with an existing message, for instance one from SetException, the
            // hardware description becomes "NA" and the message is kept; on success with no
            // message, neither text changes.
            if (rc == nCounterHW.Shared.Types.RESULT.RC_OK) 
            {
                if (!string.IsNullOrEmpty(m_Error))
                {
                    m_ErrorDescHW = "NA";
                }
            }
            else if (!m_Exception)
            {
                // Reached for any non-OK code when no exception is recorded. rc.ToString() yields
                // the enum member name, or the number as text when rc has no named member, so an
                // unnamed code still produces a message.
                m_ErrorDescHW = GetErrorDescription(rc);
                m_Error = "IC failure: " + rc.ToString();
            }
        }

        /// <summary>
        /// The message takes priority over the generated "IC failure" text until InitError runs.
        /// The code and level are not touched here, so call MapErrorToRecovery afterwards to set
        /// them.
        /// </summary>
        public void SetException(string error)
        {
            m_Exception = true;
            m_Error = error;
        }
    }

    /// <summary>
    /// A copyable pair of lower and upper bounds; both fields are doubles, so a copy shares no
    /// state with its source.
    /// </summary>
    public class NanoMotorLimit : ICloneable
    {
        double m_Lower;
        double m_Upper;

        /// <summary>
        /// Both bounds start at double.MaxValue, so a default instance has equal lower and upper
        /// values.
        /// </summary>
        public NanoMotorLimit()
        {
            m_Lower = double.MaxValue;
            m_Upper = double.MaxValue;
        }

        /// <summary>
        /// Copy constructor that Clone uses; passing null throws a NullReferenceException on the
        /// first field read.
        /// </summary>
        public NanoMotorLimit(NanoMotorLimit info)
        {
            m_Lower = info.m_Lower;
            m_Upper = info.m_Upper;
        }

        /// <summary>
        /// Returns object, as ICloneable requires, so callers cast the result back to
        /// NanoMotorLimit.
        /// </summary>
        public object Clone()
        {
            return new NanoMotorLimit(this);
        }

        public double Lower
        {
            get
            {
                return m_Lower;
            }

            set
            {
                m_Lower = value;
            }
        }

        public double Upper
        {
            get
            {
                return m_Upper;
            }

            set
            {
                m_Upper = value;
            }
        }
    }

    /// <summary>
    /// Pseudo-random generator with two 32-bit state words. Each step multiplies a word's low 16
    /// bits and adds its high 16 bits, then the two words are combined into one uint and scaled to
    /// a double. The seeds are fixed, so every instance yields the same sequence.
    /// </summary>
    internal class NanoRandom
    {
        uint m_Z;
        uint m_W;

        double m_Min;
        double m_Max;
        /// <summary>
        /// Cached Max minus Min, so GetUniformBounded need not subtract on each call; the
        /// constructor and SetRange keep it in step.
        /// </summary>
        double m_Range;

        /// <summary>
        /// The fixed seeds 42 and 13 make the output repeat from run to run; the default range is 0
        /// to 1.
        /// </summary>
        public NanoRandom()
        {
            m_Z = 42;
            m_W = 13;
            m_Min = 0;
            m_Max = 1;
            m_Range = m_Max - m_Min;
        }

        public double Min
        {
            get
            {
                return m_Min;
            }
        }

        public double Max
        {
            get
            {
                return m_Max;
            }
        }

        /// <summary>
        /// Accepts only a min strictly less than max. Equal bounds, reversed bounds or a NaN
        /// argument fail the comparison, return false and keep the previous range. For example,
        /// SetRange(2, 5) stores a range of 3.
        /// </summary>
        public bool SetRange(double min, double max)
        {
            if (min < max)
            {
                m_Min = min;
                m_Max = max;
                m_Range = m_Max-m_Min;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The largest single step, 36969 * 65535 + 65535 = 2,422,828,950, still fits in a uint.
        /// The final shift drops the high half of m_Z and the sum may wrap, both silently in the
        /// default unchecked context. With seeds 42 and 13, the first call sets m_Z to 1,552,698
        /// and m_W to 234,000 and returns 2,973,602,320.
        /// </summary>
        uint GetUint()
        {
            m_Z = 36969 * (m_Z & 65535) + (m_Z >> 16);
            m_W = 18000 * (m_W & 65535) + (m_W >> 16);
            return (m_Z << 16) + m_W;
        }

        /// <summary>
        /// Scales a value strictly between 0 and 1 into Min plus that fraction of the range; with
        /// the range 2 to 5, a uniform value of 0.5 gives 3.5.
        /// </summary>
        public double GetUniformBounded()
        {
            return (m_Min + (GetUniform() * m_Range));
        }

        /// <summary>
        /// Adding 1 before scaling keeps zero out of the result: u = 0 gives about 2.33e-10 and u =
        /// uint.MaxValue gives about 0.9999999995.
        /// </summary>
        public double GetUniform()
        {
            uint u;
            u = GetUint();
            // return a float 0 -> 1.
            return ((double)u + 1.0) * 2.328306435454494e-10;
        }
    }
}
