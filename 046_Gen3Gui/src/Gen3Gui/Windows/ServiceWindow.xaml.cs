/*
 * Lists the service workflows available to a user and opens a detail window for the one that is
 * tapped. Setting User rebuilds the texts and replaces the DataContext with a new model from
 * ServiceWorkflowDataModel.Create. The script-upload window is built once in the constructor and
 * reused; Dispose closes it along with this window. Navigation hides this window rather than
 * closing it, so it can be shown again later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Gen3Gui.ViewModels;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using UserAccount = TalviTo.Gen3.Database.UserAccount;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for ServiceWindow.xaml
    /// </summary>
    public partial class ServiceWindow :TalviToWindow
    {
        private UserAccount m_User;
        private UploadSelectWindow m_ScriptPkgSelectWindow;

        /// <summary>
        /// Write-only; each assignment reloads the texts and rebuilds the list for the new user.
        /// </summary>
        public UserAccount User
        {
            set
            {
                m_User = value;
                InitializeScreenText();
                RefreshViewModel();
            }
        }

        public ServiceWindow()
        {
            InitializeComponent();
            InitializeScreenText();
            m_ScriptPkgSelectWindow = new UploadSelectWindow(new UploadScriptPackageViewModel());
        }

        public void RefreshViewModel()
        {
            this.DataContext = ServiceWorkflowDataModel.Create(m_User);
        }

        private void InitializeScreenText()
        {
            WorkflowType wf = WorkflowType.ServiceMgr;
            ScreenType scr = ScreenType.Service;

            string scrTitle = GuiClientControl.StringResources.GetWorkflowText(wf, scr, TextType.Header);

            TitleTextBlock.Text = scrTitle;

            TypeFilterTextBlock.Text = GuiClientControl.StringResources.GetText( WorkflowType.CommonScreens, ControlElementType.TypeFilter);

            string btnText = GuiClientControl.StringResources.GetWorkflowText(wf, scr, ButtonType.UploadScript);
            UploadButton.Content = btnText;

            ControlElementType uid = ControlElementType.ButtonBack;
            btnText = GuiClientControl.StringResources.GetText(WorkflowType.CommonScreens, uid);
            CancelButton.Content = btnText;
        }

        /// <summary>
        /// Closes the reused upload window first so it does not outlive this one.
        /// </summary>
        public void Dispose()
        {
            if (m_ScriptPkgSelectWindow != null)
            {
                m_ScriptPkgSelectWindow.Close();
            }
            Close();
        }

        /// <summary>
        /// Clearing DataContext empties the list while the window is hidden; setting User or
        /// calling RefreshViewModel fills it again.
        /// </summary>
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DataContext = null;
            AnimateWindow.ShowScreen(Owner);
            AnimateWindow.HideScreen(this);
        }

        private void UploadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_ScriptPkgSelectWindow.Owner = this;
            AnimateWindow.ShowScreen(m_ScriptPkgSelectWindow);
            AnimateWindow.HideScreen(this);
        }

        private void WorkflowList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           OpenDetails();
        }

        /// <summary>
        /// Clearing the selection whenever the window is reactivated lets the same workflow be
        /// tapped and opened again.
        /// </summary>
        private void ServiceMgrWindow_Activated(object sender, EventArgs e)
        {
            WorkflowList.SelectedItem = null;
        }

        /// <summary>
        /// Does nothing when no ServiceWorkflowItem is selected. The details window is owned by
        /// this one, and its Back button returns here through Owner.
        /// </summary>
        private void OpenDetails()
        {
            ServiceWorkflowItem workflow = WorkflowList.SelectedItem as ServiceWorkflowItem;
            if (workflow != null)
            {
                AnimateWindow.ShowScreen(new ServiceDetailsWindow(workflow){ Owner = this });
                AnimateWindow.HideScreen(this);

            }
        }
    }
}
