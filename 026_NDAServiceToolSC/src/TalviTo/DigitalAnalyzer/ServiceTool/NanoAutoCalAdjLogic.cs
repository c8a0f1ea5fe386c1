/*
 * Recalibrates the fiducial intensity parameters stored in an APF file from scanned MTX data.
 * DoAutoCalAdj drives the run: Initialize reads the APF to get electrons per ADU and sets the
 * focus-channel intensity multiplier. The APF is then copied to a timestamped backup, and the MTX
 * files under the configured folder are read into a collector that averages the qualified FOVs.
 * Exposure times are checked against that data, and the math object computes new minimum, maximum
 * and expected values. After optional operator confirmation the APF is rewritten, and a failed
 * write restores the backup. Helpers report failure by returning false and leaving their message
 * in m_Error.
 */
using System;
using TalviTo.IO;
using System.IO;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO.ConfigSC;
using IOConstants = TalviTo.IO.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoAutoCalAdjLogic : NanoWorkflowLogicBase
    {
        /// <summary>
        /// Path of the copy made by BackupAPF. RollbackAPF and CopyBackupAPF read it, so BackupAPF
        /// must have succeeded earlier in the same run.
        /// </summary>
        private string m_APFBackupFile;
        /// <summary>
        /// APF parameters read by ReadAPFFile; null until Initialize has run.
        /// </summary>
        private NanoAlgorithmOptions m_AlgOptions;
        /// <summary>
        /// Per-run options taken from the workflow in Initialize. Most methods dereference it, so
        /// they must not run before Initialize.
        /// </summary>
        private NanoAutoCalAdjOptions m_Options;
        /// <summary>
        /// One intensity multiplier per channel, indexed like the other four-channel arrays. All
        /// start at 1, and Initialize replaces only the focus channel's entry.
        /// </summary>
        private double[] m_ChnIbsMultipliers;
        /// <summary>
        /// Workflow passed to Initialize; it supplies LogFolderBackup for the backup.
        /// </summary>
        private NanoWorkflow m_Workflow;
        private NanoAPFHelper m_APFHelper;

        public NanoAutoCalAdjLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoWorkflowType.AutoCalAdj;
            m_AlgOptions = null;
            m_Options = null;
            m_ChnIbsMultipliers = new double[4];
            for (int index = 0; index < 4; ++index)
            {
                m_ChnIbsMultipliers[index] = 1;
            }
            m_Workflow = null;

            m_APFHelper = new NanoAPFHelper();
        }

        private string APFTag
        {
            get
            {
                // Strips the last four characters of the APF file name to tag the log, e.g.
                // "Cal01.apf" gives "Cal01". A name shorter than four characters makes Substring
                // throw.
                return m_Options.Config.APFFile.Substring(0, m_Options.Config.APFFile.Length - 4);
            }
        }

        private TalviTo.IO.ConfigNDA.FoldersKey ScanFolders
        {
            get
            {
                return m_Helper.Controller.Config.Folders;
            }
        }

        /// <summary>
        /// Copies the current APF to &lt;backup folder&gt;\&lt;workflow
        /// type&gt;\&lt;timestamp&gt;_&lt;APF name&gt;, overwriting any file of that name. A
        /// missing target folder or source file makes File.Copy throw, which is logged and returned
        /// as false.
        /// </summary>
        private bool BackupAPF(string sLogFolderBackup)
        {
            try
            {
                String sSourceFile = GetFilePathAPF();
                m_APFBackupFile = string.Format("{0}\\{1}\\{2}_{3}", sLogFolderBackup, m_Type, DateTimeStamp, m_Options.Config.APFFile);
                File.Copy(sSourceFile, m_APFBackupFile, true);
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to backup APF: {0}", e.Message);
                LogResults(m_Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the backup made by BackupAPF to the given destination, overwriting it. Unlike the
        /// other helpers it sets m_Error without logging.
        /// </summary>
        private bool CopyBackupAPF(string dstFilePath)
        {
            try
            {
                File.Copy(m_APFBackupFile, dstFilePath, true);
                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to copy backup APF: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Rejects the computed results if any channel's fiducial maximum or minimum lies outside 0
        /// to 4095 inclusive. For each channel the maximum is checked before the minimum, and it
        /// stops at the first failure, putting that channel's color and value in m_Error. For
        /// example a maximum of 4100.5 fails and is reported as 4100.50.
        /// </summary>
        private bool CheckBounds(NanoFidCalParams fcParams)
        {
            double val = 0.0;
            string chmStr = "";
            for (int index = 0; index < 4; ++index)
            {
                val = fcParams.FidIntMax[index];
                chmStr = NanoConvert.ToChannelColor(index).ToString();
                if (val < 0 || val > 4095.0)
                {
                    m_Error = string.Format("{0} fiducial max intensity out of bounds ({1:0.00})", chmStr, val);
                    return false;
                }
                val = fcParams.FidIntMin[index];
                if (val < 0 || val > 4095.0)
                {
                    m_Error = string.Format("{0} fiducial min intensity out of bounds ({1:0.00})", chmStr, val);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the math object on the averaged FOV data with the configured exposure times; a null
        /// result means the math failed, and its own Error is reported. Only results that also pass
        /// CheckBounds are stored in FidCalFinal, which LogOutputs and UpdateAPFFile then read.
        /// </summary>
        private bool ComputeResults(NanoFovFidData data)
        {
            try
            {
                NanoFidCalParams fcParams = m_Options.Math.ComputeResults(data, m_Options.ExpTimes, m_Options.Config);
                if (fcParams == null)
                {
                    m_Error = string.Format("Failed to compute APF results: {0}", m_Options.Math.Error);
                    LogResults(m_Error);
                    return false;
                }
                else
                {
                    if (!CheckBounds(fcParams))
                    {
                        m_Error = string.Format("Failed to compute APF results: {0}", m_Error);
                        LogResults(m_Error);
                        return false;
                    }
                }
                m_Options.FidCalFinal = fcParams;
            }
            catch (Exception e)
            {
                m_Error = string.Format("ComputeResults Exception: {0}", e.Message);
                LogResults(m_Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh collector for each run with the focus quality cutoff and the channel
        /// multipliers prepared by Initialize, so Initialize must run first.
        /// </summary>
        private NanoMTXCollector GetCollector()
        {
            NanoMTXCollector collector = new NanoMTXCollector();
            collector.FocusQualityCutoff = m_Options.Config.FocusQualityCutoff;
            collector.ChnMultipliers = m_ChnIbsMultipliers;
            return collector;
        }

        /// <summary>
        /// Checks that the data was acquired with the configured exposure times. For each channel,
        /// the exposure implied by the averaged fiducial data, (intensity × electrons per ADU) /
        /// EPMS, must lie within 5% of ExpTimes, measured relative to the configured value.
        /// Example: intensity 1000, 2 electrons per ADU and EPMS 10 imply 200; a configured 190
        /// gives |200-190|/190 ≈ 0.053, which exceeds 0.05 and fails. ElectronsPerADU comes from
        /// ReadAPFFile.
        /// </summary>
        private bool AssertMatchingExpTimes(NanoMTXCollector collector)
        {
            double margin = 5.0 / 100.0;
            double elecPerADU = m_Options.Math.ElectronsPerADU;
            double ibs = 0, elecs = 0, estimatedExpTime = 0, actualExpTime = 0, error;
            for (int i = 0; i < 4; i++)
            {
                ibs = collector.FovFidDataAvg.FidIbsAvg[i];
                elecs = collector.FovFidDataAvg.FidEpms[i];

                estimatedExpTime = (ibs * elecPerADU) / elecs;
                actualExpTime = m_Options.ExpTimes[i];

                // A configured exposure of zero with a nonzero estimate gives an infinite error,
                // which fails.
                error = Math.Abs(estimatedExpTime - actualExpTime) / actualExpTime;
                if (error > margin)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Runs the whole adjustment and returns Success, Failure, Cancel or Exception. CloseLog
        /// runs in the finally block on every path.
        /// </summary>
        public TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState DoAutoCalAdj(NanoWorkflow options)
        {
            try
            {
                // A failure here returns without posting status or logging; the reason is left in
                // m_Error.
                NanoReturnState oState = Initialize(options);
                if (oState != NanoReturnState.Success) return NanoReturnState.Failure;

                Apply(options);
                CreateLog(APFTag);
                LogParameters();

                // The backup is made before anything is written, so RollbackAPF has a file to
                // restore.
                if (!BackupAPF(m_Workflow.LogFolderBackup))
                {
                    m_WorkflowStatus.Value = m_Error;
                    Poster.PostFailure(m_WorkflowStatus);
                    return NanoReturnState.Failure;
                }

                NanoMTXCollector oMtxCollector = GetCollector();
                // check all mtx files
                if (!CollectData(oMtxCollector))
                {
                    m_WorkflowStatus.Value = oMtxCollector.Error;
                    Poster.PostFailure(m_WorkflowStatus);
                    return NanoReturnState.Failure;
                }
                // log inputs - numbers tabulated in prior steps
                LogInputs(oMtxCollector);
                // Checked after LogInputs, so the averaged inputs are recorded even when the
                // exposure times do not match.
                if (!AssertMatchingExpTimes(oMtxCollector))
                {
                    m_WorkflowStatus.Value = "Exposure times in config file and used to create MTX files do not match.";
                    Poster.PostFailure(m_WorkflowStatus);
                    return NanoReturnState.Failure;
                }

                // do math
                if (!ComputeResults(oMtxCollector.FovFidDataAvg))
                {
                    m_WorkflowStatus.Value = m_Error;
                    Poster.PostFailure(m_WorkflowStatus);
                    return NanoReturnState.Failure;
                }
                // log outputs
                LogOutputs(m_Options.FidCalFinal);

                // if manual - popup {results}
                if (!m_Options.Config.AutoUpdate)
                {
                    // Reached only when AutoUpdate is off. The operator sees the expected EPMS
                    // values, and answering No returns Cancel before the APF is touched.
                    InputRequestedEventArgs arg = new InputRequestedEventArgs();
                    arg.Buttons = System.Windows.Forms.MessageBoxButtons.YesNo;
                    arg.Message = string.Format("Apply new APF values?");
                    arg.Details = "FidAvgEPMS: " + m_Options.FidCalFinal.FidIntExp.GetCSV("", "0.00");
                    NanoInputResponse response = m_Helper.WaitForResponse(arg);
                    if (response == NanoInputResponse.No)
                    {
                        return NanoReturnState.Cancel;
                    }
                }

                // write apf file
                Post(string.Format("Updating APF file {0}...", m_Options.Config.APFFile));
                // If writing fails, the backup is copied back over the APF. A failed rollback is
                // logged by RollbackAPF, and the result is Failure either way.
                if (!UpdateAPFFile())
                {
                    m_WorkflowStatus.Value = "Failed to update APF: " + m_Error;
                    Poster.PostFailure(m_WorkflowStatus);
                    if (RollbackAPF())
                    {
                        Post("Roll back of APF succeeded.");
                    }
                    return NanoReturnState.Failure;
                }

                return NanoReturnState.Success;
            }
            catch (Exception e)
            {
                LogDoException(e, m_WorkflowStatus);
                return NanoReturnState.Exception;
            }
            finally
            {
                CloseLog();
            }
        }

        /// <summary>
        /// Reads every *.mtx file in the MTX folder and its subfolders into the collector, then
        /// averages the data. The first file that cannot be read aborts the whole collection with
        /// that file's error. Each RCC file is disposed in the finally block, even on that early
        /// return. Also fails when no files are found, when no FOV qualified, or on an exception,
        /// which is logged through LogDoException.
        /// </summary>
        private bool CollectData(NanoMTXCollector mtxCollector)
        {
            try
            {
                SearchOption recurseOption = SearchOption.AllDirectories;
                string ext = "*.mtx";

                // A folder that does not exist makes GetFiles throw, and the catch below logs it.
                string[] files = Directory.GetFiles(m_Options.Config.MtxFolder, ext, recurseOption);
                if (files == null || files.Length == 0)
                {
                    m_Error = string.Format("Results data folder {0} is empty", m_Options.Config.MtxFolder);
                    return false;
                }

                NanoRCCFile rccFile;
                foreach (string file in files)
                {
                    Post(string.Format("Tabulating data {0}", file));

                    rccFile = new NanoRCCFile(file);
                    try
                    {
                        if (!rccFile.Read())
                        {
                            m_Error = rccFile.Error;
                            return false;
                        }
                        mtxCollector.AddData(rccFile.Lane);
                    }
                    finally
                    {
                        if (rccFile != null)
                        {
                            ((IDisposable)rccFile).Dispose();
                        }
                    }
                }

                // Averaging happens only when at least one FOV qualified; later steps read the
                // averages from FovFidDataAvg.
                if (mtxCollector.TotalQualified == 0)
                {
                    m_Error = "No qualified FOV";
                    return false;
                }

                mtxCollector.AverageData();
            }
            catch (Exception e)
            {
                LogDoException(e, m_WorkflowStatus);
                return false;
            }

            return true;
        }

        /// <summary>
        /// GetBaseName - trim last letters of EPMS* tag for log tags
        /// </summary>
        private string GetBaseName(TalviTo.NanoIO.Constants.NIPParameterTags tag, int trimCnt)
        {
            // A trimCnt larger than the name length makes Substring throw.
            string tName = tag.ToString();
            // remove trailing letters - EPMSG to EPMS
            return tName.Substring(0, tName.Length - trimCnt);
        }

        /// <summary>
        /// GetFilePathAPF - string combination of APFFolder and AFPFile
        /// </summary>
        private string GetFilePathAPF()
        {
            // Joins folder and file name with a backslash. BackupAPF, ReadAPFFile, RollbackAPF and
            // UpdateAPFFile all address the APF through this path.
            return string.Format("{0}\\{1}", m_Options.Config.APFFolder, m_Options.Config.APFFile);
        }

        /// <summary>
        /// get focus channel index
        /// </summary>
        private int GetFocusChannel()
        {
            // The channel color's integer value serves as the index into the four-entry multiplier
            // array.
            return (int)NanoConvert.ToChannelColor(m_Options.FocusColor);
        }

        /// <summary>
        /// Initialize - Apply options; read APF; set focus channel multiplier
        /// </summary>
        private NanoReturnState Initialize(NanoWorkflow options)
        {
            // Stores the workflow, its status and its options before ReadAPFFile, which needs the
            // APF folder and name from the options.
            m_Workflow = options;
            m_WorkflowStatus = options.Status;
            m_WorkflowStatus.Type = TalviTo.DigitalAnalyzer.SC2.NanoStatusType.Ready;

            m_Options = options.AutoCalAdjOptions;
            Apply(options);

            // Reading the APF sets ElectronsPerADU on the math options, which the exposure check
            // and the parameter log use later.
            if (!ReadAPFFile())
            {
                return NanoReturnState.Failure;
            }

            Poster.ClearProgress();

            // Only the focus channel's multiplier is set here; the other entries keep their
            // current values.
            int chmIndex = GetFocusChannel();
            m_ChnIbsMultipliers[chmIndex] = m_Options.FocusFieldIntensityMultiplier;

            return NanoReturnState.Success;
        }

        /// <summary>
        /// Writes a blank line and then the [Parameters] section, before any data is read. The
        /// sections appear in the log in call order: Parameters, then Inputs, then Outputs.
        /// </summary>
        private void LogParameters()
        {
            string sEntry = "";
            LogResults(sEntry);

            sEntry = string.Format("[Parameters]");
            LogResults(sEntry);
            sEntry = string.Format("MTXFolder={0}", m_Options.Config.MtxFolder);
            LogResults(sEntry);
            sEntry = string.Format("FocusQualityCutoff={0:0.0}", m_Options.Config.FocusQualityCutoff);
            LogResults(sEntry);
            sEntry = string.Format("FocusFieldIntensityMultiplier={0:0.0}", m_Options.FocusFieldIntensityMultiplier);
            LogResults(sEntry);
            sEntry = string.Format("FocusColor={0}", m_Options.FocusColor);
            LogResults(sEntry);
            sEntry = string.Format("ElectronsPerADU={0:0.00}", m_Options.Math.ElectronsPerADU);
            LogResults(sEntry);

            for (int i = 0; i < 4; i++)
            {
                sEntry = string.Format("FidMaxMuliplier{0}={1:0.00}", ((IOConstants.ChannelCode)i), m_Options.Config.FidMaxMulipliers[i]);
                LogResults(sEntry);
            }

            for (int i = 0; i < 4; i++)
            {
                sEntry = string.Format("FidMinDivisor{0}={1:0.00}", ((IOConstants.ChannelCode)i), m_Options.Config.FidMinDivisors[i]);
                LogResults(sEntry);
            }
        }

        /// <summary>
        /// LogInputs - report FOV stats and focus channel stats
        /// </summary>
        private void LogInputs(NanoMTXCollector collector)
        {
            // Must run after CollectData, because FovFidDataAvg is filled by AverageData there.
            string sEntry = "";
            LogResults(sEntry);

            sEntry = string.Format("[Inputs]");
            LogResults(sEntry);
            sEntry = string.Format("NotRegisteredCount={0}", collector.TotalNotRegistered);
            LogResults(sEntry);
            sEntry = string.Format("FailedQualityFocusCount={0}", collector.TotalFailFocusQuality);
            LogResults(sEntry);
            sEntry = string.Format("QualifiedFovCount={0}", collector.TotalQualified);
            LogResults(sEntry);
            sEntry = string.Format("TotalFocusFovCount={0}", collector.TotalFocusFields);
            LogResults(sEntry);
            sEntry = string.Format("QualifiedFocusFovCount={0}", collector.TotalQualifiedFocusFields);
            LogResults(sEntry);

            for (int i = 0; i < 4; i++)
            {
                sEntry = string.Format("FidAvgIntensity{0}={1:0.00}", ((IOConstants.ChannelCode)i), collector.FovFidDataAvg.FidIbsAvg[i]);
                LogResults(sEntry);
            }

            for (int i = 0; i < 4; i++)
            {
                sEntry = string.Format("FidAvgEPMS{0}={1:0.00}", ((IOConstants.ChannelCode)i), collector.FovFidDataAvg.FidEpms[i]);
                LogResults(sEntry);
            }
        }

        /// <summary>
        /// Writes the [Outputs] section from the computed parameters: per-channel minimum, maximum
        /// and expected EPMS values, with two decimals each.
        /// </summary>
        private void LogOutputs(NanoFidCalParams fcParams)
        {
            string sEntry = "";
            LogResults(sEntry);

            sEntry = string.Format("[Outputs]");
            LogResults(sEntry);

            for (int index = 0; index < 4; ++index)
            {
                sEntry = string.Format("FidMinIntensity{0}={1:0.00}", ((IOConstants.ChannelCode)index), fcParams.FidIntMin[index]);
                LogResults(sEntry);
            }

            for (int index = 0; index < 4; ++index)
            {
                sEntry = string.Format("FidMaxIntensity{0}={1:0.00}", ((IOConstants.ChannelCode)index), fcParams.FidIntMax[index]);
                LogResults(sEntry);
            }

            for (int index = 0; index < 4; ++index)
            {
                sEntry = string.Format("FidAvgEPMS{0}={1:0.00}", ((IOConstants.ChannelCode)index), fcParams.FidIntExp[index]);
                LogResults(sEntry);
            }
        }



        /// <summary>
        /// Reads the APF through NanoAPFFile, which the using block disposes, and converts its
        /// parameters to fiducial calibration values. Fails if the file cannot be read, if the
        /// conversion returns null, or if FiducialIntensityExpectedMetric is not 1.
        /// </summary>
        private bool ReadAPFFile()
        {
            try
            {
                string sFilePath = GetFilePathAPF();
                using (NanoAPFFile aFile = new NanoAPFFile(sFilePath))
                {
                    if (!aFile.Read())
                    {
                        m_Error = string.Format("Failed to read APF file: {0}", aFile.Error);
                        return false;
                    }
                    m_AlgOptions = aFile.Parameters;
                }

                NanoFidCalParams aFidCalParams = m_APFHelper.GetFidCalParams(m_AlgOptions);
                if (aFidCalParams == null)
                {
                    m_Error = m_APFHelper.Error;
                    return false;
                }
                // Narrowed to float on assignment. It is set before the metric check, so it holds
                // the APF value even when that check fails.
                m_Options.Math.ElectronsPerADU = (float)aFidCalParams.ElecPerADU;

                if (aFidCalParams.FidIntExpMetric != 1)
                {
                    m_Error = string.Format("Invalid APF, the FiducialIntensityExpectedMetric field must be 1");
                    return false;
                }
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to read APF file: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the backup over the APF, overwriting it. It depends on BackupAPF having set
        /// m_APFBackupFile in this run.
        /// </summary>
        private bool RollbackAPF()
        {
            try
            {
                Post("Rolling back APF...");
                String sTargetFile = GetFilePathAPF();
                File.Copy(m_APFBackupFile, sTargetFile, true);
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to rollback APF: {0}", e.Message);
                LogResults(m_Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks, in order, that results exist, that the APF file is present, and that the
        /// expected, maximum and minimum values pass Validate; then the APF helper rewrites the
        /// file. Each failure returns false with m_Error set.
        /// </summary>
        private bool UpdateAPFFile()
        {
            NanoFidCalParams fcParams = m_Options.FidCalFinal;
            try
            {
                if (fcParams == null)
                {
                    m_Error = string.Format("No final results to report.");
                    return false;
                }

                string sFilePath = GetFilePathAPF();
                if (!File.Exists(sFilePath))
                {
                    m_Error = string.Format("Specified APF does not exist.");
                    return false;
                }

                if (!Validate(fcParams.FidIntExp, "EPMS")) return false;
                if (!Validate(fcParams.FidIntMax, "Maximum intensity")) return false;
                if (!Validate(fcParams.FidIntMin, "Minimum intensity")) return false;

                if (!m_APFHelper.UpdateAPF(sFilePath, fcParams))
                {
                    m_Error = m_APFHelper.Error;
                    return false;
                }
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to update APF: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects a null set, or any of the four channel values that is NaN, infinite or exactly
        /// zero; negative values pass. For example 12.5, 0, 8, 9 fails on the second channel.
        /// </summary>
        private bool Validate(NanoChannelValues values, string valueDesc)
        {
            if (values == null)
            {
                m_Error = string.Format("No {0} results to report.", valueDesc);
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                if (double.IsNaN(values[i]) ||
                    double.IsInfinity(values[i]) ||
                    values[i] == 0)
                {
                    m_Error = string.Format("Invalid {0} results to report.", valueDesc);
                    return false;
                }
            }
            return true;
        }
    }
}
