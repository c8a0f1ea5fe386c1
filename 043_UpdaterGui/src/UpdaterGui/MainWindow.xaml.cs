/*
 * Runs the updater's main screen as a small state machine. On load it reads the startup mode from
 * the scanner config, then checks for updates and shows the result. A check that finds a patch
 * moves to showUpates. Begin then moves to confirmUpdates, and Begin again opens the Install
 * screen. Cancel either re-runs the check from confirmUpdates or hands control back to the
 * instrument shell. While a check runs the state is working, so both buttons do nothing. All
 * screen text comes from one shared StringManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using TalviTo.Updater.Core;
using TalviTo.Updater.Core.Types;
using TalviTo.IO;
using ConfigNDA = TalviTo.IO.ConfigNDA;
using TalviTo.x5.Core;
using Gen3 = TalviTo.Gen3;


namespace UpdaterGui
{
    public partial class MainWindow : TalviToWindow
    {
        #region Static Variables
        /// <summary>
        /// One instance is shared by every MainWindow. It loads its resource files from the
        /// UpdaterStrings folder under this path.
        /// </summary>
        private static StringManager stringResources = new StringManager(@"C:\Talvito\Gen3\Resources\");
        /// <summary>
        /// WriteError embeds whatever this holds into each logged exception.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        #endregion

        #region DependencyProperties
        /// <summary>
        /// Registered under the name "BtnEnabled" and read and written through the BtnEnabled
        /// property. The constructor sets both buttons' DataContext to this window so markup
        /// bindings can resolve it.
        /// </summary>
        public static readonly DependencyProperty IsButtonEnabled = DependencyProperty.Register("BtnEnabled", typeof(bool), typeof(MainWindow));
        #endregion

        #region Member variables
        /// <summary>
        /// Set when the previous run left the config in UpdateInProgress. A found patch then skips
        /// the showUpates and confirmation screens and opens Install directly.
        /// </summary>
        bool _isContinuingUpdate;
        private enum patchState { findUpates, showUpates, confirmUpdates, working };
        /// <summary>
        /// Starts as findUpates, the enum's first value, until Window_Loaded sets it explicitly.
        /// </summary>
        private patchState currentState;
        private CommonHelper helper = new CommonHelper();
        private List<IUpdaterItem> patches;
        #endregion

        #region Constructor
        public MainWindow()
        {
            InitializeComponent();
            InitializeScreenText();
            CancelButton.DataContext = this;
            BeginButton.DataContext = this;
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Fills the title, instruction and button captions. The button keys are built by
        /// StringManager as screen plus button name, for example "MainMenu_Check". BtnEnabled is
        /// set false so Begin stays off until the first check ends.
        /// </summary>
        private void InitializeScreenText()
        {
            var workflowType = WorkflowType.UpdaterMain;
            var screenType = ScreenType.MainMenu;
            var textType = TextType.Title;
            String text = stringResources.GetWorkflowText(workflowType, screenType, textType);
            TitleTextBlock.Text = text;
            textType = TextType.Instruction;
            text = stringResources.GetMessageText(MessageID.Checking);
            Instruction.Text = text;
            var buttonType = ButtonType.Back;
            text = stringResources.GetWorkflowText(workflowType, screenType, buttonType);
            CancelButton.Content = text;
            buttonType = ButtonType.Check;
            text = stringResources.GetWorkflowText(workflowType, screenType, buttonType);
            BeginButton.Content = text;
            BtnEnabled = false;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs once when the window is shown and starts the first update check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var configFile = NanoScannerConfigFile.NewInstance;
                var scannerConfig = configFile.ScannerConfig;
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Message, string.Format("Startup Mode: {0}", scannerConfig.State.StartupMode));
                // The mode is reset to Normal and written back before the check starts, so the
                // next startup is Normal unless RebootInstrument sets UpdateInProgress again.
                if (scannerConfig.State.StartupMode == ConfigNDA.StateKey.HardwareStartupMode.UpdateInProgress)
                {
                    CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Message, "Continuing update in progress.");
                    scannerConfig.State.StartupMode = ConfigNDA.StateKey.HardwareStartupMode.Normal;
                    configFile.WriteConfigFile();
                    _isContinuingUpdate = true;
                }
                currentState = patchState.findUpates;
                changeState();
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, and the check is then not started.
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Warning, ex.ToString());
            }
        }

        /// <summary>
        /// Going back from confirmUpdates re-runs the whole check rather than restoring the
        /// previous screen. In working and any other state the click is ignored.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            switch (currentState)
            {
                case patchState.confirmUpdates:
                    GetUpdateList();
                    break;
                case MainWindow.patchState.findUpates:
                case MainWindow.patchState.showUpates:
                    UpdateGuiManager.ReturnToInstrumentGUI();
                    break;
                default:
                    break;
            }
        }

        private void WriteError(Exception e)
        {
            // The placeholders are filled out of order: {2}, the StringBuilder contents, comes
            // first, then the message, then the stack trace.
            var msg = string.Format("UpdateSoftware Exception\r\n{2}\r\nMsg: {0}\r\nStack{1}", e.Message, e.StackTrace, sb.ToString());
            CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Error, msg);
        }

        private void WriteStatus(string stat)
        {
            CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Message, stat);
        }

        private void BeginButton_Click(object sender, RoutedEventArgs e)
        {
            changeState();
        }

        /// <summary>
        /// Advances one step from the current state. In working it does nothing, which keeps
        /// repeated Begin clicks from starting a second check.
        /// </summary>
        private void changeState()
        {
            switch (currentState)
            {
                case patchState.confirmUpdates:
                    AnimateWindow.ShowScreen(new Install() { Owner = this });
                    break;
                case patchState.showUpates:
                    ConfirmUpdate();
                    break;
                case patchState.findUpates:
                    GetUpdateList();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// async void, so any exception must be caught inside, as it is here. Each ending except
        /// the continuing-update path and the unexpected-status default returns to findUpates with
        /// BtnEnabled true, so Begin retries the check.
        /// </summary>
        private async void GetUpdateList()
        {
            try
            {
                currentState = patchState.working;

                // Free space on C: is tested before any network or USB access. Too little space
                // stops here with the disk-full text.
                if (!UpdateGuiManager.HasDriveSpace())
                {
                    Instruction.Text = stringResources.GetErrorText(ErrorID.DiskFull);
                    currentState = patchState.findUpates;
                    BtnEnabled = true;
                    return;
                }

                Instruction.Text = stringResources.GetMessageText(MessageID.Checking);
                DateTime now = DateTime.Now;

                var model = UpdateModelFactory.CreateMixed();
                patches = await model.GetAvailableUpdatesAsync();

                var end = DateTime.Now;

                var duration = end.Subtract(now);

                // Keeps the checking message up for at least 3 seconds. For example, a check that
                // took 1200 ms sleeps 1800 more. The await resumes on the window's thread, so the
                // sleep holds that thread.
                if (duration.TotalMilliseconds < 3000)
                {
                    var ms = Convert.ToInt32(3000 - duration.TotalMilliseconds);
                    System.Threading.Thread.Sleep(ms);
                }
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Message, "Patch Status: " + model.patchStatus.ToString() + "Source: " + model.source.ToString());
                switch (model.patchStatus)
                {
                    case PatchStatus.Failed:
                        Instruction.Text = stringResources.GetErrorText(ErrorID.NetworkFail);
                        currentState = patchState.findUpates;
                        BtnEnabled = true;
                        break;
                    case PatchStatus.NoPatch:
                        Instruction.Text = stringResources.GetErrorText(ErrorID.NoUSBUpdate);
                        currentState = patchState.findUpates;
                        BtnEnabled = true;
                        break;
                    case PatchStatus.FuturePatch:
                        Instruction.Text = stringResources.GetErrorText(ErrorID.FutureUSB);
                        currentState = patchState.findUpates;
                        BtnEnabled = true;
                        break;
                    case PatchStatus.Uptodate:
                        Instruction.Text = stringResources.GetMessageText(model.source == SourceType.Network ? MessageID.UpToDateNet : MessageID.UpToDateUSB);
                        currentState = patchState.findUpates;
                        BtnEnabled = true;
                        break;
                    case PatchStatus.NewPatch:
                        // The found list is stored where later screens can read it.
                        UpdateGuiManager.Patches = this.patches;
                        if (!_isContinuingUpdate)
                        {
                            BtnEnabled = true;
                            var messageID = model.source == SourceType.Network ? MessageID.UpdatesNet : MessageID.UpdatesUSB;
                            var note = "\r\n\r\n" + model.Note;
                            // The message's format item is filled with the first patch's version.
                            // An empty list would make First throw, and the catch below would then
                            // show the network-failure text.
                            Instruction.Text = string.Format(stringResources.GetMessageText(messageID), patches.First().Version) + note;
                            BeginButton.Content = stringResources.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, ButtonType.Begin);
                            currentState = patchState.showUpates;
                        }
                        else
                        {
                            // Goes straight to the confirmed state and opens the Install screen
                            // without any user click.
                            currentState = patchState.confirmUpdates;
                            changeState();
                        }
                        break;
                    default:
                        CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Error, "Unexpected default case for " + model.patchStatus.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the update model, is shown to the user as a
                // network failure.
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.Error, "Exception " + ex.ToString());
                Instruction.Text = stringResources.GetErrorText(ErrorID.NetworkFail);
                currentState = patchState.findUpates;
                BtnEnabled = true;
            }
        }

        public bool BtnEnabled
        {
            get { return (bool)GetValue(IsButtonEnabled); }
            set { SetValue(IsButtonEnabled, value); }
        }

        /// <summary>
        /// Only changes captions and the state. The Install screen opens on the next Begin click
        /// through changeState.
        /// </summary>
        private void ConfirmUpdate()
        {
            Instruction.Text = stringResources.GetMessageText(MessageID.Confirmation);
            BeginButton.Content = stringResources.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, ButtonType.Continue);
            CancelButton.Content = stringResources.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, ButtonType.Back);
            currentState = patchState.confirmUpdates;
        }
        #endregion

        #region NotifyOfPropertyChange
        private bool _buttonEnabled;
        /// <summary>
        /// A plain field-backed property, separate from the BtnEnabled dependency property. Its
        /// setter raises PropertyChanged with the name given there.
        /// </summary>
        public bool buttonEnabled
        {
            get
            {
                return _buttonEnabled;
            }
            set
            {
                _buttonEnabled = value;
                OnPropertyChanged("btnEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means an unsubscribe between the null test and the call
            // cannot leave a null handler to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
