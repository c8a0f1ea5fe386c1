/*
 * Runs one background thread that scores each posted field of view for focus, saves its image
 * data, and hands the field back on a results queue. Callers enqueue inputs with PostWork. The
 * worker waits on the results queue as its monitor and wakes on a pulse or every 500 ms to take
 * one input. Each input is scored, then saved; its image file is then disposed and the field is
 * queued as a result even on failure, with Processed set only when both steps succeed. Start
 * launches the thread, and Stop raises the stop flag, joins with a timeout and aborts the thread
 * if it does not exit.
 */
using System;
using System.Collections;
using System.Threading;

using TalviTo.NanoScout.NanoAlgorithms;

using TalviTo.IO;
using TalviTo.IO.Constants;

using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.SC2
{
  ////////////////////////////////////////////////////////////////////////////////
  // NanoFeedbackWorker
  ////////////////////////////////////////////////////////////////////////////////
  internal class NanoFeedbackWorker
  {
    /// <summary> Input jobs to process. </summary>
    private System.Collections.Queue m_ProcessQueue;

    /// <summary> Output stream </summary>
    private System.Collections.Queue m_ResultsQueue;

    /// <summary> Thread object to do the actual processing </summary>
    private System.Threading.Thread m_ActiveThread;

    /// <summary> Last occurring error. </summary>
    private String m_Error;

    /// <summary> Focus quality threshold </summary>
    private double m_FQThreshold;

    /// <summary> Set when a fatal error occurred within the worker </summary>
    private bool m_ErrorState;

    /// <summary> Set when we are supposed to stop/abort and exit </summary>
    private bool m_Stop;

    /// <summary> Set when we expect to save the FOV data to disk </summary>
    private bool m_SaveFovToDisk;

    /// <summary> True when no hardware is engaged for simulation purposes </summary>
    private bool m_SimulateAll;

    ////////////////////////////////////////////////////////////////////////////
    // Thread-safe methods and properties (to be invoked from other threads)
    ////////////////////////////////////////////////////////////////////////////
    internal NanoFeedbackWorker()
    {
      m_ProcessQueue = new System.Collections.Queue();
      m_ResultsQueue = new System.Collections.Queue();
      m_ActiveThread = null;
      m_Error = null;

      // Fields scoring at or below this value are marked not good; see ScoreFOV.
      m_FQThreshold = 0.5;

      // Nothing in this class clears this once it is set; Start resets only the stop flag.
      m_ErrorState = false;
      m_Stop = false;

      m_SaveFovToDisk = true;
      m_SimulateAll = false;
    }

    internal Queue ResultsQueue
    {
      get
      {
        return m_ResultsQueue;
      }
    }

    internal String Error
    {
      get
      {
        return m_Error;
      }
    }

    internal double FQThreshold
    {
      get
      {
        return m_FQThreshold;
      }
      set
      {
        m_FQThreshold = value;
      }
    }

    internal bool IsActive
    {
      get
      {
        return m_ActiveThread != null;
      }
    }

    internal bool ErrorState
    {
      get { return m_ErrorState; }
    }

    internal bool SimulateAll
    {
      set { m_SimulateAll = value; }
      get { return m_SimulateAll; }
    }

    internal void PostWork(NanoFeedbackInput nfi)
    {
      // Locks the results queue rather than the process queue because the worker waits on that
      // object. Pulse must be issued under the same lock, and it wakes the worker before its 500
      // ms timeout.
      lock (m_ResultsQueue)
      {
        m_ProcessQueue.Enqueue(nfi);
        Monitor.Pulse(m_ResultsQueue);
      }
    }

    ////////////////////////////////////////////////////////////////////////////
    // Asynchronous thread fucntions (must only be used by the worker thread)
    ////////////////////////////////////////////////////////////////////////////

    /// <summary> Process a FOV </summary>
    private void ProcessFOV(NanoFeedbackInput nfi)
    {
      LaneFov f = nfi.Fov;

      try
      {
        // Scoring runs first and reads page 0 of the image. If it fails, saving is skipped and the
        // field is returned with Processed still false.
        if (!ScoreFOV(nfi))
        {
          m_ErrorState = true;
          return;
        }

        if (!SaveFOV(nfi))
        {
          m_ErrorState = true;
          return;
        }

        f.Processed = true;
      }
      catch (Exception e)
      {
        m_ErrorState = true;
        m_Error = "ProcessFOV: " + e.Message;
      }
      finally
      {
        // Runs on every path, so the image is released and the field is still queued as a result,
        // letting consumers see failed fields with Processed false.
        if (nfi.ImageFile != null)
        {
          nfi.ImageFile.Dispose();
          nfi.ImageFile = null;
        }

        m_ResultsQueue.Enqueue(f);
      }
    }

    /// <summary> Asynchronously aggregate a FOV's results </summary>
    private void RunAsync()
    {
      // The lock is held for the whole loop and released only inside Monitor.Wait. PostWork and
      // Stop therefore block while a field is processed, and results are enqueued under this same
      // lock.
      lock (m_ResultsQueue)
      {
        while (true)
        {
          try
          {
            // Takes at most one input per pass. With a backlog, later inputs wait for the next
            // pulse or the 500 ms timeout.
            if (m_ProcessQueue.Count > 0)
            {
              NanoFeedbackInput nfi = m_ProcessQueue.Dequeue() as NanoFeedbackInput;
              ProcessFOV(nfi);
            }

            // Checked after the dequeue, so inputs still queued when Stop is requested are not
            // processed.
            if (m_Stop)
            {
              break;
            }

            Monitor.Wait(m_ResultsQueue, 500);
          }
          catch (Exception e)
          {
            m_Error = "FeedbackWorker: " + e.Message;
            m_ErrorState = true;
            break;
          }
        }
      }
    }

    /// <summary> Save the FOV image data to file </summary>
    private bool SaveFOV(NanoFeedbackInput nfi)
    {
      bool success = true;
      try
      {
        // A null image file fails the save, and ProcessFOV then leaves the field unprocessed.
        if (nfi.ImageFile == null)
        {
          m_Error = "SaveFOV: image data file undefined";
          return false;
        }

        if (m_SaveFovToDisk)
        {
          if (!m_SimulateAll)
          {
            if (!nfi.ImageFile.Write())
            {
              m_Error = "SaveFOV: Failed to write image data to file";
              return false;
            }
          }
          else
          {
            if (!NanoFileHelper.CreateEmptyFile(nfi.ImageFile.FilePath))
            {
              m_Error = "SaveFOV: Failed to create empty image file";
              return false;
            }
          }
        }
      }
      catch (Exception e)
      {
        m_Error = "SaveFOV: " + e.Message;
        success = false;
      }

      return success;
    }


    /// <summary> Generate aggregation score for FOV </summary>
    private bool ScoreFOV(NanoFeedbackInput nfi)
    {
      try
      {
        // A null ImageFile throws here and is caught below, so scoring reports failure before
        // SaveFOV's own null check is reached.
        NanoCore.NanoImage img = nfi.ImageFile.GetPage(0);

        var locFocus = new NanoFocusAnalyzer();
        locFocus.ZScoreMethod = NanoZScoreMethod.DFT;
        locFocus.ROILayout = NanoROIFocusLayout.NO_OVERLAP;
        locFocus.QuadrantSize = NanoDFTSize.kSize512;

        // The DFT z-score method is selected above, so the result is cast to the DFT score type; a
        // different result type would throw and be caught.
        NanoScout.NanoAlgorithms.NanoDFTFocalScore dft = (NanoScout.NanoAlgorithms.NanoDFTFocalScore)locFocus.ComputeZFocalScore(img, 0.0);

        nfi.Fov.FocusQuality = dft.Score;
        // The comparison is strictly greater. With the default threshold 0.5, a score of 0.5 gives
        // Good false and 0.51 gives true.
        nfi.Fov.Good = dft.Score > m_FQThreshold;
    }
      catch (Exception e)
      {
        m_Error = "ScoreFOV: " + e.Message;
      return false;
    }

      return true;
  }

    internal bool Start()
    {
      // Only one worker thread is allowed per instance; a second Start while one is set fails with
      // an error message.
      if (m_ActiveThread != null)
      {
        m_Error = "Does not support multiple concurrencies";
        return false;
      }

      try
      {
        m_Stop = false;
        m_ActiveThread = new Thread(RunAsync);
        m_ActiveThread.IsBackground = true;
        m_ActiveThread.Name = "CaptureFeedback";
        m_ActiveThread.Start();
      }
      catch (Exception e)
      {
        m_Error = "Failed to start the capture feedback thread: " + e.Message;
        return false;
      }

      return true;
    }

    internal void Stop(int timeoutMS)
    {
      if (m_ActiveThread == null)
      {
        return;
      }

      if (m_ActiveThread.IsAlive)
      {
        lock (m_ResultsQueue)
        {
          m_Stop = true;
          Monitor.Pulse(m_ResultsQueue);
        }

        // Waits up to timeoutMS for the loop to see the stop flag. A worker in the middle of a
        // field notices the flag only after ProcessFOV returns.
        if (!m_ActiveThread.Join(timeoutMS))
        {
          m_Error = "Forcefully terminated the non-responsive thread";
          m_ErrorState = true;
          m_ActiveThread.Abort();
        }
        m_ActiveThread = null;
      }
    }
  }

}
