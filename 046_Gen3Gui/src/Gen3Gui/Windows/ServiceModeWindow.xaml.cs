/*
 * Shows the service-mode menu and sends the user on to the fluidics service screen, the
 * delete-runs run selector, or out of the application to launch external tools. The constructor
 * fills in localized labels and button icons, but the two child windows are only created in the
 * Loaded handler, so the button handlers rely on Loaded having already run. The fluidics button
 * copies the current user into the service screen, then swaps to it and hides this window. The
 * delete-runs button opens the run selector and leaves this window visible. The imaging and
 * explorer buttons kill the shell process, start explorer and shut the whole application down.
 */
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using UserAccount = TalviTo.Gen3.Database.UserAccount;

namespace Gen3Gui.Windows
{
	public partial class ServiceModeWindow : TalviToWindow
	{		
		#region Members
		/// <summary>
		/// Null until the Loaded handler calls InitializeChildScreens, which is why Dispose checks
		/// it before use.
		/// </summary>
		private ServiceWindow m_ServiceScreen;
		/// <summary>
		/// Copied into the service screen when it is created and again on each fluidics click, so a
		/// user assigned after Loaded still reaches that screen.
		/// </summary>
		private UserAccount m_User;
        private RunSelectWindow m_SelectRunScreen;
		#endregion

		#region Constructors
		public ServiceModeWindow()
		{
			InitializeComponent();
			InitializeScreenText();
			InitializeControls();
		}

		#endregion

		#region Private Method
		/// <summary>
		/// Each label is looked up by the administration workflow, the service-mode screen and a
		/// text or button type. The delete-runs label is the exception: it comes from GetText with
		/// the Info workflow and a control element.
		/// </summary>
		private void InitializeScreenText()
		{
			WorkflowType wft = WorkflowType.Gen3Administration;
			ScreenType sct = ScreenType.ServiceMode;
            string text;

            TextType tt = TextType.Screen;
			text = GuiClientControl.StringResources.GetWorkflowText(wft, sct, tt);
			TitleTextBlock.Text = text;

			ButtonType bt = ButtonType.FluidicsServTool;
			text = GuiClientControl.StringResources.GetWorkflowText(wft, sct, bt);
			FluidicsServToolButton.Content = text;

			bt = ButtonType.ImagingServTool;
			text = GuiClientControl.StringResources.GetWorkflowText(wft, sct, bt);
			ImagingServToolButton.Content = text;

			bt = ButtonType.Explorer;
			text = GuiClientControl.StringResources.GetWorkflowText(wft, sct, bt);
			ExplorerButton.Content = text;

			text = GuiClientControl.StringResources.GetText(WorkflowType.Info, ControlElementType.DeleteRuns);
			DeleteRunsButton.Content = text;

			bt = ButtonType.Close;
			text = GuiClientControl.StringResources.GetWorkflowText(wft, sct, bt);
			CancelButton.Content = text;
		}

		/// <summary>
		/// Both child windows get this window as Owner. The run selector is built for the
		/// delete-runs workflow.
		/// </summary>
		private void InitializeChildScreens()
		{
            m_ServiceScreen = new ServiceWindow();
            m_ServiceScreen.User = m_User;
            m_ServiceScreen.Owner = this;

            m_SelectRunScreen = new RunSelectWindow(WorkflowType.Gen3DeleteRuns);
            m_SelectRunScreen.Owner = this;
		}

