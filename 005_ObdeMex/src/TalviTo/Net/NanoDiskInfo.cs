using System;
using System.Management;
using System.IO;
using TalviTo.Net;

namespace TalviTo.Net
{
    /// <summary>
    /// Class for querying disk information.
    /// </summary>
    public class NanoDiskInfo:IDisposable
    {
        /// <summary>
        /// The divisors are double so the unit conversions below keep fractions instead of
        /// truncating.
        /// </summary>
        internal const double BytesToBytes = 1;
        internal const double BytesToKBytes = 1024;
        internal const double BytesToMBytes = 1024 * 1024;
        /// <summary>
        /// 1024 * 1024 * 1024 = 1,073,741,824 is evaluated in int arithmetic and still fits under
        /// int.MaxValue. One more factor of 1024 would overflow before the conversion to double.
        /// </summary>
        internal const double BytesToGBytes = 1024 * 1024 * 1024;
 
        private bool disposed = false;
        private string m_Error;
        private bool m_bResult;        
        private double m_nTotal;
        private double m_nTotalFree;
        private double m_nTotalAvailable;

        public NanoDiskInfo()
        { 
        }

        /// <summary>
        /// Constructor with parameter. Also calls CheckFreeSpace() method.
        /// </summary>
        /// <param name="drive">>Drive such as, "c" or "c:" or "c:\\".</param>
        /// <param name="nDiskSpaceType">Bytes, KBytes, MBytes or GBytes see <see cref="Constants.DiskSpaceType"/></param> 
        public NanoDiskInfo(string drive, Constants.DiskSpaceType nDiskSpaceType)
        {            
            // Result keeps the outcome of the check; read Error when it is false.
            m_bResult = CheckFreeSpace(drive, nDiskSpaceType);
        }

        /// <summary>
        /// Nothing is held to release; this only records the disposed state, so repeated Close or
        /// Dispose calls are harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Close();
        }

        //--------------------------------------------------------------
        //Public properties
        public string Error
        {
            get
            {                
                return m_Error;
            }
        }

        public bool Result
        {
            get
            {
                return m_bResult;
            }
        }

        public double Total
        {
            get
            {
                return m_nTotal;
            }
        }

        public double TotalFree
        {
            get
            {
                return m_nTotalFree;
            }
        }

        public double TotalAvailable
        {
            get
            {
                return m_nTotalAvailable;
            }
        }
        //--------------------------------------------------------------

        /// <summary>
        /// Check available disk space
        /// </summary>
        /// <param name="drive">Drive such as, "c" or "c:" or "c:\\"</param>
        /// <param name="nDiskSpaceType">Bytes, KBytes, MBytes or GBytes see <see cref="Constants.DiskSpaceType"/></param> 
        /// <returns>true for success, false for failure</returns>
        public bool CheckFreeSpace(string drive, Constants.DiskSpaceType nDiskSpaceType)
        {
            try
            {
                long nAvailableFreeSpace;
                long nTotalSize;
                long nTotalFreeSpace;

                /////////////////////////////////////////////////////////////
                DriveInfo driveInfo = new DriveInfo(drive);
                // Only fixed drives are measured. Any other drive type returns false with Error
                // set and leaves the earlier totals unchanged.
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    nAvailableFreeSpace = driveInfo.AvailableFreeSpace;
                    nTotalSize = driveInfo.TotalSize;
                    nTotalFreeSpace = driveInfo.TotalFreeSpace;
                }
                else
                {
                    m_Error = String.Format("Cannot check disk space for a non-fixed drive");
                    return false;
                }
                
                /////////////////////////////////////////////////////////////
                if (nDiskSpaceType == Constants.DiskSpaceType.KBytes)
                {
                    // Example: 500,107,862,016 bytes / 1024 gives 488,386,584 KB.
                    m_nTotal = nTotalSize / BytesToKBytes;
                    m_nTotalFree = nTotalFreeSpace / BytesToKBytes;
                    m_nTotalAvailable = nAvailableFreeSpace / BytesToKBytes;                    
                }
                else if (nDiskSpaceType == Constants.DiskSpaceType.MBytes)
                {
                    m_nTotal = nTotalSize / BytesToMBytes;
                    m_nTotalFree = nTotalFreeSpace / BytesToMBytes;
                    m_nTotalAvailable = nAvailableFreeSpace / BytesToMBytes;
                }
                else if (nDiskSpaceType == Constants.DiskSpaceType.GBytes)
                {
                    // Example: 500,107,862,016 bytes / 1,073,741,824 gives about 465.76 GB.
                    m_nTotal = nTotalSize / BytesToGBytes;
                    m_nTotalFree = nTotalFreeSpace / BytesToGBytes;
                    m_nTotalAvailable = nAvailableFreeSpace / BytesToGBytes;
                }
                else
                {
                    // Bytes and any unlisted enum value land here. Dividing by 1 yields raw byte
                    // counts.
                    m_nTotal = nTotalSize / BytesToBytes;
                    m_nTotalFree = nTotalFreeSpace / BytesToBytes;
                    m_nTotalAvailable = nAvailableFreeSpace / BytesToBytes;
                }
            }
            catch (Exception ex)
            {
                // An invalid drive name or a drive that is not ready throws and ends here. Total,
                // TotalFree and TotalAvailable keep their previous values.
                m_Error = String.Format("Failed to check disk space - {0}", ex.Message);
                return false;
            }        
            return true;
        }
    }
}
