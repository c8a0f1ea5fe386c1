using System;

namespace TalviTo.Gen3.RC
{
    /// <summary>
    /// Event data raised when all reports of a card are completed.
    /// </summary>
    public class CardReportsCompletedEventArgs : EventArgs
    {
        private string m_CardBarcode = string.Empty;
        private string m_CardID = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="id"></param>
        public CardReportsCompletedEventArgs(string barcode, string id)
        {
            m_CardBarcode = barcode;
            m_CardID = id;
        }

        /// <summary>
        /// Gets the card barcode
        /// </summary>
        public string Barcode
        {
            get { return m_CardBarcode; }
        }

        /// <summary>
        /// Gets the card id
        /// </summary>
        public string ID
        {
            get { return m_CardID; }
        }

        public override string ToString()
        {
            return string.Format("CardReportsCompletedEventArgs: barcode: {0}, id: {1}", m_CardBarcode, m_CardID);
        }
    }
}
