/*
 * Runs a timed LED on/off cycle and logs the three LED temperatures while it runs.
 * DoProfileLedTemp sets up the run's log, and ProcessMainLoop switches the chosen LED on for
 * TimeOnMS and off for TimeOffMS on the calling thread. Meanwhile a repeating timer calls
 * OnQueryTimerElapsed on another thread to read the temperatures. Both sides share the elapsed
 * stopwatch, the iteration counter and the LED-on flag, guarded by one lock. Each successful
 * reading becomes one CSV row with time, iteration, LED state and temperatures.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Timers;
using static TalviTo.AnalyzerLib.LightEngine;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using n = TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  //===========================================================================
  //=  Public Types                                                           =
  //===========================================================================
  public class NanoProfileLedTempLogic : NanoWorkflowLogicBase
  {
    //-------------------------------------------------------------------------
    //-  Public Methods                                                       -
    //-------------------------------------------------------------------------
    public NanoProfileLedTempLogic(NanoWorkflowHelper helper) : base(helper)
    {
      m_Type = n.NanoWorkflowType.ProfileLedTemp;
      m_LockList = new ArrayList();
      m_ElapsedWatch = new Stopwatch();
    } 

    public n.NanoReturnState DoProfileLedTemp(NanoWorkflow options)
    {
      n.NanoReturnState returnState;

      // Cached before anything else so that ProcessMainLoop and the timer handler, which read only
      // m_Options, see this run's settings.
      m_Options = options.ProfileLedTempOptions;

      try
      {
        Apply(options);
        // The log must exist before the header and before the timer starts, because the timer
        // handler writes rows to it from its own thread.
        CreateLog("ProfileLedTemp");
        LogResultsHeaderString();

        returnState = ProcessMainLoop(options);

        // The warning is only advice and is posted after the run ends. For example, a
        // QueryPeriodMS of 10 still runs every query and then posts the message.
        int minIntervalMS = 20;
        if (m_Options.QueryPeriodMS < minIntervalMS)
        {
          Post(string.Format("Consider increasing query period to more than {0} ms.",
                             minIntervalMS));
        }

        return returnState;
      }
      catch (Exception exception)
      {
        LogDoException(exception, options.Status);
        return n.NanoReturnState.Exception;
      }
      finally
      {
        // Runs on success, failure, cancel and exception alike, so the results log is closed after
        // every run.
        CloseLog();
      }
    }

    //-------------------------------------------------------------------------
    //-  Private Methods (General)                                            -
    //-------------------------------------------------------------------------
    private MainController Controller
    {
      get { return m_Helper.Controller; }
    }

    //-------------------------------------------------------------------------
    //-  Private Methods (Results Recording)                                  -
    //-------------------------------------------------------------------------
    private void LogResultsHeaderString()
    {
      LogResults("Elapsed ms, Iteration, LedOn, B, GY, R");
    }

    //-------------------------------------------------------------------------
    //-  Private Methods (System Integration)                                 -
    //-------------------------------------------------------------------------
    public n.NanoReturnState ProcessMainLoop(NanoWorkflow options)
    {
      Timer queryTimer;
      TalviTo.DigitalAnalyzer.IC2.IRESULT iresult;

      m_IterationNow = 0;
      m_LedOnNow = false;
      // The System.Timers.Timer constructor throws for a period of zero or less. That exception
      // comes before the try below and is reported as Exception by DoProfileLedTemp's catch.
      queryTimer = new Timer(m_Options.QueryPeriodMS);
        // With AutoReset the handler fires every period on a thread-pool thread, concurrently with
        // the LED loop below.
        queryTimer.AutoReset = true;
      queryTimer.Elapsed += new ElapsedEventHandler(OnQueryTimerElapsed);

      try
      {
        Post(string.Format("Starting temperature query timer..."));
        queryTimer.Start();

        LED_COLOR led;
        // Blue maps to BLUE and green-red maps to GREENRED. Any other colour setting falls through
        // to RED.
        if (m_Options.LedColor == TalviTo.DigitalAnalyzer.SC2.NANO_LED_COLOR.NANO_LED_BLUE)
        {
          led = LED_COLOR.BLUE;
        }
        else if (m_Options.LedColor == TalviTo.DigitalAnalyzer.SC2.NANO_LED_COLOR.NANO_LED_GREENRED)
        {
          led = LED_COLOR.GREENRED;
        }
        else
        {
          led = LED_COLOR.RED;
        }

        // Stopwatch.Start resumes instead of resetting, so elapsed times keep adding up if this
        // instance runs again.
        m_ElapsedWatch.Start();
        m_IterationNow = 0;
        // With Iterations at zero or below, the loop body never runs and the result is Success
        // with the LED untouched.
        while (m_IterationNow < m_Options.Iterations)
        {
          Post(string.Format("Starting iteration {0}/{1}...",
                             m_IterationNow + 1, m_Options.Iterations));

          // Switching the LED and setting m_LedOnNow inside the same lock the timer handler takes
          // means a logged row can never pair a reading with a stale LedOn value.
          lock (m_LockList)
          {
            Post(string.Format("Turning on {0} LED...", m_Options.LedColor));
            iresult = Controller.Scanner.LightEngineTurnOnLed(led);
            if (iresult != TalviTo.DigitalAnalyzer.IC2.IRESULT.IRESULT_OK)
            {
              // Leaving the lock by return releases it. The finally below still stops the timer
              // and the stopwatch.
              return n.NanoReturnState.Failure;
            }
            m_LedOnNow = true;
          }

          // The LED stays on for TimeOnMS. Temperature rows logged during this sleep show LedOn as
          // True.
          System.Threading.Thread.Sleep(m_Options.TimeOnMS);

          lock(m_LockList)
          {
            Post(string.Format("Turning off {0} LED...", m_Options.LedColor));
            iresult = Controller.Scanner.LightEngineTurnOff();
            if (iresult != TalviTo.DigitalAnalyzer.IC2.IRESULT.IRESULT_OK)
            {
              return n.NanoReturnState.Failure;
            }
            m_LedOnNow = false;
          }

          // Cancellation is checked only after the LED has been switched off, so a cancel request
          // ends the run with the LED off.
          if (Poster.CancellationPending == true)
          {
            return n.NanoReturnState.Cancel;
          }

          System.Threading.Thread.Sleep(m_Options.TimeOffMS);

          if (Poster.CancellationPending == true)
          {
            return n.NanoReturnState.Cancel;
          }

          // The counter is raised last, so the handler logs m_IterationNow + 1 as the 1-based
          // iteration in progress. During the second pass it logs 2.
          m_IterationNow++;
        }

        return n.NanoReturnState.Success;
      }
      catch (Exception exception)
      {
        LogDoException(exception, options.Status);

        return n.NanoReturnState.Exception;
      }
      finally
      {
        // Stopping here ends timer callbacks for every exit path, including failures returned from
        // inside the lock.
        queryTimer.Stop();
        m_ElapsedWatch.Stop();
      }
    }

    /// <summary>
    /// Measures how long it waited for the lock. If the LED loop held the lock for 2 ms or more,
    /// the handler skips this tick rather than log a stale timestamp.
    /// </summary>
    void OnQueryTimerElapsed(object sender, ElapsedEventArgs e)
    {
      long elapsedQuery, elapsedNow;
      double tempB, tempGY, tempR;
      TalviTo.DigitalAnalyzer.IC2.IRESULT iresult;

      elapsedQuery = m_ElapsedWatch.ElapsedMilliseconds;

      lock (m_LockList)
      {
        elapsedNow = m_ElapsedWatch.ElapsedMilliseconds;

        // Example: the tick reads 1000 ms, then waits on the lock while the LED switches and gets
        // it at 1003 ms. The gap of 3 is not under 2, so the query is skipped.
        if (elapsedNow - elapsedQuery < 2)
        {
          iresult = Controller.Scanner.LightEngineGetTemperature(out tempB,
                                                                 out tempGY,
                                                                 out tempR);
          if (iresult == TalviTo.DigitalAnalyzer.IC2.IRESULT.IRESULT_OK)
          {
            Post(string.Format("LED temperatures: B={0:0.0}, GY={1:0.0}, R={2:0.0}",
                                tempB, tempGY, tempR));
            // Column order matches the header written by LogResultsHeaderString. Temperatures are
            // rounded to one decimal.
            LogResults(string.Format("{0}, {1}, {2}, {3:0.0}, {4:0.0}, {5:0.0}",
                                     elapsedNow, m_IterationNow + 1, m_LedOnNow,
                                     tempB, tempGY, tempR));
          }
          else
          {
            // A failed query is posted but not logged, so the CSV holds only successful readings.
            Post(string.Format("Failed to query LED temperatures: {0}",
                               Controller.Scanner.Error));
          }
        }
        else
        {
          Post("Skipped query event (due to system lag)");
        }
      }
    }

    //-------------------------------------------------------------------------
    //-  Instance Data                                                        -
    //-------------------------------------------------------------------------
    NanoProfileLedTempOptions m_Options;
    /// <summary>
    /// Used in this class only as the lock object shared by the LED loop and the timer handler.
    /// </summary>
    ArrayList m_LockList;
    Stopwatch m_ElapsedWatch;
    /// <summary>
    /// Written by the loop thread and read by the timer thread, always under m_LockList.
    /// </summary>
    int m_IterationNow;
    bool m_LedOnNow;
  }
}