        private void InitializeControls()
        {
            FluidicsServToolButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.ServiceTool);
            ImagingServToolButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Imaging);
            ExplorerButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Explorer);
            DeleteRunsButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.DeleteRuns);
        }

		/// <summary>
		/// Child screens are released before this window closes. The service screen is disposed and
		/// the run selector is closed.
		/// </summary>
		public void Dispose()
		{
			// Dispose of all child screens
			if (null != m_ServiceScreen)
			{
				m_ServiceScreen.Dispose();
			}

            if (null != m_SelectRunScreen)
            {
                m_SelectRunScreen.Close();
            }

			// Close this screen
			Close();
		}
		#endregion

		#region Public Properties
		public UserAccount User
		{
			set { m_User = value; }
			get { return m_User; }
		}
		#endregion

		#region Public Methods
		#endregion

		#region Private Methods
		/// <summary>
		/// The cast throws InvalidCastException if Owner is not a MainWindow. The parent screen is
		/// shown before this one is hidden.
		/// </summary>
		private void ShowParentScreen(WorkflowType wt, ScreenType st)
		{
			MainWindow m = (MainWindow)this.Owner;
			m.ShowScreen(wt, st);
			AnimateWindow.HideScreen(this);
		}

		/// <summary>
		/// Only ServicePath and RunSelect are handled. Any other screen type does nothing, and
		/// ShowScreen would then hide this window with nothing shown in its place.
		/// </summary>
		private void ShowNextScreen(ScreenType st)
		{
			switch (st)
			{
				// Go to next workflow
				case ScreenType.ServicePath:
					AnimateWindow.ShowScreen(m_ServiceScreen);
					break;
                case ScreenType.RunSelect:
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
			}
		}

		/// <summary>
		/// The target is shown before this window is hidden, so at no point is neither window
		/// visible.
		/// </summary>
		public void ShowScreen(ScreenType st)
		{
			ShowNextScreen(st);
			AnimateWindow.HideScreen(this);
		}
		#endregion

		#region TalviTo Event Handlers
		#endregion

		#region WPF Methods
		/// <summary>
		/// Child windows are built here rather than in the constructor. The handlers below depend
		/// on them existing.
		/// </summary>
		private void ServiceModeWindow_Loaded(object sender, RoutedEventArgs e)
		{
			InitializeChildScreens();
			AnimateWindow.ShowScreen(this);
		}
		#endregion

		#region WPF Event Handlers
		private void FluidicsServToolButton_Click(object sender, RoutedEventArgs e)
		{
			// Refreshed on every click so the service screen gets whatever User currently holds.
			m_ServiceScreen.User = m_User;
			ShowScreen(ScreenType.ServicePath);
		}

		private void ImagingServToolButton_Click(object sender, RoutedEventArgs e)
		{
			// Used to wrap the tool path in double quotes inside the explorer arguments.
			char quote = '\"';

            // Stop guiclientcontrol from running so it does not stop the service tool
            clientGuiControl.Log.LogMessage(MessageType.Information, string.Format("Killing shell process"));
            Helpers.KillShellProcess();

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "explorer.exe";
            // A plain explorer instance is started and given time to reach input idle before the
            // second launch, which passes the tool path.
            System.Diagnostics.Process explorerStart = System.Diagnostics.Process.Start(startInfo);
            explorerStart.WaitForInputIdle();
            startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "explorer.exe";
            startInfo.Arguments = "/e, " + quote + @"C:\TalviTo\nCounter\NDAServiceTool.exe" + quote;
            explorerStart = System.Diagnostics.Process.Start(startInfo);
            explorerStart.WaitForInputIdle();
            // The whole GUI application exits once the external tool is launched.
            Application.Current.Shutdown();
        }

        private void ExplorerButton_Click(object sender, RoutedEventArgs e)
        {
            // Stop guiclientcontrol from running
            clientGuiControl.Log.LogMessage(MessageType.Information, string.Format("Killing shell process"));
            Helpers.KillShellProcess();

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "explorer.exe";
            System.Diagnostics.Process explorerStart = System.Diagnostics.Process.Start(startInfo);
            explorerStart.WaitForInputIdle();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns to the owner by animation only. The child windows are neither closed nor
        /// disposed.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            AnimateWindow.ShowScreen(this.Owner);
            AnimateWindow.HideScreen(this);
        }

        private void DeleteRunsButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike ShowScreen, this window is not hidden, so the run selector appears over it.
            ShowNextScreen(ScreenType.RunSelect);
        }
        #endregion



    }
}
