/*
 * Runs a Z-stack scan at one XY position. It checks the inputs and the estimated memory, sends the
 * capture settings, moves the stage, optionally confirms focus, then steps through evenly spaced Z
 * planes centred on the focus height. The per-plane work of capture, scoring, logging and image
 * storage is left to subclasses through Setup, Process, Score, SaveImages, ClearResults and
 * Cleanup, which Scan calls along that path. Callers must run SetupFolders, create the log file
 * and assign Scorer before Scan, because rows are appended to m_LogFile and a missing scorer fails
 * at once.
 */
using System;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoCore;
using TalviTo.NanoIO;


namespace TalviTo.DigitalAnalyzer.ServiceTool {
    //
    //    SERVICE_TOOL:   NanoZScanner
    //

    internal abstract class NanoZScanner {

        /// <summary>
        /// Taken once at construction, so every log and image file this scanner writes shares the
        /// same name prefix.
        /// </summary>
        protected string m_TimeStamp;
        protected string m_LogFolder;
        protected string m_ImageFolder;
        protected NanoWorkflow m_Options;
        protected INanoZScanConfigBase m_ZScanOptions;
        protected ImageBufferHelper m_ImageBuffer;
        protected NanoLogFile m_LogFile;
        protected NanoWorkflowHelper m_Helper;
        /// <summary>
        /// Must be assigned before Scan; while it is null, Scan returns Failure with an error
        /// message.
        /// </summary>
        protected IZPlaneScorer m_Scorer;           // ref only
        protected string m_Error;
        /// <summary>
        /// Zero-based index of the plane being processed; Scan sets it before each Process call,
        /// and subclasses read it when they write log rows.
        /// </summary>
        protected int m_StepIndexNow;

        internal NanoZScanner(NanoWorkflow options, NanoWorkflowHelper helper) {
            m_Scorer = null;
            m_Helper = helper;
            m_TimeStamp = NanoDateTime.NowDateTime;
            m_Options = options;
            m_ImageBuffer = new ImageBufferHelper();
            m_LogFile = null;
            m_StepIndexNow = 0;
        }

        protected MainController Controller {
            get { return m_Helper.Controller; }
        }

        protected NanoWorkflowPoster Poster {
            get { return m_Helper.Poster; }
        }

        protected NanoStatusInfo Info {
            get { return m_Options.Status; }
        }

        internal NanoLogFile LogFile {
            get { return m_LogFile; }
        }

        internal IZPlaneScorer Scorer {
            get { return m_Scorer; }
            set { m_Scorer = value; }
        }

        internal string Error {
            get { return m_Error; }
        }

        #region methods - external

        /// <summary>
        /// Builds "&lt;log folder&gt;\&lt;timestamp&gt;_&lt;tag&gt;&lt;csv extension&gt;", so
        /// SetupFolders must run first to fill m_LogFolder.
        /// </summary>
        internal void CreateLogFile(string uniqueTag) {
            var filename = String.Format("{0}\\{1}_{2}{3}",
            m_LogFolder, m_TimeStamp, uniqueTag, NanoScanConstants.ExtDotCsvFile);
            m_LogFile = new NanoLogFile(filename);
        }

