/*
 * Runs scans on a background thread and manages the cartridge slots a client fills between scans
 * or while a scan is paused. ScanAsync checks that no scan is running and that startup has
 * finished, marks the scan task started, then starts ScanAsyncWorker, which runs
 * MainController.Scan and reports completion on every path. Cancel, pause, resume and cartridge
 * abort are only requested by setting pending flags on the shared scan task, which the running
 * scan is left to act on. Progress, image, status and completion callbacks wired in the
 * constructor receive untyped state and re-raise it as this class's public events.
 */
using System;
using System.ComponentModel;
using System.Threading;

using TalviTo.IO;
using TalviTo.Gen3.CC;

using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;


namespace TalviTo.DigitalAnalyzer.SC2
{
    public partial class NanoScanController
    {

        // ----- ScanAsync (ClientApp) API Level -----
        private bool IsStageReadyToLoad()
        {
            // Slots may be changed only when no scan is running or when the running scan is
            // paused.
            return ((!ScanTask.IsActive) || ScanTask.m_Paused);
        }

        private bool IsStageIndexValid(int stageIndex)
        {
            // Accepts slot indexes 0 through 5 inclusive; log messages show them one-based, so
            // index 0 appears as slot 1.
            return ((stageIndex >= 0) && (stageIndex <= 5));
        }

        private void Log(string message)
        {
            // Logging is skipped when there is no controller.
            if (m_Controller != null)
            {
                m_Controller.LogSystem(message);
            }
        }

        private bool ReportImages()
        {
            bool report = false;
            // Images are worth reporting only if at least one handler is subscribed to
            // ScanImageChanged; ScanAsyncWorker copies this result into the scan task before
            // scanning.
            if (ScanImageChanged != null)
            {
                Delegate[] delegates = ScanImageChanged.GetInvocationList();
                if (delegates != null)
                {
                    report = (delegates.Length > 0);
                }
            }
            return report;
        }

        private void SetError(string message)
        {
            // This path writes the message to the system log as well as storing it, unlike the
            // direct m_Error assignments elsewhere.
            Log(message);
            m_Error = message;
        }

