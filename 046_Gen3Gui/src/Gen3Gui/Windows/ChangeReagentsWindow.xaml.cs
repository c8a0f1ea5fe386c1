/*
 * Runs a multi-screen wizard for changing reagent bottles. For each screen number, string-resource
 * settings choose whether the screen only shows instructions, reads a bottle barcode, or asks the
 * user to insert a bottle, and they also pick the bottle monitor and bottle configuration that
 * apply. Window_Loaded resets the four bottle monitors in the database and UpdateViewModel then
 * builds each screen. Next moves to the following screen, and on the last screen it commits all
 * monitors and closes; Cancel closes with a rollback. Barcode scanning runs on a
 * BarcodeReadBackgroundWorker whose progress and completion are handled on the UI thread.
 * Insert-bottle screens check the bottle's sensors and may start a pressure service script, whose
 * workflow-client events are passed to the dispatcher before the wizard advances.
 */
namespace Gen3Gui.Windows
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    using TalviTo.Gen3.Core;
    using TalviTo.Gen3.Services;
    using TalviTo.Gen3.Services.SampleTrackingMgr;
    using TalviTo.Gen3.Services.WorkflowMgr;

    using TalviTo.Gen3.Core;
    using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;

    using EventDataType = TalviTo.Gen3.Services.WorkflowMgr.EventDataType;
    using MessageType = TalviTo.Gen3.Core.MessageType;
    using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
    using ConsumableClassType = TalviTo.Gen3.Database.ConsumableClassType;
    using ValidateBarcodeType = TalviTo.Gen3.Database.ValidateBarcodeType;
    using Helpers = Gen3Gui.Helpers;
    using ResultType = TalviTo.Gen3.Services.WorkflowMgr.ResultType;
    #endregion

    /// <summary>
    /// Interaction logic for ChangeReagentsWindow.xaml
    /// </summary>
    public partial class ChangeReagentsWindow : TalviToWindow
    {
        #region Member Variables

        /// <summary>
        /// Text of the screen's Label0 resource, used as the token in barcode messages and in the
        /// level-sensor override confirmation.
        /// </summary>
        private string m_BufferLabel = string.Empty;
        /// <summary>
        /// Last failure text from the bottle-monitor database steps and from BeginRun; Dispose,
        /// NextButton_Click and ConfirmPressureLogic log or show it after a false result.
        /// </summary>
        private string m_Error = null;

        /// <summary>
        /// Monitor of the bottle named by the current screen's BottleType setting; when it is null
        /// the screen hides its barcode controls.
        /// </summary>
        private TalviTo.Gen3.Database.BottleMonitor m_BottleMonitor = null;
        /// <summary>
        /// Behaviour of the current screen, recomputed from string-resource settings by
        /// InitializeScreenText each time a screen is built.
        /// </summary>
        private BottleScreenType m_BottleScreenType = BottleScreenType.None;

        /// <summary>
        /// Static, so the value is shared by every instance of this window; the constructor sets it
        /// back to 1 and UpdateViewModel overwrites it for each screen.
        /// </summary>
        private static int m_ScreenNumber = 0;
        /// <summary>
        /// Key prefix for string-resource lookups, built by UpdateViewModel from
        /// MonitorBottleLevels and the screen number.
        /// </summary>
        private string m_ScreenType = null;
        /// <summary>
        /// Text box that the touch-keyboard editing helpers act on; InitializeScreenControls sets
        /// it to BarcodeTextBox.
        /// </summary>
        private TextBox m_ActiveTextBox = null;
        /// <summary>
        /// A single worker reused for every barcode read; its handlers are attached once in
        /// InitializeWorker and it is started from ReadBarcodePrepareLogic.
        /// </summary>
        private BarcodeReadBackgroundWorker m_bwMain = null;
        /// <summary>
        /// Bottle configuration for the current screen, which supplies the presence and override
        /// flags, the pressure script, the script flag and the help movie name.
        /// </summary>
        private TalviTo.Gen3.Core.Bottle m_Bottle = null;
        /// <summary>
        /// Sum of the pressure script files' processing times; it sets the progress bar maximum and
        /// the countdown shown by ProgTimerTick.
        /// </summary>
        private TimeSpan m_EstimatedScriptTime;
        private DateTime m_ScriptStartTime;
        /// <summary>
        /// Created by BeginRun, then stopped and cleared when the service protocol completes.
        /// </summary>
        private DispatcherTimer m_ProgTimer = null;

        #endregion Member Variables

        #region Enums

        /// <summary>
        /// Kind of screen being shown, chosen from the BarcodeVisible and InsertBottle settings of
        /// each screen.
        /// </summary>
        public enum BottleScreenType
        {
            /// <summary>
            /// Instruction-only screen: the barcode controls are hidden and Next simply advances.
            /// </summary>
            None = 0,
            /// <summary>
            /// Screen that starts an automatic barcode read on entry and advances once a valid code
            /// is read or typed.
            /// </summary>
            ScanBarcode = 1,
            /// <summary>
            /// Screen that checks the physical bottle (presence sensor, then level sensor or
            /// override, optionally a pressure script) before advancing.
            /// </summary>
            InsertBottle = 2,
        }

        #endregion Enums

        #region Constructors

        /// <summary>
        /// InitializeComponent runs first because the keypad setup uses the generated controls.
        /// Screen 1 is selected here but is only built in Window_Loaded. The service handlers
        /// subscribed here are removed only in Dispose(bool), so every way out of the window goes
        /// through that method.
        /// </summary>
        public ChangeReagentsWindow()
            : base()
        {
            InitializeComponent();
            m_BottleScreenType = BottleScreenType.None;
            m_ScreenNumber = 1;
            InitializeKeyPad();
            InitializeWorker();
            InitializeServiceCallBacks();
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Unregister service callbacks and close the window.
        /// </summary>
        /// <param name="rollback">If true rollback changes to bottle volumes</param>
       public void Dispose(bool rollback)
        {
            // Handlers are detached before anything else so that no protocol progress or
            // completion event reaches a closing window.
            clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived -= WorkflowClient_ServiceProtocolProgressUpdateReceived;
            clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived -= WorkflowClient_ServiceProtocolCompleteReceived;

            // With rollback false this returns true at once; otherwise the four monitors are
            // rolled back in order and the first failure leaves its text in m_Error.
            bool result = RollbackChangeReagentLogic(rollback);
            if (!result)
            {
                clientGuiControl.Log.LogMessage(MessageType.Error, m_Error);
            }

            // Shows the owner window again before this one closes.
            AnimateWindow.ShowScreen(Owner);
            Close(); // Close window
        }
        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Reads every text and setting for the current m_ScreenType from the string resources.
        /// From them it derives the screen type, the bottle monitor, the bottle configuration and
        /// the barcode colours. UpdateViewModel must set m_ScreenType before calling this, and
        /// InitializeScreenControls and InitializeIcons read the state it leaves.
        /// </summary>
        private void InitializeScreenText()
        {
            WorkflowType workflowType = WorkflowType.Gen3ChangeReagents;
            TalviTo.Gen3.Core.TextType textType;
            TalviTo.Gen3.Core.ButtonType buttonType;
            string strOut, settingOut, settingValue, capColorOut;
            bool barcodeSettingOut = false;
            CapColors capColor = CapColors.None;

            // Reset so that a screen with neither setting true becomes an instruction-only screen.
            m_BottleScreenType = BottleScreenType.None;

            // Title Screen Name
            textType = TextType.Title;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, textType);
            if (!string.IsNullOrEmpty(strOut))
            {
                TitleTextBlock.Text = strOut;
            }

            // Buffer Label
            textType = TextType.Label0;
            m_BufferLabel = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, textType);

            // Instructions
            textType = TextType.Label;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, textType);
            InstHtmlFlowDocument.Text = strOut;

            // Buttons
            buttonType = ButtonType.Next;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, buttonType);
            NextButton.Content = strOut;

            buttonType = ButtonType.Cancel;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, buttonType);
            // An empty Cancel label hides the button; InitializeScreenControls also hides it on
            // the final screen.
            CancelButton.Visibility = (string.IsNullOrEmpty(strOut) == true) ? Visibility.Hidden : Visibility.Visible;
            CancelButton.Content = strOut;

            buttonType = ButtonType.SCAN_BARCODE;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, buttonType);
            ScanBarcodeButton.Content = strOut;

            buttonType = ButtonType.ENTER_BARCODE;
            strOut = GuiClientControl.StringResources.GetWorkflowText(workflowType, m_ScreenType, buttonType);
            ManualBarcodeButton.Content = strOut;

            OverrideLevelSensorButton.Content = GuiClientControl.StringResources.GetText(WorkflowType.GENERAL, ControlElementType.OverrideSensor);

            // Settings are keyed as the screen type, an underscore and the element name, so screen
            // 2's BarcodeVisible setting uses the screen-2 prefix followed by _BarcodeVisible.
            settingOut = string.Format(
                "{0}_{1}",
                m_ScreenType,
                WorkflowElementType.BarcodeVisible);
            settingValue = GuiClientControl.StringResources.GetText(
                WorkflowType.Gen3ChangeReagents,
                settingOut);
            // bool.TryParse yields false for missing or unparsable text, so only text that parses
            // as true turns the mode on.
            bool.TryParse(settingValue, out barcodeSettingOut);
            if (barcodeSettingOut)
            {
                m_BottleScreenType = BottleScreenType.ScanBarcode;
            }

            settingOut = string.Format(
                "{0}_{1}",
                m_ScreenType,
                WorkflowElementType.InsertBottle);
            settingValue = GuiClientControl.StringResources.GetText(
                WorkflowType.Gen3ChangeReagents,
                settingOut);
            // Checked after BarcodeVisible, so a screen with both settings true becomes an
            // InsertBottle screen.
            bool.TryParse(settingValue, out barcodeSettingOut);
            if (barcodeSettingOut)
            {
                m_BottleScreenType = BottleScreenType.InsertBottle;
            }

            settingOut = string.Format(
                "{0}_{1}",
                m_ScreenType,
                WorkflowElementType.BottleType);
            capColorOut = GuiClientControl.StringResources.GetText(
                WorkflowType.Gen3ChangeReagents,
                settingOut);
            TalviTo.Gen3.Services.SampleTrackingMgr.BottleClassType bct;
            // The parse result is ignored; text that names no member leaves bct at the enum's
            // default value, and both lookups below then use that value.
            System.Enum.TryParse(capColorOut, out bct);

            // The monitor comes from MonitorBottlesWindow's lookup, while the bottle configuration
            // comes from the instrument GUI info, keyed by the type's name.
            m_BottleMonitor = MonitorBottlesWindow.LookupBottleMonitor(bct);
            m_Bottle = GuiClientControl.SysConfig.InstrumentGuiInfo.GetBottleByType(bct.ToString());

            // Setup barcode bottle
            BarcodeTextBox.Watermark = GuiClientControl.StringResources.GetText(
                WorkflowType.GENERAL,
                ControlElementType.ENTER_BARCODE);
            string appStr = "TalviToForegroundBrush";
                SolidColorBrush br = null;
            // Defaults are set first, a transparent border and the normal foreground brush. They
            // stay when the screen is not an InsertBottle screen or no cap-colour brush is found.
            BarcodeBorder.BorderBrush = System.Windows.Media.Brushes.Transparent;
            BarcodeTextBox.Foreground = (SolidColorBrush)Application.Current.FindResource(appStr);
            if (m_BottleScreenType == BottleScreenType.InsertBottle)
            {
                settingOut = string.Format(
                    "{0}_{1}",
                    m_ScreenType,
                    WorkflowElementType.CapColor);
                capColorOut = GuiClientControl.StringResources.GetText(
                    WorkflowType.Gen3ChangeReagents,
                    settingOut);
                try
                {
                    if (System.Enum.TryParse<CapColors>(capColorOut, out capColor))
                    {
                        // The resource key is the CapColor element name followed by the configured
                        // colour text. FindResource throws for a missing key, and the empty catch
                        // then keeps the default colours.
                        appStr = string.Format(
                            "{0}{1}",
                            WorkflowElementType.CapColor,
                            capColorOut);
                        br = (SolidColorBrush)Application.Current.FindResource(appStr);
                        BarcodeBorder.BorderBrush = br;
                        BarcodeTextBox.Foreground = br;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets the barcode, manual-entry and override controls for the current screen. The
        /// branches are tried in order, so a missing monitor or a waste bottle hides the barcode
        /// controls even on a ScanBarcode or InsertBottle screen.
        /// </summary>
        private void InitializeScreenControls()
        {
            m_ActiveTextBox = BarcodeTextBox;

            // The barcode stack is enabled only on ScanBarcode screens, though it starts visible
            // on every screen.
            bool readBarcode = (m_BottleScreenType == BottleScreenType.ScanBarcode) ? true : false;
            BarcodeStackPanel.IsEnabled = readBarcode;

            BarcodeStackPanel.Visibility = System.Windows.Visibility.Visible;
            ManualBarcodePanel.Visibility = System.Windows.Visibility.Visible;

            // The override panel starts hidden and unchecked on each screen; ConfirmBottleLogic
            // shows it only after a level-sensor failure on a bottle that allows overrides.
            OverrideLevelSensorPanel.Visibility = System.Windows.Visibility.Hidden;
            OverrideLevelSensorPanel.IsEnabled = true;
            OverrideLevelSensorButton.IsChecked = false;

            if ((m_BottleScreenType == BottleScreenType.None)
            || (m_BottleMonitor == null))
            {
                BarcodeStackPanel.Visibility = System.Windows.Visibility.Hidden;
                ManualBarcodePanel.Visibility = System.Windows.Visibility.Hidden;

                EnableButtons(true);
            }
            else if (m_BottleMonitor.BottleTypeInfo.Type == BottleClassType.Waste)
            {
                BarcodeStackPanel.Visibility = System.Windows.Visibility.Hidden;
                ManualBarcodePanel.Visibility = System.Windows.Visibility.Hidden;

                EnableButtons(true);
            }
            else if (m_BottleScreenType == BottleScreenType.InsertBottle)
            {
                BarcodeGrid.Visibility = System.Windows.Visibility.Hidden;
                ScanBarcodePanel.Visibility = System.Windows.Visibility.Hidden;
                ManualBarcodePanel.Visibility = System.Windows.Visibility.Hidden;
                // Shows the code held in the monitor's BarcodeInfo, which the worker and the
                // Enter-key path assign whenever they parse a barcode.
                BarcodeTextBox.Text = m_BottleMonitor.BarcodeInfo.Code;

                EnableButtons(true);
            }
            else if (m_BottleScreenType == BottleScreenType.ScanBarcode)
            {
                // Starts the background read at once; Next stays disabled until a read succeeds.
                ReadBarcodePrepareLogic();
            }

            // The final screen hides Cancel, so the user can only leave it with Next, which
            // commits.
            if (m_ScreenNumber == MonitorBottlesWindow.ChangeReagentsScreenCount)
            {
                CancelButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears the title icon and help button contexts when no bottle applies; otherwise gives
        /// the title the icon for the bottle type and the help button the help icon.
        /// </summary>
        private void InitializeIcons()
        {
            if ((m_BottleScreenType == BottleScreenType.None)
            || (m_BottleMonitor == null))
            {
                TitleIcon.DataContext = null;
                HelpButton.DataContext = null;
            }
            else
            {
                ButtonImageItem.IconType icon = GetBottleIconType(m_BottleMonitor.BottleTypeInfo.Type);

                TitleIcon.DataContext = ButtonImageItem.CreateNewItem(icon);
                HelpButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Help);
            }
        }

        /// <summary>
        /// Styles the touch keyboard with the application's default font and routes its Enter key
        /// to barcode validation.
        /// </summary>
        private void InitializeKeyPad()
        {
            // Set Touch keyboard details.
            string strFontFamily = (string)Application.Current.Resources["DefaultFontFamily"];
            TouchKeyboard.FontFamily = new FontFamily(strFontFamily);
            TouchKeyboard.FontSize = 22;
            TouchKeyboard.FontWeight = FontWeights.Bold;

            // Register responder for Enter Key.
            TouchKeyboard.EnterKeyPressed += TouchKeyboard_EnterKeyPressed;
        }

        private void InitializeWorker()
        {
            m_bwMain = new BarcodeReadBackgroundWorker();
            // Progress reporting and cancellation are switched on because the read loop reports
            // each failed attempt, and the Cancel and manual-entry buttons stop it.
            m_bwMain.WorkerReportsProgress = true;
            m_bwMain.WorkerSupportsCancellation = true;
            m_bwMain.DoWork += new DoWorkEventHandler(worker_DoWork);
            m_bwMain.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            m_bwMain.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_Completed);
        }

        /// <summary>
        /// Subscribes to the workflow client's service-protocol events used by the pressure script;
        /// Dispose(bool) removes the same handlers.
        /// </summary>
        private void InitializeServiceCallBacks()
        {
            clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived += new EventHandler<WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs>(WorkflowClient_ServiceProtocolProgressUpdateReceived);
            clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived += new EventHandler<WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs>(WorkflowClient_ServiceProtocolCompleteReceived);
        }

        /// <summary>
        /// When cancellation is pending, marks the item as an informational user cancel with a
        /// fixed message and returns true; otherwise it leaves the item unchanged.
        /// </summary>
        private bool IsCancelled(BarcodeReadBackgroundWorker bw, ReadBarcodeItem rbi)
        {
            if (bw.CancellationPending)
            {
                rbi.Result = MessageType.Information;
                rbi.Error = "User cancelled barcode read.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// When an override is pending, marks the item COMPLETE so that completion handling treats
        /// it as a successful read.
        /// </summary>
        private bool IsOverride(BarcodeReadBackgroundWorker bw, ReadBarcodeItem rbi)
        {
            if (bw.WaitOverridePending)
            {
                rbi.Result = MessageType.COMPLETE;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the worker thread and keeps reading barcodes for the monitor passed as the
        /// argument. The loop ends when a valid code is parsed, when a worker check breaks it, or
        /// when an exception occurs. Each failed attempt reaches the UI through ReportProgress, and
        /// the final ReadBarcodeItem reaches worker_Completed through e.Result. No control is
        /// touched directly here.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadBarcodeItem rbi = new ReadBarcodeItem();
            BottleMonitor bm = (BottleMonitor)e.Argument;
            BarcodeReadBackgroundWorker bw = (BarcodeReadBackgroundWorker)sender;

            try
            {
                rbi.BottleMonitorItem = bm;

                string log;
                EventDataType edt = null;
                string barcode = null;
                // The bottle type drives the reader request and the consumable type derived below
                // drives parsing; both stay fixed for the whole loop.
                rbi.BottleType = Helpers.MapBottleType(bm.BottleTypeInfo.Type);

                // Map bottle type to barcode type
                TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType calcBarcodeType = DatabaseProvider.MapBottleTypeToConsumableType(bm.BottleTypeInfo.Type);

                while (true)
                {
                    // Cleared on every pass so that a status from the previous attempt is not
                    // carried into this one.
                    rbi.Result = MessageType.None;
                    // The worker is asked both before and after the blocking read, so a true
                    // answer after the read ends the loop before that read's outcome is used.
                    if (bw.IsCancelled(rbi))
                    {
                        break;
                    }

                    // Blocking call to the workflow provider; a null result means the request
                    // itself failed, and the provider's Error text is logged.
                    edt = clientGuiControl.WFProvider.ReadBarcode(rbi.BottleType, out barcode);

                    if (bw.IsCancelled(rbi))
                    {
                        break;
                    }

                    // The read failed outright, so a retry error is reported and the loop tries
                    // again after the pause.
                    if (edt == null)
                    {
                        log = clientGuiControl.WFProvider.Error;
                        clientGuiControl.Log.LogMessage(log, true);
                        rbi.Result = MessageType.Error;
                        rbi.ErrorID = ErrorID.BARCODE_READ_FAIL_RETRY;
                        bw.ReportProgress(0, rbi);
                    }
                    else if (edt.EventResult == TalviTo.Gen3.Services.WorkflowMgr.ResultType.Success)
                    {
                        // Remove surrounding spaces.
                        rbi.Barcode = barcode.Trim();

                        rbi.BottleMonitorItem.BarcodeInfo = clientGuiControl.DBProvider.ParseBarcode(calcBarcodeType, rbi.Barcode);
                        // Only a Valid parse ends the loop successfully; every other validation
                        // result is mapped to an ErrorID and reported.
                        if (rbi.BottleMonitorItem.BarcodeInfo.IsValid == TalviTo.Gen3.Database.ValidateBarcodeType.Valid)
                        {
                            rbi.Result = MessageType.COMPLETE;
                            break;
                        }

                        rbi.ErrorID = ReadBarcodeErrorLogic(rbi.BottleMonitorItem.BarcodeInfo.IsValid);
                        // An expired code needs the user to decide. A Warning is reported so
                        // worker_ProgressChanged shows the retry/override dialog, and WaitOne
                        // pairs with the Set call that handler makes after the answer.
                        if (rbi.BottleMonitorItem.BarcodeInfo.IsValid == TalviTo.Gen3.Database.ValidateBarcodeType.Expired)
                        {
                            rbi.Result = MessageType.Warning;
                            bw.ReportProgress(0, rbi);
                            Thread.Sleep(100);
                            bw.WaitOne();
                        }
                        else
                        {
                            rbi.Result = MessageType.Error;
                            bw.ReportProgress(0, rbi);
                        }

                        // Checked after every invalid parse, so an override chosen in the expired
                        // dialog ends the loop and is logged with the barcode and its validation
                        // state.
                        if (bw.IsOverride(rbi))
                        {
                            log = string.Format("Barcode read bottle={0}, barcode={1}, IsValid={2}, Override=Yes", rbi.BottleType, rbi.Barcode, rbi.BottleMonitorItem.BarcodeInfo.IsValid);
                            clientGuiControl.Log.LogMessage(log, true);
                            break;
                        }
                    }
                    else
                    {
                        // The read returned a non-success event. A user cancel at the reader is
                        // reported as a retry error, while a take-over sends None so the message
                        // is cleared.
                        rbi.Error = edt.EventMessage;
                        if (edt.UserAction == UserActionType.CancelReadBarcode)
                        {
                            log = string.Format("Barcode read bottle={0}, UserAction={1}", rbi.BottleType, edt.UserAction);
                            clientGuiControl.Log.LogMessage(log, true);
                            rbi.Result = MessageType.Error;
                            rbi.ErrorID = ErrorID.BARCODE_READ_FAIL_RETRY;
                            bw.ReportProgress(0, rbi);
                        }
                        else if (edt.UserAction == UserActionType.TakeOverBarcode)
                        {
                            // Reset.
                            rbi.Result = MessageType.None;
                            bw.ReportProgress(0, rbi);
                        }
                    }

                    // Pauses about a second before the next attempt; only unsuccessful passes get
                    // here, because success and the worker checks break out earlier.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop with FAILURE and the exception text, and finally
                // still hands the item to worker_Completed.
                rbi.Result = MessageType.FAILURE;
                rbi.Error = ex.ToString();
            }
            finally
            {
                e.Result = rbi;
            }
        }

        /// <summary>
        /// Runs on the UI thread for each report from worker_DoWork and turns the item's Result
        /// into on-screen feedback. The bottle's display name is the only message token.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ReadBarcodeItem rbi = (ReadBarcodeItem)e.UserState;
            if (rbi == null)
            {
                return;
            }

            try
            {
                ResetMessage();

                string btl = Helpers.MapBottleTypeToString(rbi.BottleMonitorItem.BottleTypeInfo.Type);
                string[] tokens = new string[] {btl};

                // For an expired barcode, a true answer sets WaitOverridePending for the worker's
                // override check. Any other answer shows the override-failed error, and the worker
                // then reads again.
                if (rbi.Result == MessageType.Warning)
                {
                    if (rbi.BottleMonitorItem.BarcodeInfo.IsValid == TalviTo.Gen3.Database.ValidateBarcodeType.Expired)
                    {
                        string warning = GuiClientControl.StringResources.GetText(
                            WorkflowType.BARCODE_CONFIG,
                            ErrorID.BARCODE_EXPIRATION_DATE_ALERT.ToString(),
                            tokens);

                        bool? b = DisplayBarcodeExpired(warning);
                        if ((b.HasValue == true) && (b.Value == true))
                        {
                            m_bwMain.WaitOverridePending = true;
                        }
                        else
                        {
                            string err = GuiClientControl.StringResources.GetText(
                                WorkflowType.BARCODE_CONFIG,
                                ErrorID.BARCODE_OVERRIDE_FAIL.ToString(),
                                tokens);

                            ReportError(err);
                        }

                        // Releases the worker waiting in WaitOne. It runs whatever the user
                        // answered, so the read loop can continue in either case.
                        m_bwMain.Set();
                    }
                }
                else if (rbi.Result == MessageType.Error)
                {
                    // The message text is looked up by the ErrorID the worker set, for example
                    // BARCODE_READ_FAIL_RETRY after a null read.
                    string msg = GuiClientControl.StringResources.GetText(
                            WorkflowType.BARCODE_CONFIG,
                            rbi.ErrorID.ToString(),
                            tokens);

                    ReportError(msg);
                }
                else
                {
                    // Result None, sent after a take-over, just clears the message.
                    ResetMessage();
                }
            }
            catch (Exception)
            { }
        }


/// <summary>
/// Runs on the UI thread when the read loop ends. A terminated worker (Cancel pressed during a
/// read) rolls back and closes the window. Otherwise the manual-entry watermark and the buttons are
/// restored, and the result decides what happens next.
/// </summary>
private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
{
    if (m_bwMain.IsTerminated())
    {
        Dispose(true);
        return;
    }

    ReadBarcodeItem rbi = (ReadBarcodeItem)e.Result;
    if (rbi == null)
    {
        return;
    }

    BarcodeTextBox.Watermark = GuiClientControl.StringResources.GetText(
        WorkflowType.GENERAL,
        ControlElementType.ENTER_BARCODE);
    // EnableButtons and EnableNextButton both queue at ApplicationIdle and run in order, so after
    // a failed read Cancel ends enabled and Next disabled.
    EnableButtons(true);
    ResetMessage();

    if (rbi.Result == MessageType.COMPLETE)
    {
        // A COMPLETE read puts the code in the text box and advances as if Next had been pressed.
        ReadBarcodeSuccess(rbi.BottleMonitorItem.BarcodeInfo.Code);
    }
    else
    {
        // Information marks a user cancel, shown as a plain message rather than an error, after
        // which the keypad opens with an empty box for typing.
        bool isError = true;
        if (rbi.Result == MessageType.Information)
        {
            isError = false;
        }

        DisplayBarcodeMessage(rbi.ErrorID, isError);

        EnableNextButton(false);
        if (rbi.Result == MessageType.Information)
        {
            BarcodeTextBox.Text = "";
            ShowNumPad(true);
        }
    }
}
#region Support Functions

/// <summary>
/// Shows the alert with retry and override buttons. Both callers treat a true result as override
/// and any other result, including null, as retry.
/// </summary>
private bool? DisplayBarcodeExpired(string msg)
{
    bool? result = false;
    WorkflowType workflowType = WorkflowType.GENERAL;

    string strOut = GuiClientControl.StringResources.GetText(
        workflowType,
        ControlElementType.ALERT);

    string retryText = GuiClientControl.StringResources.GetText(
        workflowType,
        ControlElementType.RETRY);

    string overrideText = GuiClientControl.StringResources.GetText(
        workflowType,
        ControlElementType.OVERRIDE);

    result = MainWindow.ShowConfirm(this, strOut, msg, retryText, overrideText, InfoWindow.ButtonResultType.Back);

    return result;
}

/// <summary>
/// Looks up the message for the ErrorID with the buffer label as its only token. It is shown in the
/// error brush when isError is true and in the normal brush otherwise.
/// </summary>
private void DisplayBarcodeMessage(TalviTo.Gen3.Core.ErrorID eid, bool isError)
{
    string[] tokens = null;

    tokens = new string[] { m_BufferLabel };

    string message = GuiClientControl.StringResources.GetText(
        WorkflowType.BARCODE_CONFIG,
        eid.ToString(),
        tokens);

    if (isError)
    {
        ReportError(message);
    }
    else
    {
        ReportMessage(message, true);
    }
}

/// <summary>
/// Passing null sender and arguments is enough because NextButton_Click uses neither.
/// </summary>
private void ReadBarcodeSuccess(string barcode)
{
    BarcodeTextBox.Text = barcode;
    NextButton_Click(null, null);
}

/// <summary>
/// Hides the keypad, leaves only Cancel and manual entry usable, clears the text and the override
/// flag, then starts the worker for the current monitor. It is called on entering a ScanBarcode
/// screen and by the scan button.
/// </summary>
private void ReadBarcodePrepareLogic()
{
    ShowNumPad(false);

    NextButton.IsEnabled = false;
    CancelButton.IsEnabled = true;
    ManualBarcodeButton.IsEnabled = true;

    ResetMessage();
    BarcodeTextBox.Text = "";
    BarcodeTextBox.Watermark = GuiClientControl.StringResources.GetText(
        WorkflowType.GENERAL,
        ControlElementType.SCAN_BARCODE);

    // Cleared before each run so that an override chosen during an earlier read does not end this
    // one.
    m_bwMain.WaitOverridePending = false;
    m_bwMain.RunWorkerAsync(m_BottleMonitor);
}

/// <summary>
/// Maps a validation result to the ErrorID used for the message text. FORMAT_ERROR and
/// CHECKSUM_ERROR get their own IDs and Expired gets BARCODE_OVERRIDE_FAIL. INVALID_TYPE,
/// INVALID_SOURCE and NULL share BARCODE_READ_FAIL_DUPLICATE, and anything else falls back to
/// BARCODE_READ_FAIL_RETRY.
/// </summary>
private ErrorID ReadBarcodeErrorLogic(TalviTo.Gen3.Database.ValidateBarcodeType vbt)
{
    if (vbt == TalviTo.Gen3.Database.ValidateBarcodeType.FORMAT_ERROR)
    {
        return ErrorID.INVALID_BARCODE_FORMAT_ERROR;
    }
    else if (vbt == TalviTo.Gen3.Database.ValidateBarcodeType.Expired)
    {
        return ErrorID.BARCODE_OVERRIDE_FAIL;
    }
    else if (vbt == TalviTo.Gen3.Database.ValidateBarcodeType.CHECKSUM_ERROR)
    {
        return ErrorID.INVALID_BARCODE_CHECKSUM_ERROR;
    }
    else if ((vbt == TalviTo.Gen3.Database.ValidateBarcodeType.INVALID_TYPE)
    || (vbt == TalviTo.Gen3.Database.ValidateBarcodeType.INVALID_SOURCE)
    || (vbt == TalviTo.Gen3.Database.ValidateBarcodeType.NULL))
    {
        return ErrorID.BARCODE_READ_FAIL_DUPLICATE;
    }

    return ErrorID.BARCODE_READ_FAIL_RETRY;
}

/// <summary>
/// The manual-entry button and the scan panel swap visibility, so showing the keypad brings up the
/// scan button that returns to scanning.
/// </summary>
private void ShowNumPad(bool show)
{
    AnimateWindow.ShowGrid(BarcodeGrid, show);
    if (show)
    { // Show NumPad.
        BarcodeTextBox.Focus();
        ManualBarcodePanel.Visibility = System.Windows.Visibility.Hidden;
        ScanBarcodePanel.Visibility = System.Windows.Visibility.Visible;
    }
    else
    { // Hide NumPad.
        ManualBarcodePanel.Visibility = System.Windows.Visibility.Visible;
        ScanBarcodePanel.Visibility = System.Windows.Visibility.Hidden;
    }
}

/// <summary>
/// With no selection, removes the character before the caret; with a selection, removes the
/// selection. For example, text ABC with the caret at 3 gives start 2 and length 1, leaving AB with
/// the caret at 2. At caret 0 the start becomes -1 and nothing is removed.
/// </summary>
private void PerformBackspace()
{
    if (m_ActiveTextBox == null)
    {
        return;
    }

    if (string.IsNullOrEmpty(m_ActiveTextBox.Text))
    {
        return;
    }

    String currentText = m_ActiveTextBox.Text;
    Int32 selectionStart = -1;
    Int32 selectionLength = 1;

    try
    {
        selectionStart = m_ActiveTextBox.SelectionStart;
        selectionLength = m_ActiveTextBox.SelectionLength;

        if (selectionLength <= 0)
        {
            selectionStart--;
            selectionLength = 1;
        }

        if (selectionStart >= 0)
        {
            currentText = currentText.Remove(selectionStart, selectionLength);

            m_ActiveTextBox.Text = currentText;
            m_ActiveTextBox.SelectionStart = selectionStart;
        }

        // Refocuses the box and collapses any selection at the caret.
        PerformMoveCursor(CursorMoveDirection.None);
    }
    catch (Exception)
    {
    }
}

/// <summary>
/// Moves the caret one place left or right when nothing is selected; with a selection, or with
/// direction None, it collapses the selection at its start. The new position is applied only from 0
/// to the text length, so moving left at 0 or right at the end does nothing.
/// </summary>
private void PerformMoveCursor(CursorMoveDirection direction)
{
    Int32 selectionStart = -1;
    Int32 selectionLength = 1;

    try
    {
        m_ActiveTextBox.Focus();

        selectionStart = m_ActiveTextBox.SelectionStart;
        selectionLength = m_ActiveTextBox.SelectionLength;

        if (selectionLength <= 0)
        {
            if (direction == CursorMoveDirection.Left)
            {
                selectionStart--;
            }
            else if (direction == CursorMoveDirection.Right)
            {
                selectionStart++;
            }
        }

        if ((selectionStart >= 0) && (selectionStart <= m_ActiveTextBox.Text.Length))
        {
            m_ActiveTextBox.SelectionStart = selectionStart;
            m_ActiveTextBox.SelectionLength = 0;
        }
    }
    catch (Exception)
    {
    }
}

/// <summary>
/// Inserts at the caret or replaces the selection, then places the caret after the new text. For
/// example, text AB with the caret at 1 and input 7 gives A7B with the caret at 2.
/// </summary>
private void InsertSelectedText(String newText)
{
    if (String.IsNullOrEmpty(newText))
    {
        return;
    }

    try
    {
        String currentText = m_ActiveTextBox.Text;
        // Once the text reaches MaxLength nothing is inserted, even when a selection would have
        // been replaced.
        if (currentText.Length >= m_ActiveTextBox.MaxLength)
        {
            return;
        }

        Int32 selectionStart = m_ActiveTextBox.SelectionStart;
        Int32 selectionLength = m_ActiveTextBox.SelectionLength;

        if (selectionLength <= 0)
        {
            currentText = currentText.Insert(selectionStart, newText);
            m_ActiveTextBox.Text = currentText;

            selectionStart = selectionStart + newText.Length;
            m_ActiveTextBox.SelectionStart = selectionStart;
        }
        else if (selectionStart >= 0)
        {
            currentText = currentText.Remove(selectionStart, selectionLength);
            currentText = currentText.Insert(selectionStart, newText);

            m_ActiveTextBox.Text = currentText;

            selectionStart = selectionStart + newText.Length;
            m_ActiveTextBox.SelectionStart = selectionStart;
        }

        PerformMoveCursor(CursorMoveDirection.None);
    }
    catch (Exception)
    {
    }
}

/// <summary>
/// Clears the message and the active text box.
/// </summary>
private void ClearText()
{
    ResetMessage();
    m_ActiveTextBox.Clear();
    PerformBackspace();
}

/// <summary>
/// Builds screen screenNumber. The text step must run before the controls and icons because it sets
/// the screen type, monitor and bottle they read. For example, screenNumber 3 gives the
/// MonitorBottleLevels name followed by 3 as the resource key prefix.
/// </summary>
private void UpdateViewModel(int screenNumber)
{
    m_ScreenNumber = screenNumber;
    m_ScreenType = string.Format(
        "{0}{1}",
        ScreenType.MonitorBottleLevels,
        screenNumber);
    ResetMessage();
    InitializeScreenText();
    InitializeScreenControls();
    InitializeIcons();
    LogScreenType();

    // Entering a waste screen resets the waste bottle through the client control each time the
    // screen is built.
    if (m_BottleMonitor != null && m_BottleMonitor.BottleTypeInfo.Type == BottleClassType.Waste)
    {
        clientGuiControl.ResetBottleLogic(BottleClassType.Waste);
    }
}

/// <summary>
/// Waste, cleaning, elution and immobilization bottles get their own icons; any other type keeps
/// the generic ChangeReagents icon.
/// </summary>
private ButtonImageItem.IconType GetBottleIconType(TalviTo.Gen3.Database.BottleClassType bct)
{
    ButtonImageItem.IconType icon = ButtonImageItem.IconType.ChangeReagents;

    if (bct == BottleClassType.Waste)
    {
        icon = ButtonImageItem.IconType.ChangeReagentWaste;
    }
    else if (bct == BottleClassType.CYCLECLEANING)
    {
        icon = ButtonImageItem.IconType.ChangeReagentCleaning;
    }
    else if (bct == BottleClassType.Elution)
    {
        icon = ButtonImageItem.IconType.ChangeReagentElution;
    }
    else if (bct == BottleClassType.Immobilization)
    {
        icon = ButtonImageItem.IconType.ChangeReagentImmobilization;
    }

    return icon;
}

/// <summary>
/// Queued on the dispatcher at ApplicationIdle rather than set directly, so the change lands after
/// pending work and after earlier queued button changes of the same priority.
/// </summary>
private void EnableNextButton(bool enable)
{
    Dispatcher.BeginInvoke(new Action(()
    =>
    {
        NextButton.IsEnabled = enable;
    }),
    DispatcherPriority.ApplicationIdle);
}

private void EnableCancelButton(bool enable)
{
    Dispatcher.BeginInvoke(new Action(()
    =>
    {
        CancelButton.IsEnabled = enable;
    }),
    DispatcherPriority.ApplicationIdle);
}


/// <summary>
/// Sets Cancel and Next together, queued like EnableNextButton; a direct IsEnabled assignment made
/// before the queued action runs is overwritten by it.
/// </summary>
private void EnableButtons(bool enable)
{
    Dispatcher.BeginInvoke(new Action(()
    =>
    {
        CancelButton.IsEnabled = enable;
        NextButton.IsEnabled = enable;
    }),
    DispatcherPriority.ApplicationIdle);
}

/// <summary>
/// Advances by one; NextButton_Click recognises the last screen by comparing with
/// MonitorBottlesWindow.ChangeReagentsScreenCount.
/// </summary>
private void ShowNextScreen()
{
    UpdateViewModel(m_ScreenNumber + 1);
}

/// <summary>
/// Checks, in order, that the inserted bottle can be used: first the presence sensor when it is
/// configured, then either the user's level-sensor override or the level sensor itself. Every false
/// return first puts the reason on screen, except a declined override confirmation.
/// </summary>
private bool ConfirmBottleLogic()
{
    // Check sensor.
    string[] tokens = new string[] { m_BottleMonitor.BottleTypeInfo.Type.ToString() };
    string msg = string.Empty;
    StateType state = StateType.OnYes;

    // Presence must report OnOk; any other state stops here with BOTTLE_NOT_DETECTED, before the
    // override or level checks.
    if (m_Bottle.IncludePresenceSensor)
    {
        state = clientGuiControl.CheckBottlePresent(m_BottleMonitor.BottleTypeInfo.Type);
        if (state != StateType.OnOk)
        {
            msg = GuiClientControl.StringResources.GetText(
                WorkflowType.BARCODE_CONFIG,
                ErrorID.BOTTLE_NOT_DETECTED.ToString(),
                tokens);

            ReportError(msg);
            return false;
        }
    }

    // A checked override replaces the level-sensor check entirely. Once confirmed, it is recorded
    // and the method returns true without reading the level sensor.
    if (OverrideLevelSensorButton.IsChecked.Value == true)
    {
        ControlElementType caption = ControlElementType.CONFIRM;
        ControlElementType sureMsg = ControlElementType.OverrideSensorConfirm;
        ControlElementType retInfo = ControlElementType.INFORMATION_WARN_CANCEL_RETURN;
        MessageID id = MessageID.RPT_106_USER_OVERRIDE_BOTTLE_SENSOR;

        tokens = new string[] { m_BufferLabel, m_BufferLabel };

        bool? ret = MainWindow.ConfirmLevelSensorOverride(this, true, caption, sureMsg, retInfo, id, tokens);
        if (ret == true)
        {
            // The flag is set to true only for the database write and then restored, so the
            // in-memory monitor keeps its earlier value. A failed write is logged, but the method
            // still returns true.
            bool impact = m_BottleMonitor.OverrideSensorFailure;
            m_BottleMonitor.OverrideSensorFailure = true;

            bool impactResult = clientGuiControl.DBProvider.SetOverrideBottleMonitor(m_BottleMonitor);
            if (!impactResult)
            {
                clientGuiControl.Log.LogMessage(MessageType.Error, clientGuiControl.DBProvider.Error);
            }

            m_BottleMonitor.OverrideSensorFailure = impact;
            msg = string.Format("Override {0} bottle level sensor.", m_BottleMonitor.BottleTypeInfo.Type);
            clientGuiControl.Log.LogMessage(MessageType.Success, msg);
            return true;
        }

        return false;
    }

    // Check level sensor.
    ResetMessage();
    // The level sensor must report OnYes. On failure a waste or stock message is shown, and if the
    // bottle allows it the override toggle is revealed for the next press of Next.
    state = clientGuiControl.CheckBottleSensor(m_BottleMonitor.BottleTypeInfo.Type);
    if (state != StateType.OnYes)
    {
        MessageID id = MessageID.STOCK_LEVELS_SENSOR_FAIL;
        if (m_BottleMonitor.BottleTypeInfo.Type == BottleClassType.Waste)
        {
            id = MessageID.WASTE_LEVELS_SENSOR_FAIL;
        }

        if (m_Bottle.EnableSensorOverride)
        {
            OverrideLevelSensorPanel.Visibility = System.Windows.Visibility.Visible;
        }

        msg = GuiClientControl.StringResources.GetText(
            WorkflowType.Gen3Message,
            id.ToString());

        ReportError(msg);
        return false;
    }

    return true;
}

/// <summary>
/// True only means the run was started; the screen advances later from
/// ServiceProtocolCompleteLogic.
/// </summary>
private bool ConfirmPressureLogic()
{
    bool success = BeginRun();

    if (!success)
    {
        ReportError(m_Error);
    }

    return success;
}
        /// <summary>
        /// Looks up the bottle's pressure script group, estimates its duration, prepares the
        /// progress display and starts a service run. It returns false with a user-facing m_Error
        /// when the group is missing, and false after logging any exception.
        /// </summary>
        public bool BeginRun()
        {

            try
            {
                ResetMessage();

                TalviTo.Gen3.Database.ScriptGroup sg;
                sg = clientGuiControl.DBProvider.GetScriptGroupByNameAndType(m_Bottle.PressureScript, ScriptType.EXECUTABLE);
                if (sg == null)
                {
                    m_Error = clientGuiControl.DBProvider.Error;
                    clientGuiControl.Log.LogMessage(m_Error, true);
                    m_Error = GuiClientControl.StringResources.GetText(
                        WorkflowType.Gen3Message,
                        MessageID.ERR_8294_PROTOCOL_SCRIPT_SETTING_ERROR.ToString());
                    return false;
                }

                // Get estimated amount of time script will take.
                int totalSeconds = 0;
                // The estimate is the sum of each script file's processing time; files of 30 and
                // 45 seconds give 75 seconds as the bar maximum.
                TalviTo.Gen3.Database.ScriptFile[] sfs = clientGuiControl.DBProvider.GetScriptFilesByGroups(sg);
                foreach (TalviTo.Gen3.Database.ScriptFile sf in sfs)
                {
                    totalSeconds += sf.ProcessTimeInSeconds;
                }

                m_EstimatedScriptTime = new TimeSpan(0, 0, totalSeconds);

                // The override toggle is locked while the script runs and unlocked again in
                // ServiceProtocolCompleteLogic.
                OverrideLevelSensorPanel.IsEnabled = false;

                // With an estimate of zero the bar becomes indeterminate, since a maximum of 0
                // cannot show progress.
                ScriptProgBar.IsIndeterminate = (m_EstimatedScriptTime.TotalSeconds == 0 ? true : false);
                ScriptProgBar.Maximum = m_EstimatedScriptTime.TotalSeconds;
                ScriptProgBar.Value = 0;
                ScriptProgBar.Visibility = System.Windows.Visibility.Visible;

                ScriptProgText.Text = string.Empty;
                ScriptProgText.Visibility = System.Windows.Visibility.Visible;

                TalviTo.Gen3.Services.WorkflowMgr.Run run = new TalviTo.Gen3.Services.WorkflowMgr.Run();
                run.Name = clientGuiControl.GetNextServiceRunName(m_Bottle.PressureScript);
                run.User = "TalviTo";
                run.ScriptInfo = new TalviTo.Gen3.Services.WorkflowMgr.Script(sg.ID, null);

                // Set the start time to now only when we are ready to start timer
                m_ScriptStartTime = DateTime.Now;
                // This DispatcherTimer constructor starts the timer at once, ticking every second
                // on this window's dispatcher into ProgTimerTick.
                m_ProgTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Background, ProgTimerTick, this.Dispatcher);

                // Completion arrives later and asynchronously through
                // ServiceProtocolCompleteReceived.
                return clientGuiControl.WFProvider.StartServiceRun(run);
            }
            catch (Exception ex)
            {
                clientGuiControl.Log.LogMessage(ex.ToString(), true);
                return false;
            }
        }


        /// <summary>
        /// Goes through the four bottle types in a fixed order. For each it resets the monitor in
        /// the database and logs the resulting volume. It then copies four fields back from a
        /// backup taken before the reset, so the in-memory monitor keeps its earlier sensor
        /// override, days since replaced, instrument time and volume. The first missing monitor or
        /// database failure stops the loop with m_Error set.
        /// </summary>
        private bool ResetChangeReagentLogic()
{
    TalviTo.Gen3.Database.BottleMonitor bm = null;
    bool result;
    List<BottleClassType> bottles = new List<BottleClassType>();
    bottles.Add(BottleClassType.CYCLECLEANING);
    bottles.Add(BottleClassType.Elution);
    bottles.Add(BottleClassType.Waste);
    bottles.Add(BottleClassType.Immobilization);

    string log = string.Empty;
    string msg = string.Format(
        "Reset change reagent volumes.");
    clientGuiControl.Log.LogMessage(MessageType.Success, msg);

    foreach (BottleClassType bct in bottles)
    {
        bm = MonitorBottlesWindow.LookupBottleMonitor(bct);
        if (bm == null)
        {
            m_Error = string.Format(
                "Invalid {0} bottle monitor.",
                bct);
            return false;
        }

        // Copy taken before the reset; the fields restored below come from it.
        TalviTo.Gen3.Database.BottleMonitor bmBackup = new TalviTo.Gen3.Database.BottleMonitor(bm);

        result = clientGuiControl.DBProvider.ResetBottleMonitor(bm);
        if (!result)
        {
            m_Error = clientGuiControl.DBProvider.Error;
            return false;
        }

        // Logged after ResetBottleMonitor returns and before the restore, as type=volume pairs, so
        // it records the volume right after the reset call.
        log += string.Format("{0}={1},", bct, bm.VolumeLeft);

        bm.OverrideSensorFailure = bmBackup.OverrideSensorFailure;
        bm.DaysSinceReplaced = bmBackup.DaysSinceReplaced;
        bm.InstrumentTime = bmBackup.InstrumentTime;
        bm.VolumeLeft = bmBackup.VolumeLeft;
    }

    clientGuiControl.Log.LogMessage(MessageType.Success, log);
    return true;
}

/// <summary>
/// Commits the four monitors in the same order as reset and rollback. The first missing monitor or
/// failed commit stops the loop with m_Error set, so the bottles after it stay uncommitted.
/// </summary>
private bool CommitChangeReagentLogic()
{
    TalviTo.Gen3.Database.BottleMonitor bm = null;
    bool result;
    List<BottleClassType> bottles = new List<BottleClassType>();
    bottles.Add(BottleClassType.CYCLECLEANING);
    bottles.Add(BottleClassType.Elution);
    bottles.Add(BottleClassType.Waste);
    bottles.Add(BottleClassType.Immobilization);

    string log = string.Format(
        "Commit change reagent volumes.");
    clientGuiControl.Log.LogMessage(MessageType.Success, log);

    foreach (BottleClassType bct in bottles)
    {
        bm = MonitorBottlesWindow.LookupBottleMonitor(bct);
        if (bm == null)
        {
            m_Error = string.Format(
                "Invalid {0} bottle monitor.",
                bct);
            return false;
        }

        result = clientGuiControl.DBProvider.CommitBottleMonitor(bm);
        if (!result)
        {
            m_Error = clientGuiControl.DBProvider.Error;
            return false;
        }
    }

    return true;
}

/// <summary>
/// Returns true without doing anything when rollback is false. Otherwise it rolls back the four
/// monitors in order, stops at the first failure with m_Error set, and logs each volume after its
/// rollback.
/// </summary>
private bool RollbackChangeReagentLogic(bool rollback)
{
    if (rollback == false)
    {
        return true;
    }

    TalviTo.Gen3.Database.BottleMonitor bm = null;
    bool result;
    List<BottleClassType> bottles = new List<BottleClassType>();
    bottles.Add(BottleClassType.CYCLECLEANING);
    bottles.Add(BottleClassType.Elution);
    bottles.Add(BottleClassType.Waste);
    bottles.Add(BottleClassType.Immobilization);

    string log = string.Empty;
    string msg = string.Format(
        "Rollback change reagent volumes.");
    clientGuiControl.Log.LogMessage(MessageType.Success, msg);

    foreach (BottleClassType bct in bottles)
    {
        bm = MonitorBottlesWindow.LookupBottleMonitor(bct);
        if (bm == null)
        {
            m_Error = string.Format(
                "Invalid {0} bottle monitor.",
                bct);
            return false;
        }

        result = clientGuiControl.DBProvider.RollbackBottleMonitor(bm);
        if (!result)
        {
            m_Error = clientGuiControl.DBProvider.Error;
            return false;
        }

        log += string.Format("{0}={1},", bct, bm.VolumeLeft);
    }

    clientGuiControl.Log.LogMessage(MessageType.Success, log);
    return true;
}
        #endregion Support Functions

        #endregion Private Methods

        #region Events

        #region Control Events

        /// <summary>
        /// On the final screen it commits every monitor and closes without rollback, or shows the
        /// commit error and stays. On an InsertBottle screen it confirms the bottle, then either
        /// starts the pressure script, whose completion advances the screen, or advances at once.
        /// Every other screen advances directly.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            bool impactResult = false;

            if (m_ScreenNumber == MonitorBottlesWindow.ChangeReagentsScreenCount)
            {
                impactResult = CommitChangeReagentLogic();
                if (impactResult == false)
                {
                    clientGuiControl.Log.LogMessage(MessageType.Error, m_Error);
                    var cap = GuiClientControl.StringResources.GetText(WorkflowType.GENERAL, ControlElementType.Error);
                    MainWindow.ShowMessage(this, cap, m_Error);
                    return;
                }

                // No rollback here, because the commit has just succeeded.
                Dispose(false);
                return;
            }

            if (m_BottleScreenType == BottleScreenType.InsertBottle)
            {
                // Buttons are disabled while the checks run and re-enabled on each failure path;
                // after a successful script start they stay disabled while the script runs.
                EnableButtons(false);

                bool confirmBottle = ConfirmBottleLogic();
                if (confirmBottle == false)
                {
                    EnableButtons(true);
                    return;
                }

                // The pressure script runs only when both the instrument-wide pressure check and
                // this bottle's script flag are set.
                if (GuiClientControl.SysConfig.InstrumentGuiInfo.BottleLevelInfo.IncludePressureCheck
                    && m_Bottle.IncludeScript)
                {
                    bool confirmPressure = ConfirmPressureLogic();
                    if (confirmPressure == false)
                    {
                        EnableButtons(true);
                        return;
                    }
                }
                else
                {
                    EnableButtons(true);
                    ShowNextScreen();
                }
            }
            else
            {
                ShowNextScreen();
            }
        }

        /// <summary>
        /// Only an explicit false answer aborts; any other answer, including null, goes ahead.
        /// During a read the worker is terminated and worker_Completed later rolls back and closes;
        /// otherwise the window rolls back and closes at once.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            string[] tokens = null;
            bool? confirm = MainWindow.ConfirmMessage(this, WorkflowType.GENERAL, MessageID.GENERIC_CANCEL, tokens);
            if (confirm == false)
            {
                return;
            }

            if (m_bwMain.IsBusy)
            {
                // The task only queues work on the dispatcher; the window closes later from
                // worker_Completed.
                Task.Factory.StartNew(() => CancelBarcodePrepareLogic(true));
            }
            else
            {
                Dispose(true);
            }
        }

        private void ScanBarcodeButton_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the automatic read from the keypad view.
            ReadBarcodePrepareLogic();
        }

        private void ManualBarcodeButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops the running read without terminating, so worker_Completed opens the keypad
            // instead of closing the window.
            Task.Factory.StartNew(() => CancelBarcodePrepareLogic(false));
        }

        /// <summary>
        /// Runs on a task thread, so the control changes and Terminate are passed to the
        /// dispatcher. A true terminate comes from Cancel and makes worker_Completed close the
        /// window; false comes from the manual-entry button. An idle worker is left alone.
        /// </summary>
        private void CancelBarcodePrepareLogic(bool terminate)
        {
            if (!m_bwMain.IsBusy)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(()
            =>
            {
                ManualBarcodeButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                NextButton.IsEnabled = false;

                string msg = GuiClientControl.StringResources.GetText(
                    WorkflowType.Gen3Message,
                    MessageID.BARCODE_READ_CANCEL.ToString());
                ReportMessage(msg, true);

                m_bwMain.Terminate(terminate);
            }),
            DispatcherPriority.ApplicationIdle);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The four monitors are reset in the database before the first screen is built from
            // m_ScreenNumber.
            ResetChangeReagentLogic();

            AnimateWindow.ShowScreen(this);
            UpdateViewModel(m_ScreenNumber);
        }

        private void OverrideLevelSensorButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Validates the typed code with the same parse the worker uses. A Valid code advances; an
        /// Expired code asks retry or override and advances on override; other results show the
        /// mapped error. Blank input is ignored, and the parsed info is stored on the current
        /// monitor in every other case.
        /// </summary>
        private void TouchKeyboard_EnterKeyPressed()
        {
            string barcode = BarcodeTextBox.Text.Trim();
            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }

            ResetMessage();

            ErrorID ecode;
            string msg;
            string[] tokens = null;

            // Manual-entry messages use the bottle type name as the token, whereas
            // DisplayBarcodeMessage uses the buffer label.
            tokens = new string[] { m_BottleMonitor.BottleTypeInfo.Type.ToString() };

            TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType consumableType = DatabaseProvider.MapBottleTypeToConsumableType(m_BottleMonitor.BottleTypeInfo.Type);
            m_BottleMonitor.BarcodeInfo = clientGuiControl.DBProvider.ParseBarcode(consumableType, barcode);
            if (m_BottleMonitor.BarcodeInfo.IsValid == TalviTo.Gen3.Database.ValidateBarcodeType.Valid)
            {
                ReadBarcodeSuccess(barcode);
                return;
            }
            else if (m_BottleMonitor.BarcodeInfo.IsValid == TalviTo.Gen3.Database.ValidateBarcodeType.Expired)
            {
                ecode = ErrorID.BARCODE_EXPIRATION_DATE_ALERT;
                msg = GuiClientControl.StringResources.GetText(
                    WorkflowType.BARCODE_CONFIG,
                    ecode.ToString(),
                    tokens);

                bool? b = DisplayBarcodeExpired(msg);
                if ((b.HasValue == true) && (b.Value == true))
                {
                    ReadBarcodeSuccess(barcode);
                }
                else
                {
                    ecode = ErrorID.BARCODE_OVERRIDE_FAIL;
                    msg = GuiClientControl.StringResources.GetText(
                        WorkflowType.BARCODE_CONFIG,
                        ecode.ToString(),
                        tokens);

                    ReportError(msg);
                }

                return;
            }

            ecode = ReadBarcodeErrorLogic(m_BottleMonitor.BarcodeInfo.IsValid);
            bool isError = true;
            DisplayBarcodeMessage(ecode, isError);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help video named by the current bottle's configuration.
            VideoWindow window = new VideoWindow(this, m_Bottle.MovieName);
            window.Visibility = Visibility.Visible;
        }

        #endregion Control Events

        #region Service Events

        /// <summary>
        /// Signature used to pass progress events to Progress on the dispatcher.
        /// </summary>
        private delegate void WorkflowProgressDelegate(WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e);

        /// <summary>
        /// Logs each event's message as diagnostic, skipping busy and barcode-scan events; a null
        /// event array is ignored.
        /// </summary>
        private void Progress(WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
        {

            EventDataType[] edt = e.eventData;
            if (edt == null)
            {
                return;
            }

            foreach (TalviTo.Gen3.Services.WorkflowMgr.EventDataType d in edt)
            {
                switch (d.EventResult)
                {
                    case ResultType.BUSY:
                    case ResultType.SCAN_BARCODE_REQUEST:
                    case ResultType.SCAN_BARCODE_COMPLETE:
                        continue;
                }
                clientGuiControl.Log.LogMessage(MessageType.DIAGNOSTIC, d.EventMessage);
            }
        }

        /// <summary>
        /// The bar value is the seconds elapsed since BeginRun, and the text counts down the
        /// remaining estimate, clamped at zero. With a 75-second estimate and 20 seconds elapsed it
        /// shows 0:00:55; after 80 seconds it shows 0:00:00.
        /// </summary>
        private void ProgTimerTick(Object source, EventArgs e)
        {

            TimeSpan ts = DateTime.Now.Subtract(m_ScriptStartTime);
            ScriptProgBar.Value = ts.TotalSeconds;

            TimeSpan tl = m_EstimatedScriptTime.Subtract(ts);
            if (tl.TotalSeconds <= 0)
            {
                tl = new TimeSpan(0);
            }
            ScriptProgText.Text = tl.ToString(@"h\:mm\:ss");
        }

        private void WorkflowClient_ServiceProtocolProgressUpdateReceived(object sender, WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
        {
            // Invoke blocks the calling thread until Progress has run on the UI thread at
            // ApplicationIdle.
            this.Dispatcher.Invoke(new WorkflowProgressDelegate(Progress), DispatcherPriority.ApplicationIdle, new object[] { e });
        }

        private void WorkflowClient_ServiceProtocolCompleteReceived(object sender, WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e)
        {
            // Logs on the thread that raised the event, then queues the completion logic on the
            // dispatcher without waiting.
            string method = "ServiceProtocolCompleted";
            EventDataType edt = e.eventData;
            LogEventReceived(method, edt);

            this.Dispatcher.BeginInvoke(new Action(()
            =>
            {
                ServiceProtocolCompleteLogic(edt);
            }));
        }

        /// <summary>
        /// Stops and drops the progress timer, hides the progress display and unlocks the override
        /// toggle. A non-success result shows the event message and re-enables the buttons so Next
        /// can be pressed again; success advances to the next screen.
        /// </summary>
        private void ServiceProtocolCompleteLogic(EventDataType edt)
        {
            if (m_ProgTimer != null)
            {
                m_ProgTimer.Stop();
            }
            m_ProgTimer = null;
            ScriptProgBar.Visibility = System.Windows.Visibility.Hidden;
            ScriptProgText.Visibility = System.Windows.Visibility.Hidden;
            OverrideLevelSensorPanel.IsEnabled = true;

            if (edt.EventResult != ResultType.Success)
            {
                ReportError(edt.EventMessage);
                EnableButtons(true);
                return;
            }

            ShowNextScreen();
        }
        #endregion Service Events

        #region Private Methods

        #region Misc Logic

        private void LogScreenType()
        {
            string strOut = string.Format(
                "ScreenType={0}, ScreenNumber={1}",
                m_BottleScreenType,
                m_ScreenNumber);
            clientGuiControl.Log.LogMessage(MessageType.Success, strOut);
        }

        /// <summary>
        /// Null event data is logged as invalid instead of being read.
        /// </summary>
        private void LogEventReceived(string method, EventDataType edt)
        {
            string str = "";
            if (edt != null)
            {
                str = string.Format(
                    "Method={0}, Result={1}, UserAction={2}, CurrentProcess={3}, Message={4}",
                    method,
                    edt.EventResult,
                    edt.UserAction,
                    edt.CurrentProcess,
                    edt.EventMessage);
            }
            else
            {
                str = string.Format("Method={0}, Invalid event data type.", method);
            }
            clientGuiControl.Log.LogMessage(MessageType.Success, str);
        }
        #endregion Misc Logic

        #region Messaging Methods

        /// <summary>
        /// Report an error to the user.
        /// </summary>
        /// <param name="error">Error to be reported.</param>
        private void ReportError(string error)
        {
            MessagingTextBlock.Foreground = (Brush)Application.Current.FindResource("TalviToErrorBrush");
            MessagingTextBlock.Text = error;
        }

        /// <summary>
        /// With reset true the brush first returns to normal, so the message does not keep the
        /// error colour left by ReportError.
        /// </summary>
        private void ReportMessage(string message, bool reset)
        {
            if (reset) { ResetMessage(); }
            MessagingTextBlock.Text = message;
        }

        /// <summary>
        /// Clear the message window.
        /// </summary>
        private void ResetMessage()
        {
            MessagingTextBlock.Foreground = (Brush)Application.Current.FindResource("TalviToForegroundBrush");
            MessagingTextBlock.Text = string.Empty;
        }
        #endregion Messaging Methods
        #endregion Private Methods
        #endregion Events
    }
}
