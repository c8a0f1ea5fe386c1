/*
 * Bundles the inputs and outputs of an auto-focus pass in one mutable object. The Z focus position
 * and range multiplier shape the search, and a flag and list hold archived focus records. Other
 * fields record the range, initial Z and starting coordinate actually used. GetZRangeObj combines
 * the focus position with a scaled range.
 */
namespace TalviTo.DigitalAnalyzer.SC2
{
	/// <summary>
	/// This is a bunch of random arguments that control how the auto-focus algorithm is applied.
	/// </summary>
	public class NanoFocusArgs
	{
		#region Private Fields

        private double m_ZFocusPos;
        private double m_ZRangeMultiplier;
        private bool m_ArchiveFocusRecords;
        private TalviTo.IO.NanoCoordinate m_InitialXYZ;
        private System.Collections.ArrayList m_FocusRecords;
        private int m_FocusRecordBestIndex;
        private double m_ZRangeUsed;
        private double m_ZInitialUsed;

		#endregion Private Fields

        public NanoFocusArgs()
		{
            m_ZFocusPos = 0;
            // The multiplier starts at 1, so GetZRangeObj passes the caller's range through
            // unchanged until it is set.
            m_ZRangeMultiplier = 1;
            m_ArchiveFocusRecords = false;
            // FocusRecords and InitialXYZ start null, so readers must check them before use; the
            // ArrayList is untyped, so its items need a cast.
            m_FocusRecords = null;
            m_InitialXYZ = null;
            m_FocusRecordBestIndex = 0;
            m_ZRangeUsed = 0;
            m_ZInitialUsed = 0;
		}

        public double ZInitialUsed
        {
            get { return m_ZInitialUsed; }
            set { m_ZInitialUsed = value; }
        }

        public double ZRangeUsed
        {
            get { return m_ZRangeUsed; }
            set { m_ZRangeUsed = value; }
        }

        public double ZFocusPos
        {
            get { return m_ZFocusPos; }
            set { m_ZFocusPos = value; }
        }

        public double ZRangeMultiplier
        {
            get { return m_ZRangeMultiplier; }
            set { m_ZRangeMultiplier = value; }
        }

        public bool ArchiveFocusRecords
        {
            get { return m_ArchiveFocusRecords; }
            set { m_ArchiveFocusRecords = value; }
        }

        public System.Collections.ArrayList FocusRecords
        {
            get { return m_FocusRecords; }
            set { m_FocusRecords = value; }
        }

        public int FocusRecordBestIndex
        {
            get { return m_FocusRecordBestIndex; }
            set { m_FocusRecordBestIndex = value; }
        }

        public TalviTo.IO.NanoCoordinate InitialXYZ
        {
            get { return m_InitialXYZ; }
            set { m_InitialXYZ = value; }
        }

		#region Methods
        internal NanoZRange GetZRangeObj(double zRange)
		{
            // Only the range is scaled, not the position: with ZFocusPos 50, zRange 10 and
            // ZRangeMultiplier 1.5, the NanoZRange gets 50 and 15.
            return new NanoZRange(ZFocusPos, zRange * ZRangeMultiplier);
		}
		#endregion Methods
	}
}
