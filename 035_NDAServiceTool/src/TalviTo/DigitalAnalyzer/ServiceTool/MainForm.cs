/*
 * Main window of the service tool: it starts the scanner hardware, then runs one calibration or
 * diagnostic workflow at a time and shows its images, progress and status events. On load,
 * InitializeApp locks the menus, prepares the hardware environment and starts an asynchronous
 * startup through a static NanoScanController. When that startup reports completion,
 * OnScanStartupCompleted creates the NanoWorkflowController, and the menus unlock only if startup
 * had no error. Each workflow menu item goes through RunWorkflow, which collects options in a
 * dialog and starts the workflow asynchronously. Controller events then feed the image panels, the
 * progress bar and StatusViewHelper, until OnWorkflowCompleted clears the running flag and checks
 * the hardware again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.Gen3.CC;
using TalviTo.IO;
using TalviTo.Net;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public partial class MainForm : Form
    {
        //-------------------------------------------------------------------------

        // variables

        WorkflowOptionsForm m_WorkflowForm;
        /// <summary>
        /// Command window, created on first use and created again whenever the previous one has
        /// been disposed.
        /// </summary>
        CommandWindow m_CmdForm;
        /// <summary>
        /// Configuration window, created on demand; RunWorkflow closes and disposes it before a
        /// workflow starts.
        /// </summary>
        ConfigurationManagementForm m_ConfigForm;

        /// <summary>
        /// Image view placed in the upper split panel by InitializeAppLayout; it also hosts
        /// m_ImageResultsPanel as a child control.
        /// </summary>
        ImagePanel m_ImagePanel;
        ImageResultsPanel m_ImageResultsPanel;
        /// <summary>
        /// Writes events into the status list and the completed-workflow list; it is created after
        /// InitializeComponent because it needs both list views.
        /// </summary>
        StatusViewHelper m_StatusViewHelper;

        /// <summary>
        /// Last error text from LinkScanController or from opening the command window.
        /// </summary>
        string m_Error;
        bool m_Maximize;
        
        /// <summary>
        /// Helper for the Commands menu. It gets its scan controller at each click because
        /// m_ScanController does not exist until startup has run.
        /// </summary>
        CommandHelper m_CommandHelper;
        /// <summary>
        /// Stays null until OnScanStartupCompleted runs, and RunWorkflow refuses to start anything
        /// while it is null.
        /// </summary>
        NanoWorkflowController m_WorkflowController;
        /// <summary>
        /// Single workflow object reused for every run; RunWorkflow clears it and fills it again
        /// each time.
        /// </summary>
        NanoWorkflow m_Workflow;
        NanoStatusInfo m_StatusInfo;
        /// <summary>
        /// True from the moment RunWorkflow accepts a request until the workflow completes or fails
        /// to start; it blocks a second concurrent run.
        /// </summary>
        bool m_Running;
        /// <summary>
        /// Static so that the static CachedNanoScanner property can reach it; it is null until
        /// LinkScanController runs.
        /// </summary>
        static NanoScanController m_ScanController;
    
        //-------------------------------------------------------------------------

        // construction

        public MainForm()
        {
            // The workflow options form is created once and reused for both option entry and
            // result display.
            m_WorkflowForm = new WorkflowOptionsForm();
            m_CmdForm = null;
            m_ConfigForm = null;

            m_ImagePanel = new ImagePanel();
            // Fixed starting size for the image panel; UpdateZoomFactor changes it later when the
            // user clicks.
            m_ImagePanel.Size = new Size(1344, 1024);
            // A click on the image zooms it and scrolls the panel so the clicked point stays
            // centred.
            m_ImagePanel.MouseDown += new MouseEventHandler(this.splitContainerBase_Panel1_MouseDown);

            m_ImageResultsPanel = new ImageResultsPanel();

            InitializeComponent();
            
            // Has to follow InitializeComponent, because before that StatusListView and listView2
            // are still null.
            m_StatusViewHelper = new StatusViewHelper(StatusListView, listView2);

            m_WorkflowController = null;
            m_Workflow = new NanoWorkflow();
            // The version text combines a literal prefix with the file version of the running
            // assembly.
            m_Workflow.SoftwareVersion = "5s " + NanoAssembly.GetFileVersion(Assembly.GetExecutingAssembly());

            m_StatusInfo = new NanoStatusInfo();
            m_Running = false;

            m_Maximize = true;

            m_CommandHelper = new CommandHelper();
            m_CommandHelper.StatusHelper = m_StatusViewHelper;
            // When a command finishes, OnCommandCompleted re-enables the menus that the command
            // click disabled.
            m_CommandHelper.SetCompletedHandler(OnCommandCompleted);
            m_CommandHelper.SetProgessHandler(OnProgressUpdate);
        }

        #region Properties
        private string Description
        {
            // Read from the executing assembly's description attribute and used as the window
            // title and as the caption of message boxes.
            get { return NanoAssembly.GetDescription(Assembly.GetExecutingAssembly()); }
        }
        #endregion

        /// <summary>
        /// Gives other classes access to the scanner without holding a reference to the form; it
        /// returns null until LinkScanController has created the controller.
        /// </summary>
        internal static NanoScanner CachedNanoScanner
        {
            get 
            {
                if (m_ScanController != null)
                {
                    return m_ScanController.GetNanoScanner();
                }
                return null;
            }
        }

        // performs a search for a USB flash drive, for use in the Embedded File Search.
        public static string FindRemovableDrive()
        {
            // Returns the root name (for example "E:\") of the first removable drive that reports
            // ready, or null if there is none; drives that are not ready are skipped.
            string sRemovableDrive = null;

            DriveInfo[] arrDrives = DriveInfo.GetDrives();

            foreach (DriveInfo drv in arrDrives)
            {
                if (drv.DriveType == DriveType.Removable)
                {
                    if (drv.IsReady)
                    {
                        sRemovableDrive = drv.Name;
                        break;
                    }
                }
            }
            return sRemovableDrive;
        }

        /// <summary>
        /// Starts sProcess with sFile as its single argument. Any quotes in the path are removed
        /// and the whole path is wrapped in quotes, so C:\My Logs\r.txt becomes "C:\My Logs\r.txt"
        /// and spaces do not split it. Start failures are swallowed.
        /// </summary>
        public static void OpenFile(string sFile, string sProcess)
        {
            // A null or empty path does nothing, so no process is started.
            if (String.IsNullOrEmpty(sFile))
            {
                return;
            }

            Process p = new Process();
            try
            {
                p.StartInfo.FileName = sProcess;
                p.StartInfo.Arguments = "\"" + sFile.Replace("\"", "") + "\"";
                p.Start();
            }
            catch (Exception)
            {
            }
        }

        #region public methods
        #endregion

        #region private methods

        /// <summary>
        /// Startup sequence, run from the Load handler. The steps stop at the first failure and
        /// post it under "AppStartup". On such an early return the menus stay disabled, because
        /// only OnScanStartupCompleted enables them again.
        /// </summary>
        private void InitializeApp()
        {
            // Menus are locked first so that no workflow or command can be chosen before the
            // hardware has started.
            EnableFormControls(false);
            // Layout runs before the workflow options are read, so the image clip percentages it
            // sets are replaced below once the options have loaded.
            InitializeAppLayout();

            // initialize hardware
            NanoWorkflowAdmin admin = new NanoWorkflowAdmin();
            // The admin step fills m_Workflow, including log folders, general options and scanner
            // configuration; everything after this point reads from it.
            if (!admin.Initialize(m_Workflow))
            {
                m_StatusViewHelper.PostInfo("AppStartup", "Failure: " + admin.Error);
                return;
            }

            m_StatusViewHelper.EventLogPath = m_Workflow.LogFolderEvents;
            // Both line counts come from the application settings, not from the workflow options.
            m_StatusViewHelper.AutoArchiveLineCount = Properties.Settings.Default.AutoArchiveEventLineCount;
            m_StatusViewHelper.DisplayLineCount = Properties.Settings.Default.MaxEventLinesDisplayed;
            m_ImagePanel.ClipPctHigh = m_Workflow.GeneralOptions.ImageClipPctHigh;
            m_ImagePanel.ClipPctLow = m_Workflow.GeneralOptions.ImageClipPctLow;

            // A non-zero startup mode is posted as a warning only; startup still goes on.
            if (m_Workflow.ScannerConfig.State.StartupMode != 0)
            {
                NanoStatusInfo info = new NanoStatusInfo("Warning", "State.StartupMode: " + m_Workflow.ScannerConfig.State.StartupMode.ToString(), NanoStatusType.Warning);
                m_StatusViewHelper.PostInfo(info);
            }
            
            // The scan controller is linked only if the service check succeeds; if stopping the
            // service fails, startup ends here with no further message beyond the failure
            // StopService already posted.
            if (StopService())
            {
                if (!LinkScanController())
                {
                    m_StatusViewHelper.PostInfo("AppStartup", "Failure: " + m_Error);
                    return;
                }

                m_StatusViewHelper.PostInfo("Initialization", "Starting HW communication...");

                // When the asynchronous start cannot even begin, SetStartupError sends the error
                // through the same completion handler that a normal startup uses.
                if (!m_ScanController.StartupAsync())
                {
                    SetStartupError(m_ScanController.Error);
                }
            }
        }

        private void InitializeAppLayout()
        {
            // initialize UI for non-designer related controls
            this.Text = Description;
            if (m_Maximize)
            {
                WindowState = FormWindowState.Maximized;
            }

            FormBorderStyle = FormBorderStyle.Sizable;
            SizeGripStyle = SizeGripStyle.Show;
            statusStripMain.SizingGrip = true;       
            Location = new Point(50, 50);
            this.Width = 1024;
            this.Height = 768;

            m_ImageResultsPanel.Location = new Point( 10, 10 );
            m_ImagePanel.ClipPctHigh = 0.0005;
            m_ImagePanel.ClipPctLow = 0.0100;
            m_ImagePanel.Controls.Add(m_ImageResultsPanel);

            splitContainerBase.Panel1.Controls.Add(m_ImagePanel);
            splitContainerBase.Panel1.AutoScroll = true;

            StatusWindowViewMenuItem.Checked = true;
            splitContainerBase.Panel2Collapsed = false;

            statusStripMain.Renderer = new NanoToolStripRenderer();

            UpdateWorkflowItemAccess();

            ClearProgress();
        }

        /// <summary>
        /// Stops the "Gen3ServiceHost" Windows service if it is running and returns false only when
        /// that stop fails. On every path that returns true, including when the service was not
        /// running, the UI thread pauses for 3 seconds before returning.
        /// </summary>
        private bool StopService()   
        {
            using (NanoServiceMgr serviceMgr = new NanoServiceMgr())
            {
                if (serviceMgr.IsServiceRunning("Gen3ServiceHost"))
                {
                    m_StatusViewHelper.PostInfo("Initialization", string.Format("{0} is running. Attempting to stop service...", "Gen3ServiceHost")); 
                    if (!serviceMgr.ServiceStop("Gen3ServiceHost"))
                    {
                        NanoStatusInfo info = new NanoStatusInfo("Initialization", serviceMgr.Error, NanoStatusType.Failure);
                        m_StatusViewHelper.PostInfo(info); 
                        return false;
                    }
                }

                System.Threading.Thread.Sleep(3000);
                return true;
            }
        }

        /// <summary>
        /// Creates the static scan controller and subscribes to its events before Setup is called.
        /// Startup progress messages are subscribed only when LogStartupProgress is positive. The
        /// false passed to Setup leaves out the main controller, as the inline note says.
        /// </summary>
        private bool LinkScanController()
        {
            m_ScanController = new NanoScanController();

            m_ScanController.StartupCompleted += new AsyncCompletedEventHandler(OnScanStartupCompleted);
            m_ScanController.StatusInfoChanged += new StatusInfoChangedEventHandler(OnScanInfoChanged);
            if (m_Workflow.GeneralOptions.LogStartupProgress > 0)
            {
                m_ScanController.StartupProgressChanged += new ProgressChangedEventHandler(OnScanStartupProgress);
            }
            if (!m_ScanController.Setup(false)) // don't include MainController
            {
                // Setup failure text is copied to m_Error so that InitializeApp can post it.
                m_Error = m_ScanController.Error;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new workflow controller over the scan controller and routes its events.
        /// Processed images go to both image panels, messages and progress go to the status list
        /// and the status bar, and input requests open message boxes.
        /// </summary>
        private void LinkWorkflowController()
        {
            m_WorkflowController = new NanoWorkflowController(m_ScanController);

            m_WorkflowController.InputRequested += new InputRequestedEventHandler(OnWorkflowInputRequested);
            m_WorkflowController.WorkflowCompleted += new AsyncCompletedEventHandler(OnWorkflowCompleted);
            m_WorkflowController.WorkflowImageChanged += new ScanImageChangedEventHandler(OnScanImageChanged);
            m_WorkflowController.WorkflowImageProcessed += new ScanImageProcessedEventHandler(m_ImagePanel.OnScanImageProcessed);
            m_WorkflowController.WorkflowImageProcessed += new ScanImageProcessedEventHandler(m_ImageResultsPanel.OnScanImageProcessed);
            m_WorkflowController.WorkflowMessageChanged += new ProgressChangedEventHandler(OnWorkflowMessageChanged);
            m_WorkflowController.WorkflowProgressChanged += new ProgressChangedEventHandler(OnWorkflowProgressChanged);
        }

        /// <summary>
        /// Builds a completion event that carries the message as its error and is flagged as
        /// cancelled, so the startup failure shows in the status list and the workflow controller
        /// still gets linked.
        /// </summary>
        private void SetStartupError( string message )
        {
            OnScanStartupCompleted(this, new AsyncCompletedEventArgs(new Exception(message), true, null) );
        }

        /// <summary>
        /// Called only after a startup with no error; it turns on focus score reporting, which
        /// supplies the scored-image events handled in OnScanImageChanged.
        /// </summary>
        private void SetupScanController()
        {
            MainController mcc = m_ScanController.GetMainController();
            mcc.FocusController.ReportScores = true;
        }

        /// <summary>
        /// Reads the saved Update Positions options from the workflow file and enables that menu
        /// item only when its Config.Enable flag is set. It runs at layout time and again each time
        /// the configuration window reports a change.
        /// </summary>
        public void UpdateWorkflowItemAccess()
        {
			NanoWorkflowFile file = new NanoWorkflowFile();

			object updatePositionsOptions = new NanoUpdatePositionsOptions();
			// The options object is passed by ref as an object, so the cast below relies on Read
			// leaving a NanoUpdatePositionsOptions in it.
			file.Read(NanoWorkflowType.UpdateWorkflowPositions, ref updatePositionsOptions);

			UpdatePositionsWorkflowMenuItem.Enabled = ((NanoUpdatePositionsOptions)updatePositionsOptions).Config.Enable;
        }

        private void ClearProgress()
        {
            StatusProgressBar.Value = 0;
            TimeStatusLabel.Text = "";
        }

        /// <summary>
        /// Sets the Workflows and Commands menus together. The View menu is set enabled on every
        /// call, so the user can still change the layout while hardware is busy.
        /// </summary>
        private void EnableFormControls(bool bEnable)
        {
            WorkflowsToolStripMenuItem.Enabled = bEnable;
            CommandsToolStripMenuItem.Enabled = bEnable;
            ViewToolStripMenuItem.Enabled = true;

            if (bEnable)
            {
                // Enabling means nothing is running, so the Scanning menu (Pause) is turned off
                // again; RunWorkflow turns it on only for an accepted Scan from CDF.
                scanningToolStripMenuItem.Enabled = false; // scan controllers are not busy
            }

            // An open command window polls the stage position only while the main menus are
            // enabled, so it does not poll while a workflow or command is using the hardware.
            if ((m_CmdForm != null) && !m_CmdForm.IsDisposed)
            {
                m_CmdForm.PollStagePosition = bEnable;
            }
        }
        /// <summary>
        /// Treats the hardware as ready only if a system controller exists, is connected, and
        /// reports IRC_Success from SystemIsReady.
        /// </summary>
        private bool IsScannerReady()
        {
            ISystemController SC =
                m_ScanController.GetMainController().SystemController;

            if (SC != null && SC.IsConnected() &&
                SC.SystemIsReady() == IRESULT_CODE.IRC_Success)
            {
                return true;
            }
            return false;
        }

        private void OnShowInfoBox( string strMessage )
        {
            using (InfoForm info = new InfoForm(Description, strMessage))
            {
                info.ShowDialog(this);
            }
        }

        /// <summary>
        /// Percentages above the bar's Maximum are clamped, so 120 on a bar whose Maximum is the
        /// default 100 shows 100. An empty message clears the time label.
        /// </summary>
        private void OnUpdateProgress(int pctComplete, string message)
        {
            if (pctComplete > StatusProgressBar.Maximum)
            {
                pctComplete = StatusProgressBar.Maximum;
            }

            StatusProgressBar.Value = pctComplete;

            string time = "";
            if (!String.IsNullOrEmpty(message))
            {
                time = message;
            }
            TimeStatusLabel.ForeColor = Color.Black;
            TimeStatusLabel.Text = time;
        }

        /// <summary>
        /// Same clamping as the text overload. With a null status the label keeps its previous
        /// text; otherwise the remaining run time and message are shown, with "NA" for an empty
        /// field, for example "Time Remaining = NA, Message = Scanning".
        /// </summary>
        private void OnUpdateProgress( int pctComplete, NanoScanStatusInfo nssInfo )
        {
            if (pctComplete > StatusProgressBar.Maximum)
            {
                pctComplete = StatusProgressBar.Maximum;
            }

            StatusProgressBar.Value = pctComplete;

            if (nssInfo != null)
            {
                string time = nssInfo.TimeToDeviceCompletion;
                string total = nssInfo.TimeToRunCompletion;
                string msg = nssInfo.Message;
                int dev = nssInfo.ActiveDeviceIndex;

                if (String.IsNullOrEmpty(time))
                {
                    time = "NA";
                }

                if (String.IsNullOrEmpty(total))
                {
                    total = "NA";
                }

                if (String.IsNullOrEmpty(msg))
                {
                    msg = "NA";
                }

                string remaining = "Time Remaining = " + total + ", Message = " + msg;
                TimeStatusLabel.ForeColor = Color.Black;
                TimeStatusLabel.Text = remaining;
            }
        }

        /// <summary>
        /// Entry point for every workflow menu item. It checks that nothing else is running, that
        /// startup is done and that no results window is open. It then loads the saved options for
        /// the type, gets options from a dialog that depends on the type, and starts the workflow
        /// asynchronously. Every exit that does not start a workflow resets m_Running.
        /// </summary>
        private void RunWorkflow(NanoWorkflowType nWorkflow)
        {
            if (m_Running)
            {
                PostInfo("Error", "Cannot start workflow while another is still running");
                return;
            }

            if (m_WorkflowController == null)
            {
                PostInfo("Error", "Cannot start workflow until initialization complete");
                return;
            }

            if (m_WorkflowForm != null && m_WorkflowForm.Visible == true)
            {
                PostInfo("Error", "Please close the last workflow's results window before starting a new workflow.");
                return;
            }

            try
            {
                // Set before any dialog opens, so a second request made while a dialog is up is
                // refused. The finally block uses this flag to decide whether the menus stay
                // disabled.
                m_Running = true;
                
                // create new status line
                m_StatusViewHelper.Mark(nWorkflow);

                // workflow options
                m_Workflow.Clear();
                m_Workflow.Status.Name = nWorkflow.ToString();
                m_Workflow.WorkflowType = nWorkflow;
                // Loads the stored options for this workflow type into m_Workflow; if that fails,
                // the run stops before any dialog is shown.
                if (!m_WorkflowController.Read(m_Workflow, nWorkflow))
                {
                    m_Workflow.Status.Type = NanoStatusType.Failure;
                    m_Workflow.Status.Value = m_WorkflowController.Error;
                    PostInfo(m_Workflow.Status);
                    m_Running = false;
                    return;
                }

                bool bOptionsSet = false;

                // Scan from CDF uses its own setup dialog. It prepares the scan output folders
                // before the dialog opens and copies the chosen cartridges and the continuous-scan
                // flag into the scan options.
                if (nWorkflow == NanoWorkflowType.ScanFromCDF)
                {
                    SetupScanForm setupForm = new SetupScanForm();
                    setupForm.Paused = false;
                    setupForm.SetupIC(m_ScanController, m_StatusViewHelper);
                    setupForm.ClearScanState();

                    NanoScannerConfig scannerConfig = m_ScanController.GetMainController().Config;
                    string outputFolder = NanoWorkflowLogicBase.DetermineWorkflowFolder(m_Workflow, NanoWorkflowType.ScanFromCDF);
                    NanoWorkflowHelper.SetupScanFolders(outputFolder, scannerConfig.Folders);

                    DialogResult dlgResult = setupForm.ShowDialog(this);
                    if (dlgResult == DialogResult.OK)
                    {
                        m_Workflow.ScanOptions.Cartridges = setupForm.SetupControl.Cartridges;
                        m_Workflow.ScanOptions.ScanContinuously = setupForm.SetupControl.ScanContinuously;
                        bOptionsSet = true;
                        // The Scanning menu, and with it Pause, is enabled only for an accepted
                        // Scan from CDF.
                        scanningToolStripMenuItem.Enabled = true;
                    }
                    else
                    {
                        bOptionsSet = false;
                        m_Running = false;
                    }
                    setupForm.Dispose();
                }
                else if (nWorkflow == NanoWorkflowType.UpdateWorkflowPositions)
                {
                    UpdatePositionsForm updPosForm = new UpdatePositionsForm();

                    updPosForm.StartPosition = FormStartPosition.CenterParent;
                    
					NanoScannerConfig scannerConfig = NanoScannerConfigFile.NewInstance.ScannerConfig;
					updPosForm.SetCurrentPosition(scannerConfig.Stage.Slot1);

					m_Workflow.UpdateWorklowOptions.Stage = scannerConfig.Stage;

					DialogResult dlgResult = updPosForm.ShowDialog(this);
					if (dlgResult == DialogResult.OK)
					{
						m_Workflow.UpdateWorklowOptions.DesiredPosition = updPosForm.GetDesiredPosition();
						bOptionsSet = true;
					}
					else
					{
						bOptionsSet = false;
						m_Running = false;
					}
					updPosForm.Dispose();
				}
				else
				{
					// fit work flow form to main form 
					m_WorkflowForm.Size = RestoreBounds.Size;
					// All other workflows use the shared options form, placed and sized over the
					// main window: its normal-state bounds, with the current location when the
					// main window is in the Normal state.
					m_WorkflowForm.StartPosition = FormStartPosition.Manual;

					if (WindowState == FormWindowState.Normal)
					{
						m_WorkflowForm.Location = Location;
					}
					else
					{
						m_WorkflowForm.Location = RestoreBounds.Location;
					}

					m_WorkflowForm.WindowState = WindowState;
					m_WorkflowForm.Initialize(m_Workflow);
					DialogResult dlgResult = m_WorkflowForm.ShowDialog(this);
					// On OK, the values from the options form are mapped into m_Workflow; a failed
					// mapping ends the run with a failure status.
					if (dlgResult == DialogResult.OK)
					{
						// assign all settings to current workflow
						if (!m_Workflow.MapHiveToOptions())
						{
							m_Workflow.Status.Type = NanoStatusType.Failure;
							m_Workflow.Status.Value = String.Format("Failed to import {0} settings: {1}", m_Workflow.WorkflowType, m_Workflow.Error);
							PostInfo(m_Workflow.Status);
							m_Running = false;
							return;
						}

						// An embedded log search that downloads to USB is refused with a warning
						// when FindRemovableDrive finds no ready removable drive.
						if (nWorkflow == NanoWorkflowType.Search && m_Workflow.SearchOptions.Config.DownloadToUSB && FindRemovableDrive() == null)
						{
							// disallow Embedded File Search if storage device is expected but is not connected
							m_Workflow.Status.Type = NanoStatusType.Warning;
							m_Workflow.Status.Value = string.Format("No USB flash drive detected, please insert your USB flash drive and try again");
							PostInfo(m_Workflow.Status);
							m_Running = false;
							return;
						}

						bOptionsSet = true;
					}
					else
					{
						m_Running = false;
					}
				}

                // Starting a workflow first closes and disposes any configuration window, so the
                // next Configuration click builds a new one.
                if (bOptionsSet)
                {
                    // hide config tools to prevent config changes
                    if (m_ConfigForm != null && !m_ConfigForm.IsDisposed)
                    {
                        if (m_ConfigForm.Visible == true)
                        {
                            m_ConfigForm.Close();
                            PostInfo("Admin", "Configuration Management Tool auto closed");
                        }

                        m_ConfigForm.Dispose();
                        m_ConfigForm = null;
                    }

                    // start workflow
                    if (!m_WorkflowController.WorkflowAsync(m_Workflow))
                    {
                        m_Workflow.Status.Type = NanoStatusType.Failure;
                        m_Workflow.Status.Value = m_WorkflowController.Error;
                        PostInfo(m_Workflow.Status);
                        m_Running = false;
                        return;
                    }
                    // start process
                    StatusListView.Focus();
                }
                else
                {
                    m_Running = false;
                }
            }
            catch (Exception e)
            {
                m_Workflow.Status.Type = NanoStatusType.Failure;
                m_Workflow.Status.Value = e.Message;
                PostInfo(m_Workflow.Status);
                m_Running = false;
                return;
            }
            finally
            {
                // Runs on every path, including the early returns: the menus stay disabled only if
                // the workflow really started and m_Running is still true.
                EnableFormControls(!m_Running);
            }
        }

        #endregion

        #region NanoWorkflowController Event Handlers

        /// <summary>
        /// Scored events go to the results panel. If such an event carries no image, it stops
        /// there; in every other case the image panel receives the event.
        /// </summary>
        private void OnScanImageChanged(object sender, ScanImageChangedEventArgs args)
        {
            // For Image Results purpose - Score data possibly available
            if (args is ScanImageScoredEventArgs)
            {
                // pass the score info along to the results panel.
                m_ImageResultsPanel.OnScanImageScored(sender, (args as ScanImageScoredEventArgs));

                // nothing to handle
                if (args.Image == null)
                {
                    return;
                }
            }

            m_ImagePanel.OnScanImageChanged(sender, args);
        }

        /// <summary>
        /// Completion handler for hardware startup, also reached through SetStartupError. On every
        /// path it posts a result line, links the workflow controller and enables the menus only
        /// when there was no error. An open access door, reported through UserState, becomes a
        /// warning that asks the user to close it; any other error is a failure with its message.
        /// </summary>
        private void OnScanStartupCompleted(object sender, AsyncCompletedEventArgs args)
        {
            NanoStatusInfo status = new NanoStatusInfo("Initialization"); 

            if (args.Error == null)
            {
                status.Type = NanoStatusType.Success;
                // Appended to the status value rather than assigned, so the text follows whatever
                // value the "Initialization" status starts with.
                status.Value += "Complete";
                SetupScanController();
            }
            else
            {
                bool needAccessDoorClosed = false;

                if (args.UserState != null && args.UserState is NanoScanReasonType)
                {
                    NanoScanReasonType scanReason = (NanoScanReasonType)args.UserState;

                    if (scanReason == NanoScanReasonType.SystemAccessDoorOpen)
                    {
                        needAccessDoorClosed = true;
                    }
                }

                if (needAccessDoorClosed)
                {
                    status.Type = NanoStatusType.Warning;
                    status.Value += "Failed: Please close the access door and try again.";
                }
                else
                {
                    status.Type = NanoStatusType.Failure;
                    status.Value += "Failed: " + args.Error.Message;
                }
            }

            PostInfo(status);

            // The workflow controller is linked even after a failed startup, so RunWorkflow's null
            // check passes, but the menus stay disabled by the next line.
            LinkWorkflowController();
            EnableFormControls(args.Error == null);
        }

        private void OnScanStartupProgress(object sender, ProgressChangedEventArgs args)
        {
            if (args != null)
            {
                // Only progress that carries NanoStartupStatusInfo is posted; any other UserState
                // is ignored.
                NanoStartupStatusInfo info = args.UserState as NanoStartupStatusInfo;
                if (info != null)
                {
                    NanoStatusInfo status = new NanoStatusInfo("StartupProgress", info.Message); 
                    PostInfo(status);
                }
            }
        }

        private void OnScanInfoChanged(object sender, StatusInfoChangedEventArgs args)
        {
            if (args.Info != null)
            {
                PostInfo(args.Info);
            }
        }

        /// <summary>
        /// Shows the workflow's question in a message box and passes the answer back. Cancel
        /// cancels the workflow and any other answer resumes it. For button sets other than
        /// YesNoCancel, YesNo, OK and OKCancel no box is shown and the answer stays OK.
        /// </summary>
        private void OnWorkflowInputRequested(object sender, InputRequestedEventArgs request)
        {
            string title = "InputRequest";
            string msg = request.Message;
            DialogResult result = DialogResult.OK;

            if (!String.IsNullOrEmpty(request.Details))
            {
                // Details, when present, go on a new line under the main message.
                msg += Environment.NewLine + request.Details;
            }

            if (request.Buttons == MessageBoxButtons.YesNoCancel)
            {
                result = MessageBox.Show(msg, title, request.Buttons, MessageBoxIcon.Question);
            }
            else if (request.Buttons == MessageBoxButtons.YesNo)
            {
                result = MessageBox.Show(msg, title, request.Buttons, MessageBoxIcon.Question);
            }
            else if (request.Buttons == MessageBoxButtons.OK || request.Buttons == MessageBoxButtons.OKCancel)
            {
                result = MessageBox.Show(msg, title, request.Buttons, MessageBoxIcon.Asterisk);
            }

            NanoInputResponse response;
            if (result == DialogResult.Yes)
            {
                response = NanoInputResponse.Yes;
            }
            else if (result == DialogResult.No)
            {
                response = NanoInputResponse.No;
            }
            else if (result == DialogResult.Cancel)
            {
                response = NanoInputResponse.Cancel;
            }
            else if (result == DialogResult.OK)
            {
                response = NanoInputResponse.OK;
            }
            else
            {
                // Any dialog result not mapped above is treated as Cancel, which ends the
                // workflow.
                response = NanoInputResponse.Cancel;
            }

            if (response == NanoInputResponse.Cancel)
            {
                m_WorkflowController.WorkflowAsyncCancel();
            }
            else
            {
                m_WorkflowController.WorkflowAsyncResume(response);
            }
        }

        /// <summary>
        /// Status messages go to the status list; any other payload resets the progress bar to 0
        /// and shows an error text in the time label.
        /// </summary>
        internal void OnWorkflowMessageChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is NanoStatusInfo)
            {
                NanoStatusInfo status = e.UserState as NanoStatusInfo;
                PostInfo(status);
            }
            else
            {
                OnUpdateProgress( 00, "Invalid WorkflowMessageChanged EventArgs" );
            }
        }

        /// <summary>
        /// Only ScanProgressChangedEventArgs update the bar. A CancelledWorkflow event during Scan
        /// from CDF opens the pause dialog, and an ActionRequired event posts the action as a
        /// warning.
        /// </summary>
        private void OnWorkflowProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e is ScanProgressChangedEventArgs)
            {
                ScanProgressChangedEventArgs progress = e as ScanProgressChangedEventArgs;
                if (progress != null)
                {
                    OnUpdateProgress(e.ProgressPercentage, progress.ScanStatusInfo);
                    
                    NanoScanStatusInfo scanInfo = progress.ScanStatusInfo;
                    if (scanInfo != null)
                    {
                        if (m_Workflow.WorkflowType == NanoWorkflowType.ScanFromCDF)
                        {
                            if (scanInfo.EventType == NanoScanStatusType.CancelledWorkflow)
                            {
                                OnScanPaused();
                            }
                        }

                        if (scanInfo.EventType == NanoScanStatusType.ActionRequired)
                        {
                            OnScanAction(scanInfo.ActionInfo);
                        }
                    }
                }
            }
            else
            {
                OnUpdateProgress(0, "Invalid WorkflowProgressChanged EventArgs");
            }
        }

        /// <summary>
        /// Pause dialog for Scan from CDF. It opens with the current cartridges and continuous
        /// flag. Cancel stops the workflow; any other result saves the edited options into the
        /// workflow and resumes scanning on the scan controller.
        /// </summary>
        private void OnScanPaused()
        {
            SetupScanForm setupForm = new SetupScanForm();
            setupForm.Paused = true;
            setupForm.SetupIC(m_ScanController, m_StatusViewHelper);
            setupForm.Apply(m_Workflow.ScanOptions.Cartridges);
            setupForm.SetupControl.ScanContinuously = m_Workflow.ScanOptions.ScanContinuously;
            DialogResult dlgResult = setupForm.ShowDialog(this);
            if (dlgResult == DialogResult.Cancel)
            {
                // stop scanning
                m_WorkflowController.WorkflowAsyncCancel();
            }
            else
            {
                m_Workflow.ScanOptions.Cartridges = setupForm.SetupControl.Cartridges;
                m_Workflow.ScanOptions.ScanContinuously = setupForm.SetupControl.ScanContinuously;

                // resume scanning
                m_ScanController.ScanAsyncResume();
            }

            setupForm.Dispose();
        }

        /// <summary>
        /// Turns the required action into a message through NanoStatusHelper and posts it as a
        /// "ScanAction" warning; a null action posts nothing.
        /// </summary>
        private void OnScanAction(NanoScanActionInfo actionInfo)
        {
            if (actionInfo != null)
            {
                String startMessage = NanoStatusHelper.GetActionMessage(actionInfo);

                // update status list view
                NanoStatusInfo status = new NanoStatusInfo("ScanAction", startMessage, NanoStatusType.Warning);
                m_StatusViewHelper.PostInfo(status);
            }
        }

        /// <summary>
        /// Completion handler for every workflow. It clears m_Running first, so a new run can start
        /// even if reporting below throws. It then posts and saves the result, shows results for
        /// most successful workflows, and in the finally block decides whether the hardware may be
        /// used again.
        /// </summary>
        internal void OnWorkflowCompleted(object sender, AsyncCompletedEventArgs e)
        {
            m_Running = false;

            NanoStatusInfo status = new NanoStatusInfo("Workflow");

            try
            {
                // The completed workflow comes back in UserState; when it is null the handler
                // returns early, but the finally block below still runs.
                NanoWorkflow workflow = (NanoWorkflow)e.UserState;

                if (workflow == null)
                {
                    return;
                }

                status.Name = workflow.WorkflowType.ToString();
                status.Type = workflow.Status.Type;
                status.Value = String.Format("Workflow {0} result: {1}", workflow.WorkflowType, workflow.Status.Type);
                PostInfo(status);

                WorkflowViewStatus wfViewStatus = StatusViewHelper.GetWorkflowViewStatus(workflow.Status.Type, e.Cancelled);
                // The view status is derived from the workflow result and the cancelled flag and
                // used when saving the workflow's event log.
                m_StatusViewHelper.SaveWorkflowStatusLog(workflow.LogFolderEvents, wfViewStatus);

                if (workflow.WorkflowType == NanoWorkflowType.ScanFromCDF)
                {
						if (!Program.IsExiting ) // exiting the application while scanning causes the PC to bluescreen
						{
							string message = "Scan complete";
							MessageBox.Show(this, message, message, MessageBoxButtons.OK);
							ClearProgress();
						}
                }
                else
                {
                    // Every workflow except Scan from CDF clears the progress display at once;
                    // Scan from CDF clears it only after its "Scan complete" box.
                    ClearProgress();

                    if (workflow.Status.Type == NanoStatusType.Success)
                    {
                        if (workflow.WorkflowType == NanoWorkflowType.Search)
                        {
                            // A successful embedded log search opens its results file in WordPad
                            // instead of showing the results window.
                            OpenFile(workflow.SearchOptions.ResultsFilePath, "wordpad.exe");
                        }
                        else if (workflow.WorkflowType != NanoWorkflowType.AutoCalibration && workflow.WorkflowType != NanoWorkflowType.PowerCycle && workflow.WorkflowType != NanoWorkflowType.UpdateWorkflowPositions)
                        {
                            // Button states for the results view; a failure to fill the results is
                            // posted, but the window is still shown.
                            m_WorkflowForm.EnableButtons(true, false, true); // enable exit button
                            try
                            {
                                if (!m_WorkflowForm.UpdateResults())
                                {
                                    status.Type = NanoStatusType.Failure;
                                    status.Value = String.Format("UpdateResults: {0}", m_WorkflowForm.Error);
                                    PostInfo(status);

                                }
                            }
                            catch (Exception ex)
                            {
                                status.Type = NanoStatusType.Failure;
                                status.Value = String.Format("UpdateResults: {0}", ex.Message);
                                PostInfo(status);
                            }
							if (workflow.WorkflowType == NanoWorkflowType.LaneCenters)
							{
								m_WorkflowForm.PopulateListView();
							}

                            // modify MainForm size / location to match workflow form
                            m_WorkflowForm.Width = this.Width;
                            // The results window takes the main window's current size and opens
                            // modally, so this handler does not return until the user closes it.
                            m_WorkflowForm.Height = this.Height;
                            // show form
                            m_WorkflowForm.ShowDialog(this);
                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                status.Type = NanoStatusType.Failure;
                status.Value = String.Format("Error: {0}", ex.Message);
                PostInfo(status);
            }
            finally
            {
                // Without an error the hardware is assumed usable. After an error the system
                // controller is asked directly, and the menus are re-enabled only if it reports
                // ready.
                bool bStatusOK = true;

                if (e.Error != null)
                {
                    status.Type = NanoStatusType.Busy;
                    status.Value = "Checking if HW is ready for use...";
                    PostInfo(status);

                    bStatusOK = IsScannerReady();
                }

                if (bStatusOK)
                {
                    // The shared status object keeps the last Type set above, so this line carries
                    // the workflow's result type, or Busy after an error.
                    status.Value = "HW seems OK for use.";
                    PostInfo(status);

                    // enable form controls
                    EnableFormControls(true);
                }
                else
                {
                    status.Type = NanoStatusType.Failure;
                    status.Value = "HW is not in a ready state";
                    PostInfo(status);
                }
            }
        }

        #endregion

        #region UI Event Handlers
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shutdown handler. It disables the window and lets the UI repaint so the exit message
        /// appears. If the controllers exist and are busy, it asks before exiting, unless
        /// Program.IsExiting is set, and cancels a running workflow. Finally it disconnects the
        /// system controller.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Enabled = false;
            PostInfo("Application", "Exiting application, please wait...");
            Application.DoEvents();

            // triggered before Dispose

            if ((m_ScanController == null) || (m_WorkflowController == null))
            {
                // If startup never linked both controllers, there is nothing to cancel or
                // disconnect.
                return;
            }

            if (m_ScanController.IsBusy || m_WorkflowController.IsBusy)
            {

                // assume 5 seconds to cancel, but longer (45 seconds) for scan-from-CDF
                int nCancelTimeout = 5;
                // Stays empty unless a workflow was cancelled below, and only then is the wait
                // loop entered.
                string label = string.Empty;
                if (!Program.IsExiting)
                {
                    DialogResult dlgResult = MessageBox.Show("Exit?  Background operation still active.", Description,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (dlgResult == DialogResult.No)
                    {
                        // Cancelling the close keeps the application running and re-enables the
                        // window.
                        e.Cancel = true;
                        this.Enabled = true;
                        PostInfo("Application", "Exit cancelled by user");
                        return;
                    }
                }



                // Only a busy workflow controller is cancelled here; a busy scan controller on its
                // own is not waited for.
                if (m_WorkflowController.IsBusy)
                {
                    // bump up cancel timeout for Scan-from-CDF
                    if (m_Workflow.WorkflowType == NanoWorkflowType.ScanFromCDF)
                    {
                        nCancelTimeout = 45;
                    }
                    label = m_Workflow.WorkflowType.ToString();
                    m_WorkflowController.WorkflowAsyncCancel();
                }

				if (!string.IsNullOrEmpty(label))
				{
					// Polls every 50 ms, pumping messages so the countdown shows, until both
					// controllers are idle or the timeout runs out. With 5 seconds that is at most
					// 100 polls, with countdown lines at 5, 4, 3, 2 and 1 seconds.
					int interval = 50;
					int remaining = nCancelTimeout * 1000;
					while (remaining > 0)
					{
						if (remaining % 1000 == 0)
						{
							PostInfo("Application", string.Format("Cancelling {0}... ({1} sec)", label, (remaining / 1000)));
						}
						System.Threading.Thread.Sleep(interval);
						Application.DoEvents();
						if (!m_WorkflowController.IsBusy && !m_ScanController.IsBusy)
						{
							break;
						}
						remaining -= interval;
					}
				}
            }

            // Runs whether or not anything had to be cancelled, once both controllers exist.
            ISystemController SC = m_ScanController.GetSystemController();
            if (SC != null)
            {
                SC.Disconnect();
            }
        }

        /// <summary>
        /// The form sees keys first because KeyPreview is set in the designer. While a workflow is
        /// busy, Escape asks for confirmation and cancels, and Pause pauses only a Scan from CDF.
        /// </summary>
        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_WorkflowController != null && m_WorkflowController.IsBusy)
            {
                if (e.KeyCode == Keys.Escape)
                {
                	DialogResult result = MessageBox.Show(string.Format("Abort {0} workflow?", m_Workflow.WorkflowType), Description, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        m_WorkflowController.WorkflowAsyncCancel();
                    }
                }
                else if (e.KeyCode == Keys.Pause && m_Workflow.WorkflowType == NanoWorkflowType.ScanFromCDF)
                {
                    OnPauseScan();
                }
            }
        }

        /// <summary>
        /// All hardware startup work begins here, when the form loads.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // triggered before Shown
            InitializeApp();
        }

        /// <summary>
        /// Zoom on click that keeps the clicked point in view. The click is first turned into a
        /// fraction of the image size; after the zoom the same fraction of the new size, minus half
        /// the panel, becomes the scroll target. A click at (672, 512) on a 1344 by 1024 image is
        /// (0.5, 0.5); if the zoom doubles the image, the target X is 1344 minus half the panel
        /// width.
        /// </summary>
        private void splitContainerBase_Panel1_MouseDown(object sender, MouseEventArgs e)
        {
            // This read of the scroll position is not used in the calculation below.
            Point active = this.splitContainerBase.Panel1.AutoScrollPosition;

            // normalize click position to image
            float xNorm = (float)(e.X) / (float)m_ImagePanel.Width;
            float yNorm = (float)(e.Y) / (float)m_ImagePanel.Height;

            // update zoom factor ( changes image size)
            m_ImagePanel.UpdateZoomFactor(e);
            int desiredX = (int)((float)m_ImagePanel.Width * xNorm) - this.splitContainerBase.Panel1.Width / 2;
            int desiredY = (int)((float)m_ImagePanel.Height * yNorm) - this.splitContainerBase.Panel1.Height / 2;

            this.splitContainerBase.Panel1.AutoScrollPosition = new System.Drawing.Point(desiredX, desiredY);
        }

        /// <summary>
        /// A configuration change may flip the Update Positions enable flag, so the menu item is
        /// rechecked.
        /// </summary>
        private void ConfigForm_NanoConfigChanged(object sender, EventArgs e)
        {
            UpdateWorkflowItemAccess();
        }

        /// <summary>
        /// Opens the single configuration window modelessly over the main window, using the same
        /// placement rules RunWorkflow applies to the options form. A new window is built, and its
        /// change event hooked, only when none exists or the previous one was disposed.
        /// </summary>
        private void ConfigurationToolsMenuItem_Click(object sender, EventArgs e)
        {
            // check for singleton
            if (m_ConfigForm == null || m_ConfigForm.IsDisposed)
            {
                m_ConfigForm = new ConfigurationManagementForm(m_Workflow);
                m_ConfigForm.NanoConfigChanged += new EventHandler(ConfigForm_NanoConfigChanged);
            }

            // fit form to main form 
            m_ConfigForm.Size = RestoreBounds.Size;
            m_ConfigForm.StartPosition = FormStartPosition.Manual;
            if (WindowState == FormWindowState.Normal)
            {
                m_ConfigForm.Location = this.Location;
            }
            else
            {
                m_ConfigForm.Location = RestoreBounds.Location;
            }
            m_ConfigForm.WindowState = WindowState;
            m_ConfigForm.Show();
            m_ConfigForm.BringToFront();
        }

        private void SearchEmbeddedLogsToolsMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.Search);
        }

        /// <summary>
        /// Opens the single command window. A new one gets its own CommandHelper, separate from
        /// m_CommandHelper, and sends snap scores to the results panel. Initialize runs on every
        /// click, also for an existing window, and a failure posts the error and leaves the window
        /// hidden.
        /// </summary>
        private void CmdWindowToolsMenuItem_Click(object sender, EventArgs e)
        {
            // check for singleton
            if (m_CmdForm == null || m_CmdForm.IsDisposed)
            {
                CommandHelper cmdHelper = new CommandHelper();
                cmdHelper.ScanController = m_ScanController;
                cmdHelper.StatusHelper = m_StatusViewHelper;
                cmdHelper.SnapImageScored += new ScanImageScoredEventHandler(m_ImageResultsPanel.OnScanImageScored);
                m_CmdForm = new CommandWindow(cmdHelper, Description + " - Commander");
            }
            else
            {
                m_CmdForm.BringToFront();
            }

            if (!m_CmdForm.Initialize())
            {
                m_Error = "Failed to start Command Window: " + m_CmdForm.Error;
                m_StatusViewHelper.PostInfo("Command", m_Error);
                return;
            }

            m_CmdForm.Show();
        }

		/// <summary>
		/// After a Yes, copies "&lt;System folder&gt;\APF\n6_vDV1_default.apf" over "&lt;System
		/// folder&gt;\APF\n6_vDV1.apf", with the System folder taken from a fresh scanner
		/// configuration. A missing configuration or a failed copy is posted as a failure.
		/// </summary>
		private void RestoreDefaultApfToolsMenuItem_Click( object sender, EventArgs e )
		{
			string msg = string.Format("Would you like to overwrite the existing n6_vDV1.apf file with the system default?");

			DialogResult dlgResult = MessageBox.Show( msg, Description, MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			if (dlgResult == DialogResult.No)
			{
				return;
			}

			NanoStatusInfo status = new NanoStatusInfo("Restore Default APF");

			NanoScannerConfigFile configFile = NanoScannerConfigFile.NewInstance;
			NanoScannerConfig config = configFile.ScannerConfig;
			if (config == null)
			{
				status.Type = NanoStatusType.Failure;
				status.Value = String.Format("Failed to read system default folder locations: {0}", configFile.Error);
				PostInfo( status );
				return;
			}

			string defaultSrcPath = string.Format("{0}\\APF\\n6_vDV1_default.apf", config.Folders.System);
			string defaultDstPath = string.Format("{0}\\APF\\n6_vDV1.apf", config.Folders.System);

			try
			{
				status.Value = String.Format("Overwriting {0} with {1}", defaultDstPath, defaultSrcPath);
				PostInfo( status );

				// The true argument allows the existing file to be overwritten; without it an
				// existing target would make the copy throw.
				File.Copy(defaultSrcPath, defaultDstPath, true);
			}
			catch (Exception ex)
			{
				status.Type = NanoStatusType.Failure;
				status.Value = String.Format("Failed to restore system default APF file: {0}", ex.Message);
				PostInfo( status );
			}
		}

        private void AutoCalibrationWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.AutoCalibration);
        }

		private void APFAdjusterWorkflowMenuItem_Click( object sender, EventArgs e )
		{
			RunWorkflow( NanoWorkflowType.AutoCalAdj );
		}

        private void BarcodeReadWorkflowMenuItem_Click(object sender, EventArgs e)
        {
			RunWorkflow(NanoWorkflowType.BarcodeRead);
        }

        private void readBottleBarcodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.BarcodeReadBottle);
        }

        private void FilterSettlingWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.FilterSettling);
        }

        private void FlatnessWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.MeasureFlatness);
        }

        private void FlatnessScanWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.FlatnessScan);
        }

        private void LaneCentersWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.LaneCenters);
        }

        private void MeasureBackgroundWorkflowMenuItem_Click(object sender, EventArgs e)
        {
			RunWorkflow(NanoWorkflowType.MeasureBackground);
        }

        private void MeasureDarkNoiseToolStripMenuItem_Click(object sender, EventArgs e)
        {
			RunWorkflow(NanoWorkflowType.MeasureDarkNoise);
        }

        private void MeasureOffsetsWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.MeasureOffsets);
        }

        private void measurePowerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.MeasurePower);
        }

        private void PowerCycleWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.PowerCycle);
        }

       private void profileLEDTempToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ProfileLedTemp);
        }

        private void ScanFromCDFWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ScanFromCDF);
        }

        private void uniformityTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.UniformityTest);
        }

        private void UpdatePositionsWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.UpdateWorkflowPositions);
        }

        private void ZScanWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ZScan);
        }

        private void zScanMultiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ZScanMulti);
        }

        private void zScanSteelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ZScanSteel);
        }

        private void zScanQuartzToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ZScanQuartz);
        }

        private void ZStabilityWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            RunWorkflow(NanoWorkflowType.ZStability);
        }

        /// <summary>
        /// Like the drawer and load-position commands below: it disables the menus, gives the
        /// helper the current scan controller and starts the command asynchronously;
        /// OnCommandCompleted enables the menus again.
        /// </summary>
        private void toggleLogoLEDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableFormControls(false);
            m_CommandHelper.ScanController = m_ScanController;
            m_CommandHelper.ToggleLogoAsync();
        }

        private void operateDrawerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableFormControls(false);
            m_CommandHelper.ScanController = m_ScanController;
            m_CommandHelper.OperateDrawerAsync();
        }

        private void MoveToLoadPositionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableFormControls(false);
            m_CommandHelper.ScanController = m_ScanController;
            m_CommandHelper.MoveToLoadAsync();
        }

        private void OpenDrawerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableFormControls(false);
            m_CommandHelper.ScanController = m_ScanController;
            m_CommandHelper.OpenDrawerAsync();
        }

        private void CloseDrawerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableFormControls(false);
            m_CommandHelper.ScanController = m_ScanController;
            m_CommandHelper.CloseDrawerAsync();
        }

        /// <summary>
        /// Shared completion callback for every command started through m_CommandHelper.
        /// </summary>
        private void OnCommandCompleted(object obj, RunWorkerCompletedEventArgs args)
        {
            EnableFormControls(true);
        }

        /// <summary>
        /// Only an OperateDrawer job asks for input: the user is told to insert a card, and after
        /// OK the helper resumes the paused command.
        /// </summary>
        private void OnProgressUpdate(object obj, ProgressChangedEventArgs args)
        {
            if (args != null)
            {
                NanoCommandJob job = (NanoCommandJob)args.UserState;
                if (job != null)
                {
                    if (job.Task == NanoCommandTask.OperateDrawer)
                    {
                        string msg = string.Format("Please insert card and click 'OK' to resume operation.");

                        DialogResult dlgResult = MessageBox.Show(msg, Description, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        if (dlgResult == DialogResult.OK)
                        {
                            m_CommandHelper.ResumeAsync();
                        }
                    }
                }
            }
        }

        #endregion

        #region Views Menu Item Event Handlers

        /// <summary>
        /// CheckOnClick has already flipped Checked when this runs, so the status panel collapses
        /// when the item becomes unchecked.
        /// </summary>
        private void StatusWindowViewMenuItem_Click(object sender, EventArgs e)
        {
            splitContainerBase.Panel2Collapsed = !StatusWindowViewMenuItem.Checked;
        }

        private void imageInfoWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_ImageResultsPanel.Visible = imageInfoWindowToolStripMenuItem.Checked;
        }

        private void showImagesMenuItem_Click(object sender, EventArgs e)
        {
            m_ImagePanel.ShowImages = this.showImagesMenuItem.Checked;
        }

        private void clearStatusWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_StatusViewHelper.ClearItems();
        }

        #endregion

        #region Scanner Menu Item Event Handlers

        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnPauseScan();
        }

        /// <summary>
        /// Pause is only sent while a Scan from CDF workflow is busy; a refusal from the scan
        /// controller is posted with its error.
        /// </summary>
        private void OnPauseScan()
        {
            if (m_WorkflowController.IsBusy && m_Workflow.WorkflowType == NanoWorkflowType.ScanFromCDF)
            {
                if (!m_ScanController.ScanAsyncPause())
                {
                    m_StatusViewHelper.PostInfo("Scan", "Failed to pause: " + m_ScanController.Error);
                }
            }
        }

       #endregion

        #region Help Menu Item Event Handlers

        private void AboutHelpMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox about = new AboutBox(Description);
            about.ShowDialog();
        }

        #endregion

        #region StatusView Event Handlers

        private void ClearMenuItemStatusListView_Click(object sender, EventArgs e)
        {
            m_StatusViewHelper.ClearItems();
        }

        /// <summary>
        /// Saves the recent status lines into the current workflow's events log folder.
        /// </summary>
        private void SaveMenuItemStatusListView_Click(object sender, EventArgs e)
        {
            m_StatusViewHelper.SaveRecentStatusLog(m_Workflow.LogFolderEvents);
        }

        #endregion

        #region Post Event Log Event Handlers

        private void freezeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FreezeRecentStatus();
        }

        private void listView2_DoubleClick(object sender, EventArgs e)
        {
            LoadEventLog();
        }

        #endregion

        #region Post Utility Functions

        /// <summary>
        /// Copies the recent status lines into the Previous Events list, switches to that tab
        /// (index 2) and scrolls to the newest line when there is one.
        /// </summary>
        private void FreezeRecentStatus()
        {
            m_StatusViewHelper.CopyRecentTo(listView1);

            tabControl1.SelectTab(2);
            int count = listView1.Items.Count;
            if (count > 0)
            {
                ListViewItem lvi = listView1.Items[count - 1];
                lvi.Focused = true;
                lvi.EnsureVisible();
            }
        }

        /// <summary>
        /// Unlike the string overload, this one does not check whether the helper exists.
        /// </summary>
        private void PostInfo(NanoStatusInfo info)
        {
            m_StatusViewHelper.PostInfo(info);
        }

        /// <summary>
        /// Posts nothing while m_StatusViewHelper is still null.
        /// </summary>
        private void PostInfo(string name, string value)
        {
            if (m_StatusViewHelper != null)
            {
                m_StatusViewHelper.PostInfo(name, value);
            }
        }

        /// <summary>
        /// Loads the log file behind the single selected completed-workflow row into the Previous
        /// Events tab. The tab control is disabled while loading. Nothing loads unless exactly one
        /// row is selected and its file exists.
        /// </summary>
        private void LoadEventLog()
        {
            tabControl1.Enabled = false;
            ListView.SelectedIndexCollection indexes = listView2.SelectedIndices;
            if (indexes.Count == 1)
            {
                ListViewItem lvi = listView2.Items[indexes[0]];
                if (lvi != null)
                {
                    // The third subitem's Tag holds the FileInfo of that workflow's event log.
                    FileInfo logFile = (FileInfo)lvi.SubItems[2].Tag;
                    if (logFile.Exists)
                    {
                        // The list is cleared here because the path overload only appends.
                        listView1.Items.Clear();
                        LoadEventLog(logFile.FullName);
                        tabControl1.SelectTab(2);
                    }
                }
            }
            tabControl1.Enabled = true;
        }

        /// <summary>
        /// Reads an event log into the Previous Events list. The first line is a header and is
        /// skipped; each later line is parsed by StatusViewHelper.ToLVI, and lines it returns null
        /// for are dropped. A read error is posted under "Load", and the reader is closed on every
        /// path.
        /// </summary>
        private void LoadEventLog(string logFilePath)
        {
            StreamReader reader = null;
            try
            {
                // logFile starts with a header line
                reader = new StreamReader(logFilePath);
                string line = reader.ReadLine();

                while ((line = reader.ReadLine()) != null)
                {
                    ListViewItem lvi = StatusViewHelper.ToLVI(line);
                    if (lvi != null)
                    {
                        listView1.Items.Add(lvi);
                    }
                }
            }
            catch (Exception ex)
            {
                m_StatusViewHelper.PostInfo("Load", ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        #endregion
    }
}
