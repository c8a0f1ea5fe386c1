/*
 * Runs the auto-calibration workflow for one cartridge lane. DoAutoCalibration is the entry point:
 * it calls Initialize, then DoScanning unless IgnoreScan is set, then DoProcessing, and its
 * finally block always cleans up. DoProcessing reprocesses the lane's FOV images once per
 * iteration and gathers fiducial intensity statistics from the results. From those it computes new
 * fiducial min, max and expected values. It writes them back into the shared m_AlgOptions, so each
 * pass uses the values from the pass before, and it also writes them into per-iteration APF copies
 * and finally into the system APF. An optional GY-ratio sweep reprocesses the images for each
 * AlgRptrValHalfMax value and keeps the value with the highest smoothed reporter count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using TalviTo.IO;
using ConfigNDA = TalviTo.IO.ConfigNDA;
using TalviTo.IO.Constants;
using TalviTo.nCounter.Pipeline;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoScout.NanoAlgorithms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoAutoCalLogic : NanoWorkflowLogicBase
    {
        /// <summary>
        /// Path of the copy of the system APF that BackupAPF makes before any change. It stays null
        /// until that copy succeeds. CopyBackupAPF uses it as the base for per-iteration APFs, and
        /// RollbackAPF uses it to restore the system APF.
        /// </summary>
        private string m_APFBackupFile = null;
        /// <summary>
        /// Lane-named folder under the dated logs folder. It receives the per-iteration .APF copies
        /// and the .MTX files written after each processing pass.
        /// </summary>
        private string m_FolderAPFData = null;
        /// <summary>
        /// FiducialData folder under the workflow folder; each iteration writes its fiducial
        /// statistics CSV here.
        /// </summary>
        private string m_FolderFiducialData = null;

        /// <summary>
        /// Single-lane cartridge built by InitCartridge. Its Date and ID make up the results folder
        /// path and the lane key used to pick image tags, so it must be filled before those are
        /// used.
        /// </summary>
        private NanoCartridge m_Cartridge = new NanoCartridge();
        /// <summary>
        /// Loaded from the APF in ReadAPFFile, with the RLF parameter forced to the selected file.
        /// UpdateAlgParameters then overwrites the fiducial values after each iteration, and
        /// ProcessRatio overwrites AlgRptrValHalfMax on each GY pass.
        /// </summary>
        private NanoAlgorithmOptions m_AlgOptions = null;
        private NanoAutoCalibrationOptions m_Options = null;
        private NanoAutoCalMath m_Math = null;
        /// <summary>
        /// Per-channel intensity multipliers indexed 0 to 3. The constructor sets them all to 1.0,
        /// and Initialize replaces only the focus channel's entry. GetCollector hands this same
        /// array to the stats collector.
        /// </summary>
        private double[] m_ChnIbsMultipliers = new double[4];
        /// <summary>
        /// FOV id mapped to the focus action read from the focus channel's image metadata.
        /// SortedList.Add throws on a duplicate FOV id.
        /// </summary>
        private SortedList m_FovFocusActionList = new SortedList();
        /// <summary>
        /// Milliseconds to pause after posting each overlay or dots image; zero or less skips
        /// posting those two images.
        /// </summary>
        private int m_PostWaitResults = 250;

        private SC2.NanoScanController m_ScanController = null;
        private NanoWorkflow m_Workflow = null;
        /// <summary>
        /// Image tags for this lane from FovStart onward, filled by ListFovImageTags. The first
        /// entry supplies the exposure times.
        /// </summary>
        private List<NanoFovImageTag> m_ImageTags = null;
        /// <summary>
        /// One entry appended by each ProcessResultsData call; LogIterMetrics reads them back by
        /// iteration index.
        /// </summary>
        private List<NanoAutoCalData> m_IterMetrics = new List<NanoAutoCalData>();
        private NanoAPFHelper m_APFHelper = null;
        #region Constructor(s)

        /// <summary>
        /// Every channel multiplier starts at 1.0, so channels other than the focus channel are
        /// left unscaled in the fiducial statistics.
        /// </summary>
        public NanoAutoCalLogic(NanoWorkflowHelper helper) : base(helper)
        {
            m_Type = TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoWorkflowType.AutoCalibration;
            for (int C = 0; C < 4; C++)
            {
                m_ChnIbsMultipliers[C] = 1.0;
            }
            m_ScanController = null;
            m_Workflow = null;
            m_APFHelper = new NanoAPFHelper();
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// APF file name with its last four characters dropped, for example "Cal.APF" becomes
        /// "Cal". A name shorter than four characters makes Substring throw.
        /// </summary>
        private string APFTag
        {
            get
            {
                return m_Options.Config.APFFile.Substring(0, (m_Options.Config.APFFile.Length - 4));
            }
        }

        /// <summary>
        /// RLF file name with its last four characters dropped, used as the sample's gene RLF. It
        /// throws the same way as APFTag on names shorter than four characters.
        /// </summary>
        private string RLFTag
        {
            get
            {
                return m_Options.Config.RLFFile.Substring(0, (m_Options.Config.RLFFile.Length - 4));
            }
        }

        /// <summary>
        /// Shared folder settings of the controller's config. Initialize assigns Scan through this
        /// property, so the lane suffix it appends is stored in that config object.
        /// </summary>
        private ConfigNDA.FoldersKey ScanFolders
        {
            get
            {
                return m_Helper.Controller.Config.Folders;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the system APF to &lt;backup folder&gt;\&lt;workflow
        /// type&gt;\&lt;timestamp&gt;_&lt;APF name&gt;, overwriting any file of that name, and
        /// records the path. DoProcessing calls it before any update so that RollbackAPF and
        /// CopyBackupAPF have an unmodified source. A copy failure, such as a missing type
        /// subfolder, sets m_Error and returns false.
        /// </summary>
        private bool BackupAPF(string sLogFolderBackup)
        {
            try
            {
                string sAPFFilePath = GetFilePathAPF();
                m_APFBackupFile = string.Format("{0}\\{1}\\{2}_{3}", sLogFolderBackup,
                    m_Type.ToString(), DateTimeStamp, m_Options.Config.APFFile);
                File.Copy(sAPFFilePath, m_APFBackupFile, true);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to backup APF: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overwrites dstFilePath with the untouched backup. ProcessResultsData uses it to seed
        /// each iteration's APF before writing that iteration's fiducial values into it.
        /// </summary>
        private bool CopyBackupAPF(string dstFilePath)
        {
            try
            {
                File.Copy(m_APFBackupFile, dstFilePath, true);
                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to copy backup APF: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes sure the results folder, the lane folder under today's log folder and the
        /// FiducialData folder exist, and stores the last two paths. It relies on m_Cartridge.Date
        /// and ID, so it must run after InitCartridge. Any exception is turned into m_Error and a
        /// false return.
        /// </summary>
        private bool CreateSubFolders()
        {
            try
            {
                string sResultsFolder = GetFilePathResultsData();
                NanoFileHelper.AssertFolderPathExists(sResultsFolder);

                string sLogTodayFolder = NanoFileHelper.GetDatedPath(
                    this.ScanFolders.Logs, m_Cartridge.Date);
                this.m_FolderAPFData = sLogTodayFolder + "\\" +
                    m_Options.Config.GetLaneTag().ToLaneKey();
                NanoFileHelper.AssertFolderPathExists(m_FolderAPFData);

                m_FolderFiducialData = m_WorkflowFolder + "\\FiducialData";
                NanoFileHelper.AssertFolderPathExists(m_FolderFiducialData);
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the files in order and stops at the first failure: it posts the error and
        /// returns false, and the remaining files are left in place.
        /// </summary>
        private bool DeleteFiles(string[] arrFiles)
        {
            foreach(string sFile in arrFiles)
            {
                try
                {
                    File.Delete(sFile);
                }
                catch (Exception ex)
                {
                    Post(string.Format("Failed to delete {0}: {1}", sFile, ex.Message));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only when DeleteImages is configured. It removes the TIF files in the Scan folder,
        /// which by this point carries the lane suffix. Errors are only posted and never change the
        /// workflow result.
        /// </summary>
        private void DeleteImageData()
        {
            if (!m_Options.Config.DeleteImages) return;

            try
            {
                Post("Deleting raw image data...");
                string[] arrTifs = Directory.GetFiles(ScanFolders.Scan, "*.TIF");
                DeleteFiles(arrTifs);
            }
            catch (Exception ex)
            {
                Post("Failed to delete raw image data: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only when DeleteResults is configured. It deletes every file in the results folder.
        /// The folder itself is removed only when bAndFolder is set and every file deletion
        /// succeeded; Directory.Delete is non-recursive, so a folder that still holds subfolders
        /// makes it throw. All errors are only posted.
        /// </summary>
        private void DeleteResultsData(bool bAndFolder)
        {
            if (!m_Options.Config.DeleteResults) return;

            try
            {
                Post("Deleting results data...");
                string sFolderResults = GetFilePathResultsData();
                string[] arrDatFiles = Directory.GetFiles(sFolderResults);
                if (DeleteFiles(arrDatFiles))
                {
                    if (bAndFolder)
                    {
                        Directory.Delete(sFolderResults);
                    }
                }
            }
            catch (Exception ex)
            {
                Post("Failed to delete results data: " + ex.Message);
            }
        }

        /// <summary>
        /// Public entry point. A failed Initialize returns Failure. A non-success scan result is
        /// returned directly without processing. Only a Failure from DoProcessing is recorded in
        /// the status, logged and posted; Cancel and Exception are returned as they are. The
        /// finally block runs on every path, including early returns and exceptions, so image and
        /// results cleanup and log closing always happen.
        /// </summary>
        public TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState DoAutoCalibration(NanoWorkflow options, SC2.NanoScanController scanController)
        {
            TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState returnState = TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success;
            try
            {
                m_ScanController = scanController;
                if (!Initialize(options))
                {
                    return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                }
                // With IgnoreScan set, images already on disk are processed, identified by the
                // configured cartridge date and ID that InitCartridge keeps.
                if (!options.AutoCalibrationOptions.Config.IgnoreScan)
                {
                    returnState = DoScanning();
                    if (returnState != TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success) return returnState;
                }
                returnState = DoProcessing();
                if (returnState == TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure)
                {
                    m_WorkflowStatus.Value = m_Error;
                    LogResults(m_Error);
                    Poster.PostFailure(m_WorkflowStatus);
                    return returnState;
                }
                return returnState;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("DoAutoCalibration: {0}", ex.Message);
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Exception;
            }
            finally
            {
                DeleteImageData();
                DeleteResultsData(true);
                CloseLog();
            }
        }

        /// <summary>
        /// The order of the steps matters. The tags must be listed before focus actions and
        /// exposures are read from them, and m_ImageTags[0] is safe because ListFovImageTags fails
        /// on an empty list. The APF is backed up before anything can modify it. Every failing step
        /// has already set m_Error for DoAutoCalibration to report.
        /// </summary>
        private TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState DoProcessing()
        {
            try
            {
                if (!this.ListFovImageTags()) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                if (!this.ReadFovFocusActions(GetFocusChannel())) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                if (!this.ReadExposureTimes(m_ImageTags[0])) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                if (!this.LogCartridge()) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                this.LogIterParameters();
                this.LogIterOutputsHeaders();
                if (!this.BackupAPF(m_Workflow.LogFolderBackup)) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;

                bool bContinueCal = true;
                // With GY enabled and GYOnly set, the fiducial iterations and the APF fiducial
                // update are skipped, and only the ratio sweep below runs.
                if (m_Options.Config.GYEnabled && m_Options.Config.GYOnly) bContinueCal = false;

                if (bContinueCal)
                {
                    // One collector serves every iteration. It holds references to the shared
                    // focus action list and multiplier array, and each iteration points it at a
                    // new stats file.
                    NanoFidStatsCollector fidsCollector = this.GetCollector();
                    // Each pass reprocesses the same images with m_AlgOptions as updated by the
                    // previous pass, so iteration N uses the fiducial values computed in iteration
                    // N-1.
                    for (int iIter = 0; iIter < m_Options.Config.Iterations; iIter++)
                    {
                        Post(string.Format("Starting iteration #{0}", iIter + 1));
                        TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState returnStateProcessLane = ProcessLane(iIter);
                        if (returnStateProcessLane != TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success)return returnStateProcessLane;
                        if (!this.ProcessResultsData(iIter, fidsCollector)) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                        // Cancellation is checked only after a whole iteration, including its
                        // results processing, has finished; ProcessLane also checks it after each
                        // FOV.
                        if (Poster.CancellationPending) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Cancel;
                    } 

                    // Reached only after every iteration succeeded, so m_IterMetrics holds one
                    // entry per iteration as LogIterMetrics expects.
                    LogIterMetrics();
                    bool bUpdateAPF = true;
                    // Without AutoUpdate the user is asked with Yes/No buttons. Only an explicit
                    // No skips the update; any other response applies it.
                    if (!m_Options.Config.AutoUpdate)
                    {
                        InputRequestedEventArgs input = new InputRequestedEventArgs();
                        input.Buttons = MessageBoxButtons.YesNo;
                        input.Message = string.Format("Apply new APF values?");
                        input.Details = "FidAvgEPMS: " + m_Options.FidCalFinal.FidIntExp.GetCSV("", "0.00");
                        TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoInputResponse response = m_Helper.WaitForResponse(input);
                        if (response == TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoInputResponse.No)
                        {
                            Post("User does not want to update the system APF.");
                            bUpdateAPF = false;
                        }
                    }

                    if (bUpdateAPF)
                    {
                        Post(string.Format("Updating system APF {0}...", m_Options.Config.APFFile));
                        // Writes m_Options.FidCalFinal, the result of the last iteration, into the
                        // system APF after validating it.
                        if (!this.UpdateSystemAPF())
                        {
                            Post(string.Format("Rolling back system APF {0}...", m_Options.Config.APFFile));
                            // After a failed update the backup is copied back over the system APF.
                            // Failure is returned whether or not the rollback succeeds.
                            if (this.RollbackAPF())
                            {
                                Post("Roll back of system APF succeeded.");
                            }
                            return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                        }
                    }
                } //end of bContinueCal

                // The GY sweep runs after any fiducial update, so its processing uses m_AlgOptions
                // with the final fiducial values already in memory.
                if (m_Options.Config.GYEnabled)
                {
                    TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState returnStateProcessRatio = ProcessRatio();
                    if (returnStateProcessRatio != TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success) return returnStateProcessRatio;

                    bool bUpdateAPF = true;
                    if (!m_Options.Config.AutoUpdate)
                    {
                        InputRequestedEventArgs input = new InputRequestedEventArgs();
                        input.Buttons = MessageBoxButtons.YesNo;
                        input.Message = string.Format("Apply new APF value?");
                        input.Details = "GY-Ratio: " + m_Options.GYRatioBest.ToString("0.00");
                        TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoInputResponse response = m_Helper.WaitForResponse(input);
                        if (response == TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoInputResponse.No)
                        {
                            Post("User does not want to update the system APF.");
                            bUpdateAPF = false;
                        }
                    }

                    if (bUpdateAPF)
                    {
                        Post(string.Format("Updating system APF {0}...", m_Options.Config.APFFile));
                        // Only the AlgRptrValHalfMax key of the system APF is rewritten here; a
                        // failure triggers the same rollback path as above.
                        if (!this.UpdateSystemAPF(m_Options.GYRatioBest))
                        {
                            Post(string.Format("Rolling back system APF {0}...", m_Options.Config.APFFile));
                            if (this.RollbackAPF())
                            {
                                Post("Roll back of system APF succeeded.");
                            }
                            return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                        }
                    }
                }
                // The summary is sent to the service log only when every enabled stage has
                // succeeded.
                ToServiceLog(m_Options.GetResults());
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged against the workflow status and reported as
                // Exception rather than Failure.
                LogDoException(ex, m_WorkflowStatus);
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Exception;
            }
        }

        /// <summary>
        /// Runs after Initialize, so the Scan folder it creates already carries the lane suffix. It
        /// hands the prepared cartridge and the scan controller to a new scanner and returns that
        /// scanner's result unchanged.
        /// </summary>
        private TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState DoScanning()
        {
            Post("DoAutoCalibrationScan...");
            NanoFileHelper.AssertFolderPathExists(this.ScanFolders.Scan);
            NanoAutoCalScanner scanner = new NanoAutoCalScanner(m_Helper);
            TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState returnState =
              scanner.DoScan(m_Cartridge,m_ScanController);
            Post("DoAutoCalibrationScan complete");
            return returnState;
        }

        /// <summary>
        /// Drops the last trimCnt characters of the tag's enum name. UpdateAlgParameters trims one
        /// character from names ending in B, then appends each channel code to build the
        /// per-channel parameter names.
        /// </summary>
        private string GetBaseName(NIPParameterTags tag, int trimCnt)
        {
            string sX = tag.ToString();
            return sX.Substring(0, sX.Length - trimCnt);
        }

        /// <summary>
        /// Builds the stats collector over the current results folder, sharing the focus action
        /// list and the channel multipliers.
        /// </summary>
        private NanoFidStatsCollector GetCollector()
        {
            NanoFidStatsCollector collector = new NanoFidStatsCollector();
            collector.Path = GetFilePathResultsData();
            collector.FovFocusActionList = m_FovFocusActionList;
            collector.ChnMultipliers = m_ChnIbsMultipliers;
            return collector;
        }

        /// <summary>
        /// System APF path as &lt;APF folder&gt;\&lt;APF file&gt;.
        /// </summary>
        private string GetFilePathAPF()
        {
            return string.Format("{0}\\{1}", m_Options.Config.APFFolder, m_Options.Config.APFFile);
        }

        /// <summary>
        /// Selected RLF path as &lt;RLF folder&gt;\&lt;RLF file&gt;; ReadAPFFile forces this path
        /// into the algorithm options.
        /// </summary>
        private string GetFilePathRLF()
        {
            return string.Format("{0}\\{1}", m_Options.Config.RLFFolder, m_Options.Config.RLFFile);
        }

        /// <summary>
        /// Results folder as &lt;Results&gt;\&lt;cartridge date&gt;\&lt;cartridge id&gt;_L&lt;lane
        /// id&gt;. On an exception it sets m_Error and returns null; ProcessResultsData checks for
        /// that null.
        /// </summary>
        private string GetFilePathResultsData()
        {
            try
            {
                return string.Format("{0}\\{1}\\{2}_L{3}",
                    ScanFolders.Results, m_Cartridge.Date, m_Cartridge.ID,
                    m_Options.Config.LaneID);                
            }
            catch(Exception ex)
            {
                m_Error = string.Format("Failed to determine results data folder: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converts the configured focus color to a channel index. The index is used into 0-to-3
        /// arrays such as the multipliers and the image metadata channels.
        /// </summary>
        private int GetFocusChannel()
        {
            return (int)NanoConvert.ToChannelColor(m_Options.FocusColor);
        }

        /// <summary>
        /// Builds a cartridge holding a single lane. When scanning, a new cartridge date and an
        /// "Auto" plus time ID are generated and written back into the config, so later runs with
        /// IgnoreScan can find the images. Otherwise the configured date and ID are kept to locate
        /// existing data. SlotPosition is 1-based, so slot 1 becomes index 0.
        /// </summary>
        private bool InitCartridge()
        {
            try
            {
                NanoSample sample = new NanoSample();
                sample.GeneRLF = RLFTag;
                sample.ID = m_Options.Config.LaneID.ToString();

                NanoLane lane = new NanoLane();
                lane.FovCount = m_Options.Config.Fov;
                lane.ID = m_Options.Config.LaneID;
                lane.Sample = sample;
                lane.SampleID = sample.ID;

                if (!m_Options.Config.IgnoreScan)
                {
                    m_Options.Config.CartridgeDate = Convert.ToInt32(DateStamp);
                    m_Options.Config.CartridgeID = "Auto" + m_TimeStamp.Time;
                }

                m_Cartridge.Date = m_Options.Config.CartridgeDate.ToString();
                m_Cartridge.ID = m_Options.Config.CartridgeID;
                m_Cartridge.Index = m_Options.Config.SlotPosition - 1;
                m_Cartridge.LaneList.Clear();
                // LaneList is cleared first because m_Cartridge lives as long as this object, and
                // SortedList.Add would throw on a second lane with the same ID.
                m_Cartridge.LaneList.Add(lane.ID, lane);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup cartridge object: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters. m_Math must exist before ReadAPFFile sets ElectronsPerADU. InitCartridge
        /// must run before CreateSubFolders, which builds paths from the cartridge. The focus
        /// multiplier is set last, once the options are known.
        /// </summary>
        private bool Initialize(NanoWorkflow options)
        {
            m_Workflow = options;
            m_WorkflowStatus = options.Status;
            m_Options = options.AutoCalibrationOptions;
            m_Math = new NanoAutoCalMath(m_Options.Config);
            Apply(options);
            m_Helper.SetupScanFolders(m_WorkflowFolder);

            if (!InitCartridge()) return false;

            // Appends the lane key to the Scan folder so that scanning, tag listing and TIF
            // deletion all work in the lane's own subfolder.
            this.ScanFolders.Scan = this.ScanFolders.Scan + "\\" +
                m_Options.Config.GetLaneTag().ToLaneKey();

            if(!CreateSubFolders()) return false;
            if (!ReadAPFFile()) return false;

            CreateLog("Metrics-AIMs");
            Poster.ClearProgress();

            int iFocusCh = GetFocusChannel();
            // Only the focus channel's multiplier changes; the other channels keep 1.0 from the
            // constructor.
            m_ChnIbsMultipliers[iFocusCh] = m_Options.FocusFieldIntensityMultiplier;

            return true;
        }

        /// <summary>
        /// Keeps FOVs whose id is positive and at least FovStart, with no upper bound. For example,
        /// FovStart 5 keeps 5, 6, 7 and so on, while FovStart 0 keeps every id from 1.
        /// </summary>
        private bool IsInsideRange(NanoFovImageTag imageTag)
        {
            int iFOV = imageTag.FovID;
            return (iFOV > 0 && iFOV >= m_Options.Config.FovStart);
        }

        /// <summary>
        /// Writes a [Cartridge] section of name,value lines to the results log. Any exception sets
        /// m_Error and returns false.
        /// </summary>
        private bool LogCartridge()
        {
            string sLogLine = null;
            try
            {
                LogResults("[Cartridge]");
                sLogLine = string.Format("ID,{0}", m_Cartridge.ID);
                LogResults(sLogLine);
                sLogLine = string.Format("StagePosition,{0}", m_Options.Config.SlotPosition);
                LogResults(sLogLine);
                sLogLine = string.Format("Date,{0}", m_Cartridge.Date);
                LogResults(sLogLine);
                sLogLine = string.Format("Fov,{0}", m_Options.Config.Fov);
                LogResults(sLogLine);
                sLogLine = string.Format("LaneID,{0}", m_Options.Config.LaneID);
                LogResults(sLogLine);
                sLogLine = string.Format("RLF,{0}", m_Options.Config.RLFFile);
                LogResults(sLogLine);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to log cartridge: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the [Parameters] sections. The second one's header names Blue, Green, Yellow and
        /// Red for channel indexes 0 to 3, and each row adds one value per channel in that order.
        /// </summary>
        private void LogIterParameters()
        {
            string sLogLine = null;

            LogResults("");
            LogResults("[Parameters]");
            sLogLine = string.Format("APF,{0}", this.APFTag);
            LogResults(sLogLine);
            sLogLine = string.Format("FocusFieldIntensityMultiplier,{0:0.0}",
                m_Options.FocusFieldIntensityMultiplier);
            LogResults(sLogLine);
            sLogLine = string.Format("FocusColor,{0}", m_Options.FocusColor);
            LogResults(sLogLine);
            sLogLine = string.Format("ElectronsPerADU,{0:0.0}", m_Math.ElectronsPerADU);
            LogResults(sLogLine);

            LogResults("");
            LogResults("[Parameters],Blue,Green,Yellow,Red");
            sLogLine = "ExposureTime";
            for (int iChn = 0; iChn < 4; iChn++)
            {                
                sLogLine += string.Format(",{0:0}", m_Math.Exposures[iChn]);
            }
            LogResults(sLogLine);
            sLogLine = "FidMaxMuliplier";
            for (int iChn = 0; iChn < 4; iChn++)
            {                
                sLogLine += string.Format(",{0:0.00}", m_Options.Config.FidMaxMulipliers[iChn]);
            }
            LogResults(sLogLine);
            sLogLine = "FidMinDivisor";
            for (int iChn = 0; iChn < 4; iChn++)
            {                
                sLogLine += string.Format(",{0:0.00}", m_Options.Config.FidMinDivisors[iChn]);
            }
            LogResults(sLogLine);
        }

        /// <summary>
        /// Writes the metrics header, then one row per configured iteration, numbered from 1. It
        /// expects m_IterMetrics to hold at least Iterations entries.
        /// </summary>
        private void LogIterMetrics()
        {
            LogIterMetricsHeaders();
            for (int iIter = 0; iIter < m_Options.Config.Iterations; iIter ++)
            {
                LogIterMetrics(iIter + 1, m_IterMetrics[iIter]);
            }
        }

        /// <summary>
        /// A row holds the 1-based index and the fiducial count, then four channel values each for
        /// AIMs, average, median and standard deviation, matching the order of
        /// LogIterMetricsHeaders.
        /// </summary>
        private void LogIterMetrics(int index, NanoAutoCalData data)
        {
            string sLogLine = string.Format("{0},{1}", index, data.FidStats.FidCnt);
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.00}", data.AIMs[iChn]);
            }
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.0}", data.FidStats.ChnIbsAvg[iChn]);
            }
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.0}", data.FidStats.ChnIbsMed[iChn]);
            }
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.00}", data.FidStats.ChnIbsStd[iChn]);
            }
            LogResults(sLogLine);
        }

        /// <summary>
        /// Builds 16 column names after FidCount, each label followed by the channel code for
        /// indexes 0 to 3.
        /// </summary>
        private void LogIterMetricsHeaders()
        {
            string[] labels = new string[] { "Aim", "FidIbsAvg", "FidIbsMed", "FidIbsStd" };
            string sHeader = "[IterMetrics],FidCount";
            LogResults("");
            foreach (string label in labels)
            {
                for (int iChn = 0; iChn < 4; iChn++)
                {
                    sHeader += string.Format(",{0}{1}", label, (ChannelCode)iChn);
                }
            }
            LogResults(sHeader);
        }

        /// <summary>
        /// A row holds per-channel fiducial min, max and expected values. Row 0 shows the APF's
        /// values before calibration, and row N shows what iteration N computed.
        /// </summary>
        private void LogIterOutputs(int index, NanoFidCalParams fcParams)
        {
            string sLogLine = string.Format("{0}", index);
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.0}", fcParams.FidIntMin[iChn]);
            }
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.0}", fcParams.FidIntMax[iChn]);
            }
            for (int iChn = 0; iChn < 4; iChn++)
            {
                sLogLine += string.Format(",{0:0.00}", fcParams.FidIntExp[iChn]);
            }
            LogResults(sLogLine);
        }

        /// <summary>
        /// Builds 12 column names, each of the three labels combined with the four channel codes,
        /// to match LogIterOutputs.
        /// </summary>
        private void LogIterOutputsHeaders()
        {
            string[] labels = new string[] { "FidIbsMin", "FidIbsMax", "FidEPMS" };
            string sHeader = "[IterOutputs]";
            LogResults("");
            foreach (string label in labels)
            {
                for (int iChn = 0; iChn < 4; iChn++)
                {                    
                    sHeader += string.Format(",{0}{1}", label, (ChannelCode)iChn);
                }
            }
            LogResults(sHeader);
        }

        /// <summary>
        /// Parses every image tag in the Scan folder and keeps those whose lane key equals
        /// "&lt;date&gt;_&lt;id&gt;_L&lt;lane&gt;" and that pass IsInsideRange. An empty result
        /// fails with m_Error set, which is what keeps DoProcessing's use of m_ImageTags[0] in
        /// range.
        /// </summary>
        private bool ListFovImageTags()
        {
            NanoFovImageTagParser parser = new NanoFovImageTagParser();
            List<NanoFovImageTag> allTags = parser.GetTags(this.ScanFolders.Scan);
            m_ImageTags = new List<NanoFovImageTag>();
            string sLaneKey = string.Format("{0}_{1}_L{2}",
                m_Cartridge.Date, m_Cartridge.ID, m_Options.Config.LaneID);
            foreach (NanoFovImageTag tag in allTags)
            {
                if (tag.ToLaneKey().Equals(sLaneKey) && IsInsideRange(tag))
                {
                    m_ImageTags.Add(tag);
                }
            }
            if (m_ImageTags.Count == 0)
            {
                m_Error = string.Format("No raw data of interest to process.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name stem for an iteration's MTX file. Iteration index 0 gives "&lt;cartridge
        /// key&gt;_AIMs-i1_L&lt;lane&gt;".
        /// </summary>
        private string GetLaneKey(int iter)
        {
            NanoLaneTag laneTag = m_Options.Config.GetLaneTag();
            string sTag = string.Format("{0}_AIMs-i{1}_L{2}",
                laneTag.ToCartridgeKey(), iter + 1, laneTag.LaneID);
            return sTag;
        }
        /// <summary>
        /// Same as GetLaneKey but marked GYRatio, naming the MTX file of each GY sweep pass.
        /// </summary>
        private string GetLaneKeyGYRatio(int iter)
        {
            NanoLaneTag laneTag = m_Options.Config.GetLaneTag();
            string sTag = string.Format("{0}_GYRatio-i{1}_L{2}",
                laneTag.ToCartridgeKey(), iter + 1, laneTag.LaneID);
            return sTag;
        }

        /// <summary>
        /// One processing pass. It builds a new lane from the cartridge's lane, runs every selected
        /// FOV through a processor set up with the RLF and the current m_AlgOptions, posts the
        /// result images, and then writes the lane's results as an MTX file named for this
        /// iteration. The first FOV that fails stops the pass with Failure.
        /// </summary>
        private TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState ProcessLane(int iIter)
        {
            try
            {
                NanoLane lane = new NanoLane(m_Cartridge.LaneList.GetByIndex(0) as NanoLane);
                NanoFovProcessor processor = new NanoFovProcessor(lane);
                processor.ImportRLF(GetFilePathRLF());
                processor.AlgOptions = m_AlgOptions;
                processor.ResultsFolder = ScanFolders.Results;
                processor.WriteResults = int.MaxValue;

                ScanImageProcessedEventArgs imageProcessedArgs = new ScanImageProcessedEventArgs();
                imageProcessedArgs.ResultsPath = GetFilePathResultsData();
                imageProcessedArgs.Iteration = iIter + 1;
                imageProcessedArgs.Title = string.Format("Calibration iteration {0}", iIter + 1);

                Post(string.Format("Starting from FOV {0}", m_Options.Config.FovStart));
                foreach (NanoFovImageTag tag in m_ImageTags)
                {
                    string sFovKey = tag.ToFovKey();
                    Post(string.Format("Processing {0}...", sFovKey));
                    if (!processor.Process(tag))
                    {
                        m_Error = string.Format("Failed to process {0}: {1}", sFovKey, processor.Error);
                        return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                    }
                    // The overlay and dots images are posted only when a pause is configured; the
                    // groups image is always posted.
                    if (m_PostWaitResults > 0)
                    {
                        imageProcessedArgs.ResultsFileTag = string.Format("{0}_ColorOverlay", sFovKey);
                        imageProcessedArgs.ResultsFileName = string.Format("{0}_ColorOverlay.jpg", sFovKey);
                        Poster.PostImageProcessed(imageProcessedArgs);
                        Thread.Sleep(m_PostWaitResults);

                        imageProcessedArgs.ResultsFileTag = string.Format("{0}_dots", sFovKey);
                        imageProcessedArgs.ResultsFileName = string.Format("{0}_dots.png", sFovKey);
                        Poster.PostImageProcessed(imageProcessedArgs);
                        Thread.Sleep(m_PostWaitResults);
                    }
                    imageProcessedArgs.ResultsFileTag = string.Format("{0}_groups", sFovKey);
                    imageProcessedArgs.ResultsFileName = string.Format("{0}_groups.png", sFovKey);
                    Poster.PostImageProcessed(imageProcessedArgs);

                    // Cancellation is checked after each FOV, so a cancel skips the remaining FOVs
                    // and the MTX file.
                    if(Poster.CancellationPending) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Cancel;
                }

                string sFilenameRCC = GetLaneKey(iIter) + ".MTX";
                string sFilepathRCC = string.Format("{0}\\{1}", m_FolderAPFData, sFilenameRCC);
                NanoRCCFile rccFile = new NanoRCCFile(sFilepathRCC);
                rccFile.Lane = lane;
                if (!rccFile.Write(LaneFileType.RCCheader))
                {
                    m_Error = rccFile.Error;
                    return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                }

                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("DoImageProcessing: {0}", ex.Message);
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Exception;
            }
        }

        /// <summary>
        /// Sweeps GY ratios from GYStartAt, adding GYStepBy while the value is at most GYStopAt,
        /// and records the reporter count of each pass. Counts are smoothed by averaging each
        /// interior point with its two neighbours, while the end points are kept as they are. For
        /// counts 100, 130, 160, 120 the averages are 100, 130, 136.7, 120, so the third ratio
        /// wins. A tie keeps the earlier ratio. If no average is above zero, ratioBest stays 0.
        /// </summary>
        private TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState ProcessRatio()
        {
            List<int> counts = new List<int>();
            List<double> ratios = new List<double>();
            Post(string.Format("Starting GY-ratio clibration..."));
            int index = 0;
            for (double ratio = m_Options.Config.GYStartAt;
                ratio <= m_Options.Config.GYStopAt;
                ratio += m_Options.Config.GYStepBy)
            {
                Post(string.Format("Processing GY-ratio {0:0.00} (iteration #{1})", ratio, index + 1));
                int iCounts = 0;
                TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState returnStateRatio = this.ProcessRatio(index, ratio, out iCounts);
                if (returnStateRatio != TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success) return returnStateRatio;
                if (Poster.CancellationPending) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Cancel; ;
                counts.Add(iCounts);
                ratios.Add(ratio);
                index++;
                Post(string.Format("Counted {0} reporters", iCounts));
            }

            List<double> avgs = new List<double>();
            for (int i = 0; i < counts.Count; i++)
            {
                double avg = 0;
                if (i > 0 && (i + 1) < counts.Count)
                {
                    avg = (counts[i - 1] + counts[i] + counts[i + 1]) / 3.0;
                }
                else
                {
                    avg = counts[i];
                }
                avgs.Add(avg);
            }

            double ratioBest = 0;
            double countsBest = 0;
            for (int i = 0; i < avgs.Count; i++)
            {
                double count = avgs[i];
                if (count > countsBest)
                {
                    countsBest = count;
                    ratioBest = ratios[i];
                }
            }

            // Writes each pass's index, ratio, raw count and smoothed count, then the chosen
            // ratio, to a timestamped CSV in the workflow folder.
            string sResultsFile = string.Format("{0}\\{1}_Metrics-GYRatio.csv",
                m_WorkflowFolder, DateTimeStamp);
            StreamWriter writer = new StreamWriter(sResultsFile, false);
            writer.WriteLine("Index, Ratio, RepCnt, RepCntAvg");
            for (int i = 0; i < counts.Count; i++)
            {
                int count = counts[i];
                double ratio = ratios[i];
                double avg = avgs[i];
                writer.WriteLine("{0}, {1:0.00}, {2}, {3:0.0}", i, ratio, count, avg);
            }
            writer.WriteLine();
            writer.WriteLine(string.Format("Best GY-Ratio = {0:0.00}", ratioBest));
            writer.Close();

            // The best ratio is stored in the options. DoProcessing shows it in the user prompt
            // and writes it with UpdateSystemAPF.
            m_Options.GYRatioBest = ratioBest;
            return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success;
        }

        /// <summary>
        /// The header is timestamp, workflow type, then FidMin, FidMax and FidEPMS for each of the
        /// four channel codes, then GYRatio. The workflow receives this header together with the
        /// message.
        /// </summary>
        private void ToServiceLog(string sMessage)
        {
            string[] labels = new string[] { "Min", "Max", "EPMS" };
            string sX = "";
            for (int i = 0; i < labels.Length; i++)
            {
                for (int iChn = 0; iChn < 4; iChn++)
                {
                    sX += string.Format("Fid{0}{1},", labels[i], (ChannelCode)iChn);
                }
            }
            sX += "GYRatio";
            string sHeader = string.Format("{0},{1},{2}", DateTimeStamp,
                TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoWorkflowType.AutoCalibration, sX);
            m_Workflow.ToServiceLog(sHeader, sMessage);
        }

        /// <summary>
        /// Processes every selected FOV with AlgRptrValHalfMax set to gyRatio, formatted to two
        /// decimals (1.234 becomes "1.23"), and returns the summed valid code count in counts. The
        /// parameter is set on the shared m_AlgOptions, so the last ratio tried stays there after
        /// the sweep. counts stays 0 on any early return.
        /// </summary>
        private TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState ProcessRatio(int iIter, double gyRatio, out int counts)
        {
            counts = 0;
            try
            {
                NanoLane lane = new NanoLane(m_Cartridge.LaneList.GetByIndex(0) as NanoLane);
                NanoFovProcessor processor = new NanoFovProcessor(lane);
                processor.ImportRLF(GetFilePathRLF());
                processor.AlgOptions = m_AlgOptions;
                processor.ResultsFolder = ScanFolders.Results;
                processor.WriteResults = int.MaxValue;

                NanoParameter p = m_AlgOptions.GetUserParameter(NIPParameterTags.AlgRptrValHalfMax.ToString());
                p.Value = gyRatio.ToString("0.00");

                ScanImageProcessedEventArgs imageProcessedArgs = new ScanImageProcessedEventArgs();
                imageProcessedArgs.ResultsPath = GetFilePathResultsData();
                imageProcessedArgs.Iteration = iIter + 1;
                imageProcessedArgs.Title = string.Format("GY-Ratio iteration {0}", p.Value);
                Post(string.Format("Starting from FOV {0}", m_Options.Config.FovStart));
                foreach (NanoFovImageTag tag in m_ImageTags)
                {
                    string sFovKey = tag.ToFovKey();
                    Post(string.Format("Processing {0}...", sFovKey));
                    if (!processor.Process(tag))
                    {
                        m_Error = string.Format("Failed to process {0}: {1}", sFovKey, processor.Error);
                        return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                    }
                    if (m_PostWaitResults > 0)
                    {
                        imageProcessedArgs.ResultsFileTag = string.Format("{0}_ColorOverlay", sFovKey);
                        imageProcessedArgs.ResultsFileName = string.Format("{0}_ColorOverlay.jpg", sFovKey);
                        Poster.PostImageProcessed(imageProcessedArgs);
                        Thread.Sleep(m_PostWaitResults);
                    }
                    imageProcessedArgs.ResultsFileTag = string.Format("{0}_groups", sFovKey);
                    imageProcessedArgs.ResultsFileName = string.Format("{0}_groups.png", sFovKey);
                    Poster.PostImageProcessed(imageProcessedArgs);
                    if (Poster.CancellationPending) return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Cancel;
                }

                // count the valid codes
                counts = SumCodeCounts(lane);

                bool bCreateRCC = true;
                if (bCreateRCC)
                {
                    string sFilenameRCC = GetLaneKeyGYRatio(iIter) + ".MTX";
                    string sFilepathRCC = string.Format("{0}\\{1}", m_FolderAPFData, sFilenameRCC);
                    NanoRCCFile rccFile = new NanoRCCFile(sFilepathRCC);
                    rccFile.Lane = lane;
                    if (!rccFile.Write(LaneFileType.RCCheader))
                    {
                        m_Error = rccFile.Error;
                        return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Failure;
                    }
                }
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("DoImageProcessing: {0}", ex.Message);
                return TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Exception;
            }
        }

        /// <summary>
        /// Adds up ValidCount over every code in the lane's code list; an empty list gives 0.
        /// </summary>
        private int SumCodeCounts(NanoLane lane)
        {
            int cnt = 0;
            SortedList codeList = lane.CodeList;
            for (int i = 0; i < codeList.Count; i++)
            {
                NanoCode code = (codeList.GetByIndex(i) as NanoCode);
                cnt += code.ValidCount;
            }
            return cnt;
        }

        /// <summary>
        /// Turns one pass's results into new fiducial parameters. It reads the values this pass
        /// used from m_AlgOptions and gathers fiducial stats from the dotStats files, validating
        /// them. It stores the pass data, computes the new values, logs and posts them, feeds them
        /// back into m_AlgOptions for the next pass, and writes them into a per-iteration APF copy.
        /// </summary>
        private bool ProcessResultsData(int index, NanoFidStatsCollector fidsCollector)
        {
            try
            {
                string sResultsPath = GetFilePathResultsData();                
                if (sResultsPath == null) return false;

                string[] arrDotStats = Directory.GetFiles(sResultsPath, "*dotStats.csv");
                if (arrDotStats == null || arrDotStats.Length == 0)
                {
                    m_Error = string.Format("Results data folder {0} is empty", sResultsPath);
                    return false;
                }

                // These are the values the pass just processed with, because m_AlgOptions was last
                // updated at the end of the previous iteration.
                NanoFidCalParams fcPrev = m_APFHelper.GetFidCalParams(m_AlgOptions);
                if (fcPrev == null)
                {
                    m_Error = m_APFHelper.Error;
                    return false;
                }
                // The baseline APF values are logged once, as row 0, before the first iteration's
                // output.
                if (index == 0)
                {
                    this.LogIterOutputs(0, fcPrev);
                }

                // For example, with the APF tag "Cal", the first iteration writes
                // "<FiducialData>\<timestamp>_Cal_#1_fidStats.csv".
                string sPathFidStats = string.Format("{0}\\{1}_{2}_#{3}_fidStats.csv",
                    m_FolderFiducialData, this.DateTimeStamp, APFTag, index + 1);
                fidsCollector.PopFilePath = sPathFidStats;
                NanoFidStats fidStats = fidsCollector.GatherStats(true);
                if (!m_Math.IsValid(fidStats))
                {
                    // A null result means collection itself failed, so the collector's error is
                    // reported; otherwise the stats exist but failed validation, and the math
                    // error is used.
                    if (fidStats == null)
                    {
                        m_Error = string.Format("Failed to gather fiducial statistics: {0}",
                            fidsCollector.Error);
                    }
                    else
                    {
                        m_Error = m_Math.Error;
                    }
                    return false;
                }

                NanoAutoCalData data = new NanoAutoCalData();
                data.FidParams = fcPrev;
                data.FidStats = fidStats;
                // The data is stored before ComputeResults runs. If the computation fails, the
                // iteration returns false and DoProcessing stops.
                m_IterMetrics.Add(data);

                NanoFidCalParams fcNew = m_Math.ComputeResults(data);
                if (fcNew == null)
                {
                    m_Error = string.Format("Failed to compute APF results: {0}",
                        m_Math.Error);
                    return false;
                }
                this.LogIterOutputs(index + 1, fcNew);
                this.Post("AIMs: " + data.AIMs.GetCSV("", "0.00"));
                this.Post("FidAvgEPMS: " + fcNew.FidIntExp.GetCSV("", "0.00"));

                // FidCalFinal is overwritten each iteration, so after the loop it holds the last
                // iteration's values for UpdateSystemAPF.
                m_Options.FidCalFinal = fcNew;
                if(!UpdateAlgParameters(fcNew)) return false;
                // For example, the APF tag "Cal" at index 0 gives "<APF data folder>\Cal-1.APF".
                // The file is first reset from the backup, so it differs from the original only in
                // the values UpdateAPF writes.
                string sTempAPF = string.Format("{0}\\{1}-{2}.APF",
                    m_FolderAPFData, APFTag, index + 1);
                this.CopyBackupAPF(sTempAPF);
                this.UpdateAPF(sTempAPF, fcNew);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("ProcessResultsData Exception: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the algorithm options from the system APF and forces the RLF parameter to the
        /// user's selected RLF. It then takes ElectronsPerADU from the APF's fiducial settings and
        /// accepts only an APF whose FiducialIntensityExpectedMetric is 1.
        /// </summary>
        private bool ReadAPFFile()
        {
            try
            {
                //Load Algorithm Defaults and User Parameters from APF file
                string sFilePathAPF = GetFilePathAPF();
                using (NanoAPFFile apfFile = new NanoAPFFile(sFilePathAPF))
                {
                    if (!apfFile.Read())
                    {
                        m_Error = string.Format("Failed to read APF file: {0}",
                            apfFile.Error);
                        return false;
                    }
                    m_AlgOptions = apfFile.Parameters;
                }

                //Force the RLF to be whatever the user has selected
                string sFilePathRLF = GetFilePathRLF();
                string sConstantTag = NIPParameterTags.RLFFile.ToString();
                // The RLF path is stored in the options before the existence check, but a missing
                // RLF still fails initialization.
                m_AlgOptions.SetUserParameter(sConstantTag, sFilePathRLF);
                if (!File.Exists(sFilePathRLF))
                {
                    m_Error = string.Format("Specified RLF does not exist: {0}", m_Options.Config.RLFFile);
                    return false;
                }

                // extract the EPMS value (Fiducial Intensity Expected)
                NanoFidCalParams fidCalParams = m_APFHelper.GetFidCalParams(m_AlgOptions);
                if (fidCalParams == null)
                {
                    m_Error = m_APFHelper.Error;
                    return false;
                }
                m_Math.ElectronsPerADU = (float)fidCalParams.ElecPerADU;
                if (fidCalParams.FidIntExpMetric != 1)
                {
                    m_Error = string.Format("Invalid APF, the FiducialIntensityExpectedMetric field must be 1");
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to read APF file: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the four channel exposure times from the first selected image into
        /// m_Math.Exposures, where LogIterParameters logs them. Read errors and exceptions set
        /// m_Error and return false.
        /// </summary>
        private bool ReadExposureTimes(NanoFovImageTag imageTag)
        {
            using (NanoImageFile file = new NanoImageFile(imageTag.Info.FullName))
            {
                try
                {
                    if (!file.Read())
                    {
                        m_Error = file.Error;
                        return false;
                    }
                    for (int iChn = 0; iChn < 4; iChn++)
                    {
                        NanoImageMetaData data = file.GetNanoImageInfo(iChn);
                        m_Math.Exposures[iChn] = data.ChannelExposureTime;
                    }
                }
                catch (Exception ex)
                {
                    m_Error = string.Format("Failed to read exposure time from {0}: {1}",
                        imageTag.ToFovKey(), ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens every selected image and records the focus channel's focus action under its FOV
        /// id. A FOV id that appears twice makes SortedList.Add throw, which is caught and reported
        /// as a failure for that FOV.
        /// </summary>
        private bool ReadFovFocusActions(int iFocusCh)
        {
            foreach (NanoFovImageTag tag in m_ImageTags)
            {
                int iFOV = tag.FovID;

                using (NanoImageFile file = new NanoImageFile(tag.Info.FullName))
                {
                    try
                    {
                        if (!file.Read())
                        {
                            m_Error = file.Error;
                            return false;
                        }
                        NanoImageMetaData data = file.GetNanoImageInfo(iFocusCh);
                        NanoFocusAction fa = data.FocusAction;

                        m_FovFocusActionList.Add(iFOV, fa);
                    }
                    catch (Exception ex)
                    {
                        m_Error = string.Format("Failed to read focus action from {0}: {1}",
                            tag.ToFovKey(), ex.Message);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the backup made by BackupAPF back over the system APF, overwriting it.
        /// </summary>
        private bool RollbackAPF()
        {
            try
            {
                string sAPFFilePath = GetFilePathAPF();
                File.Copy(m_APFBackupFile, sAPFFilePath, true);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to rollback APF: {0}", ex.Message);
                return false;
            }
            return true;
        }

 #region Update APF

        /// <summary>
        /// For each channel, writes the expected, max and min fiducial intensity values into
        /// m_AlgOptions, formatted to two decimals (1234.567 becomes "1234.57"). Each name is the
        /// tag name without its last character plus the channel code, so processing in the next
        /// iteration picks up the new values.
        /// </summary>
        private bool UpdateAlgParameters(NanoFidCalParams fcParams)
        {
            try
            {
                string sLabel;
                string sValue;
                for (int iChn = 0; iChn < 4; iChn++)
                {
                    sLabel = GetBaseName(NIPParameterTags.FiducialIntensityExpectedB, 1) +
                        ((ChannelCode)iChn).ToString();
                    sValue = string.Format("{0:0.00}", fcParams.FidIntExp[iChn]);
                    m_AlgOptions.SetUserParameter(sLabel, sValue);

                    sLabel = GetBaseName(NIPParameterTags.FiducialIntensityMaxB, 1) +
                        ((ChannelCode)iChn).ToString();
                    sValue = string.Format("{0:0.00}", fcParams.FidIntMax[iChn]);
                    m_AlgOptions.SetUserParameter(sLabel, sValue);

                    sLabel = GetBaseName(NIPParameterTags.FiducialIntensityMinB, 1) +
                        ((ChannelCode)iChn).ToString();
                    sValue = string.Format("{0:0.00}", fcParams.FidIntMin[iChn]);
                    m_AlgOptions.SetUserParameter(sLabel, sValue);
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to update algorithm parameters: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates m_Options.FidCalFinal and writes it into the system APF through UpdateAPF.
        /// </summary>
        private bool UpdateSystemAPF()
        {
            NanoFidCalParams fcParams = m_Options.FidCalFinal;
            string sAPFPath = GetFilePathAPF();
            return UpdateAPF(sAPFPath, fcParams);
        }

        /// <summary>
        /// Public. Writes gyRatio, formatted to two decimals, as the AlgRptrValHalfMax key in the
        /// AlgReporter INI section of the system APF; other keys are left untouched. It fails
        /// without writing when the APF file does not exist.
        /// </summary>
        public bool UpdateSystemAPF(double gyRatio)
        {
            try
            {
                string sAPFPath = GetFilePathAPF();
                if (!File.Exists(sAPFPath))
                {
                    m_Error = string.Format("Failed to update APF: file does not exist.");
                    return false;
                }
                NanoINIAccessor apf = new NanoINIAccessor(sAPFPath);
                string sSection = "AlgReporter";
                string sKey = NIPParameterTags.AlgRptrValHalfMax.ToString();
                string sValue = string.Format("{0:0.00}", gyRatio);
                apf.Write(sSection, sKey, sValue);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to update APF: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the parameters with m_Math before writing anything, then lets the APF helper
        /// write them to filepath. Either failure copies its error into m_Error.
        /// </summary>
        private bool UpdateAPF(string filepath, NanoFidCalParams fcParams)
        {
            if (!m_Math.IsValid(fcParams))
            {
                m_Error = "Invalid results to report: " + m_Math.Error;
                return false;
            }
            if (!m_APFHelper.UpdateAPF(filepath, fcParams))
            {
                m_Error = m_APFHelper.Error;
                return false;
            }
            return true;
        }

#endregion

        #endregion
    }
}
