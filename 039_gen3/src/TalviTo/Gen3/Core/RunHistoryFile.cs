/*
 * Appends one CSV row per recorded run to RunHistory.csv in a given folder, writing the header
 * first when the file does not yet exist. Record first tallies field-of-view and lane counts by
 * reading each of the run's MTX files from the database as RCC data. It then writes the recording
 * time, run ID and status, four barcodes and the four counts. A failure in tallying or writing
 * sets Error and makes Record return false, but a tally failure still lets the row be written.
 */
using System;
using System.IO;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Instrument;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Gen3 = TalviTo.Gen3.WC;
using Run = TalviTo.Gen3.Database.Run;


namespace TalviTo.Gen3.Core
{
    // Metrics for the entire run.

    public class RunHistoryFile
    {
        #region Private Methods

        /// <summary>
        /// Adds one lane's counts. FovNotCounted grows by FovCount minus the counted valid FOVs,
        /// floored at 0: 280 and 270 add 10, while 280 and 300 add 0. The lane counts as zero-count
        /// when the valid figure is below the counted one or when nothing was counted.
        /// </summary>
        private void TallyLaneMetrics(TalviTo.IO.NanoLane lane, Metrics metrics)
        {
            int validFov;
            int validFovCount;

            lane.DetermineValidsCounted(out validFov, out validFovCount);

            metrics.AllFov += lane.FovCount;
            metrics.FovNotCounted += Math.Max(0, lane.FovCount - validFovCount);
            if (validFov < validFovCount || validFovCount < 1) metrics.ZeroCountLanes++;

            metrics.AllLanes++;
        }

        /// <summary>
        /// Reads every MTX file of the run. A file that fails to read sets Error and a false
        /// result, but the loop goes on, so only the last failure's message is kept. A null file
        /// list returns true with all counts at 0.
        /// </summary>
        private bool TallyRunMetrics(string sRunName, Metrics metrics)
        {
            bool fSuccess = true;
            try
            {
                var mtxFiles = ServiceControl.DBProvider.GetFilesByFilter(FilterType.RunName, sRunName, FileType.MTX, DateFilterType.ProcessTime);
                if (mtxFiles == null) return true;

                ArchiveFile file;
                TalviTo.IO.NanoRCCFile rccFile;

                foreach (var mtxFile in mtxFiles)
                {
                    file = new ArchiveFile(mtxFile.Name, mtxFile.DocumentID);
                    rccFile = new TalviTo.IO.NanoRCCFile(mtxFile.Name);
                    if (!rccFile.Read(file.OpenStream()))
                    {
                        m_Error = "Failed to read MTX file: " + rccFile.Error;
                        fSuccess = false;
                    }
                    else
                    {
                        this.TallyLaneMetrics(rccFile.Lane, metrics);
                    }
                }
                return fSuccess;
            }
            catch (Exception  e)
            {
                m_Error = e.Message;
                return false;
            }
        }

        #endregion
        private string m_Error;
        private string m_FullFilename;
        /// <summary>
        /// sLogData is the folder that holds RunHistory.csv.
        /// </summary>
        public RunHistoryFile(string sLogData)
        {
            const string FileName = "RunHistory.csv";

            this.m_FullFilename = Path.Combine(sLogData, FileName);
        }

        public string Error
        {
            get { return this.m_Error; }
        }

        private class Metrics
        {
            public int FovNotCounted = 0;
            public int AllFov = 0;
            public int ZeroCountLanes = 0;
            public int AllLanes = 0;
        }

        public bool Record(Run wcfRun)
        {
            bool fSuccess = true;
            bool fNewFile = false;

            // Checked before the writer opens, because opening in append mode creates the file and
            // would hide that a header is needed.
            if (!File.Exists(this.m_FullFilename))
            {
                fNewFile = true;
            }

            // calc metrics
            var metrics = new Metrics();
            // A failed tally only sets the result to false; the row is still written with whatever
            // counts were gathered.
            if (!TallyRunMetrics(wcfRun.Name, metrics)) fSuccess = false;

            // get barcodes
            string sBarcodeCartridge = wcfRun.CardInfo.Barcode;
            string sBarcodeEluent = wcfRun.ElutionInfo.Barcode;
            string sBarcodeWash = wcfRun.CleaningInfo.Barcode;
            string sBarcodeBinding = wcfRun.ImmobilizationInfo.Barcode;

            // Append mode adds to an existing file or creates a new one. An exception while
            // opening is outside the try below and reaches the caller.
            using (StreamWriter streamWriter = new StreamWriter(this.m_FullFilename, true))
            {
                try
                {
                    if (fNewFile)
                    {
                        // Column order must match the Write calls below. The eluent, wash and
                        // binding barcodes fill ReagentA, ReagentB and ReagentC in that order.
                        var fields = new string[]
                        {
                            "EndDate",
                            "EndTime",
                            "RunID",
                            "RunState",
                            "CartridgeBarcode",
                            "ReagentABarcode",
                            "ReagentBBarcode",
                            "ReagentCBarcode",
                            "FovNotCounted",
                            "AllFov",
                            "ZeroCountLanes",
                            "AllLanes",
                        };
                        streamWriter.WriteLine(String.Join(",", fields));
                    }

                    // write result summary
                    DateTime now = DateTime.Now;

                    // Date and time are the local time of recording, not of the run's end.
                    streamWriter.Write(now.ToString("yyyyMMdd") + ",");
                    streamWriter.Write(now.ToString("HH:mm:ss") + ",");

                    // run info
                    streamWriter.Write(wcfRun.ID + ",");
                    streamWriter.Write(wcfRun.Status + ",");

                    // barcodes
                    streamWriter.Write(sBarcodeCartridge + ",");
                    streamWriter.Write(sBarcodeEluent + ",");
                    streamWriter.Write(sBarcodeWash + ",");
                    streamWriter.Write(sBarcodeBinding + ",");

                    // metrics
                    streamWriter.Write(metrics.FovNotCounted + ",");
                    streamWriter.Write(metrics.AllFov + ",");
                    streamWriter.Write(metrics.ZeroCountLanes + ",");
                    // The last field has no trailing comma; WriteLine then ends the row.
                    streamWriter.Write(metrics.AllLanes);

                    // complete line
                    streamWriter.WriteLine();
                    streamWriter.Flush();
                }
                catch (Exception e)
                {
                    this.m_Error = e.Message;
                    fSuccess = false;
                }
            }

            return fSuccess;
        }
    }
}
