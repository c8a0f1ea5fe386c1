using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;

namespace Gen3Gui.DataModels
{
  /// <summary>
  /// Model for tracking the progress of the run.
  /// </summary>
  public class ServiceProgressModel : ObservableObject
  {
    #region Member Variables

    private int                 m_PercentComplete;
    private TimeSpan            m_TimeEstimated;
    private TimeSpan            m_TimeRemaining;
    private DateTime            m_StartTime;
    private string              m_TimeRemainingString;
    private ServiceProgressModel.Stage             m_Stage;
    private bool                m_SubscribedToEvents = false;

    private CyclingEllipsis     m_Ellipsis;

    private DispatcherTimer     m_Timer;

    // This 2nd dispatcher is only used for launching events on the GUI thread.
    // The WPF DispatcherTimer launches on the current dispatcher, so we need a
    // Dispatcher created on the GUI thread to convert background thread events
    // do GUI updates.
    private Dispatcher          m_Dispatcher;

    private GuiClientControl    clientGuiControl = GuiClientControl.Instance;

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public ServiceProgressModel()
    {
      m_PercentComplete = 0;
      m_TimeEstimated = TimeSpan.Zero;
      m_TimeRemaining = TimeSpan.Zero;
      m_TimeRemainingString = string.Empty;
      m_Stage = Stage.NotStarted;
      m_Timer = null;

      // When a Model is created on the GUI thread, this dispatcher will be the GUI thread.
      m_Dispatcher = Dispatcher.CurrentDispatcher;

      // Colons must be escaped in a TimeSpan custom format. "h" is only the hours part, so whole
      // days are not shown.
      TimeRemainingFormat = @"h\:mm\:ss";

      m_Ellipsis = new CyclingEllipsis();
    }

    #region Properties

    /// <summary>
    /// Gets or sets the string format used for displaying the time remaining.
    /// </summary>
    public string TimeRemainingFormat { get; set; }

    /// <summary>
    /// Gets the percentage complete.
    /// </summary>
    public int PercentComplete
    {
      get
      {
        return m_PercentComplete;
      }
      private set
      {
        // Notify only on a real change, so the bound progress bar is not refreshed every tick for
        // the same value.
        if (m_PercentComplete != value)
        {
          m_PercentComplete = value;
          NotifyPropertyChanged("PercentComplete");
        }
      }
    }

    /// <summary>
    /// Gets the time remaining in the format hh:mm:ss.
    /// </summary>
    public string TimeRemaining
    {
      get
      {
        return m_TimeRemainingString;
      }
      private set
      {
        if (m_TimeRemainingString != value)
        {
        	m_TimeRemainingString = value;
          NotifyPropertyChanged("TimeRemaining");
        }
      }
    }

    #endregion


    #region Event Subscriptions

    /// <summary>
    /// Subscribes to the events needed to monitor the run and FSM progress.
    /// </summary>
    private void AddScriptEventHandlers()
    {
      // The flag stops a second subscription, which would deliver every progress and completion
      // event twice.
      if (!m_SubscribedToEvents)
      {
        clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived += OnScriptProgress;
        clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived += OnScriptComplete;
        m_SubscribedToEvents = true;
      }
    }

    #endregion

    #region MVVM Binding

    /// <summary>
    /// Binds the model to the given progress bar to track the progress.
    /// </summary>
    /// <param name="target">The progress bar we want to monitor our progress.</param>
    public void BindToPercentComplete(ProgressBar target)
    {
      Binding binding = GetBindingToProperty(target, ProgressBar.ValueProperty, "PercentComplete");
      target.DataContext = binding;
    }

    /// <summary>
    /// Binds the model to the given text block to display the time remaining.
    /// </summary>
    /// <param name="target">The text block we want to display the time remaining.</param>
    public void BindToTimeRemaining(TextBlock target)
    {
      Binding binding = GetBindingToProperty(target, TextBlock.TextProperty, "TimeRemaining");
      target.DataContext = binding;
    }

    /// <summary>
    /// Gets a binding between the given dependency object and property to source object's property.
    /// </summary>
    /// <param name="target"></param>
    /// <param name="dp"></param>
    /// <param name="propertName"></param>
    /// <returns></returns>
    private Binding GetBindingToProperty(DependencyObject target, DependencyProperty dp, string propertName)
    {
      Binding binding = new Binding();
      binding.Path = new PropertyPath(propertName);
      binding.Source = this;
      BindingOperations.SetBinding(target, dp, binding);
      return binding;
    }

    #endregion Binding
    #region Event Handling

