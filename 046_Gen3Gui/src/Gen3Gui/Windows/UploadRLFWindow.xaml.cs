/*
 * Uploads a list of RLF code set files into the database on a BackgroundWorker while showing which
 * item is being processed. Setup must be called first: it loads the text and builds the data model
 * holding the item list and the destination folder on the USB drive. Each time the window becomes
 * visible, that model is passed to the worker. The worker skips any item whose name already exists
 * as a code set. Otherwise it reads the file to check it, then adds it through the database
 * provider. Any failure, cancel or exception stops the loop and records a localized error in the
 * model. The completion handler shows that error if there is one, returns to the owner and hides
 * this window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.IO;
using CodeSet = TalviTo.Gen3.Database.CodeSet;

namespace Gen3Gui.Windows
{
	public partial class UploadRLFWindow : TalviToWindow
	{		
		#region Private Variables
        /// <summary>
        /// Set by InitializeScreenText and reused by UpdateInstruction, so Setup must run before
        /// the worker reports progress.
        /// </summary>
        private ScreenType m_ScreenType;
		/// <summary>
		/// Replaced with a new model on every Setup call. It is handed to the worker as its
		/// argument and comes back as its result.
		/// </summary>
		private UploadRLFDataModel m_UploadRLFItem;
        /// <summary>
        /// Reports progress and supports cancellation. Its events are wired once in the
        /// constructor.
        /// </summary>
        private BackgroundWorker m_bwMain;
		#endregion

        #region Constructors
        public UploadRLFWindow()
		{
			InitializeComponent();
            InitializeWorker();
		}
		#endregion

        #region Public Methods
        /// <summary>
        /// Only hides the window with animation. It does not stop the worker.
        /// </summary>
        public void Dispose()
        {
            AnimateWindow.HideScreen(this);
        }

        public void Setup(List<UploadableItem> rlfs)
        {
            InitializeScreenText();
            InitializeScreenControls();
            m_UploadRLFItem = new UploadRLFDataModel();
            m_UploadRLFItem.Data = rlfs;
            // The USB drive path and the upload folder are joined by plain string concatenation,
            // so any separator must already be part of those values.
            m_UploadRLFItem.DrivePath = GuiClientControl.DriveUSB + clientGuiControl.UploadRLFFolder;
        }

		#endregion

        #region Private Methods
        /// <summary>
        /// If a lookup returns null or empty, the text from the XAML is left in place.
        /// </summary>
        private void InitializeScreenText()
        {
            WorkflowType wft = WorkflowType.Gen3Administration;
            m_ScreenType = ScreenType.UploadCodeSets;
            TextType tt = TextType.Screen;
            string text = GuiClientControl.StringResources.GetWorkflowText(wft, m_ScreenType, tt);

            if (!string.IsNullOrEmpty(text))
            {
                TitleTextBlock.Text = text;
            }

            ButtonType bt = ButtonType.Cancel;
            text = GuiClientControl.StringResources.GetWorkflowText(wft, m_ScreenType, bt);
            if (!string.IsNullOrEmpty(text))
            {
                CancelButton.Content = text;
            }
        }

        private void InitializeScreenControls()
        {
            VisibleButtons(true);
        }

        private void InitializeWorker()
        {
            m_bwMain = new BackgroundWorker();
            m_bwMain.WorkerReportsProgress = true;
            m_bwMain.WorkerSupportsCancellation = true;
            m_bwMain.DoWork += worker_DoWork;
            m_bwMain.ProgressChanged += worker_ProgressChanged;
            m_bwMain.RunWorkerCompleted += worker_Completed;
        }

        /// <summary>
        /// Runs on the worker thread and records its outcome in the model's Result and Error. The
        /// finally block runs even after the early returns, so failures are logged and the model is
        /// always placed in e.Result for the completion handler.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string methodName = "DoWork";

            UploadRLFDataModel d = (UploadRLFDataModel)e.Argument;
            BackgroundWorker l_Worker = (BackgroundWorker)sender;
            bool result = false;
            string[] args = null;
            try
            {
               string error;
               // The destination folder is created if missing, although this method does not
               // itself write to it.
               if (!Directory.Exists(d.DrivePath))
                {
                    Directory.CreateDirectory(d.DrivePath);
                }
                CodeSet cd;
                foreach (UploadableItem item in d.Data)
                {
                    // Cancellation is checked only before each item, so a cancel requested during
                    // a database add takes effect at the next item.
                    if (l_Worker.CancellationPending)
                    {
                        d.Result = false;
                        d.Error = "User cancelled upload operation.";
                        return;
                    }
                    // The percentage is always 0. Only the item passed as user state is used, to
                    // update the instruction text.
                    l_Worker.ReportProgress(0, item);

                    // A code set with the same name already in the database means the item is
                    // skipped silently, so duplicates are neither re-added nor reported.
                    cd = clientGuiControl.DBProvider.GetCodeSet(item.Name);
                    if (null == cd)
                    {
                        // The file is opened only to confirm it can be read. AddCodeSet receives
                        // the path, not this parsed object.
                        NanoRLFFile rlf = new NanoRLFFile(item.Path);
                        try
                        {
                            result = rlf.Read();
                            if (!result)
                            {
                                error = ErrorID.E00008.ToString();
                                args = new string[] { item.Path, rlf.Error };
                                d.Error = GuiClientControl.StringResources.GetText(WorkflowType.GlobalMessages, error, args);
                                d.Result = false;
                                // Closed before the early return. The finally block below still
                                // disposes it.
                                rlf.Close();
                                return;
                            }
                            rlf.Close();
                        }
						finally
						{
							if(null != rlf)
							{
								((IDisposable)rlf).Dispose();
							}
						}

                        result = clientGuiControl.DBProvider.AddCodeSet(item.Path, item.AssayOrCategory);
                        if (!result)
                        {
                            error = ErrorID.E00009.ToString();
                            args = new string[] { item.Path, clientGuiControl.DBProvider.Error };
                            d.Error = GuiClientControl.StringResources.GetText(WorkflowType.GlobalMessages, error, args);
                            d.Result = false;
                            return;
                        }
                        // A 100 ms pause follows each code set actually added. Skipped items get
                        // no pause.
                        Thread.Sleep(100);
                    }
                }
                // Reached only when every item was skipped or added. An empty list also ends here
                // with success.
                d.Result = true;
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is passed as the message
                // argument.
                string error = ErrorID.E00010.ToString();
                args = new string[] { ex.ToString() };
                d.Error = GuiClientControl.StringResources.GetText(WorkflowType.GlobalMessages, error, args);
                d.Result = false;
                return;
            }
            finally
            {
                // A user cancel also arrives here with Result false, so it is logged at error
                // level like a real failure.
                if (!d.Result)
                {
                    clientGuiControl.Log.LogMessage(MessageType.Error, d.Error, methodName);
                }
                e.Result = d;
            }
        }

        /// <summary>
        /// Raised on the UI thread. A report without an item leaves the instruction text unchanged.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UploadableItem item = (UploadableItem)e.UserState;
            if (null == item)
            {
                return;
            }
            UpdateInstruction(item.Name, item.AssayOrCategory);
        }

        /// <summary>
        /// On failure or cancel, a message titled with the upload text shows the recorded error.
        /// Success is silent. In every case the owner is shown and this window is hidden.
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            UploadRLFDataModel d = (UploadRLFDataModel)e.Result;
            if (null != d)
            {
                if (!d.Result)
                {
                    string title = GuiClientControl.StringResources.GetText(WorkflowType.Info, ControlElementType.UploadRLF);
                    MainWindow.ShowMessage(this, title, d.Error);
                }
            }

            // Return to previous screen
            AnimateWindow.ShowScreen(this.Owner);
            this.Dispose();
        }

        /// <summary>
        /// The instruction template for this screen is filled with two arguments: the code set
        /// name, then its assay or category.
        /// </summary>
        private void UpdateInstruction(string rlf, string assay)
        {
            string instruction = "";
            string[] args = {rlf, assay}; 
            WorkflowType wft = WorkflowType.Gen3Administration;
            TextType tt = TextType.Instruction;
            instruction = GuiClientControl.StringResources.GetWorkflowText(wft, m_ScreenType, tt, args);
            InstTextBlock.Text = instruction;
        }

        private void EnableButtons(bool enable)
        {
            CancelButton.IsEnabled = enable;
        }

        private void VisibleButtons(bool visible)
        {
            Visibility frame = visible ? Visibility.Visible : Visibility.Hidden;
            CancelButton.Visibility = frame;
        }

        /// <summary>
        /// Result is preset to true before the worker starts. DoWork overwrites it on each exit
        /// path: true on completion, false on cancel, failure or exception.
        /// </summary>
        public void UploadRLFDataLogic()
        {
            Object argument = m_UploadRLFItem;
            UploadRLFDataModel parameter = (UploadRLFDataModel)argument;
            parameter.Result = true;
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so the
            // window must not become visible again before the previous run completes.
            m_bwMain.RunWorkerAsync(parameter);
        }

        #endregion

        #region WPF Event Handlers
        /// <summary>
        /// This only requests cancellation. The worker stops at its next item check and reports the
        /// cancel message through the completion handler.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_bwMain.IsBusy)
            {
                m_bwMain.CancelAsync();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each transition to visible starts an upload. Becoming hidden does nothing.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            if (newValue)
            {
                UploadRLFDataLogic();
            }
        }

        #endregion

    }
}
