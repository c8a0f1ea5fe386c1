using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Gen3Gui.Controls;
using Gen3Gui.ViewModels;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for AdministrationWindow.xaml
    /// </summary>
    public partial class AdministrationWindow : Gen3Gui.Windows.TalviToWindow
    {
        #region Data Members
        /// <summary>
        /// USB drive path for uploading RLFs.
        /// </summary>
        public String Drive;

        /// <summary>
        /// Upload files window.
        /// </summary>
        private UploadRLFWindow m_UploadRLFScreen;

        /// <summary>
        /// Select RLFs window.
        /// </summary>
        private UploadSelectWindow m_SelectRLFScreen;

        /// <summary>
        /// Configuration screen.
        /// </summary>
        private ConfigurationWindow m_ConfigurationScreen;


        /// <summary>
        /// Run select screen.
        /// </summary>
        private RunSelectWindow m_SelectRunScreen;

       
        /// <summary>
        /// The list of RLFs selected to upload.
        /// </summary>
        public List<UploadableItem> RLFsSelected;

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdministrationWindow"/> class.
        /// </summary>
        public AdministrationWindow()
        {
            // Screen text can only be filled after InitializeComponent has created the named
            // controls.
            InitializeComponent();
            InitializeScreenText();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initialize screen text.
        /// </summary>
        private void InitializeScreenText()
        {
            // screen level text
            TalviTo.Gen3.Core.WorkflowType wt = TalviTo.Gen3.Core.WorkflowType.Gen3Administration;
            TalviTo.Gen3.Core.ScreenType st = TalviTo.Gen3.Core.ScreenType.MaintenanceManager;
            TalviTo.Gen3.Core.TextType textType = TalviTo.Gen3.Core.TextType.Heading;
            String text = GuiClientControl.StringResources.GetWorkflowText(wt, st, textType);
            TitleTextBlock.Text = text;

            // buttons in order they appear.
            TalviTo.Gen3.Core.ButtonType buttonType = TalviTo.Gen3.Core.ButtonType.Bottles;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, buttonType);
            MonitorBottlesButton.Content = text;

            buttonType = TalviTo.Gen3.Core.ButtonType.UploadRLF;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, buttonType);
            UploadRLFButton.Content = text;
            // Hidden rather than Collapsed, so the button keeps its layout slot and the other
            // buttons do not move.
            Visibility vis = GuiClientControl.Gui.MaintenanceScreen.ShowUploadRLFButton ? Visibility.Visible : Visibility.Hidden;
            UploadRLFButton.Visibility = vis;

            buttonType = TalviTo.Gen3.Core.ButtonType.Configuration;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, buttonType);
            ConfigurationButton.Content = text;

            buttonType = TalviTo.Gen3.Core.ButtonType.PowerOff;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, buttonType);
            PowerOffButton.Content = text;

            buttonType = TalviTo.Gen3.Core.ButtonType.Back;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, buttonType);
            CancelButton.Content = text;
        }

        /// <summary>
        /// Initialize child screens.
        /// </summary>
        private void InitializeChildScreens()
        {
            // Child screens are created only in the Loaded handler. Until then the fields are
            // null, which is why Dispose null-checks each one.
            m_ConfigurationScreen = new ConfigurationWindow();
            m_ConfigurationScreen.Owner = this;

            m_SelectRunScreen = new RunSelectWindow(TalviTo.Gen3.Core.WorkflowType.ExportData);
            m_SelectRunScreen.Owner = this;


            m_UploadRLFScreen = new UploadRLFWindow();
            m_UploadRLFScreen.Owner = this;

            m_SelectRLFScreen = new UploadSelectWindow(new UploadRLFViewModel());
            m_SelectRLFScreen.Owner = this;

        }

        /// <summary>
        /// Initializes the button icons.
        /// </summary>
        private void InitializeControls()
        {
            MonitorBottlesButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.ReagentsWaste);
            UploadRLFButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.UploadCodeSet);
            ConfigurationButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Configuration);
            PowerOffButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.PowerOff);
        }

        /// <summary>
        /// Dispose child screens before closing.
        /// </summary>
        public void Dispose()
        {
            // The configuration screen is disposed while the others are only closed. This window
            // is closed last, after its owned screens.
            if (m_ConfigurationScreen != null)
            {
                m_ConfigurationScreen.Dispose();
            }
            if (m_SelectRunScreen != null)
            {
                m_SelectRunScreen.Close();
            }
            if (m_UploadRLFScreen != null)
            {
                m_UploadRLFScreen.Close();
            }
            if (m_SelectRLFScreen != null)
            {
                m_SelectRLFScreen.Close();
            }
            Close();
        }

        /// <summary>
        /// Show the screen selected.
        /// </summary>
        /// <returns>true, for success, false for unable (ex. no drive or no files)</returns>
        private bool ShowNextScreen(
            TalviTo.Gen3.Core.ScreenType st)
        {
            // default to screen found at index
            bool ok = true;
            // Only MonitorBottleLevels can return false. Screen types without a case, such as
            // SystemInformation, show nothing and leave ok true.
            switch (st)
            {
                case TalviTo.Gen3.Core.ScreenType.RunSelect:
                    // data export screen
                    m_SelectRunScreen.DownloadType = DownloadDataWindow.DownloadLoadType.Logs;
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
                case TalviTo.Gen3.Core.ScreenType.MonitorBottleLevels:
                    // remap
                    MainWindow parent = (MainWindow)Owner;
                    ok = parent.ShowScreen(TalviTo.Gen3.Core.WorkflowType.Gen3Administration, TalviTo.Gen3.Core.ScreenType.MonitorBottleLevels);
                    break;
                case TalviTo.Gen3.Core.ScreenType.UploadSelect:
                    // upload select screen
                    AnimateWindow.ShowScreen(m_SelectRLFScreen);
                    break;
                case TalviTo.Gen3.Core.ScreenType.UploadRLF:
                    // upload rlf screen
                    m_UploadRLFScreen.Setup(RLFsSelected);
                    AnimateWindow.ShowScreen(m_UploadRLFScreen);
                    break;
                case TalviTo.Gen3.Core.ScreenType.Configuration:
                    // configuration screen
                    AnimateWindow.ShowScreen(m_ConfigurationScreen);
                    break;
                
            }
            return ok;
        }

        /// <summary>
        /// Show the next screen.
        /// </summary>
        public void ShowScreen(
            TalviTo.Gen3.Core.ScreenType st)
        {
            bool ok = true;
            // This window is hidden only when the next screen reports success. On failure the user
            // stays on this screen.
            ok = ShowNextScreen(st);
            if (ok == true)
            {
                // hide this screen and return
                AnimateWindow.HideScreen(this);
            }
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// Window was loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaintenanceMgrWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Children are created first so that ShowScreen calls from the buttons find them.
            // Icons are bound before the window is animated in.
            InitializeChildScreens();
            InitializeControls();
            AnimateWindow.ShowScreen(this);
        }

        /// <summary>
        /// Monitor bottles button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonitorBottlesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(TalviTo.Gen3.Core.ScreenType.MonitorBottleLevels);
        }

        private void SysInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(TalviTo.Gen3.Core.ScreenType.SystemInformation);
        }

        /// <summary>
        /// RLF upload button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadRLFButton_Click(object sender, RoutedEventArgs e)
        {
            // The removable-drive check gets this window as owner. When it fails, no screen change
            // happens.
            bool ok = GuiClientControl.CheckForRemovableDrive(this);
            if (ok == false)
            {
                return;
            }

            ShowScreen(TalviTo.Gen3.Core.ScreenType.UploadSelect);
        }

        /// <summary>
        /// Configuration button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(TalviTo.Gen3.Core.ScreenType.Configuration);
        }

        /// <summary>
        /// PowerOff button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            // pop confirmation window
            String title = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Global, TalviTo.Gen3.Core.ControlElementType.Instruction);
            String msg = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Cancel,
                TalviTo.Gen3.Core.MessageID.PowerOff.ToString());
            String yes = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Global, TalviTo.Gen3.Core.ControlElementType.Button);
            String no = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Global, TalviTo.Gen3.Core.ControlElementType.Cancel);
            // Only an explicit false cancels. A null result, where the dialog closed without a
            // choice, goes on to power off.
            bool? result = MainWindow.ShowConfirm(this, title, msg, yes, no);
            if (result == false)
            {
                // client canceled shutdown process
                return;
            }
            // power off signal confirmed.

            // bring up main window.
            MainWindow parent = (MainWindow)Owner;
            AnimateWindow.ShowScreen(parent);
            AnimateWindow.HideScreen(this);

            // power off machine after async message gets a chance to process
            Task.Factory.StartNew(() => parent.ShutdownHardware());
        }

        /// <summary>
        /// Cancel button was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The owner is shown before this window is hidden, so no moment passes with neither
            // screen visible.
            AnimateWindow.ShowScreen(Owner);
            AnimateWindow.HideScreen(this);
        }

        #endregion


    }
}
