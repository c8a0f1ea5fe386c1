using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.SC2
{
    // Internal entry point to the "main controller" for starting and stopping cartridge scan processes.  The caller will
    // typically be a thin wrapper like MainCC, but mostly this is the instrument "system controller" (hence the SC) that acts
    // as the real MainController in terms of following execution of sub-controllers (like CartridgeCC), the scanner, hardware, etc.

    internal class CartridgeController
    {
        private MainController m_Controller; // ~ptr
        private CartridgeModel m_Model;
        private CartridgeLogger m_Logger;
        private NanoLogFile m_LogFileED;
        private NanoLogFile m_LogFileSD;
        private NanoCoordinate m_CenterPosL1;
        private String m_Error;
        private ScanErrorType m_ErrorType;

        /// <summary>
        /// Only the logger is created here. The model and the cartridge center are set per
        /// cartridge by ScanCartridge, so they stay null until then.
        /// </summary>
        internal CartridgeController(MainController controller)
        {
            m_Controller = controller;
            m_Logger = new CartridgeLogger(controller);
            m_Logger.ReportMessages = true;
            m_Model = null;
            m_LogFileED = null;
            m_LogFileSD = null;
            m_CenterPosL1 = null;
            m_Error = null;
            m_ErrorType = ScanErrorType.OK;
        }

        private Settings Settings
        {
            get
            {
                return m_Controller.Settings;
            }
        }

        internal String Error
        {
            get { return m_Error; }
        }

        private String CartridgeTag
        {
            get
            {
                // Alias for readability.
                return m_Model.m_Info.ToCartridgeKey();
            }
        }

        // Although in 432 cartridge concept exists, loading is still a per lane operation.  But we do want to make this 1-time operation before scanning
        // each lane.  It also handles the cancel check above because it is (so to speak) a pre-lane per cartridge action that could be the first time
        // some cancel can be handled, while the scan log files are already open.
        private bool AlignCartridge()
        {
            if (m_Controller.ScanTask.m_CancellationPending)
                return false; // trap very early cancel requests.

            // Surface detection runs first because it sets the Z of m_CenterPosL1. Edge detection
            // then starts from that center and replaces only X and Y.
            if (Settings.SurfaceDetection.Enabled)
            {
                if (!SD_FindGlue())
                    return false;
                // Zeroing a phase's remaining time once it completes stops the posted estimate
                // from still counting that phase.
                m_Model.m_TimeRemainingSD = 0;
                m_Controller.PostScanTimeRemaining(); // Update qc.
            }

            if (Settings.EdgeDetection.Enabled)
            {
                if (!FindEdges())
                    return false;
                m_Model.m_TimeRemainingED = 0;
                m_Controller.PostScanTimeRemaining(); // Update qc.
            }
            return true;
        }

        // Save the temp cdf to the store (and delete the temp).  This is safe, let it throw if out of disk space.
        private bool FinalizeCDF()
        {
            // The temp copy is named by stage position, e.g. "{Temp}\Slots\2.cdf" for position 2.
            String cdfPath = String.Format(@"{0}\Slots\{1}.cdf", Settings.Folders.Temp, m_Model.StagePosition);

            using (NanoCDFFile cdfFile = new NanoCDFFile(cdfPath))
            {
                if (!cdfFile.Read())
                {
                    m_Error = "Failed to finalize CDF: " + cdfFile.Error;
                    return false;
                }
                // The barcode is copied from the model before saving, so the stored CDF carries
                // it.
                cdfFile.Cartridge.Barcode = m_Model.m_Barcode;
                if (!m_Controller.Settings.ScannerIO.SaveTempCDF(cdfFile.Cartridge))
                {
                    m_Error = m_Controller.Settings.ScannerIO.Error;
                    return false;
                }
            }

            // The delete runs only after the using block has disposed the file and the save has
            // succeeded. A failed delete leaves the temp file in place and still returns true.
            try
            {
                File.Delete(cdfPath);
            }
            catch (Exception)
            {
                // Might be a network path.
                // We don't set an error here because the SC2 execution can continue fine.
            }
            return true;
        }

        private bool IsBarcodeValid(String barcode)
        {
            return SystemHelper.IsBarcodeValid(barcode);
        }

        // Post the scan start alert since preparation for scanning is beginning.
        private void PostStartEvent()
        {
            NanoScanActionInfo info = NanoScanActionHelper.GetActionInfo(m_Model);
            info.EventState = NanoScanEventState.Started;
            m_Controller.PostScanAlert(info);
        }

        private bool ReadBarcode()
        {
            return true; // barcode verification is not performed
        }

        // Primary entry point, to scan/acquire data for one cartridge.
        // For all nano exceptions that we expect, this will NOT throw.
        internal bool ScanCartridge(CartridgeModel cartridge)
        {
            // This holds only the most recent lane's result. The return value is therefore the
            // last scanned lane's outcome, or false on any earlier exit.
            bool isLaneSuccess = false;
            m_Model = cartridge;
            m_Model.m_State = CartridgeState.Scanning;
            // This is the cartridge-level center. SD may change its Z and ED its X and Y, and
            // every lane center is derived from it.
            m_CenterPosL1 = new NanoCoordinate(Settings.Stage.Slot1);
            m_Controller.SetCartridgeLogger(m_Logger);

            // Every early return below still passes through finally. That marks the cartridge
            // Scanned, writes the empty file, detaches the logger and closes the log files.
            try
            {
                if (!m_Logger.CreateLogFiles(Settings.Folders.Logs, m_Model.m_Info))
                {
                    m_Error = m_LogFileED.Error;
                    return false;
                }

                PostStartEvent();

                // This is the first point that any pause/abort logic kicks in.
                if (!m_Controller.WaitForResume(0))
                    return false;

                if (!FinalizeCDF())
                    return false;

                // SetError returns false for any type but OK, so "return SetError(...)" both
                // records the error type and fails the scan.
                if (!m_Controller.MoveSafeTo(m_CenterPosL1, false))
                    return SetError(ScanErrorType.FailHW); // not timed

                ScanErrorType error = m_Controller.CheckHW(HWTestContextType.CartridgeStart);
                if (error != ScanErrorType.OK)
                    return SetError(error);

                if (m_Controller.MoveAbsZTimed(m_CenterPosL1.Z) != IRESULT.R_OK) // At L1, wait in case of Z lag.
                    return SetError(ScanErrorType.FailHW);

                // Handles model states.
                if (!AlignCartridge())
                    return false;

                // Now prepare to call single lane scan logic on all lanes.
                // In chronological lane index (0,1,2,3)
                for (int laneIndex = 0 ; laneIndex < m_Model.m_Lanes.Length ; ++laneIndex)
                {
                    LaneModel lm = m_Model.m_Lanes[laneIndex];
                    if (lm != null) // In principle, should never see null lane here, but, checked just for defensive coding
                    {
                        // Set absolute center per known lane positions.
                        lm.m_CenterPos = DetermineAbsLaneCenterPos(laneIndex);
                        // Apply RFFL correction if the cartridge has not found any good surface yet.
                        lm.m_ApplyRFFL = !m_Model.m_SurfaceFound;

                        LaneController laneController = new LaneController(m_Controller);
                        laneController.Logger = m_Logger;

                        // The big event occurs now, scan one lane.
                        isLaneSuccess = laneController.ScanLane(lm);

                        // The cartridge flag is raised only after the lane scan. So only lanes
                        // after the first one that finds surface skip the RFFL correction.
                        if (lm.m_SurfaceFound)
                            m_Model.m_SurfaceFound = true;

                        NanoScanActionInfo info = laneController.GetActionInfo();

                        // Cancel outranks abort-cartridge, and both are downgraded to Normal
                        // priority. An unknown failure keeps its priority and takes the lane's
                        // error text as details.
                        if (!isLaneSuccess)
                        {
                            bool bModified = false;
                            if (m_Controller.ScanTask.m_CancellationPending)
                            {
                                // If (as part of user click), the lane's error condition was overridden, now, for cartridge level, treat as the more obvious abort all scanning.
                                NanoScanActionHelper.ApplyAbortRun(info);
                                bModified = true;
                            }
                            else if (m_Controller.ScanTask.m_AbortCartridgePending)
                            {
                                NanoScanActionHelper.ApplyAbortCartridge(info);
                                bModified = true;
                            }
                            else if (info.ActionType == NanoScanActionType.Undefined)
                            {
                                // If we get here, the lane scan failed in an unknown way, convert to standard error.
                                NanoScanActionHelper.ApplyUnknownLaneError(info);
                                info.Details = laneController.Error;
                            }

                            // After any of these substitutions above, ensure the alert does not block as an error pending response.
                            if (bModified)
                                info.PriorityType = NanoScanPriorityType.Normal;
                        }

                        // Report to UI layer.
                        m_Controller.PostScanAlert(info);

                        // Handle known error conditions and user overrides.
                        if (info.ActionType == NanoScanActionType.RunSkipped
                            || info.ActionType == NanoScanActionType.CartridgeSkipped)
                        {
                            break; // skip remaining lanes
                        }
                    }
                }

                // Log the prediction overhead offsets to this cartridge log.
                if (Settings.Config.ScanTime.RefinementEnabled)
                    m_Controller.TimeLogic.LogEstOverheads(m_Logger.LogFileMSG);

            }
            catch (Exception excp)
            {
                // Any exception fails the whole cartridge even if earlier lanes succeeded. The
                // message goes to m_Error and the stack to the system log.
                isLaneSuccess = false;
                m_Error = "Unhandled cartridge level exception: " + excp.Message;
                m_Controller.LogSystem(String.Format("Exception Stack Trace:\n{0}", excp.StackTrace));
            }
            finally
            {
                m_Model.m_State = CartridgeState.Scanned;
                // This runs on every exit, including failures and exceptions. The name is the
                // cartridge key plus the fixed "_L0_F000" suffix.
                NanoFileHelper.CreateEmptyFile(Settings.Folders.Scan + @"\" + CartridgeTag + "_L0_F000" + NanoScanConstants.ExtDotRawImageFile);
                m_Controller.SetCartridgeLogger(null);
                m_Logger.CloseLogFiles();
            }
            return isLaneSuccess;
        }

        // Surface Detection.  One of 2 well controlled glue detection operations.
        private bool SD_FindGlue()
        {
            // The SD log is closed in finally, even on the early false returns from a failed focus
            // or a stop during pause. Those paths leave m_Error unchanged.
            bool isSuccess = true;
            NanoStatusInfo zStatus = new NanoStatusInfo("SurfaceDetection");
            SurfaceDetectionKey sdSettings = Settings.SurfaceDetection;
            try
            {
                SD_CreateLog();
                m_Controller.FocusController.LogFileMSG = m_Logger.LogFileMSG;

                zStatus.Value = string.Format("Starting process");
                m_Logger.LogInfoMSG(zStatus);

                // Models the slot model CenterPosL1 copy, but with the SD displacement/compensation applied.
                NanoCoordinate sdCenter = (NanoCoordinate)m_CenterPosL1.Clone();
                // Displacement X/Y shifts where focus starts. Displacement.Z is added afterwards
                // to each focus result, not to the starting Z.
                sdCenter.X += sdSettings.Displacement.X;
                sdCenter.Y += sdSettings.Displacement.Y;

                // Record the z as we go over all foci.
                List<Double> zValues = new List<double>();

                List<NanoXY> ecOffsets = sdSettings.ECOffsets;
                int ecAttempts = sdSettings.ECAttempts;
                // Clamped to [0, ECOffsets.Count] so every offset index stays in range. For
                // example, ECAttempts 5 with 2 offsets gives 3 focus runs: center plus both
                // offsets.
                if (ecAttempts < 0)
                    ecAttempts = 0;
                if (ecAttempts > ecOffsets.Count)
                    ecAttempts = ecOffsets.Count;

                // All EC attempts: 0==Center, 1=EC[0] ...  (N=EC[N-1])
                for (int attempt = 0 ; attempt < 1 + ecAttempts ; ++attempt)
                {
                    NanoCoordinate nowSD = new NanoCoordinate(sdCenter);
                    // Apply EC offset (if present)
                    if (attempt > 0)
                    {
                        // Attempt with EC offset
                        int offsetIndex = attempt - 1;
                        nowSD.Add(ecOffsets[offsetIndex]);
                    }

                    // Focus and record result
                    zStatus.Value = string.Format("Attempt #{0} at XYZ=({1})", attempt+1, CartridgeLogger.ToString(nowSD));
                    m_Logger.LogInfoMSG(zStatus);

                    NanoFocusArgs sdArgs = new NanoFocusArgs();
                    sdArgs.ArchiveFocusRecords = true;
                    sdArgs.ZFocusPos = nowSD.Z;
                    sdArgs.InitialXYZ = nowSD;
                    if (!m_Controller.FocusController.ConfirmRoughRoughFocus(sdArgs))
                        return false;

                    double zBest = sdArgs.ZFocusPos + sdSettings.Displacement.Z;
                    zValues.Add(zBest);

                    zStatus.Value = string.Format("Attempt #{0} Z best = {1:0.00}", attempt+1, zBest);
                    m_Logger.LogInfoMSG(zStatus);

                    // Log RR focus samples for debug.
                    for (int i = 0 ; i < sdArgs.FocusRecords.Count ; ++i)
                    {
                        NanoFocusRecord record = (NanoFocusRecord)sdArgs.FocusRecords[i];
                        SD_LogXYZ(record, nowSD);
                    }
                    m_LogFileSD.Append(string.Format(@"ZBest={0}", zBest));
                    m_LogFileSD.Append(@"");

                    // Between individual operations, we check for pause.
                    if (m_Controller.ScanTask.m_PausePending)
                    {
                        if (!m_Controller.WaitForResume(0))
                            return false;
                    }
                }

                // For 3 or more attempts, take median Z.
                double zFinal = SD_DetermineBestZ(zValues);
                m_LogFileSD.Append(string.Format(@"ZFinal={0}", zFinal));
                // With IgnoreResult set, the final Z is still computed and logged, but the center
                // keeps its original Z.
                if (!sdSettings.IgnoreResult)
                    m_CenterPosL1.Z = zFinal;
                zStatus.Value = string.Format("Final center position = ({0}, {1}, {2})", m_CenterPosL1.X, m_CenterPosL1.Y, m_CenterPosL1.Z);
                m_Logger.LogInfoMSG(zStatus);
            }
            catch (Exception exc)
            {
                m_Error = exc.Message;
                isSuccess = false;
            }
            finally
            {
                NanoFileHelper.CloseLogFile(m_LogFileSD);
            }
            return isSuccess;
        }
        private void SD_CreateLog()
        {
            String zLogFile = String.Format(@"{0}\{1}_SD_XYZ.csv", m_Logger.DatePath, CartridgeTag);
            m_LogFileSD = new NanoLogFile(zLogFile);
            m_LogFileSD.Open(FileMode.Create);
        }

        // Choose best z from list of attempts.
        private double SD_DetermineBestZ(List<Double> zValues)
        {
            // zValues always holds at least one entry here because the attempt loop runs at least
            // once.
            double zBest = 0.0;
            // Fewer than 3 samples gives the mean, e.g. {10.0, 10.4} gives 10.2.
            if (zValues.Count < 3)
            {
                // Average.
                for (int i = 0 ; i < zValues.Count ; ++i)
                {
                    zBest += zValues[i];
                }
                zBest /= zValues.Count;
            }
            else
            {
                // Median.
                Double[] sorted = new Double[zValues.Count];
                for (int i = 0 ; i < zValues.Count ; ++i)
                {
                    sorted[i] = zValues[i];
                }
                Array.Sort(sorted);
                // For an even count this takes the upper middle value, e.g. sorted {1.0, 2.0, 3.0,
                // 4.0} gives 3.0, not 2.5.
                zBest = sorted[zValues.Count / 2];
            }

            return zBest;
        }
        private void SD_LogXYZ(NanoFocusRecord record, NanoCoordinate pos)
        {
            String format = "{0:0.##}, {1:0.##}, {2:0.##}, {3:0.##}";
            String text = String.Format(format, pos.X, pos.Y, record.Z, record.Score);
            m_LogFileSD.Append(text);
        }

        // Edge detection, updates the cartridge level center position.
        private bool FindEdges()
        {
            bool isSuccess = true;
            try
            {
                String zLogFile = String.Format(@"{0}\{1}_ED_XYZ.csv", m_Logger.DatePath, CartridgeTag);
                m_LogFileED = new NanoLogFile(zLogFile);
                m_LogFileED.Open(FileMode.Create);

                EdgeController edgeController = new EdgeController(m_Controller);
                edgeController.m_LogFileED = m_LogFileED;
                edgeController.m_LogFileMSG = m_Logger.LogFileMSG;
                // Defaults to Alg12
                NanoEdgeCaptureLayout captureLayout = NanoEdgeCaptureLayout.Alg12;
                // Only AlgType 11 selects Alg11; any other value keeps Alg12.
                if (m_Controller.Settings.EdgeDetection.AlgType == 11)
                    captureLayout = NanoEdgeCaptureLayout.Alg11;

                // Search starts from the cartridge center, which already carries the SD Z when
                // surface detection ran.
                NanoEdgeAlignment alignment = edgeController.FindEdges(m_CenterPosL1, captureLayout);

                // Handle all the error conditions
                if (alignment == null)
                {
                    m_Error = "Edge detection failed";
                    // The edge controller's error type is kept so GetActionInfo can map NoLaneEdge
                    // or NoLight to the matching alert.
                    m_ErrorType = edgeController.ErrorType;
                    isSuccess = false;
                }
                else if (!alignment.Valid) // We processed the images, but did not have the needed laneDetection success.
                {
                    isSuccess = true; // This is ok, don't notify user.
                }
                else
                {
                    // Optimize cart level center for each lane.
                    m_CenterPosL1.X = alignment.GetCenterEW();
                    m_CenterPosL1.Y = alignment.GetCenterNS();
                    isSuccess = true;

                    // Only a valid alignment feeds back into the stored slot 1 position.
                    UpdateSlot1XY(m_CenterPosL1);
                }
            }
            catch (Exception exc)
            {
                isSuccess = false;
                m_Error = exc.Message;
            }
            finally
            {
                NanoFileHelper.CloseLogFile(m_LogFileED);
            }

            return isSuccess;
        }

        // Update the stored slot 1 position toward the observed edge confirmed center, so that the best possible starting center for all slots is forwarded.
        private void UpdateSlot1XY(NanoCoordinate observed)
        {
            // LPF.
            double ratio = 0.5; // LPF, after each new observation, only this portion of the delta is applied to the stored postion.
            // The stored value moves halfway toward each observation, e.g. stored X 100.0 and
            // observed 104.0 gives 102.0. Repeated equal observations close the remaining gap by
            // half each time.
            NanoCoordinate slot1 = Settings.Stage.Slot1;
            slot1.X = slot1.X + (observed.X - slot1.X) * ratio;
            slot1.Y = slot1.Y + (observed.Y - slot1.Y) * ratio;
        }

        private NanoCoordinate DetermineAbsLaneCenterPos(int laneIndex)
        {
            // Cloned so the lane offsets never alter the cartridge center.
            NanoCoordinate lm_CenterPos = (NanoCoordinate)m_CenterPosL1.Clone();

            // On HW_GEN 3, lanes differ only in X; otherwise Y alternates by parity of the
            // zero-based index. Index 1 takes LaneDeltaYEven, and index 2 gives X + 2 * LaneDeltaX
            // with Y + LaneDeltaYOdd.
            if (DigitalAnalyzer.SC2.Settings.HW_GEN == 3)
            {
                lm_CenterPos.X += laneIndex * Settings.Cartridge.LaneDeltaX;
            }
            else
            {
                // First add the lane to lane deltas.
                lm_CenterPos.X += laneIndex * Settings.Cartridge.LaneDeltaX;
                // Second adjust for odd and even lanes
                if ((laneIndex + 1) % 2 == 0)
                    lm_CenterPos.Y += Settings.Cartridge.LaneDeltaYEven;
                else
                    lm_CenterPos.Y += Settings.Cartridge.LaneDeltaYOdd;
            }

            lm_CenterPos.Z = DetermineNearestGoodZ(laneIndex);

            return lm_CenterPos;
        }

        // Starting at the queried lane index and looking backward in chrono order, find the nearest lane model with enough good z
        // data and use its average z.  If none qualifies, just use the slot 1 z.
        private double DetermineNearestGoodZ(int laneIndex)
        {
            double lm_CenterPosZ = m_CenterPosL1.Z;

            // The search includes laneIndex itself and walks back to lane 0, skipping null lanes.
            for (int zBaseIndex = laneIndex ; zBaseIndex >= 0 ; --zBaseIndex)
            {
                LaneModel lastLane = m_Model.m_Lanes[zBaseIndex];
                if (lastLane == null)
                    continue;

                IncStat z = lastLane.m_GoodFovZStat;
                // Lanes with more than 5 FOVs need at least 3 good Z samples; smaller lanes accept
                // one.
                int confidence = lastLane.FovCount > 5 ? 3 : 1;
                if (z.ToCnt() >= confidence)
                {
                    lm_CenterPosZ = z.ToAvg();
                    break;
                }
            }
            return lm_CenterPosZ;
        }

        public NanoScanActionInfo GetActionInfo()
        {
            NanoScanActionInfo info = NanoScanActionHelper.GetActionInfo(m_Model);
            // Only these three error types change the alert; any other stored type leaves the
            // model's default info.
            if (m_ErrorType == ScanErrorType.NoLaneEdge)
            {
                NanoScanActionHelper.ApplyNoEdge(info);
            }
            else if (m_ErrorType == ScanErrorType.NoLight)
            {
                NanoScanActionHelper.ApplyNoLight(info);
            }
            else if (m_ErrorType == ScanErrorType.LowDiskSpace)
            {
                NanoScanActionHelper.ApplyLowDiskSpace(info);
            }

            return info;
        }

        private bool SetError(ScanErrorType errorType)
        {
            // Returns true only for OK, so callers can write "return SetError(x)" to record a
            // failure and return false.
            m_ErrorType = errorType;
            return errorType == ScanErrorType.OK;
        }
    }
}
