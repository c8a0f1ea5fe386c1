namespace Gen3Gui
{
  using System;
  using System.Windows;
  using Gen3Gui.Windows;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using TalviTo.Gen3.Core;

  /// <summary>
  /// Models the current view state of the RunProgressWindow. Owner is primarily used to Invoke setting the models' view.
  /// </summary>
  public class RunProgressViewModel : ObservableObject
  {
    /// <summary>
    /// Filled from the shared GuiClientControl instance in the constructor; UpdateDrawerState reads
    /// the drawer state from it.
    /// </summary>
    protected GuiClientControl clientGuiControl;
    /// <summary>
    /// Must be set before Reset, UpdateForPauseEvent, UpdateDrawerState or a change of
    /// WindowIsVisible to Visible, since all of them use the window's controls without a null
    /// check.
    /// </summary>
    private Gen3Gui.Windows.RunProgressWindow m_Owner;
    private Visibility m_windowIsVisible = Visibility.Hidden;
    private bool m_CanAbort = true;
    private bool m_CanDrawer = false;
    private bool m_CanResume = false;
    private double m_PercentComplete = 0.0;
    /// <summary>
    /// Placeholder until Reset writes the actual start time.
    /// </summary>
    private string m_RunStartTime = "Calculating...";
    private string m_DrawerState = "";

    public RunProgressViewModel() {
      this.clientGuiControl = GuiClientControl.Instance;
      // Shows the drawer as closed until the first UpdateDrawerState reads the real state.
      m_DrawerState = GuiClientControl.StringResources.GetText(WorkflowType.Gen3RunInProgress, ControlElementType.RunProgressDrawerClosed);
    }

    public RunProgressWindow Owner {
      get { return m_Owner; }
      set { m_Owner = value; }
    }

    public Visibility WindowIsVisible {

      get { return m_windowIsVisible; }
      set {
        // The drawer refresh runs before the new value is stored. Setting the same value again
        // still notifies bindings but skips the refresh.
        if( m_windowIsVisible != value ) {
          WindowVisibilityChanged( value );
        }
        m_windowIsVisible = value;
        NotifyPropertyChanged("WindowIsVisible");
      }
    }

    public bool CanDrawer {
      get { return m_CanDrawer; }
      set {
        m_CanDrawer = value;
        NotifyPropertyChanged("CanDrawer");
      }
    }

    public bool CanResume {
      get { return m_CanResume; }
      set {
        m_CanResume = value;
        NotifyPropertyChanged("CanResume");
      }
    }

    public bool CanAbort {
      get { return m_CanAbort; }
      set {
        m_CanAbort = value;
        NotifyPropertyChanged("CanAbort");
      }
    }

    public double PercentComplete {
      get { return m_PercentComplete; }
      set { m_PercentComplete = value;
        NotifyPropertyChanged("PercentComplete"); }
    }

    /// <summary>
    /// The DateTime the run started converted to string format.
    /// </summary>
    public string RunStartTime {
      get { return m_RunStartTime; }
      set {
        m_RunStartTime = value;
        NotifyPropertyChanged("RunStartTime");
      }
    }

    /// <summary>
    /// The State of the Drawer in text format that is easy for the user to read.
    /// </summary>
    public string DrawerState {
      get { return m_DrawerState; }
      set {
        m_DrawerState = value;
        NotifyPropertyChanged("DrawerState");
      }
    }

    /// <summary>
    /// Every time the Window view goes to Visible the drawer state is refreshed.
    /// </summary>
    /// <param name="NewVisibility"></param>
    private void WindowVisibilityChanged( Visibility NewVisibility ) {

      if( Visibility.Visible == NewVisibility ) {

        // Need to update the Drawer Status here. updateDrawerStatus doesn't care what event is passed in. So pass in null.
        UpdateDrawerState(null, UserActionType.None);
      }
    }

    /// <summary>
    /// Updates the view for the Pause event
    /// </summary>
    /// <param name="edt">EventData is used to display the action that caused the pause.</param>
    internal void UpdateForPauseEvent( EventDataType edt ) {

      string lockText = GuiClientControl.StringResources.GetText(WorkflowType.Gen3RunInProgress, ControlElementType.RunProgressDrawerLocked);

      // Defaults for a pause: drawer access is allowed, and resume stays disabled until
      // UpdateDrawerState sees the drawer closed.
      this.CanDrawer = true; this.CanResume = false;

      if( UserActionType.StickerLimitReached == edt.UserAction ) {
        this.CanDrawer = false;
        // A static flag shared across the GUI; nothing in this class clears it.
        GuiClientControl.IsCheckStickerLimit = true;
        lockText = GuiClientControl.StringResources.GetText( WorkflowType.Gen3RunInProgress, ControlElementType.CloseWindow );
      }

      // Normally the locked-drawer text; at the sticker limit the button shows the close-window
      // text instead.
      Owner.AbortButton.Content = lockText;

      // Inform user that the drawer is locked and why
      Owner.WarningTextBlock.Text = GetStringForUserAction(edt.UserAction, true);
      // The warning takes the place of the progress panel until Reset restores it.
      Owner.WarningPanel.Visibility = Visibility.Visible;
      Owner.ProgressPanel.Visibility = Visibility.Collapsed;

    }

    /// <summary>
    /// isInitialState picks the first-time wording over the repeated "again" wording; the sticker
    /// limit message ignores it. None, UnknownState and unlisted actions return fixed English text,
    /// not resource lookups.
    /// </summary>
    internal string GetStringForUserAction(UserActionType userActionType, bool isInitialState) {
      if (userActionType == UserActionType.StickerLimitReached) {
        return GuiClientControl.StringResources.GetText(WorkflowType.Gen3Main, MessageID.WarningLockedReleaseWhenDone.ToString());
      }
      else {
        MessageID messageId;

        switch (userActionType) {
          case UserActionType.CartridgeRemoval:
            messageId = (isInitialState) ? MessageID.WarningCartridgeDetected : MessageID.WarningSwapCartridge;
            return GuiClientControl.StringResources.GetText(WorkflowType.Gen3Main, messageId.ToString());
          case UserActionType.ConsumablesPack:
            messageId = (isInitialState) ? MessageID.WarningClosePunchedConsumablesPackage : MessageID.WarningClosePunchedConsumablesPackageAgain;
            return GuiClientControl.StringResources.GetText(WorkflowType.Gen3Main, messageId.ToString());
          case UserActionType.DrawerAccess:
            messageId = (isInitialState) ? MessageID.WarningCloseDrawer : MessageID.WarningCloseDrawerAgain;
            return GuiClientControl.StringResources.GetText(WorkflowType.Gen3Main, messageId.ToString());

          case UserActionType.ExceptionEncountered:
          case UserActionType.CardNotDetected:
            return GuiClientControl.StringResources.GetText(WorkflowType.Gen3Main, MessageID.RunHasBeenCanceled.ToString());
          case UserActionType.Abort:
            return GuiClientControl.StringResources.GetText(WorkflowType.Gen3RunInProgress, ErrorID.Aborted.ToString());
          case UserActionType.None:
          case UserActionType.UnknownState:
            return "System Paused.";
          default:
            return "Unknown Issue.";
        }
      }
    }

    /// <summary>
    ///  Updates the view if the Drawer is open or closed
    /// </summary>
    /// <param name="edt">Event Data sent by the instrument.</param>
    public void UpdateDrawerState(EventDataType edt, UserActionType pausedUAS ) {
      // Active means the drawer is open; while it is open both resume and abort are disabled.
      StateType state = clientGuiControl.IsDrawerOpen;

      ControlElementType elementType = ControlElementType.RunProgressDrawerClosed;
      if( state == StateType.Active ) {
        elementType = ControlElementType.RunProgressDrawerOpen;
      }

      this.DrawerState = GuiClientControl.StringResources.GetText(WorkflowType.Gen3RunInProgress, elementType);
      this.CanResume = (state == StateType.Active) ? false : true;
      this.CanAbort = (state == StateType.Active) ? false : true;

      // edt is passed in as null when NewVisibility = Visible; 
      if( edt != null && edt.UserAction == UserActionType.ExceptionEncountered ) {
        // An exception swaps the normal body for the user-action text; any other event, or a null
        // one, restores the normal body.
        Owner.UserActionHtmlFlowDocument.Text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3RunInProgress, ErrorID.ExceptionEncountered.ToString());
        Owner.BodyUserActionGrid.Visibility = Visibility.Visible;
        Owner.BodyPanel.Visibility = Visibility.Hidden;
      }
      else {
        Owner.BodyPanel.Visibility = Visibility.Visible;
        Owner.BodyUserActionGrid.Visibility = Visibility.Hidden;
      }

      // Always uses the repeated wording, so the initial text written by UpdateForPauseEvent is
      // replaced on the next drawer update.
      Owner.WarningTextBlock.Text = GetStringForUserAction(pausedUAS, false);
    }

    public void Reset() {
      this.CanAbort = true; this.CanResume = false; this.CanDrawer = false;
      this.PercentComplete = 0.0;
      // Month without a leading zero, three spaces, then a 12-hour clock with AM/PM. Separators
      // and the AM/PM designator follow the current culture.
      this.RunStartTime = DateTime.Now.ToString("M/dd/yyyy   hh:mm:ss tt");
      Owner.BodyPanel.Visibility = Visibility.Visible;
      Owner.BodyUserActionGrid.Visibility = Visibility.Hidden;
      Owner.WarningPanel.Visibility = Visibility.Collapsed;
      Owner.ProgressPanel.Visibility = Visibility.Visible;
    }
  }
}