    /// <summary>
    /// Logs the event data received for the given state machine status.
    /// </summary>
    /// <param name="edt">The event received.</param>
    private void LogEventReceived(EventDataType edt)
    {
      string sEventMessage = "";
      if (edt != null)
      {
        sEventMessage = string.Format("Result={0}, UserAction={1}, CurrentProcess={2}, Message={3}", edt.EventResult, edt.UserAction, edt.CurrentProcess, edt.EventMessage);
      }
      else
      {
        sEventMessage = string.Format("Invalid event data type.");
      }

      Log("EventRecieved: " + sEventMessage);
    }

    private void Log(string sMessage)
    {
      string sClass = this.GetType().Name;
      clientGuiControl.Log.LogMessage(sClass + ": " + sMessage, true);
    }

    /// <summary>
    /// Updates the percent complete and time remaining.
    /// </summary>
    private void OnTimerTick(object source, EventArgs e)
    {
      // Once the remaining time has reached zero, it stays zero. Later ticks skip the estimate and
      // show 100% with a cycling ellipsis until the completion event arrives. A zero estimate goes
      // straight to this mode.
      if (m_TimeRemaining.TotalSeconds > 0)
      {
        // Derived from the wall clock rather than decremented per tick, so late or dropped ticks
        // cause no drift. For example, a 10 minute estimate with 4 minutes elapsed gives 6 minutes
        // left.
        TimeSpan remaining = m_TimeEstimated - (DateTime.Now - m_StartTime);

        if (remaining.TotalSeconds > 0)
        {
          SetTimeRemaining(remaining);
          return;
        }
      }

      // Cycle before setting the time, so this tick's string shows the new dot count and differs
      // from the last one, which raises a change notification.
      m_Ellipsis.Cycle();
      SetTimeRemaining(TimeSpan.Zero);
    }

    /// <summary>
    /// Called when the service script has completed.
    /// </summary>
    /// <param name="edt">Event data.</param>
    private void OnComplete(EventDataType edt)
    {
      // The timer is null when Start never got as far as a successful script start.
      if (m_Timer != null)
      {
        m_Timer.Stop();
      }

      // The stage is set and the handlers removed before Complete is raised. A listener that calls
      // Start again then sees a non-Started stage and gets a fresh subscription.
      RemoveScriptEventHandlers();

      // Missing event data counts as a failure with an empty reason.
      if (edt != null && edt.EventResult == ResultType.Success)
      {
        SetStage(Stage.Complete);
        RaiseComplete(true, string.Empty);
      }
      else
      {
        SetStage(Stage.Failed);
        RaiseComplete(false, edt != null ? edt.EventMessage : string.Empty);
      }
    }

    /// <summary>
    /// Called when the service script has reported progress.
    /// </summary>
    /// <param name="progressEvents">Event data.</param>
    private void OnProgress(EventDataType[] progressEvents)
    {
      //This is really crappy as the events are getting passed are really
      //state machine events and NOT Script progress events. We have to look
      //at each item in the collection and get the one that is a progress update
      //and then we can process it.
      if (progressEvents == null)
        return;

      //Log the info as info but all updates get logged from Gen3AppEngine
      foreach (EventDataType e in progressEvents)
      {
        // Gen3RunComplete, PipelineManagement and ServiceScriptComplete entries are skipped. Only
        // Info and other results are logged. Progress events never change the percent or time
        // shown.
        switch (e.EventResult)
        {
          case ResultType.Gen3RunComplete:
            //ignore these
            continue;
          case ResultType.PipelineManagement:
            //PipelineManagement indicates that events have been cleared so nothing to do
            continue;
          case ResultType.Info:
            break;
          case ResultType.ServiceScriptComplete:
            continue;
          default:
            break;
        }

        Log("OnProgress: " + e.EventMessage);
      }
    }

    /// <summary>
    /// Removes the event handlers for the state machine.
    /// </summary>
    private void RemoveScriptEventHandlers()
    {
      if (m_SubscribedToEvents)
      {
        clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived -= OnScriptProgress;
        clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived -= OnScriptComplete;
        m_SubscribedToEvents = false;
      }
    }

    #endregion

    #region Start/Stop

