/*
 * Runs either a download of run results and logs or a deletion of runs on a BackgroundWorker, and
 * shows each run's name as progress text. The caller first calls Setup, which records the runs,
 * load type and worker type in a WorkerItem; the work then starts every time the window becomes
 * visible. DoWork dispatches to DoDownload or DoDeleteRuns, which handle their own exceptions and
 * record success or an error message on that same WorkerItem. The completed handler reports the
 * outcome in a message box, shows the owner and hides this window. The Cancel button only requests
 * cancellation, which the loops check before each run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using SysWindows = System.Windows;
using WpfKb.Controls;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using static Gen3Gui.GuiClientControl;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for WorkerWindow.xaml
    /// </summary>
    public partial class WorkerWindow : TalviToWindow
    {

        public enum WorkerType { Download, DeleteRuns };

        #region Members

        private ScreenType m_ScreenType;
        /// <summary>
        /// A single item shared between the UI thread and the worker: it is passed to
        /// RunWorkerAsync as the argument and comes back as the result.
        /// </summary>
        private WorkerItem m_WorkerItem;
        /// <summary>
        /// Created once in the constructor and reused each time the window is shown, so it must
        /// have finished before work is started again; a BackgroundWorker refuses to start while it
        /// is busy.
        /// </summary>
        private BackgroundWorker m_bwMain;
        private WorkerType m_WorkerType;

        #endregion

        public WorkerWindow()
        {
            InitializeComponent();
            InitializeWorker();
        }

        public void Dispose()
        {
            AnimateWindow.HideScreen(this);
        }

        /// <summary>
        /// Must run before the window is shown, because showing it starts the worker with
        /// m_WorkerItem. The drive path is captured from GuiClientControl.DriveUSB at this moment.
        /// </summary>
        public void Setup(List<RunItem> runs,
                          DownloadDataWindow.DownloadLoadType dlt,
                          WorkerType wt)
        {
            m_WorkerType = wt;
            InitializeScreenText(dlt, wt);

            InitializeScreenControls();

            m_WorkerItem = new WorkerItem();
            m_WorkerItem.WorkerType = wt;
            m_WorkerItem.DownloadLoadType = dlt;
            m_WorkerItem.Data = runs;
            m_WorkerItem.DrivePath = GuiClientControl.DriveUSB;
        }

        /// <summary>
        /// Download with Results maps to DownloadResults, and Download with Logs or Both maps to
        /// DownloadLogs; DeleteRuns maps to DeleteRuns. UpdateInstruction later reuses the chosen
        /// m_ScreenType. Title and cancel texts replace the XAML defaults only when non-empty.
        /// </summary>
        private void InitializeScreenText(DownloadDataWindow.DownloadLoadType dlt,
                                          WorkerType workerType)
        {
            WorkflowType workflowType = WorkflowType.Gen3Download;

            if (workerType == WorkerType.Download) {
                workflowType = WorkflowType.Gen3Download;
                m_ScreenType = dlt == DownloadDataWindow.DownloadLoadType.Results ? ScreenType.DownloadResults :
                    m_ScreenType = ScreenType.DownloadLogs;

            } else if (workerType == WorkerType.DeleteRuns) {

                workflowType = WorkflowType.Delete;
                m_ScreenType = ScreenType.DeleteRuns;
            }

            string st;

            TextType tt = TextType.Title;
            st = StringResources.GetWorkflowText(workflowType, m_ScreenType, tt);
            if (!string.IsNullOrEmpty(st)) {
                TitleTextBlock.Text = st;
            }

            ButtonType bt = ButtonType.Cancel;
            st = StringResources.GetWorkflowText(workflowType, m_ScreenType, bt);
            if (!string.IsNullOrEmpty(st)) {
                CancelButton.Content = st;
            }
        }

        private void InitializeScreenControls()
        {
            VisibleButtons(true);
        }

        /// <summary>
        /// Enables progress reporting and cancellation and wires the three handlers once, so reuse
        /// across shows adds no duplicate subscriptions.
        /// </summary>
        private void InitializeWorker()
        {
            m_bwMain = new BackgroundWorker();
            m_bwMain.WorkerReportsProgress = true;
            m_bwMain.WorkerSupportsCancellation = true;

            m_bwMain.DoWork +=
                new DoWorkEventHandler(worker_DoWork);
            m_bwMain.ProgressChanged +=
                new ProgressChangedEventHandler(worker_ProgressChanged);
            m_bwMain.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(worker_Completed);
        }

        /// <summary>
        /// When DownloadToUSB is off, it returns true without moving anything, so the file stays at
        /// src. An empty src logs the client error and fills err with RunFileMoveFailed for the run
        /// name. For a non-empty src, dest is drivePath, a backslash and the file name; for
        /// example, a src ending in run1.zip becomes drivePath\run1.zip. An existing dest counts as
        /// success and leaves src in place. A failed move is reported through err and false rather
        /// than by throwing.
        /// </summary>
        private bool MoveToDisk(string run, string src,
                                string drivePath, ref string err)
        {
            if (!GuiClientControl.DownloadData.DownloadToUSB) {
                return true;
            }

            if (string.IsNullOrEmpty(src)) {
                clientGuiControl.Log.LogMessage(MessageType.Error, clientGuiControl.Error, "");
                string[] noFileArgs = { run };
                err = StringResources.GetText(WorkflowType.Common,
                ErrorID.RunFileMoveFailed.ToString(), noFileArgs);
                return false;
            }

            // verify file does not exist already on USB (or fixed disk location)
            string fileName = Path.GetFileName(src);
            string dest = string.Format("{0}\\{1}", drivePath, fileName);

            if (File.Exists(dest)) {
                return true;
            }

            try {
                File.Move(src, dest);
                return true;
            } catch (Exception) {
                string[] messageArgs = { run };
                err = StringResources.GetText(WorkflowType.Common,
                ErrorID.RunFileMoveFailed.ToString(), messageArgs);
            }
            return false;
        }

        /// <summary>
        /// First creates the RCC folder for Results or Both, and the log folder for Logs or Both,
        /// only when downloading to USB. Paths are joined with string.Concat and no separator, so
        /// DrivePath and the folder names must supply it themselves.
        /// </summary>
        private void DoDownload(WorkerItem wi, BackgroundWorker bw)
        {
            string ErrorStr = "";
            try {
                string path = string.Concat(wi.DrivePath, clientGuiControl.DownloadRCCFolder);

                if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Results ||
                    wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Both) {

                    path = string.Concat(wi.DrivePath, clientGuiControl.DownloadRCCFolder);

                    if (GuiClientControl.DownloadData.DownloadToUSB &&
                       (!Directory.Exists(path))) {
                        Directory.CreateDirectory(path);
                    }
                }

                if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Logs ||
                    wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Both) {

                    path = string.Concat(wi.DrivePath, clientGuiControl.DownloadLogFolder);

                    if (GuiClientControl.DownloadData.DownloadToUSB &&
                       (!Directory.Exists(path))) {
                        Directory.CreateDirectory(path);
                    }
                }

                string file;
                List<string> logFiles;
                List<string> logfiles = new List<string>();

                // Cancellation is checked before each run, so a run that is already in progress
                // completes. The progress percentage is always 0; only the run name is used.
                foreach (RunItem item in wi.Data) {
                    if (bw.CancellationPending) {
                        wi.Result = false;
                        wi.Error = "User cancelled download operation.";
                        return;
                    }

                    bw.ReportProgress(0, item.Name);

                    // A missing results archive stops the whole operation. IsErrorNoFiles decides
                    // between the "none found" message and the "failed" message.
                    if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Results) {

                        path = string.Concat(wi.DrivePath, clientGuiControl.DownloadRCCFolder);

                        file = clientGuiControl.GetRunResultsArchive(item.Name, FileType.ZIP);
                        if (string.IsNullOrEmpty(file)) {
                            wi.Result = false;
                            if (clientGuiControl.IsErrorNoFiles()) {
                                wi.Error = "No RCC files found to download (for the specified run).";
                            } else {
                                wi.Error =
                                    "Failed to find RCC files to download (for the specified run).";
                            }
                            return;
                        }
                        if (!MoveToDisk(item.Name, file,
                                        path, ref ErrorStr)) {
                            wi.Result = false;
                            wi.Error = ErrorStr;
                            return;
                        }
                    } else if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Logs) {

                        path = string.Concat(wi.DrivePath, clientGuiControl.DownloadLogFolder);

                        logFiles = clientGuiControl.GetRunLogsArchive(item.Name, FileType.LOG);
                        if (logFiles != null && logFiles.Count > 0) {
                            logfiles.AddRange(logFiles);
                        }
                    } else if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Both) {

                        // Results
                        path = string.Concat(wi.DrivePath, clientGuiControl.DownloadRCCFolder);
                        // Unlike the Results branch, an empty archive is not checked here;
                        // MoveToDisk turns it into a RunFileMoveFailed error, unless DownloadToUSB
                        // is off, in which case it returns true.
                        file = clientGuiControl.GetRunResultsArchive(item.Name, FileType.ZIP);

                        if (!MoveToDisk(item.Name, file,
                                        path, ref ErrorStr)) {
                            wi.Result = false;
                            wi.Error = ErrorStr;
                            return;
                        }

                        // Logs
                        logFiles = clientGuiControl.GetRunLogsArchive(item.Name, FileType.LOG);

                        if (logFiles != null && logFiles.Count > 0) {
                            path = string.Concat(wi.DrivePath, clientGuiControl.DownloadLogFolder);

                            // Only the first log file of the run is moved. LogPackage, built from
                            // the run name and the instrument serial, serves only as the name in
                            // MoveToDisk's error text; dest still uses the source file's name.
                            file = logFiles.First();

                            string LogPackage = string.Format("{0}_{1}",
                                item.Name,
                                SystemConfiguration.QueryInstrumentSerialNumber(ref ErrorStr)
                            );

                            if (!MoveToDisk(LogPackage, file,
                                            path, ref ErrorStr)) {
                                wi.Result = false;
                                wi.Error = ErrorStr;
                                return;
                            }
                        }
                    }
                    // Waits 100 ms between runs.
                    Thread.Sleep(100);
                }

                // For Logs, every collected file is archived into the temp folder under
                // LogPackage_serial_timestamp. At this point, path still holds the log folder, set
                // before or inside the loop.
                if (wi.DownloadLoadType == DownloadDataWindow.DownloadLoadType.Logs) {
                    string LogPackage = string.Format("LogPackage_{0}_{1}",
                        SystemConfiguration.QueryInstrumentSerialNumber(ref ErrorStr),
                        DateTime.Now.ToString("yyyy-MM-dd_HHmmss")
                    );

                    file = clientGuiControl.ArchiveFiles(clientGuiControl.TempFolder, LogPackage,
                        logfiles, FileType.GeneralArchive);

                    if (!MoveToDisk(LogPackage, file,
                                    path, ref ErrorStr)) {
                        wi.Result = false;
                        wi.Error = ErrorStr;
                        return;
                    }

                    // Clean up the temporary location for the logs
                    foreach (string fn in logfiles) {
                        try {
                            File.Delete(fn);
                        } catch (Exception) { }
                    }
                }

                wi.Result = true;

            } catch (Exception ex) {
                // Any unexpected exception ends the download as failed, with the full exception
                // text as the error.
                wi.Result = false;
                wi.Error = ex.ToString();
            }
        }

        /// <summary>
        /// Deletes database objects matching each run name, waiting one second between runs.
        /// Cancelling stops before the next run, so earlier runs stay deleted.
        /// </summary>
        private void DoDeleteRuns(WorkerItem wi, BackgroundWorker bw)
        {
            try {

                foreach (RunItem item in wi.Data) {
                    if (bw.CancellationPending) {
                        wi.Result = false;
                        wi.Error = "User cancelled delete operation.";
                        return;
                    }
                    bw.ReportProgress(0, item.Name);
                    clientGuiControl.DBProvider.DeleteObjectByFilter(FilterType.RunName, item.Name);
                    Thread.Sleep(1000);
                }

                wi.Result = true;

            } catch (Exception ex) {
                wi.Result = false;
                wi.Error = ex.ToString();
            }
        }

        /// <summary>
        /// Wrapper for object, because we only need to pass
        /// one argument to the background worker object event.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            WorkerItem wi = (WorkerItem)e.Argument;
            BackgroundWorker bw = (BackgroundWorker)sender;

            if (wi.WorkerType == WorkerType.Download) {
                DoDownload(wi, bw);
            } else if (wi.WorkerType == WorkerType.DeleteRuns) {
                DoDeleteRuns(wi, bw);
            }
            // The item is returned even on failure, so worker_Completed can read Result and Error.
            e.Result = wi;
        }

        /// <summary>
        /// Process report progress percentage.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The user state carries the run name; the percentage is ignored.
            string st = (string)e.UserState;
            if (st == null) {
                return;
            }
            UpdateInstruction(st);
            return;
        }

        /// <summary>
        /// Once the work has finished, report the result
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success, the message is chosen by worker type. On failure, the error is logged
            // and shown under the QuickStart error title. In both cases, the owner is shown and
            // this window is hidden afterwards.
            WorkerItem item = (WorkerItem)e.Result;

            if (item != null) {
                if (item.Result) {
                    MessageID msgID =
                        item.WorkerType == WorkerType.Download ? MessageID.RunDownloaded : MessageID.RunsDeleted;

                    MainWindow.ShowMessage(this,
                        TitleTextBlock.Text,
                        StringResources.GetText(WorkflowType.Gen3Message, msgID.ToString())
                    );

                } else {
                    clientGuiControl.Log.LogMessage(MessageType.Error, item.Error);
                    string title = StringResources.GetText(WorkflowType.QuickStart,
                                                           ControlElementType.ErrorTitle);

                    MainWindow.ShowMessage(this, title, item.Error);
                }
            }
            AnimateWindow.ShowScreen(Owner);
            Dispose();
        }

        /// <summary>
        /// Update the UI for the instruction text
        /// </summary>
        private void UpdateInstruction(string run)
        {
            // The run name is substituted into the instruction text for the current workflow and
            // screen type.
            string instruction = "";
            string[] messageArgs = { run };

            WorkflowType workflowType = m_WorkerType == WorkerType.Download ?
                WorkflowType.Gen3Download : WorkflowType.Delete;

            TextType textType = TextType.Instruction;
            instruction = StringResources.GetWorkflowText(workflowType, m_ScreenType,
                textType, messageArgs);
            InstTextBlock.Text = instruction;
            return;
        }

        /// <summary>
        /// Respond to user input by enabling/disabling one or more buttons
        /// </summary>
        private void EnableButtons(bool enable)
        {
            CancelButton.IsEnabled = enable;
        }

        /// <summary>
        /// Respond to user input by showing/hiding one or more buttons
        /// </summary>
        private void VisibleButtons(bool visible)
        {
            Visibility vis = visible ? Visibility.Visible :
                Visibility.Hidden;

            CancelButton.Visibility = vis;
        }

        /// <summary>
        ///  Starts the background work for the selected runs.
        /// </summary>
        public void DownloadDataLogic()
        {
            WorkerItem wi = m_WorkerItem;
            // Result is reset to true before each start; the Do methods overwrite it with the
            // outcome.
            wi.Result = true;
            m_bwMain.RunWorkerAsync(wi);
        }

        #region Events
        /// <summary>
        /// Handles cancelling the background worker if the user
        /// decided to cancel the operation.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending; the worker loop notices it before the
            // next run.
            if (m_bwMain.IsBusy) {
                m_bwMain.CancelAsync();
            }
        }

        /// <summary>
        /// Start the work once this screen is shown.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The work starts on every show; hiding the window does nothing.
            bool visible = (bool)e.NewValue;
            if (visible) {
                DownloadDataLogic();
            }
        }
        #endregion

    }
}
