/*
 * Shows a two-column table of system facts: the constructor builds a fixed list of eleven empty
 * data items and binds it, and each time the window becomes visible it starts a one-second timer
 * and fills the items from the database, network information, the instrument serial query and the
 * workflow provider. Rows are addressed by index, with index 7 reserved for the clock, which the
 * timer overwrites with the current local time every tick. Only Dispose stops the timer; hiding
 * the window does not. Cancel shows the owner and hides this window, and Help opens a modal info
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using TalviTo.Gen3.Core;

namespace Gen3Gui.Windows
{
	public partial class SystemInformationWindow : TalviToWindow
	{
		#region define window attributes

		private ScreenType m_ScreenType;
		private GenericDataModel m_SysInfoViewModel;
		private DispatcherTimer m_DispatcherTimer;
		/// <summary>
		/// Number of rows created in CreateViewModel; UpdateModel fills indices 0 to 9, so index 10
		/// keeps its empty new item.
		/// </summary>
		private readonly int SysInfoCount = 11;
		/// <summary>
		/// Row the timer rewrites each tick; it must stay below SysInfoCount or the list index in
		/// UpdateCurrentTime throws.
		/// </summary>
		private readonly int DateTimeIndex = 7;
        private Object timeLock = "timeLock";

		#endregion

		#region initialization

		public SystemInformationWindow()
		{
			InitializeComponent();

			m_ScreenType = ScreenType.SystemInformation;

			HelpDocButton.DataContext = ButtonImageItem.CreateNewItem( ButtonImageItem.IconType.HelpDoc );

			InitializeScreenText();
			InitializeTimers();
			CreateViewModel();
		}

		/// <summary>
		/// Create the view model.
		/// </summary>
		private void CreateViewModel()
		{
			m_SysInfoViewModel = new GenericDataModel();

			DataItem dataItem = null;
			// UpdateModel and the timer index into Data by position, so the rows are created once
			// here and later only their Name and Value change.
			for( int i = 0; i < SysInfoCount; i++ )
			{
				dataItem = DataItem.CreateNewDataItem();
				m_SysInfoViewModel.Data.Add( dataItem );
			}

			SysInfoView.DataContext = m_SysInfoViewModel;
		}

		private void InitializeScreenText()
		{
			WorkflowType workflowType = WorkflowType.System;
			TextType textType = TextType.Title;

			TitleTextBlock.Text = GuiClientControl.StringResources.GetWorkflowText( workflowType, m_ScreenType, textType );

			ControlElementType controlElementType = ControlElementType.Cancel;

			CancelButton.Content = GuiClientControl.StringResources.GetText( WorkflowType.Control, controlElementType );
			
			workflowType = WorkflowType.Control;

			GridView gridView = ( GridView )SysInfoView.View;

			GridViewColumn gridViewColumn = null;

			controlElementType = ControlElementType.HeaderSystemTitle;
			gridViewColumn = gridView.Columns[ 0 ];
			gridViewColumn.Header = GuiClientControl.StringResources.GetText( workflowType, controlElementType );

			controlElementType = ControlElementType.HeaderSystemValue;
			gridViewColumn = gridView.Columns[ 1 ];
			gridViewColumn.Header = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
		}

		/// <summary>
		/// Initialize the timers for updating the visual indicators on the screen.
		/// </summary>
		private void InitializeTimers()
		{
			m_DispatcherTimer = new DispatcherTimer();
			m_DispatcherTimer.Tick += new EventHandler( DispatcherTimer_Tick );
			m_DispatcherTimer.Interval = new TimeSpan( 0, 0, 0, 1, 0 );
		}

		private void InitializeChildScreens()
		{
		}

		public void Dispose()
		{
			StartTimer( false );
			Close();
		}

		#endregion

		#region timer functionality

		private void UpdateCurrentTime()
		{
			string textTime;
			DataItem dataItem;

			lock (timeLock)
			{
				// Same pattern as the first fill in UpdateModel, so the row keeps its shape on the
				// first tick: unpadded month, two-digit day, a 12-hour clock and an AM/PM
				// designator, with three spaces before the time.
				textTime = DateTime.Now.ToString("M/dd/yyyy   hh:mm:ss tt");
				dataItem = m_SysInfoViewModel.Data[DateTimeIndex];
				dataItem.Value = textTime;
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
			UpdateCurrentTime();
		}

		public void StartTimer( bool bStart )
		{
			// IsEnabled is checked so that each visibility change leaves an already running timer
			// as it is.
			if( bStart )
			{
				if( !m_DispatcherTimer.IsEnabled )
				{
					m_DispatcherTimer.Start();
				}
			}
			else
			{
				if( m_DispatcherTimer.IsEnabled )
				{
					m_DispatcherTimer.Stop();
				}
			}
		}

		#endregion

		#region business logic

		private void UpdateModel()
		{
			WorkflowType workflowType = WorkflowType.Control;
			ControlElementType controlElementType;
			string message;

			string error = "";

			// A null result ends the update after an error box showing the provider's Error text;
			// the rows keep their earlier values, which are empty on the first show.
			TalviTo.Gen3.Database.SystemInformation information = clientGuiControl.DBProvider.GetSystemInformation();

			if( information == null )
			{
				error = string.Format("Failed to get system information.\n\n{0}", clientGuiControl.DBProvider.Error );
				message = GuiClientControl.StringResources.GetText( workflowType, ControlElementType.ErrorInformation );
				MainWindow.ShowMessage( this, message, error );
				return;
			}

			// Called before its ComputerName, IPAddress and MacAddress properties are read just
			// below.
			NetworkInformation.GetNetworkInfo();

			string nameComputer = NetworkInformation.ComputerName;
			string IpAddress = NetworkInformation.IPAddress;
			string MacAddress = NetworkInformation.MacAddress;

			controlElementType = ControlElementType.SystemSoftwareTitle;
			DataItem dataItem = null;
			dataItem = m_SysInfoViewModel.Data[ 0 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = information.Name;

			controlElementType = ControlElementType.SystemSerialTitle;
			dataItem = m_SysInfoViewModel.Data[ 1 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = nameComputer;

			controlElementType = ControlElementType.SystemComputerTitle;
			dataItem = m_SysInfoViewModel.Data[ 2 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = SystemConfiguration.QueryInstrumentSerialNumber(ref error);

			controlElementType = ControlElementType.SystemIpAddress;
			dataItem = m_SysInfoViewModel.Data[ 3 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = IpAddress;

			controlElementType = ControlElementType.SystemMacAddress;
			dataItem = m_SysInfoViewModel.Data[ 4 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = MacAddress;

			controlElementType = ControlElementType.SystemVersionTitle;
			dataItem = m_SysInfoViewModel.Data[ 5 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = information.SoftwareVersion;

			controlElementType = ControlElementType.SystemHelpTitle;
			dataItem = m_SysInfoViewModel.Data[ 6 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = string.Format("http://{0}", Environment.MachineName );

			controlElementType = ControlElementType.SystemTimeTitle;
			dataItem = m_SysInfoViewModel.Data[ DateTimeIndex ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			// Gives the clock row its label and an immediate value, so the time appears before the
			// first tick a second later.
			dataItem.Value = DateTime.Now.ToString("M/dd/yyyy   hh:mm:ss tt");

			Dictionary<string, string> SystemInformation = null;

			SystemInformation =
				 clientGuiControl.WFProvider.GetSystemInformation();

			controlElementType = ControlElementType.SystemControllerTitle;
			dataItem = m_SysInfoViewModel.Data[ 8 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			// The dictionary indexer throws KeyNotFoundException if the provider's result lacks
			// FirmwareVersion or UserManagementEnabled, and the rows after it then stay unfilled.
			dataItem.Value = SystemInformation["FirmwareVersion"];

			controlElementType = ControlElementType.SystemSessionTitle;
			dataItem = m_SysInfoViewModel.Data[ 9 ];
			dataItem.Name = GuiClientControl.StringResources.GetText( workflowType, controlElementType );
			dataItem.Value = SystemInformation["UserManagementEnabled"];
		}

		private void RunBusinessLogic()
		{
			// The timer starts before the model is filled, so it runs even when UpdateModel
			// returns early after a database failure.
			StartTimer( true );
			UpdateModel();
		}

		#endregion

		#region window events

		private void SystemInformationMgrWindow_Loaded( object sender, RoutedEventArgs e )
		{
			InitializeChildScreens();

			AnimateWindow.ShowScreen( this );
		}

		private void Window_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			bool val = ( bool )e.NewValue;

			// Only becoming visible triggers a refresh; becoming hidden neither refreshes nor
			// stops the timer.
			if( val == true )
			{
				RunBusinessLogic();
			}
		}

		private void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			// Shows the owner before hiding this window, and the timer keeps running.
			AnimateWindow.ShowScreen( this.Owner );
			AnimateWindow.HideScreen( this );
		}

		private void HelpDocButton_Click( object sender, RoutedEventArgs e )
		{
			// A single-element array passed as the format arguments for the help message, built
			// from this machine's name.
			string[] location = new string[] 
			                     {
				                     string.Format("http://{0}", Environment.MachineName ),
			                     };

			InfoWindow screen = new InfoWindow( this, GuiClientControl.StringResources.GetWorkflowText( 
				WorkflowType.System, 
				ScreenType.SystemInformation, 
				ButtonType.Help ) );
			// Only the OK button is shown, labelled from the Control strings; ShowDialog blocks
			// until the dialog closes.
			screen.VisibleOK = true;
			screen.VisibleBack = false;
			screen.VisibleCancel = false;
			screen.TextOK = GuiClientControl.StringResources.GetText( WorkflowType.Control, ControlElementType.Ok );
			screen.ReportMessage( GuiClientControl.StringResources.GetWorkflowText( 
				WorkflowType.System, 
				ScreenType.SystemInformation, 
				TextType.MessageInformation, 
				location ), false );
			screen.ShowDialog();
		}

		#endregion
	}
}