        /// <summary>
        /// Returns Failure, Cancel, Exception or Success. The three checks before the try return
        /// without calling Cleanup, while every return inside the try, early failures included,
        /// runs Cleanup in the finally block.
        /// </summary>
        internal NanoReturnState Scan(INanoZScanConfigBase zOptions, NanoCoordinate pos) {
            bool ok = false;
            double zDelta = zOptions.ZPlaneDelta;
            int zPlaneCount = zOptions.ZPlaneCount;
            m_ZScanOptions = zOptions;

            // interface utilization
            if (m_Scorer == null) {
                m_Error = "Must set scorer before starting a scan";
                return NanoReturnState.Failure;
            }
            if (m_ZScanOptions.ZPlaneCount < 1) {
                m_Error = "Must specify one or more z planes";
                return NanoReturnState.Failure;
            }
            // optionally prevent out of memory errors - service tool only
            if (!IsMemUsageInBounds()) return NanoReturnState.Failure;

            // execution
            try {
                // Subclass Setup creates the image file objects, and results from any earlier scan
                // are cleared before the first plane is processed.
                if (!Setup()) return NanoReturnState.Failure;
                Poster.PostProgress(0, "", 0);
                Poster.ClearImageInfo();
                ClearResults();

                // Capture parameters go to the imaging hardware before the stage moves, so a
                // rejected setting fails the scan with no motion.
                if (ZScanSetupCapture() != NanoReturnState.Success) {
                    return NanoReturnState.Failure;
                }
                // A positive IgnoreSafeZ moves directly; otherwise the objective safe Z height
                // from the stage configuration is passed to the helper's move.
                if (m_Options.GeneralOptions.IgnoreSafeZ > 0) {

                    ok = m_Helper.MoveTo(pos, Info);
                }
                else {
                    ok = m_Helper.MoveTo(pos, Info, m_Options.ScannerConfig.Stage.ObjectiveSafeZ);
                }
                if (!ok) {
                    m_Error = m_Helper.Error;
                    return NanoReturnState.Failure;
                }

                // confirm focus type, update Z
                var args = new NanoFocusArgs();
                args.InitialXYZ = pos;
                args.ZFocusPos = pos.Z;
                // Without focusing, the stack is centred on the requested pos.Z; with focusing,
                // the helper receives args and the centre is read back from args.ZFocusPos.
                if (zOptions.FocusEnabled) {
                    if (!ConfirmFocusTypeObdavo(args)) return NanoReturnState.Failure;
                }

                // start at bottom of range
                NanoCoordinate nowPos = new NanoCoordinate(pos);
                // Centres the stack on the focus height: with focus 100, delta 2 and 5 planes, the
                // first plane is 100 - 2*4/2 = 96, giving 96, 98, 100, 102 and 104; with 4 planes
                // it starts at 97 and runs to 103.
                nowPos.Z = args.ZFocusPos - zDelta * (zPlaneCount - 1) / 2;

                // move to first Z plane position
                m_Helper.Controller.Scanner.MoveAbsolute(MoveAxisType.XYZ, nowPos.X, nowPos.Y, nowPos.Z);

                // next stays one delta above nowPos during every Process call, so subclasses
                // capture at next and score with now.
                NanoCoordinate next = (NanoCoordinate)nowPos.Clone();
                next.Z += zDelta;

                for (int i = 1; i <= zPlaneCount; ++i) {
                    m_StepIndexNow = i - 1;
                    Info.Value = String.Format("ZPlane={0}, ZPos={1:0.000}",
                        i.ToString(), nowPos.Z);
                    Poster.PostInfo(Info);
                    var result = Process(nowPos, next);
                    if (result != NanoReturnState.Success) return result;
                    Poster.PostProgress(i, zPlaneCount, "Z-Scan");
                    nowPos.Z = next.Z;
                    // After the last plane, next is left as it is, since no further Process call
                    // uses it.
                    if (i < zPlaneCount) next.Z += zDelta;
                    // Cancellation is checked only after a plane completes; a cancelled scan skips
                    // SaveImages, but Cleanup still runs.
                    if (Poster.CancellationPending) return NanoReturnState.Cancel;
                }
                if (m_Options.GeneralOptions.SaveImages > 0) {
                    SaveImages();
                }
                return NanoReturnState.Success;
            }
            catch (Exception ex) {
                // The exception text goes into the status info and is posted as a failure; Error
                // is not set on this path.
                Info.Value = ex.Message;
                Poster.PostFailure(Info);
                return NanoReturnState.Exception;
            }
            finally {
                Cleanup();
            }
        }

