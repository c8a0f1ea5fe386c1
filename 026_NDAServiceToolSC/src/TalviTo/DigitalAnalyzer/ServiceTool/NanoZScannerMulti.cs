/*
 * Scans a Z stack across four channels. For each plane it captures a multi-channel acquisition,
 * copies each channel image into the shared buffer and, when saving, hands it to that channel's
 * raw image file, then scores every channel and writes one CSV row. Results build up in one list
 * per channel, with one entry for each plane. Setup opens the four image files named from the
 * configured channel colours, SaveImages writes them after the last plane, and Cleanup closes the
 * log and disposes the buffer and files. The scan options must implement INanoZScanConfigMulti,
 * because channel colour and order are read through it.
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
    //    FOUR CHANNEL
    //    Blue, Green, Red, Yellow
    //    Written to: 4CHn_Z of the older arrangement where 
    //   _4CHr image was suggested for 2D processing.
    //
    // min max planes: ~2 to  2^16
    // image bytes:  4*512.0 KB
    // log file bytes:    2.6 KB
    // min/max luts:   4*0.6 KB
    //  -------------------------
    // all images:2018.0 KB
    //
    internal class NanoZScannerMulti : NanoZScanner {

        /// <summary>
        /// Set to 4 by the constructor; it sizes the temp image and image file arrays and drives
        /// the header, scoring and saving loops.
        /// </summary>
        protected int m_ChannelCnt;

        #region members

        //
        //  image buffer references to latest across 4 channels
        //
        private NanoImage[] m_ImageTemp;

        //
        // file object references for Z plane image storage
        //
        protected NanoImageFile[] m_ImageFiles;

        //
        //  4 channels results, one per Z plane
        //
        protected List<NanoImageResults>[] m_PlaneResultsArr;

        #endregion
        //
        // constructor
        //

        internal NanoZScannerMulti(NanoWorkflow options, NanoWorkflowHelper helper)
             : base(options, helper) {

            m_ChannelCnt = 4;
            m_ImageTemp = new NanoImage[m_ChannelCnt];
            m_ImageFiles = new NanoImageFile[m_ChannelCnt];
            // The per-channel result lists are sized with a literal 4, which matches m_ChannelCnt.
            m_PlaneResultsArr = new List<NanoImageResults>[4];
            for (int i = 0; i < 4; ++i) {
                m_PlaneResultsArr[i] = new List<NanoImageResults>();
            }
        }

        internal NanoImageFile[] ImageFiles {
            get { return m_ImageFiles; }
        }

        internal List<NanoImageResults>[] ChannelResults {
            get { return m_PlaneResultsArr; }
        }

        /// <summary>
        /// Null when the options passed to Scan are not multi-channel; the first access then throws
        /// inside Scan's try and is reported as Exception.
        /// </summary>
        private INanoZScanConfigMulti OptionsMulti {
            get { return m_ZScanOptions as INanoZScanConfigMulti; }
        }

        #region methods - external public

        /// <summary>
        /// Runs from Scan's finally block; each image file object Setup created is disposed, and
        /// empty slots are skipped.
        /// </summary>
        internal override void Cleanup() {

            if (m_LogFile != null) m_LogFile.Close();
            if (m_ImageBuffer != null) m_ImageBuffer.Dispose();
            foreach (var it in m_ImageFiles) {
                if (it != null) it.Dispose();
            }

        }

        #endregion
        #region methods - internal

        protected override void ClearResults() {
            for (int i = 0; i < 4; ++i) {
                m_PlaneResultsArr[i].Clear();
            }
        }

        //
        //   (EXTENSION)  A. FOUR CHANNEL LOG
        //

        internal void CreateFourChannelLog() {

            // For each channel index, its colour name prefixes AvgInt, NW, NE, SE and SW after
            // Plane and ZPos, giving 22 columns for four channels, the same layout as the rows
            // Score writes.
            CreateLogFile("4Channel");
            string line = "Plane,ZPos";

            //
            //  four channel log header
            //
            for (int i = 0; i < m_ChannelCnt; ++i) {
                line += String.Format(",{0}AvgInt,{0}NW,{0}NE,{0}SE,{0}SW",
                    NanoConvert.ToChannelColor(i));
            }
            m_LogFile.Append(line);
        }

        //
        //   (EXTENSION)  B. OFFSETS LOG
        //

        internal void CreateOffsetsLog() {

            // Uses the same file tag and column count as the four-channel log, but its average
            // intensity column has no colour prefix.
            CreateLogFile("4Channel");
            string line = "Plane,ZPos";

            //
            //  four channel log header
            //
            for (int i = 0; i < m_ChannelCnt; ++i) {
                line += String.Format(",AvgInt,{0}NW,{0}NE,{0}SE,{0}SW",
                    NanoConvert.ToChannelColor(i));
            }
            m_LogFile.Append(line);
        }

        /// <summary>
        /// Gives "&lt;image folder&gt;\&lt;timestamp&gt;_Ch1_&lt;colour&gt;&lt;raw extension&gt;"
        /// for channel index 0, so channel numbers in file names are one-based.
        /// </summary>
        private string GetImageFileName(ChannelColor color, int channelIndex) {
            return
            String.Format("{0}\\{1}_Ch{2}_{3}{4}",
                m_ImageFolder, m_TimeStamp, channelIndex + 1, color, NanoScanConstants.ExtDotRawImageFile);
        }

        /// <summary>
        /// The acquisition is requested at next, while the row is scored and logged with now's Z.
        /// </summary>
        protected override NanoReturnState Process(NanoCoordinate now, NanoCoordinate next) {
            //
            //    GET FOUR IMAGES
            //
            NanoAcquireResults acqRes = m_Helper.Controller.
                ImageController.CaptureMultiChannel(next);

            if (acqRes == null) {
                Info.Value = Controller.ImageController.Error;
                return NanoReturnState.Failure;
            }

            //
            //    4 (acuire) CHANNELS PER Z PLANE
            //
            for (int ci = 0; ci < acqRes.Channels.Count; ++ci) {
                // The configured Order of channel ci is passed to Copy, but the image is stored in
                // m_ImageTemp by loop index, which Score then reads for all four channels.
                NanoImage image =
                    NanoWorkflowHelper.Copy(acqRes, m_ImageBuffer, OptionsMulti.GetChannel(ci).Order);
                m_ImageTemp[ci] = image;

                // When saving, each channel image goes to that channel's file object, to be
                // written in SaveImages.
                if (m_Options.GeneralOptions.SaveImages > 0) {
                    NanoWorkflowHelper.Store(image, m_ImageFiles[ci]);
                }
            }

            //
            //    CHECK UI RETURN CODE
            //
            NanoReturnState result = Score(now);

            //
            //    RESET
            //
            if (m_Options.GeneralOptions.SaveImages == 0) {
                // Without saving, buffered images are freed after every plane so only one plane is
                // held; when saving, they are kept until Cleanup disposes the buffer.
                m_ImageBuffer.FreeImages();
            }

            // Score's result is returned after the images have been stored or freed, so a scoring
            // failure still leaves this plane's images handled.
            return result;
        }

        /// <summary>
        /// Message labels come from NanoConvert.ToChannelColor(i), not from the configured colours.
        /// The first failing write returns Failure, and later channels are not written.
        /// </summary>
        protected override NanoReturnState SaveImages() {

            //
            //    4 CHANNEL IF REACHED
            //
            for (int i = 0; i < m_ChannelCnt; ++i) {

                ChannelColor color = NanoConvert.ToChannelColor(i);

                Info.Value = string.Format("Start saving {0} channel images to file...",
                    color.ToString());
                Poster.PostInfo(Info);

                NanoImageFile imageFile = m_ImageFiles[i];
                if (!imageFile.Write()) {
                    Info.Value = string.Format("Image not saved: {0}", imageFile.Error);
                    Poster.PostFailure(Info);
                    return NanoReturnState.Failure;
                }
                Info.Value = string.Format("Completed saving {0} channel images to file",
                    color.ToString());
                Poster.PostInfo(Info);
            }
            return NanoReturnState.Success;
        }

        protected override NanoReturnState Score(NanoCoordinate position) {

            int zPlaneIndex = m_StepIndexNow;

            //
            //    LOG FILE INITIALLY
            //
            string line = string.Format("{0},{1:0.000}", zPlaneIndex, position.Z);

            // A null result from any channel returns Failure with the scorer's error and writes no
            // row; results from earlier channels of that plane have already been added to their
            // lists.
            for (int i = 0; i < m_ChannelCnt; ++i) {

                NanoImage image = m_ImageTemp[i];

                // CHANNEL SCORED
                NanoImageResults modResults = m_Scorer.Score(image, position.Z);

                if (modResults == null) {
                    m_Error = m_Scorer.Error;
                    return NanoReturnState.Failure;
                }

                m_PlaneResultsArr[i].Add(modResults);

                // Only the channel whose configured Order is 0 is posted as the scored image.
                if (OptionsMulti.GetChannel(i).Order == 0) {
                    Poster.PostImageScored(null, modResults);
                }

                // add line output for this channel
                line += string.Format(",{0:0.000}", modResults.AverageIntensity);
                line += string.Format(",{0:0.000},{1:0.000},{2:0.000},{3:0.000}",
                    modResults.FocusScoreCorners.NW,
                    modResults.FocusScoreCorners.NE,
                    modResults.FocusScoreCorners.SE,
                    modResults.FocusScoreCorners.SW);
            }
            m_LogFile.Append(line);

            //
            //  HOST LOG INFO
            //
            Info.Value = string.Format("LogInfo={0}", line);
            Poster.PostInfo(Info);
            return NanoReturnState.Success;
        }

        protected override bool Setup() {
            //
            //  store files ready in array
            //
            for (int i = 0; i < m_ImageFiles.Length; ++i) {
                // Always succeeds; each file takes its channel's configured colour and its
                // one-based index in the name.
                string name = GetImageFileName(OptionsMulti.GetChannel(i).Color, i);
                m_ImageFiles[i] = new NanoImageFile(name);
            }
            return true;
        }
        #endregion
    }
}
