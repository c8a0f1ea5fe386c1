namespace Gen3Gui.HelperClasses
{
  using Gen3Gui.Windows;

  using MessageID = TalviTo.Gen3.Core.MessageID;
  using TalviTo.Gen3.Core;
  using TalviTo.Gen3.Services.SampleTrackingMgr;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using System;
  using System.Collections.Generic;
  using System.Windows.Threading;
  using System.Windows;

  /// <summary>
  /// Controls logic and timing for running an non-user driven workflow (i.e. a script) on the Instrument. 
  /// It is a friend of the MainWindow, some other Windows, and the AutoPrimeTimer class.
  /// &lt;para&gt;
  /// Must be created on MainWindow's dedicated thread.
  /// &lt;/para&gt;
  /// </summary>
  public class AutoPrimeController
  {
    private WindowController m_WinController;
    private AutoPrimeChecker m_APChecker;
    private AutoPrimeTimer m_APTimer;
    GuiClientControl m_CGC;
    private Dispatcher m_Dispatcher;


    private TimeSpan m_GuiIdleTimeMinimum;

    bool m_IgnoreCheckResults;
    private string m_ScriptName;
    private ScriptType m_ScriptType;

    /// <summary>
    /// The ctor will start a timer, immediately.
    /// </summary>
    public AutoPrimeController( WindowController winController ) {
      m_WinController = winController;
      // Captures the creating thread's dispatcher. OnCheckDue marshals back to it, which is why
      // construction must happen on MainWindow's thread.
      m_Dispatcher = Dispatcher.CurrentDispatcher;

      m_CGC = GuiClientControl.Instance;
      AutoPrime cfgAuto = GuiClientControl.SysConfig.AutoPrime;
      // Bad configuration throws here, before any timer exists.
      cfgAuto.ThrowIfTimesAreInvalid();

      m_ScriptName = cfgAuto.ScriptName;

      // ScriptType must name a ScriptType member exactly, since this TryParse overload is
      // case-sensitive. Otherwise construction fails.
      if( !Enum.TryParse( cfgAuto.ScriptType, out m_ScriptType ) ) {
        throw new ArgumentException( "Invalid AutoPrime.ScriptType value: " + cfgAuto.ScriptType );
      }

      m_IgnoreCheckResults = false;
      m_GuiIdleTimeMinimum = TimeSpan.FromHours(cfgAuto.MinGuiIdleHours);

      // For example, RunAtHours of 2.5 becomes 02:30:00.
      TimeSpan tBaseTOD = TimeSpan.FromHours(cfgAuto.RunAtHours);
      TimeSpan tBasePeriod = TimeSpan.FromHours(24);

      TimeSpan maxSystemIdle = TimeSpan.FromDays( cfgAuto.MaxSystemIdleDays );
      TimeSpan maxRunCreatedTime = TimeSpan.FromHours( cfgAuto.MinGuiIdleHours );


      // With this set, OnCheckDue proceeds past both recent screen use and a Yes or Error result
      // from the checker.
      if( cfgAuto.IgnoreSystemState ) {
        m_IgnoreCheckResults = true;
      }

      // The test options replace the configured time of day and the 24-hour period.
      if( cfgAuto.TestEarlyEnabled ) {
        tBaseTOD = AutoPrimeTimer.GetDelayedTOD( cfgAuto.TestEarlyDelaySeconds );
      }

      if( cfgAuto.TestOftenEnabled ) {
        tBasePeriod = TimeSpan.FromMinutes( cfgAuto.TestOftenPeriodMinutes );
      }

      m_APChecker = new AutoPrimeChecker();
      m_APChecker.MaxFluidicIdleTime = maxSystemIdle;
      m_APChecker.MaxRunCreatedTime = maxRunCreatedTime;

      m_APTimer = new AutoPrimeTimer(tBaseTOD, tBasePeriod);
      m_APTimer.CheckDue += OnCheckDue;
    }

    /// <summary>
    /// Finds an appropriate window to serve as the seed for pop-ups.
    /// </summary>
    private TalviToWindow GetEligableWindow(){

      // Matching is by exact type, so subclasses of these windows do not qualify.
      List<Type> eligableWindows = new List<Type> { typeof(MainWindow), typeof(RunCompleteWindow), typeof(AdministrationWindow), typeof(ConfigurationWindow), typeof(SystemInformationWindow)};

      Window activeWindow = m_WinController.GetActiveWindow();
      TalviToWindow nsActiveWindow = activeWindow as TalviToWindow;

      if (null != nsActiveWindow){
        if (nsActiveWindow.IsVisible){
          Type windowActiveType = nsActiveWindow.GetType();
          Log("GetEligableWindow: Type of current Window = " + windowActiveType.Name);
          foreach (Type tEligable in eligableWindows ){
            if (windowActiveType.Equals(tEligable)){
              return nsActiveWindow;
            }
          }
        }
      }
      // With no eligible window, this check is skipped and the next CheckDue tries again.
      return null;
    }

    void Log(string sMessage) {
      m_CGC.Log.LogMessage("AutoPrimeController: " + sMessage, true );
    }

    void OnCheckDue(object sender, EventArgs e) {
      // CheckDue may be raised on another thread. The handler re-posts itself to the UI dispatcher
      // and returns.
      if (!m_Dispatcher.CheckAccess()) {
        m_Dispatcher.BeginInvoke((Action)(() => OnCheckDue(sender, e)));
        return;
      }
      
      TalviToWindow eligableWindow = GetEligableWindow();
      if (null == eligableWindow){
        Log("OnCheckDue: No eligable host window found.");
        return;
      }

      // For example, with a 4-hour minimum, an interaction 1.5 hours ago stops the prime unless
      // results are ignored.
      double dLastInteractionHours = (DateTime.Now - eligableWindow.TimeOfLastInteraction).TotalHours;
      if (dLastInteractionHours < m_GuiIdleTimeMinimum.TotalHours){
        Log(string.Format("OnCheckDue: Screens used within {0:0.0} hours ({1}).", dLastInteractionHours, eligableWindow.TimeOfLastInteraction));
        if (m_IgnoreCheckResults) {
          Log("Ignoring results of screen usage test.");
        } else {
          return;
        }
      }

      StateType alreadyUsed = m_APChecker.IsRecentlyUsed();
      // An Error result blocks the prime just as Yes does, unless results are ignored.
      if ( ( StateType.No == alreadyUsed ) || m_IgnoreCheckResults ){ 
          // Visibility is checked again after the database query, because the window may have been
          // hidden meanwhile.
          if (eligableWindow.IsVisible){
            Log("OnCheckDue: Triggering Auto-Prime...");
           TriggerAutoPrime(eligableWindow);
           return;
         } else {
           Log("OnCheckDue: Seed window no longer visible.");
         }
      }
    }

    /// <summary>
    /// Stops the embedded AutoPrimeTimer for good.  (It may restart on its own.)
    /// </summary>
    public void Stop(){
      if (null != m_APTimer){
        m_APTimer.Stop();
      }
    }
    /// <summary>
    /// Starts a popup system alert, giving the user a chance to cancel (not the Prime!), and a timestamp to credit the current GUI interactions.
    /// </summary>
    private void TriggerAutoPrime(TalviToWindow seedWindow) {

      // Queued at ApplicationIdle. The prime window is shown before the seed window is hidden, so
      // one of them is always on screen.
      seedWindow.Dispatcher.BeginInvoke( DispatcherPriority.ApplicationIdle, (Action)(() => {
        AutoPrimeWindow apw = new AutoPrimeWindow(seedWindow, m_ScriptName, m_ScriptType);
        AnimateWindow.ShowScreen(apw);
        AnimateWindow.HideScreen(seedWindow);
      }));
    }

  }
}
