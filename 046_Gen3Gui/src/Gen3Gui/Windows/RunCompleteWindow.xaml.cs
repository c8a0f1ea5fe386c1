/*
 * Drives the run-complete screen: the constructor sets the screen text, a one-second timer and a
 * view model bound to the run details list, and Setup passes an event to the view model's system
 * alert and shows the Next and Download buttons. Becoming visible resets the elapsed-time display
 * to zero and starts the timer, and being hidden stops it, so the counter measures time since the
 * screen was last shown. Download checks for a removable drive when USB download is configured,
 * puts the current database run into RunsSelected and hands that list to a worker window created
 * on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace Gen3Gui.Windows
{
	public partial class RunCompleteWindow : TalviToWindow
	{
		#region define window attributes

		private string m_Error;
		private ScreenType m_ScreenType;
		private EventDataType m_EventDataType;
		private WorkerWindow m_WorkerScreen;
		/// <summary>
		/// Holds the runs handed to the worker window; RunDownloadLogic clears it and adds only the
		/// current database run, so after a successful download check it holds exactly one item.
		/// </summary>
		public List<RunItem> RunsSelected; 
		private RunCompleteViewModel m_ViewModel;
		private DispatcherTimer m_DispatcherTimer;
		private TimeSpan m_ElapsedTime;
        private Object timeLock = "timeLock";

		#endregion

		#region initialization

		public RunCompleteWindow()
		{
			InitializeComponent();

			m_ScreenType = ScreenType.RunComplete;

			InitializeScreenText();
			InitializeTimers();
			CreateViewModel();
		}

		/// <summary>
		/// Create the view model.
		/// </summary>
		private void CreateViewModel()
		{
			m_ViewModel = new RunCompleteViewModel();

			m_ViewModel.Owner = this;
			// The details list shows the view model's data; SetBinding is called only after Owner
			// and DataContext are set.
			RunDetailsView.DataContext = m_ViewModel;

			RunsSelected = new List<RunItem>();

			m_ViewModel.SetBinding();
		}

		public void Setup( EventDataType edt )
		{
			m_EventDataType = edt;

			m_ViewModel.SetSystemAlert( edt );

			InitializeScreenText();
			InitializeScreenControls();
		}

		private void InitializeScreenText()
		{
			WorkflowType workflowType = WorkflowType.Analyze;
			ScreenType screenType = m_ScreenType;
			TextType textType = TextType.Title;

			TitleTextBlock.Text = GuiClientControl.StringResources.GetWorkflowText( workflowType, m_ScreenType, textType );

			ButtonType buttonType = ButtonType.Next;
			NextButton.Content = GuiClientControl.StringResources.GetWorkflowText( workflowType, m_ScreenType, buttonType );

			buttonType = ButtonType.Download;
			DownloadButton.Content = GuiClientControl.StringResources.GetWorkflowText( workflowType, screenType, buttonType );

			workflowType = WorkflowType.Control;

			// The cast needs the details list to use a GridView with at least two columns; column
			// 0 gets the title header and column 1 the value header.
			GridView gridView = ( GridView )RunDetailsView.View;

			GridViewColumn gridViewColumn = null;

			ControlElementType controlElementType = ControlElementType.HeaderSystemTitle;
			gridViewColumn = gridView.Columns[ 0 ];
			gridViewColumn.Header = GuiClientControl.StringResources.GetText( workflowType, controlElementType );

			controlElementType = ControlElementType.HeaderSystemValue;
			gridViewColumn = gridView.Columns[ 1 ];
			gridViewColumn.Header = GuiClientControl.StringResources.GetText( workflowType, controlElementType );

			controlElementType = ControlElementType.RunStatusElapsedTitle;
			ElapsedTimeTextBlock.Text = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
		}

		/// <summary>
		/// Initialize the timers for updating the visual indicators on the screen.
		/// </summary>
		private void InitializeTimers()
		{
			m_DispatcherTimer = new DispatcherTimer();
			m_DispatcherTimer.Tick += new EventHandler( DispatcherTimer_Tick );
			// With a one-second interval each tick adds exactly one second, so the shown value
			// counts ticks rather than reading a clock.
			m_DispatcherTimer.Interval = new TimeSpan( 0, 0, 0, 1, 0 );
		}

		private void InitializeTimeIndicators()
		{
			// Resetting to zero here makes every show of the window restart the counter instead of
			// continuing it.
			m_ElapsedTime = TimeSpan.FromTicks( 0 );

			ElapsedTimeValueTextBlock.Text = GuiClientControl.GetTotalElapsedTime( m_ElapsedTime );
		}

		private void InitializeScreenControls()
		{
			NextButton.Visibility = Visibility.Visible;
			DownloadButton.Visibility = Visibility.Visible;
		}

		private void InitializeChildScreens()
		{
			m_WorkerScreen = new WorkerWindow();
			m_WorkerScreen.Owner = this;
		}

		/// <summary>
		/// Closes the worker window if the Loaded handler created it, then stops the timer before
		/// closing so no tick touches a closed window.
		/// </summary>
		public void Dispose()
		{
			if( m_WorkerScreen != null )
				m_WorkerScreen.Close();

			StartTimer( false );
			Close();
		}

		#endregion

		#region timer functionality

		private void UpdateElapsedTime()
		{
			lock (timeLock)
			{
				m_ElapsedTime += TimeSpan.FromSeconds( 1 );
				ElapsedTimeValueTextBlock.Text = GuiClientControl.GetTotalElapsedTime( m_ElapsedTime );
			}
		}

		/// <summary>
		/// Method that gets called when the dispatch timer tick occurs,
		/// which triggers an update for all the indicators on the screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DispatcherTimer_Tick( object sender, EventArgs e )
		{
			UpdateElapsedTime();
		}

		public void StartTimer( bool bStart )
		{
			if( bStart == true )
			{
				m_DispatcherTimer.Start();
			}
			else
			{
				m_DispatcherTimer.Stop();
			}
		}

		#endregion

		#region business logic

		private bool RunDownloadLogic()
		{
			try
			{
				string driveRemovable = null;
				string caption = GuiClientControl.StringResources.GetText( WorkflowType.Control, ControlElementType.ErrorInformation );

				// When USB download is off, driveRemovable stays null and that null is stored in
				// DriveUSB.
				if( GuiClientControl.DownloadData.DownloadToUSB == true )
				{
					bool bStatus = GuiClientControl.CheckForRemovableDrive( this );

					// A false result ends the download without any message from this method.
					if( bStatus == false )
					{
						return false;
					}

					driveRemovable = GuiClientControl.FindRemovableDrive();
					// The drive check can pass while no drive path is found; that case shows an
					// error box and stops.
					if( string.IsNullOrEmpty( driveRemovable ) )
					{
						m_Error = GuiClientControl.StringResources.GetText( WorkflowType.Run, ErrorID.DBRunUpdateFailed.ToString() );
						MainWindow.ShowMessage( this, caption, m_Error );

						return false;
					}

				}

				GuiClientControl.DriveUSB = driveRemovable;

				RunsSelected.Clear();

				RunsSelected.Add( new RunItem { Name = clientGuiControl.DatabaseRun.Name } );

				return true;
			}
			catch( Exception exc )
			{
                clientGuiControl.Log.LogMessage( MessageType.Error, exc.ToString() );
				return false;
			}
		}

		#endregion

		#region window events

		private void RunCompleteMgrWindow_Loaded( object sender, RoutedEventArgs e )
		{
			InitializeChildScreens();
		}

		private void Window_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Both showing and hiding reset the display to zero; StartTimer then starts or stops
			// the timer to match the new visibility.
			bool isVisible = ( bool )e.NewValue;
			m_ViewModel.WindowIsVisible = isVisible ? Visibility.Visible : Visibility.Hidden;
			InitializeTimeIndicators();
			StartTimer( isVisible );
		}

		private void NextButton_Click( object sender, RoutedEventArgs e )
		{
			// Owner must be the MainWindow for this cast; the next screen is shown before the
			// alert is cleared and this window hidden.
			MainWindow win = ( MainWindow )this.Owner;
			win.ShowScreen( WorkflowType.PostAnalysis, ScreenType.DataExport );
			m_ViewModel.ClearSystemAlert();
			AnimateWindow.HideScreen( this );
		}

		/// <summary>
		/// Download results to a previously inserted usb.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownloadButton_Click( object sender, RoutedEventArgs e )
		{
			if( RunDownloadLogic() == false )
			{
				return;
			}

			// m_WorkerScreen exists only after the Loaded handler has run; the worker receives
			// RunsSelected with the results download type.
			m_WorkerScreen.Setup( RunsSelected, DownloadDataWindow.DownloadLoadType.Results, WorkerWindow.WorkerType.Download );
			AnimateWindow.ShowScreen( m_WorkerScreen );
		}

		private void SystemAlertButton_Click( object sender, RoutedEventArgs e )
		{
			MainWindow.ShowMessage( this, m_ViewModel.m_SystemAlertItem.Title, m_ViewModel.m_SystemAlertItem.Content );
		}

		#endregion
	}
}
