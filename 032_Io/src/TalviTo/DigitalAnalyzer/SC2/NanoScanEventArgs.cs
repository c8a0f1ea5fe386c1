using System;
using System.ComponentModel;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Adds state to the standard ProgressChangedEventArgs
    /// </summary>
    public class ScanProgressChangedEventArgs : ProgressChangedEventArgs
    {
        private NanoScanStatusInfo m_ScanStatusInfo;
        public ScanProgressChangedEventArgs( int progressPercentage, object userToken)
            : base( progressPercentage, userToken )
        {
            // Starts as a fresh default instance, so ScanStatusInfo is never null unless the
            // setter assigns null.
            m_ScanStatusInfo = new NanoScanStatusInfo();
        }

        /// <summary>
        /// A copy of the Instrument Manager's copy.
        /// The receiver must be a consumer, not a caller to the Instrument Manager.
        /// </summary>
        public NanoScanStatusInfo ScanStatusInfo
        {
            get { return m_ScanStatusInfo; }
            set { m_ScanStatusInfo = value; }
        }
    }

    /// <summary>
    /// Adds data to the standard EventArgs
    /// </summary>
    public class ScanImageChangedEventArgs : EventArgs
    {
        private NanoImageRef m_ImageRef;
        public ScanImageChangedEventArgs(NanoImageRef imageRef)
        {
            // Stores the reference as passed. Image is read-only, so this constructor is the only
            // place it is set.
            this.m_ImageRef = imageRef;
        }

        /// <summary>
        /// The cached image reference instance. Benefit to the receiver is
        /// that the ImageReference has highest priority for jpeg, bitmap, and raw image formats.
        /// The receiver must be a consumer, not a caller to the Instrument Manager.
        /// </summary>
        public NanoImageRef Image
        {
            get { return m_ImageRef; }
        }
    }
}
