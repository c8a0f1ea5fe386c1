/*
 * Scans a Z stack on one channel. Each plane is captured, copied into the image buffer, scored,
 * logged as a CSV row and posted, and the image is then either handed to a single raw image file
 * or freed. Setup names that file from the single colour, or from the mismatch LED and emission
 * filter pair, and SaveImages writes it once after the last plane. The scan options must implement
 * INanoZScanConfigSingle for naming to work. No header row is written here, so the caller's log
 * file receives data rows only.
 */
using System;
using System.Collections.Generic;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.NanoCore;
using TalviTo.NanoIO;


namespace TalviTo.DigitalAnalyzer.ServiceTool {

    //
    //    SINGLE CHANNEL OPTION
    //
    // min max planes: ~2 to  2^16
    // image bytes:     512.0 KB
    // log file bytes:    1.2 KB
    // min/max luts:      0.6 KB
    //  -------------------------
    // image file bytes:514.5 KB
    //
    internal class NanoZScannerSingle : NanoZScanner {

        private NanoImage m_ImageTemp;
        private NanoImageFile m_ImageFile;
        /// <summary>
        /// One result per processed plane, in scan order; it is cleared at the start of each Scan.
        /// </summary>
        private List<NanoImageResults> m_ChannelResults;

        internal NanoZScannerSingle(NanoWorkflow options, NanoWorkflowHelper helper)
             : base(options, helper) {
            // by default
            m_ImageTemp = null;
            m_ImageFile = null;
            m_ChannelResults = new List<NanoImageResults>();
        }

        internal NanoImageFile ImageFile {
            get { return m_ImageFile; }
        }

        internal List<NanoImageResults> ChannelResults {
            get { return m_ChannelResults; }
        }

        /// <summary>
        /// Null when the options are not single-channel; Setup then throws inside Scan's try, and
        /// the scan is reported as Exception.
        /// </summary>
        private INanoZScanConfigSingle OptionsSingle {
            get { return m_ZScanOptions as INanoZScanConfigSingle; }
        }

        /// <summary>
        /// Runs from Scan's finally block, also after early failures inside the try, so each member
        /// is null-checked.
        /// </summary>
        internal override void Cleanup() {

            if (m_LogFile != null) m_LogFile.Close();
            if (m_ImageBuffer != null) m_ImageBuffer.Dispose();
            if (m_ImageFile != null) m_ImageFile.Dispose();

        }

        protected override void ClearResults() {

            m_ChannelResults.Clear();

        }

        protected override NanoReturnState Process(NanoCoordinate now, NanoCoordinate next) {

            // The capture is requested at the next position, while scoring uses now.
            NanoAcquireResults acqRes = m_Helper.Controller.ImageController.CaptureChannel(next);

            if (acqRes == null) {
                Info.Value = Controller.ImageController.Error;
                return NanoReturnState.Failure;
            }

            // copy and allocate
            NanoImage image = NanoWorkflowHelper.Copy(acqRes, m_ImageBuffer, 0);

            // The copy always takes channel index 0 of the acquisition, and Score reads it from
            // this field.
            m_ImageTemp = image;

            // post results
            NanoReturnState result = Score(now);

            //
            //  SERVICE_TOOL_ONLY - save image raw buffer
            //
            if (m_Options.GeneralOptions.SaveImages > 0) {
                NanoWorkflowHelper.Store(image, m_ImageFile);
            }
            else {
                m_ImageBuffer.FreeImages();
            }
            // Reached whether or not scoring succeeded, so the image has already been stored or
            // freed when a failure is returned.
            return result;
        }

        /// <summary>
        /// Writes the single file Setup created; on failure, its error text is posted and Failure
        /// is returned.
        /// </summary>
        protected override NanoReturnState SaveImages() {

            Info.Value = "Start saving channel images to file...";
            Poster.PostInfo(Info);

            if (!ImageFile.Write()) {
                Info.Value = String.Format("Image not saved: {0}",
                    ImageFile.Error);
                Poster.PostFailure(Info);
                return NanoReturnState.Failure;
            }

            Info.Value = "Completed saving channel images to file";
            Poster.PostInfo(Info);
            return NanoReturnState.Success;
        }

        /// <summary>
        /// Each row holds the plane index, the scorer's reported ZPosition rather than position.Z,
        /// the average intensity and the four corner scores, seven columns with three decimals.
        /// </summary>
        protected override NanoReturnState Score(NanoCoordinate position) {

            int zPlaneIndex = m_StepIndexNow;
            NanoImage image = m_ImageTemp;

            // score image
            NanoImageResults modResults = m_Scorer.Score(image, position.Z);

            if (modResults == null) {
                m_Error = m_Scorer.Error;
                return NanoReturnState.Failure;
            }

            m_ChannelResults.Add(modResults);

            // update log file
            string line = string.Format("{0},{1:0.000}",
                zPlaneIndex, modResults.ZPosition);

            // add line output for this channel
            line += String.Format(",{0:0.000}", modResults.AverageIntensity);
            line += String.Format(",{0:0.000},{1:0.000},{2:0.000},{3:0.000}",
                modResults.FocusScoreCorners.NW,
                modResults.FocusScoreCorners.NE,
                modResults.FocusScoreCorners.SE,
                modResults.FocusScoreCorners.SW);

            m_LogFile.Append(line);

            //
            //  HOST
            //
            Info.Value = string.Format("LogInfo={0}", line);
            Poster.PostInfo(Info);

            // Every plane's result is posted, whereas the four-channel scanner posts only the
            // Order 0 channel.
            Poster.PostImageScored(null, modResults);

            return NanoReturnState.Success;
        }

        protected override bool Setup() {
            string imageFileName = GetImageFileName();
            m_ImageFile = new NanoImageFile(imageFileName);
            return true;
        }

        /// <summary>
        /// Gives "&lt;image folder&gt;\&lt;timestamp&gt;_&lt;colour ID&gt;&lt;raw extension&gt;",
        /// with the ID from GetSingleColorID.
        /// </summary>
        protected string GetImageFileName() {
            var colorID = GetSingleColorID();
            return String.Format("{0}\\{1}_{2}{3}",
                m_ImageFolder, m_TimeStamp, colorID, NanoScanConstants.ExtDotRawImageFile);
        }

        /// <summary>
        /// With mismatch set, a green LED with the red emission filter maps to RED, a green LED
        /// with any other filter to GREEN, a red LED to YELLOW, and any other LED stays BLUE. The
        /// colour and filter names are joined with an underscore, so a green LED with the red
        /// filter gives "RED_RED". Without mismatch, the single colour's name is returned.
        /// </summary>
        protected string GetSingleColorID() {
            //
            //    SINGLE MISMATCH SCENARIO (EM/EX)
            //
            //    DISABLED BY DEFAULT
            //
            if (OptionsSingle.SingleMismatch) {
                ChannelColor color = ChannelColor.BLUE;
                NANO_LED_COLOR lc = OptionsSingle.SingleMismatchLED;
                NANO_EMISSION_FILTER em = OptionsSingle.SingleMismatchEM;
                if (lc == NANO_LED_COLOR.GREEN) {
                    if (OptionsSingle.SingleMismatchEM == NANO_EMISSION_FILTER.RED) {
                        color = ChannelColor.RED;
                    }
                    else {
                        color = ChannelColor.GREEN;
                    }
                }
                else if (lc == NANO_LED_COLOR.RED) {
                    color = ChannelColor.YELLOW;
                }
                return string.Format("{0}_{1}", color, em);
            }
            return OptionsSingle.SingleColor.ToString();
        }
    }
}
