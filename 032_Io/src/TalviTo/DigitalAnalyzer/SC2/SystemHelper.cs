/*
 * Static helpers with no shared state besides the compiled barcode pattern. IsBarcodeValid accepts
 * non-empty, purely alphanumeric barcodes. Two properties read the executing assembly's product
 * name and version. GetDateTimeCS formats local time, and GetFreeDiskSpaceMB reports free space on
 * fixed drives. LogStatusMessage appends name,value lines to a log under a lock. The two lane
 * methods convert between sample numbering and the alternating physical numbering and are exact
 * inverses for lanes 1 to 12.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.SC2
  {
    public class SystemHelper
      {
        /// <summary>
        /// Anchored at both ends, so the whole string must be ASCII letters or digits: "AB12"
        /// matches, "AB-12" does not.
        /// </summary>
        private static readonly Regex RX_BARCODE =
        new Regex("^[a-zA-Z0-9]+$");

        #region Public Static Methods

        public static bool IsBarcodeValid(string sBarcode)
          {
            // The null-or-empty test comes first because Regex.IsMatch throws on null.
            if (!string.IsNullOrEmpty(sBarcode) && RX_BARCODE.IsMatch(sBarcode))
              return true;
            return false;
          }

        #endregion 

        #region Public Static Properties

        public static string AssemblyProduct
          {
            get
              {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // Returns an empty string when the assembly has no product attribute.
                return (attributes.Length == 0) ? "" : ((AssemblyProductAttribute)attributes[0]).Product;
              }
          }

        public static string AssemblyVersion
          {
            get
              {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
              }
          }

        #endregion Public Static Properties

        #region Public Static Methods

        public static string GetDateTimeCS()
          {
            // Local time as year, month and day with no separators, a space, then 24-hour hours,
            // minutes and seconds.
            return DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
          }

        /// <summary>
        /// Returns free space in units of 1048576 bytes, e.g. 2147483648 bytes gives 2048; returns
        /// NaN for drives that are not fixed and for any exception, such as an invalid name.
        /// </summary>
        public static double GetFreeDiskSpaceMB(string sDiskDrive)
          {
            try
              {

                DriveInfo driveInfo = new DriveInfo(sDiskDrive);
                if (driveInfo.DriveType == DriveType.Fixed)
                  {
                    double MEGA = 1048576.0;
                    double bytes = (double)driveInfo.TotalFreeSpace;
                    return bytes / MEGA;
                  }
                else
                  {
                    return double.NaN;
                  }
              }
            catch (Exception)
              {
                return double.NaN;
              }
          }

        /// <summary>
        /// Locks on the log object itself, so callers locking the same instance append one at a
        /// time. Returns false for a null log, otherwise Append's result.
        /// </summary>
        public static bool LogStatusMessage(NanoLogFile logFile, string name, string value)
          {
            bool bReturn;
            if (null != logFile)
              {
                lock (logFile)
                  {
                    string sMessage =
                        name +
                        "," +
                        value;
                    bReturn = logFile.Append(sMessage);
                  }
              }
            else
              {
                bReturn = false;
              }
            return bReturn;
          }

        /// <summary>
        /// Sample lanes 1 to 6 map to odd physical lanes 1 to 11, and 7 to 12 map to even lanes 2
        /// to 12; for example, sample 3 maps to 5 and sample 8 to 4. Numbers outside 1 to 12 return
        /// 0.
        /// </summary>
        public static int MapSampleLaneToPhysicalLane(int sampleLaneNumber)
          {
            // This mapping needs to conform to
            // our actual physical scanner profile.
            // 1  2  3  4  5  6
            // 7  8  9 10 11 12
            const bool P_ALTERNATING = true;
            if (P_ALTERNATING)
              {
                switch (sampleLaneNumber)
                  {
                    case 1: return 1;
                    case 2: return 3;
                    case 3: return 5;
                    case 4: return 7;
                    case 5: return 9;
                    case 6: return 11;
                    case 7: return 2;
                    case 8: return 4;
                    case 9: return 6;
                    case 10: return 8;
                    case 11: return 10;
                    case 12: return 12;
                    default: return 0;
                  }
              }
            else
              {
                return sampleLaneNumber;
              }
          }

        /// <summary>
        /// Inverse of MapSampleLaneToPhysicalLane: odd physical lane n maps to (n+1)/2 and even
        /// lane n to n/2+6, so 5 maps to 3 and 8 to 10. Numbers outside 1 to 12 return 0.
        /// </summary>
        public static int MapPhysicalLaneToSampleLane(int physicalLaneNumber)
          {
            // This mapping needs to conform to
            // our actual physical scanner profile.
            // 1  2  3  4  5  6
            // 7  8  9 10 11 12
            const bool P_ALTERNATING = true;
            if (P_ALTERNATING)
              {
                switch (physicalLaneNumber)
                  {
                    case 1: return 1;
                    case 2: return 7;
                    case 3: return 2;
                    case 4: return 8;
                    case 5: return 3;
                    case 6: return 9;
                    case 7: return 4;
                    case 8: return 10;
                    case 9: return 5;
                    case 10: return 11;
                    case 11: return 6;
                    case 12: return 12;
                    default: return 0;
                  }
              }
            else
              {
                return physicalLaneNumber;
              }
          }

        #endregion Public Static Methods
      }
  }
