/*
 * Tallies how much of each reagent has been aspirated: ReagentUsage keeps a running microlitre
 * total and an aspiration count for one reagent, and ReagentUsageSet holds one tally each for A, B
 * and C plus a shared Global instance. Callers record a volume by ReagentType or by ReagentSource,
 * and because both enums use the values 1 to 3, each is cast to int and routed through one switch.
 */
using System;

namespace nCounterHW.Shared.Types
{
    public enum ReagentType
    {
        A = 1,
        B = 2,
        C = 3
    }

    public enum ReagentSource
    {
        /// <summary>
        /// None has no matching ReagentType value, so recording against it adds nothing to any
        /// tally.
        /// </summary>
        None = 0,
        A = ReagentType.A,
        B = ReagentType.B,
        C = ReagentType.C
    }

    public class ReagentUsage
    {
        private double m_VolumeUL;

        public ReagentUsage(ReagentType rType)
        {
            Type = rType;
        }

        // volume aspirated in uL
        public double uL { get { return m_VolumeUL; } }

        // volume aspirated in mL
        public double mL { get { return m_VolumeUL / 1000; } }

        public ReagentType Type { get; private set; }

        // number of aspirations made
        public int AspirationCount { get; private set; }

        public void Clear()
        {
            m_VolumeUL = 0;
            AspirationCount = 0;
        }

        /// <summary>
        /// Each call counts as one aspiration whatever the volume, so adding 0 still increments
        /// AspirationCount.
        /// </summary>
        public void Add(double volumeUL)
        {
            m_VolumeUL += volumeUL;
            ++AspirationCount;
        }

        public override string ToString()
        {
            // Formats the millilitre value to two decimals, e.g. 2500 uL gives 2.5 and prints
            // "2.50 mL".
            return string.Format("{0:0.00} mL", mL);
        }
    }

    public class ReagentUsageSet
    {
        public static ReagentUsageSet Global { get; private set; }
        /// <summary>
        /// The static constructor creates Global once, before its first use, so every caller
        /// records into the same three tallies.
        /// </summary>
        static ReagentUsageSet()
        {
            Global = new ReagentUsageSet();
        }

        public ReagentUsageSet()
        {
            A = new ReagentUsage(ReagentType.A);
            B = new ReagentUsage(ReagentType.B);
            C = new ReagentUsage(ReagentType.C);
        }

        public ReagentUsage A { get; private set; }
        public ReagentUsage B { get; private set; }
        public ReagentUsage C { get; private set; }

        public void ClearAll()
        {
            A.Clear();
            B.Clear();
            C.Clear();
        }

        public double GetTotalVolume()
        {
            return A.uL + B.uL + C.uL;
        }

        public double GetTotalVolumeML()
        {
            return A.mL + B.mL + C.mL;
        }

        public void Record(double volumeUL, ReagentType reagent)
        {
            Record(volumeUL, (int)reagent);
        }

        public void Record(double volumeUL, ReagentSource reagent)
        {
            Record(volumeUL, (int)reagent);
        }

        /// <summary>
        /// Works on the int value so both public overloads share one switch; a value outside 1 to 3
        /// changes no tally.
        /// </summary>
        private void Record(double volumeUL, int source)
        {
            switch (source)
            {
                case (int)ReagentType.A:
                    A.Add(volumeUL);
                    break;
                case (int)ReagentType.B:
                    B.Add(volumeUL);
                    break;
                case (int)ReagentType.C:
                    C.Add(volumeUL);
                    break;
                default:
                    break;  // internal error - invalid reagent type
            }
        }
    }
}
