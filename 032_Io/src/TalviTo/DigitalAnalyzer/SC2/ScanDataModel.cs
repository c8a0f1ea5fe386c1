/*
 * Holds the scan state for one cartridge and its lanes and totals it for progress reports.
 * NanoCartridgeInfo adds a stage position to the cartridge tag. CartridgeModel keeps a fixed array
 * of twelve lane slots, any of which may be null, and GetPercentComplete and GetTimeRemaining sum
 * over the non-null ones.
 */
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.SC2 {
    public class NanoCartridgeInfo : TalviTo.IO.NanoCartridgeTag {
        public int StagePosition {get; set;}
    }


    internal class CartridgeModel {
        internal LaneModel[] m_Lanes;
        internal Constants.CartridgeState m_State;
        internal NanoCartridgeInfo m_Info;
        internal bool m_AlignmentComplete;
        internal bool m_AlignmentInvalidated;
        internal int m_TimeRemainingED;
        internal int m_TimeRemainingSD;
        internal bool m_SurfaceFound;
        internal int m_SurfaceAttempts;

        internal string m_Barcode;
        private int m_LaneCapacity = 12;
        internal CartridgeModel() {
            m_Lanes = new LaneModel[m_LaneCapacity];
            m_Info = new NanoCartridgeInfo();
            m_Info.CartridgeID = "";
            m_Info.Date = 20090101;
            m_Info.StagePosition = 1;
            m_State = Constants.CartridgeState.Waiting;
            m_AlignmentComplete = false;
            m_AlignmentInvalidated = false;
            m_TimeRemainingED = 0;
            m_TimeRemainingSD = 0;
            m_SurfaceFound = false;
            m_SurfaceAttempts = 0;
            m_Barcode = "";
        }

        /// <summary>
        /// This is a zero-based index derived from the one-based stage position, so the default
        /// position 1 gives index 0.
        /// </summary>
        public int StageIndex { get { return m_Info.StagePosition - 1; } }
        public int StagePosition { get { return m_Info.StagePosition; } }

        internal double GetPercentComplete() {
            int capturedCount = 0;
            int fovCount = 0;
            for (int i = 0; i < m_LaneCapacity; i++) {
                if (m_Lanes[i] != null) {
                    capturedCount += m_Lanes[i].m_FovCaptured;
                    fovCount += m_Lanes[i].FovCount;
                }
            }
            // The result is a fraction, not a percentage: for example, 30 of 120 FOVs gives 0.25.
            // When no FOVs are counted, the double division gives NaN.
            return ((double)(capturedCount) / (double)(fovCount));
        }
        internal int GetTimeRemaining() {
            // Note that time remaining is in msec
            int milliSec = m_TimeRemainingED + m_TimeRemainingSD;
            for (int i = 0; i < m_LaneCapacity; i++) {
                if (m_Lanes[i] != null) {
                    milliSec += m_Lanes[i].GetTimeRemaining();
                }
            }
            return milliSec;
        }
    }
}
