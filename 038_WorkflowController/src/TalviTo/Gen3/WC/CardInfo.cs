using System;
using System.Linq;

using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.nCounter.Pipeline;

namespace TalviTo.Gen3.WC
{
	//=================================================================
	//
	// The CardInfo class
	// - contains meta-information about a current cartridge processed by the
	//   WorkflowController and DataAnalysis objects.
	// - constructors help intialize the info object based on the event args and
	//   meta-event args.
	//
	//=================================================================
	public class CardInfo
	{
		#region fields
		private string m_Run = null;
		private string m_ID = null;
		private string m_Barcode = null;
		private string m_Date = null;
		private int m_LaneID = -1;
		#endregion

		#region ctor
		public CardInfo()
		{
		}

		public CardInfo(string id)
		{
			m_ID = id;
			m_Barcode = GetCardBarcode(m_ID);
		}

		public CardInfo(CardInfo ci)
		{
			m_ID = ci.ID;
			m_Barcode = ci.Barcode;
		}

		// SC2 constructor
		public CardInfo(NanoScanActionInfo sai)
		{
			if (sai == null) { return;  }

			// Get the lane and ID from the SC2
			m_LaneID = sai.LanePosition;
			m_ID = sai.CartridgeID;
			m_Date = sai.CartridgeDate;
			m_Barcode = GetCardBarcode(m_ID);
		}

		// Pipeline constructor
		public CardInfo(NanoCartridgeProcessedEventArgs ncpea)
		{
			// An early return leaves ID and Barcode null rather than the empty string
			// GetCardBarcode returns for a missing ID.
			if (ncpea == null) { return; }
			if (ncpea.Tag == null) { return; }

			// Get the ID from the Pipeline
			m_ID = ncpea.Tag.CartridgeID;
			m_Barcode = GetCardBarcode(m_ID);
		}

		// Pipeline constructor
		public CardInfo(NanoLaneProcessedEventArgs nlpea)
		{
			m_LaneID = -1;
			if (nlpea == null) { return; }
			if (nlpea.Tag == null) { return; }

			// Get the lane and ID from the Pipeline
			m_LaneID = nlpea.Tag.LaneID;
			m_ID = nlpea.Tag.CartridgeID;
			m_Barcode = GetCardBarcode(m_ID);
		}
		#endregion

		#region properties

		public string Run
		{
			get { return m_Run; }
			set { m_Run = value; }
		}

		public string Barcode
		{
			get { return m_Barcode; }
			set { m_Barcode = value; }
		}

		/// <summary>
		/// Barcode is derived only in the constructors; setting ID later leaves Barcode unchanged.
		/// </summary>
		public string ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		public int LaneID
		{
			get { return m_LaneID; }
			set { m_LaneID = value; }
		}

		public string Date
		{
			get { return m_Date; }
			set { m_Date = value; }
		}

		#endregion

		#region static extensions
		public static string GetDateString(DateTime dateTime)
		{
			// Year is not padded; month and day are padded to two digits, so month 3 becomes 03.
			return String.Format("{0}{1:00}{2:00}", dateTime.Year, dateTime.Month, dateTime.Day);
		}

		public static string GetCardBarcode(string cardID)
		{
			if (String.IsNullOrEmpty(cardID))
				return string.Empty;

			string barcode = string.Empty;

			// Only the part before the first dash is kept, e.g. "12345-01-7" gives "12345". A dash
			// at index 0 fails dashPos > 0, so the whole ID is returned.
			int dashPos = cardID.IndexOf('-');
			if (dashPos > 0)
				barcode = cardID.Substring(0, dashPos);
			else
				barcode = cardID;

			return barcode;
		}
		#endregion
	}
}