        internal void SetupFolders() {
            m_LogFolder = string.Format("{0}\\{1}", m_Options.LogFolderWorkflows, m_Options.WorkflowType);
            m_ImageFolder = string.Format("{0}\\{1}", m_Options.LogFolderImages, m_Options.WorkflowType);
            NanoFileHelper.AssertFolderPathExists(m_LogFolder);
            NanoFileHelper.AssertFolderPathExists(m_ImageFolder);
        }

        #endregion

        #region methods - internal

        internal abstract void Cleanup();

        protected abstract void ClearResults();

        //
        //    Process(currentMovePosition, nextMovePosition)
        //
        protected abstract NanoReturnState Process(NanoCoordinate now, NanoCoordinate next);

        protected abstract NanoReturnState SaveImages();

        protected abstract NanoReturnState Score(NanoCoordinate position);

        /// <summary>
        /// Builds a fresh parameter set for every scan, with no autofocus settings, the acquire
        /// settings from the scan options and their binning cast to short; if the hardware rejects
        /// it, its error text is copied to Error.
        /// </summary>
        protected virtual NanoReturnState ZScanSetupCapture() {

            //  RISK: reset to default for fool proofing, note potential confusion of validity
            ObdavoParams param = new ObdavoParams();
            param.AutoFocus = null;
            param.Acquire =
                m_ZScanOptions.GetAcquireParamsOEM(Controller.ImageController.Converter);

            param.Camera = new CameraParams();
            param.Camera.binning = (short)m_ZScanOptions.Binning;

            bool ok = Controller.ImageController.Obdavo.SetParams(param);

            if (!ok) {
                m_Error = Controller.ImageController.Obdavo.Error;
                return NanoReturnState.Failure;
            }
            return NanoReturnState.Success;
        }

        protected abstract bool Setup();

        #endregion

        #region methods - private

        /// <summary>
        /// Only checked when images are saved. Each plane costs 2.753 MB divided by binning
        /// squared, and multi-channel options multiply the plane count by ChannelCount; above 1500
        /// MB the scan is refused. For example, binning 1 with 4 channels and 200 planes gives
        /// 2.753*800 ≈ 2202 MB and fails, while binning 2 on a single channel allows up to about
        /// 2179 planes.
        /// </summary>
        private bool IsMemUsageInBounds() {
            if (m_Options.GeneralOptions.SaveImages > 0) {
                float mb1 = 1500;       //  Out of memory potential default
                float mb2 = 2.753f;
                int planes = m_ZScanOptions.ZPlaneCount;
                //
                //       4 channel -- 4 * Zplanes
                //       1 channel -- Zplanes only
                //
                if (!m_ZScanOptions.SingleChannel) {
                    planes *= m_ZScanOptions.ChannelCount;
                }
                float memUsage1 = mb2 / (m_ZScanOptions.Binning * m_ZScanOptions.Binning);
                float memUsage2 = memUsage1 * planes;
                if (memUsage2 > mb1) {
                    m_Error = String.Format("Estimated memory usage ({0} MB) is too large (>{1} MB)", (int)memUsage2, (int)mb1);
                    return false;
                }
            }
            return true;
        }

        private FocusSetObdavo GetFocusParams(INanoZScanConfigBase options) {
            return options.GetFocusParamsOEM();
        }

        //
        //  SERVICE_TOOL: ONLY!
        //
        private bool ConfirmFocusTypeObdavo(NanoFocusArgs args) {

            // Focus settings come from the scan options' GetFocusParamsOEM, and the helper's error
            // is copied to Error when confirmation fails.
            var focusParams = GetFocusParams(m_ZScanOptions);

            // focus if focusing enabled
            if (!m_Helper.ConfirmFocusTypeObdavo(args, focusParams)) {
                m_Error = m_Helper.Error;
                return false;
            }
            return true;
        }
        #endregion
    }
}