    /// <summary>
    /// Starts the run and processing and returns immediately.
    /// </summary>
    /// <param name="sScript">The script name</param>
    /// <param name="scriptType">The script type</param>
    public bool Start(string sScript, ScriptType scriptType)
    {
      try
      {
        // Only a run in progress blocks a new start. After Complete or Failed the model can be
        // started again.
        if (m_Stage == Stage.Started)
        {
          Log("Cannot start a script while another is still in-progress.");
          return false;
        }

        ServiceScriptRunner scriptRunner = new ServiceScriptRunner();

        if (!scriptRunner.Initialize(sScript, scriptType))
        {
          Log("Failed to initialize script: " + sScript);
          return false;
        }

        // The start time and estimate must be in place before the timer exists, because every tick
        // computes from them. With the full estimate left, the bar starts at 0%.
        m_StartTime = DateTime.Now;
        m_TimeEstimated = scriptRunner.EstimatedRunTime;
        SetTimeRemaining(scriptRunner.EstimatedRunTime);

        // Subscribe before starting, so a completion reported right after the start is not missed.
        AddScriptEventHandlers();
        bool bOK = scriptRunner.Start();
        if (bOK)
        {
          // This constructor starts the timer immediately. Passing the GUI dispatcher makes ticks
          // run on the GUI thread.
          m_Timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, new EventHandler(OnTimerTick), m_Dispatcher);
          SetStage(Stage.Started);
        }
        else
        {
          Log("Failed to start script: " + sScript);
        }

        return bOK;
      }
      catch (Exception ex)
      {
        clientGuiControl.Log.LogMessage(ex.ToString(), true);
        return false;
      }
    }

    #endregion

    /// <summary>
    /// Sets the remaining time for the tracker.
    /// </summary>
    /// <param name="ts">The remaining time.</param>
    private void SetTimeRemaining(TimeSpan ts)
    {
      m_TimeRemaining = ts;

      string sTime = ts.ToString(TimeRemainingFormat);
      // Zero remaining time is shown with the ellipsis appended, e.g. "0:00:00..".
      if (ts.Equals(TimeSpan.Zero))
      {
        sTime += m_Ellipsis.Value;
      }
      
      TimeRemaining = sTime;

      if (ts.Equals(TimeSpan.Zero))
      {
        PercentComplete = 100;
      }
      else
      {
        // A nonzero time here always comes from a positive estimate in the shown calls, so the
        // divisor is not zero. For example, 150 s left of 600 s gives a ratio of 0.25, which is
        // 75%. The clamps keep the result within 0 to 100.
        double dRatio = ts.TotalSeconds / m_TimeEstimated.TotalSeconds;
        int iPercent = (int)((1 - dRatio) * 100);
        if (iPercent > 100)
          iPercent = 100;
        if (iPercent < 0)
          iPercent = 0;
        PercentComplete = iPercent;
      }
    }

    /// <summary>
    /// Sets the new stage.
    /// </summary>
    /// <param name="stage">The new stage.</param>
    private void SetStage(Stage stage)
    {
      m_Stage = stage;
      Log("Processing Stage changed to: " + stage);
    }

    #region Events

    /// <summary>
    /// The completion event.
    /// </summary>
    public event FailableEventHandler Complete;

    /// <summary>
    /// Raises the complete event.
    /// </summary>
    private void RaiseComplete(bool bPass, string sReason)
    {
      // Complete is raised from OnComplete, which runs on the dispatcher thread.
      if (Complete != null)
      {
        Complete(this, new FailableEventArgs(bPass, sReason));
      }
    }

    /// <summary>
    /// Called when progress is reported.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnScriptProgress(object sender, WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
    {
      if (e == null || e.Error != null)
        return;

      // Invoke blocks the callback thread until OnProgress has run at idle priority on the GUI
      // thread.
      m_Dispatcher.Invoke(() => OnProgress(e.eventData), DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Called when the run is completed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnScriptComplete(object sender, WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e)
    {
      EventDataType edt = e.eventData;
      // The log entry is written on the background callback thread, before the GUI thread handles
      // completion.
      LogEventReceived(edt);

      // Forward the handling to the GUI thread since the WCF service callback is on a background thread.
      m_Dispatcher.BeginInvoke(new Action(() => OnComplete(edt)));
    }

    #endregion

    #region Stage Enum

    private enum Stage
    {
      NotStarted,
      Started,
      Complete,
      Failed
    }

    #endregion

    #region CyclingEllipsis Helper Class

    /// <summary>
    /// Helper class for displaying progress.
    /// </summary>
    private class CyclingEllipsis
    {
      public CyclingEllipsis()
      {
        Value = "...";
      }

      public string Value { get; private set; }

      public void Cycle()
      {
        // Sequence per call: "..." → "" → "." → ".." → "...".
        if (Value.Length < 3)
          Value += ".";
        else
          Value = "";
      }
    }

    #endregion
  }
}