        public bool ScanAsync()
        {
            // already active?
            if (ScanTask.IsActive)
            {
                SetError("Cannot scan devices concurrently (Scan already in-progress)");
                return false;
            }

            // already started?
            if (!m_Controller.IsInitialized)
            {
                SetError("Cannot scan before startup completes");
                return false;
            }

            // mark scan starting
            ScanTask.StartTask();
            try
            {
                Thread thread = new Thread(ScanAsyncWorker);
                // A background thread does not keep the process alive when it exits.
                thread.IsBackground = true;
                thread.Name = "ScanAsync";
                thread.Start();
                return true;
            }
            catch (Exception e)
            {
                // Reports thread-creation failure through Error only; no log entry is written on
                // this path.
                m_Error = "Failed to start scan thread: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks run in this order: non-null cartridge, stage ready, valid index, unique ID,
        /// convertible model, custom SPF patterns large enough, non-negative time estimate, then a
        /// saved slot file. The first failure returns false; the first three checks fail without
        /// setting Error. Only when every check passes is the model placed in Cartridges and the
        /// time filter updated.
        /// </summary>
        public bool ScanAsyncAdd(NanoCartridge cartridge)
        {
            if (cartridge == null)
            {
                return false;
            }

            if (!IsStageReadyToLoad())
            {
                return false;
            }

            if(!IsStageIndexValid(cartridge.Index))
            {
                return false;
            }

            if (!m_Controller.IsCartridgeIDUnique(cartridge.ID, cartridge.Index))
            {
                m_Error = m_Controller.Error;
                return false;
            }

            // verify consistency of cartridge dimensioning
            InputConverter converter = new InputConverter(m_Controller.Settings);
            CartridgeModel cartridgeModel = converter.GetModel(cartridge);
            if (cartridgeModel == null)
            {
                m_Error = converter.m_Error;
                return false;
            }

            foreach (LaneModel laneModel in cartridgeModel.m_Lanes)
            {
                if ((laneModel != null) && !String.IsNullOrEmpty(laneModel.m_CustomSPF))
                {
                    // Only lanes that name a custom pattern are checked; that pattern is loaded
                    // from the SPF subfolder of the configured system folder.
                    string filePath = String.Format("{0}\\SPF\\{1}", m_Controller.Settings.Folders.System, laneModel.m_CustomSPF);
                    NanoCheckerReader spfReader = new NanoCheckerReader();
                    if (!spfReader.Read(filePath))
                    {
                        m_Error = spfReader.Error;
                        return false;
                    }

                    // A lane may not request more FOVs than its pattern has active items; for
                    // example, 120 requested against 100 active items is rejected.
                    int maxFovCount = spfReader.Board.DetermineActiveItemCount();
                    if (laneModel.FovCount > maxFovCount)
                    {
                        m_Error = String.Format("FOV count {0} too large for scan pattern {1}", laneModel.FovCount, maxFovCount);
                        return false;
                    }
                }
            }

            // set scan time estimate
            cartridge.ScanTimeEstimate = m_Controller.TimeLogic.SetTimeEstimate(cartridgeModel);
            // A negative estimate signals that the time logic could not compute one, and the
            // reason is taken from TimeLogic.Error.
            if (cartridge.ScanTimeEstimate < 0)
            {
                m_Error = m_Controller.TimeLogic.Error;
                return false;
            }

            // save primary copy (Slots/<index>.cdf)
            if (!m_Controller.Settings.ScannerIO.SaveSlotNumberedCDF(cartridge, "Slots"))
            {
                m_Error = m_Controller.Settings.ScannerIO.Error;
                return false;
            }

            // api call ends effort to remove slot entry
            if (!ScanAsyncRemoveCore(cartridge.Index))
            {
                return false;
            }

            string message = "Added cartridge {0}_{1} to slot {2} with scan time estimate of {3}sec.";
            Log(String.Format(message, cartridge.Date, cartridge.ID, cartridge.Index + 1, cartridge.ScanTimeEstimate));
            Log(String.Format("ClientBarcode={0} ModelBarcode={1}", cartridge.Barcode, cartridgeModel.m_Barcode));

            // Every rejection earlier in the method leaves the slot untouched; the time filter is
            // refreshed once the slot has changed.
            Cartridges[cartridge.Index] = cartridgeModel;
            m_Controller.TimeLogic.Filter.TriggerUpdate();

            return true;
        }

        public void ScanAsyncCancel()
        {
            if (ScanTask.IsActive)
            {
                Log(String.Format("Cancelling scan..."));
                // Only a flag is set here; the running scan must observe it, and its value becomes
                // the Cancelled flag of the completion event.
                ScanTask.m_CancellationPending = true;
            }
        }

        public bool ScanAsyncPause()
        {
            if (ScanTask.IsActive)
            {
                Log(String.Format("Pausing scan..."));
                // The pause is requested, not immediate; IsStageReadyToLoad allows slot changes
                // only once m_Paused is set.
                ScanTask.m_PausePending = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public removal applies the same readiness and index checks as ScanAsyncAdd before
        /// clearing the slot.
        /// </summary>
        public bool ScanAsyncRemove(int stageIndex)
        {
            if(!IsStageReadyToLoad())
            {
                return false;
            }

            if(!IsStageIndexValid(stageIndex))
            {
                return false;
            }

            return ScanAsyncRemoveCore(stageIndex);
        }

        /// <summary>
        /// Assumes the index has already been validated. An empty slot is simply set to null again;
        /// a Scanning cartridge also raises the abort request on the scan task; any other state is
        /// logged as removed. The method always returns true.
        /// </summary>
        private bool ScanAsyncRemoveCore(int stageIndex)
        {
            // cancellation only appliable to active scanning
            CartridgeModel cartridgeModel = Cartridges[stageIndex];
            if (cartridgeModel != null)
            {
                CartridgeState state = cartridgeModel.m_State;
                if (state == CartridgeState.Scanning)
                {
                    Log(String.Format("Cancelling Scanning cartridge in slot {0}...", (stageIndex + 1)));
                    m_Controller.ScanTask.m_AbortCartridgePending = true;
                }
                else
                {
                    Log(String.Format("Removed {0} cartridge from slot {1}", state, (stageIndex + 1)));
                }
            }

            Cartridges[stageIndex] = null;
            m_Controller.TimeLogic.Filter.TriggerUpdate();
            return true;
        }

        public bool ScanAsyncResume()
        {
            // A resume is requested only while a scan is both active and paused; otherwise false
            // is returned and no flag changes.
            if (ScanTask.IsActive && ScanTask.m_Paused)
            {
                ScanTask.m_ResumePending = true;
                return true;
            }
            return false;
        }



        /// <summary>
        /// Runs on the scan thread. A false result from Scan, or any exception, becomes the
        /// completion error, and the finally block reports completion on every path, with Cancelled
        /// taken from the pending cancel flag.
        /// </summary>
        private void ScanAsyncWorker()
        {
            bool isFaulted = false;
            Exception exception = null;
            try
            {
                ScanTask.m_ReportImages = ReportImages();
                if (!m_Controller.Scan())
                {
                    isFaulted = true;
                    exception = new Exception(m_Controller.ClientMessage);
                }
            }
            catch(Exception e)
            {
                isFaulted = true;
                exception = new Exception("Unhandled exception: " + e.Message);
            }
            finally
            {
                Log("Reporting scan completion");
                AsyncCompletedEventArgs args = new AsyncCompletedEventArgs(exception, ScanTask.m_CancellationPending, null);
                ScanTask.ReportCompletion(args);
            }
        }

        public event AsyncCompletedEventHandler ScanCompleted;

        private void ScanAsyncReportCompletion(object state)
        {
            // This is the completion callback assigned to the scan task in the constructor; state
            // that is not AsyncCompletedEventArgs arrives here as null.
            AsyncCompletedEventArgs eargs = state as AsyncCompletedEventArgs;
            OnScanAsyncCompleted(eargs);
        }

        private void OnScanAsyncCompleted(AsyncCompletedEventArgs e)
        {
            if (ScanCompleted != null)
            {
                ScanCompleted(this, e);
            }
            // The scan task's state is reset only after the subscribers have been called.
            ScanTask.ResetState();
        }

        public event ScanProgressChangedEventHandler ScanProgressChanged;

        private void ScanAsyncReportProgress(object state)
        {
            ScanProgressChangedEventArgs e = state as ScanProgressChangedEventArgs;
            OnScanAsyncProgressChanged(e);
        }

        private void OnScanAsyncProgressChanged(ScanProgressChangedEventArgs e)
        {
            if (ScanProgressChanged != null)
            {
                ScanProgressChanged(this, e);
            }
        }

        public event ScanImageChangedEventHandler ScanImageChanged;

        private void ScanAsyncReportImage(object state)
        {
            ScanImageChangedEventArgs e = state as ScanImageChangedEventArgs;
            if (ScanImageChanged != null)
            {
                ScanImageChanged(this, e);
            }
        }

        public event StatusInfoChangedEventHandler StatusInfoChanged;

        /// <summary>
        /// This status callback is shared by the startup and scan tasks, so StatusInfoChanged fires
        /// during both jobs.
        /// </summary>
        private void ScanAsyncReportInfo(object state)
        {
            StatusInfoChangedEventArgs e = state as StatusInfoChangedEventArgs;
            if (StatusInfoChanged != null)
            {
                StatusInfoChanged(this, e);
            }
        }

        private delegate void ScanAsyncHandler();

    } // CLASS

} // NAMESPACE
