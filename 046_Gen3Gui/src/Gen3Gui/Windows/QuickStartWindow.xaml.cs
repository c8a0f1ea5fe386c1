/*
 * Lets the user pick a code set and a protocol for a quick run, then builds a run template through
 * the shared client control and hands control to the owning main window's create-run screen.
 * Screen text is loaded from string resources at construction and again each time the window
 * becomes visible, while the upload child windows are created only once the window has loaded. The
 * list and combo box handlers record each selection in the view model, and the Next handler reads
 * those selections back. The owner must be a MainWindow, because the Next, Cancel and Back
 * handlers cast it to one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SysWindows = System.Windows;
using WpfKb.Controls;

using Gen3Gui.ViewModels;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;

using static Gen3Gui.GuiClientControl;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for QuickStartWindow.xaml
    /// </summary>
    public partial class QuickStartWindow : TalviToWindow
    {
        #region Members

        /// <summary>
        /// Fixed to QuickRun by the constructor and used as the screen key for every workflow text
        /// lookup.
        /// </summary>
        private TalviTo.Gen3.Core.ScreenType m_ScreenType;
        private UploadRLFWindow m_UploadRLFScreen;
        private UploadSelectWindow m_SelectRLFScreen;
        /// <summary>
        /// Not assigned in this class; ShowNextScreen passes it to the upload window when the
        /// UploadRLF screen is requested.
        /// </summary>
        public List<UploadableItem> RLFsSelected;
        private QuickStartViewModel m_ViewModel;
        /// <summary>
        /// Static, so these are shared by every instance, and each call to UpdateInstructions
        /// overwrites both.
        /// </summary>
        public static string InstructionWithoutProtocol;
        public static string InstructionWithProtocol;
        #endregion

        public QuickStartWindow()
        {
            InitializeComponent();
            m_ScreenType = ScreenType.QuickRun;
            // The view model must exist before any handler runs, because every selection and
            // visibility handler writes to it.
            CreateViewModel();
            InitializeScreenText();
        }

        private void CreateViewModel()
        {
            m_ViewModel = new QuickStartViewModel();
            m_ViewModel.Owner = this;
            this.DataContext = m_ViewModel;
        }

        #region Methods

        /// <summary>
        /// Startup texts replace the XAML defaults only when the lookup returns a non-empty string.
        /// The QuickStart element texts further down are assigned unconditionally.
        /// </summary>
        private void InitializeScreenText()
        {
            string st;

            WorkflowType workflowType = WorkflowType.Startup;
            ScreenType screenType = m_ScreenType;

            workflowType = WorkflowType.Startup;
            TextType tt = TextType.Title;
            st = StringResources.GetWorkflowText(workflowType, screenType, tt);
            if (!string.IsNullOrEmpty(st)) {
                TitleTextBlock.Text = st;
            }

            UpdateInstructions();

            workflowType = WorkflowType.Startup;
            ButtonType buttonType = ButtonType.Next;
            st = StringResources.GetWorkflowText(workflowType, screenType, buttonType);
            if (!string.IsNullOrEmpty(st)) {
                NextButton.Content = st;
            }

            buttonType = ButtonType.Cancel;
            st = StringResources.GetWorkflowText(workflowType, screenType, buttonType);
            if (!string.IsNullOrEmpty(st)) {
                CancelButton.Content = st;
            }

            buttonType = ButtonType.Back;
            st = StringResources.GetWorkflowText(workflowType, screenType, buttonType);
            if (!string.IsNullOrEmpty(st)) {
                BackButton.Content = st;
            }

            // text that is independent of screen type
            workflowType = WorkflowType.QuickStart;

            ControlElementType elemType = ControlElementType.RunNameTextBlock;
            RunNameTextBlock.Text = StringResources.GetText(workflowType, elemType);

            elemType = ControlElementType.CodeSetTextBlock;
            CodeSetTextBlock.Text = StringResources.GetText(workflowType, elemType);

            elemType = ControlElementType.ProtocolTextBlock;
            ProtocolTextBlock.Text = StringResources.GetText(workflowType, elemType);

            //For the upload button ...
            elemType = ControlElementType.ButtonUpload;
            UploadButton.Content = StringResources.GetText(workflowType, elemType);
        }

        /// <summary>
        /// Loads both instruction variants into the static fields: the Startup workflow instruction
        /// for this screen type, and the QuickStart workflow instruction element.
        /// </summary>
        private void UpdateInstructions()
        {
            WorkflowType workflowType = WorkflowType.Startup;
            ScreenType screenType = m_ScreenType;

            TextType tt = TextType.Instruction;
            InstructionWithoutProtocol = StringResources.GetWorkflowText(workflowType, screenType, tt);

            workflowType = WorkflowType.QuickStart;
            ControlElementType elemType = ControlElementType.Instruction;
            InstructionWithProtocol = StringResources.GetText(workflowType, elemType);
        }

        private void InitializeControls()
        {
            UploadButton.DataContext = ButtonImageItem.CreateNewItem(
                ButtonImageItem.IconType.UploadCodeSet);
        }

        /// <summary>
        /// Runs from Window_Loaded, so ShowNextScreen should only be called after the window has
        /// loaded and these fields are set.
        /// </summary>
        private void InitializeChildScreens()
        {
            m_UploadRLFScreen = new UploadRLFWindow();
            m_UploadRLFScreen.Owner = this;

            m_SelectRLFScreen = new UploadSelectWindow(new UploadRLFViewModel());
            m_SelectRLFScreen.Owner = this;

        }

        /// <summary>
        /// Closes whichever child windows were created, then closes this window.
        /// </summary>
        public void Dispose()
        {
            if (m_UploadRLFScreen != null) {
                m_UploadRLFScreen.Close();
            }
            if (m_SelectRLFScreen != null) {
                m_SelectRLFScreen.Close();
            }
            Close();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// RLFSelect shows the select window over this one. UploadRLF first hands RLFsSelected to
        /// the upload window, then shows it and hides this window.
        /// </summary>
        private void ShowNextScreen(ScreenType st)
        {
            if (st == ScreenType.RLFSelect) {
                AnimateWindow.ShowScreen(m_SelectRLFScreen);
            }
            else if (st == ScreenType.UploadRLF) {
                m_UploadRLFScreen.Setup(RLFsSelected);
                AnimateWindow.ShowScreen(m_UploadRLFScreen);
                AnimateWindow.HideScreen(this);
            }
        }

        public void ShowScreen(ScreenType st)
        {
            ShowNextScreen(st);
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeChildScreens();
            InitializeControls();
        }

        /// <summary>
        /// Mirrors visibility into the view model, and reloads all screen text every time the
        /// window is shown so that the static instruction strings are refreshed.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool show = (bool)e.NewValue;
            m_ViewModel.WindowIsVisible = show ? Visibility.Visible : Visibility.Hidden;
            if (show) {
                InitializeScreenText();
            }
        }

        /// <summary>
        /// Both a code set and a protocol must be selected. The code set name is stored before the
        /// protocol check, so it stays on the data item even when the method returns early because
        /// no protocol is selected.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_ViewModel.SelectedCodeSetItem == null) {
                return;
            }
            m_ViewModel.QuickStartDataItem.Codeset = m_ViewModel.SelectedCodeSetItem.Name;

            if (m_ViewModel.SelectedProtocolItem == null) {
                return;
            }

            m_ViewModel.QuickStartDataItem.Protocol = m_ViewModel.SelectedProtocolItem.Name;
            m_ViewModel.QuickStartDataItem.CardBarcode = clientGuiControl.CardBarcode;

            clientGuiControl.DatabaseRun = clientGuiControl.CreateQuickRunTemplate(
                m_ViewModel.QuickStartDataItem, m_ViewModel.SelectedProtocolItem.ScriptGroup);

            // PreviousScreenType is set before switching so the main window can tell that the
            // create-run screen was reached from the quick run.
            MainWindow mw = (MainWindow)Owner;
            mw.PreviousScreenType = ScreenType.QuickRun;
            mw.ShowScreen(WorkflowType.Startup, ScreenType.CreateRun);
        }

        /// <summary>
        /// Cancel leads to the maintenance screen, not back to run selection.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)Owner;
            mw.ShowScreen(WorkflowType.Maintenance, ScreenType.Maintenance);
            AnimateWindow.HideScreen(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)Owner;
            mw.ShowScreen(WorkflowType.Startup, ScreenType.RunSelect);
            AnimateWindow.HideScreen(this);
        }

        /// <summary>
        /// Setting SelectedItem raises CodeSetListBox_SelectionChanged, which updates the view
        /// model the same way a user click does.
        /// </summary>
        public void SelectCodesetItem(DataItem di)
        {
            CodeSetListBox.SelectedItem = di;
        }

        private void CodeSetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so clearing the list keeps the previous code set and
            // its flag.
            DataItem item = (DataItem)CodeSetListBox.SelectedItem;

            if (item == null) {
                return;
            }

            m_ViewModel.SelectedCodeSetItem = item;
            m_ViewModel.IsCodeSetSelected = true;
            // IsRunReview becomes true only once both a code set and a protocol have been chosen,
            // in either order.
            m_ViewModel.IsRunReview = m_ViewModel.IsProtocolSelected && m_ViewModel.IsCodeSetSelected ? true : false;
        }

        private void ProtocolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScriptGroupItem item = (ScriptGroupItem)ProtocolComboBox.SelectedItem;

            if (item == null) {
                return;
            }

            m_ViewModel.SelectedProtocolItem = item;
            m_ViewModel.IsProtocolSelected = true;
            m_ViewModel.IsRunReview = m_ViewModel.IsProtocolSelected && m_ViewModel.IsCodeSetSelected ? true : false;
        }

        /// <summary>
        /// Stops when the removable drive check fails; otherwise it opens the selection window.
        /// </summary>
        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            if (!GuiClientControl.CheckForRemovableDrive(this)) {
                return;
            }
            ShowScreen(ScreenType.RLFSelect);
        }

    }
}
