namespace Gen3Gui.HelperClasses
{
  using MessageID = TalviTo.Gen3.Core.MessageID;
  using TalviTo.Gen3.Core;
  using TalviTo.Gen3.Services.SampleTrackingMgr;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using System;
  using System.Threading;
  using System.Windows.Threading;
  using System.Windows;

  /// <summary>
  /// The AutoPrimeController's underlying timer. Users subscribe to an event.
  /// &lt;para&gt;
  /// Starts firing events as soon as the timer object is created.
  /// &lt;/para&gt;
  /// </summary>
  public class AutoPrimeTimer
  {
    Timer m_Timer;
    TimeSpan m_TimeBetweenTicks;
    TimeSpan m_TimeOfDay;

    static double m_ToleranceMinutesTOD = 30;

    GuiClientControl m_CGC;

    /// <summary>
    /// Initializer
    /// </summary>
    /// <param name="tickTOD">TOD corresponds to exact "episode" of beginning to fire events</param>
    /// <param name="tickPeriod">Time between events.</param>
    public AutoPrimeTimer(TimeSpan tickTOD, TimeSpan tickPeriod) {
      m_CGC = GuiClientControl.Instance;
      m_TimeBetweenTicks = new TimeSpan(tickPeriod.Ticks);
      m_TimeOfDay = tickTOD;
      AlignTimer();
    }

    /// <summary>
    /// Examines the DateTime.TimeOfDay against the requested TOD, and resets the underlying Timer's Change values, accordingly.
    /// </summary>
    public void AlignTimer() {

      // Time until the next occurrence of m_TimeOfDay. A negative result means today's slot has
      // passed, so it wraps to tomorrow: a target of 02:00 at 23:00 gives -21h + 24h = 3h.
      TimeSpan drift = m_TimeOfDay - DateTime.Now.TimeOfDay;
      if (drift.Ticks < 0){
        drift = TimeSpan.FromHours(24) + drift;
      }

      Log( string.Format("Timer delay = {0:0.0} hours.", drift.TotalHours) );
      Log( string.Format("Timer period = {0:0.0} hours.", m_TimeBetweenTicks.TotalHours) );

      TimerCallback timerCallback = new TimerCallback(RaiseCheckDue);
      // The delay is under 24h (at most 86,400,000 ms), so it fits in int. The period must stay
      // under about 24.8 days or the int cast overflows.
      int msDelay = (int)Math.Floor(drift.TotalMilliseconds);
      int msPeriod = (int)Math.Floor(m_TimeBetweenTicks.TotalMilliseconds);

      // The first call creates the timer. Later re-alignments reuse it through Change, so only one
      // timer ever fires the callback.
      if (null == m_Timer) {
        m_Timer = new Timer(timerCallback, null, msDelay, msPeriod);
      }else{
        m_Timer.Change(msDelay, msPeriod);
      }


    }

    /// <summary>
    /// Returns the current TimeOfDay, as calculated by DateTime.Now, along with a timespan programed for some fault insertion test or another.
    /// </summary>
    public static TimeSpan GetDelayedTOD(double seconds) {
      return DateTime.Now.TimeOfDay + TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// True iff system time is calibrated against reference TOD, within m_ToleranceMinutesTOD.
    /// </summary>
    bool IsAligned {
      get {
        // A tick counts only within 30 minutes of m_TimeOfDay. Ticks off that window re-align
        // instead of raising CheckDue.
        TimeSpan drift = DateTime.Now.TimeOfDay - m_TimeOfDay;
        return (Math.Abs(drift.TotalMinutes) < m_ToleranceMinutesTOD);
      }
    }

    /// <summary>
    /// Subscribing to this event signals essentially unlimited AutoPrime opportunities.
    /// Each of these Events represent a chance for the GUI to start a AP pop-up.
    /// </summary>
    public event EventHandler CheckDue;

    /// <summary>
    /// Runs on a thread-pool thread, so CheckDue handlers are called off the UI thread.
    /// </summary>
    void RaiseCheckDue(object state) {
      if (IsAligned){
        // With no subscribers the tick is only logged.
        if (null != CheckDue){
          CheckDue(this, new EventArgs());
        }
        Log( string.Format( "Next check in {0:0.0} hours.", m_TimeBetweenTicks.TotalHours ) );
      } else{
        Log("The system's DateTime has changed: The underlying Timer will be re-aligned.");
        AlignTimer();
      }
    }

    void Log( string sMessage ) {
      m_CGC.Log.LogMessage( "AutoPrimeTimer: " + sMessage , true );
    }


    /// <summary>
    /// Stops the underlying system timer, permanently.
    /// </summary>
    public void Stop() {
      if( null != m_Timer ) {
        m_Timer.Change( int.MaxValue, int.MaxValue );
      }
    }


  }
}
