/*
 * Runs one scan, or repeated scans, and waits for both image capture and cartridge analysis before
 * reporting a result. DoScan loads the options, then SetupControllers refreshes settings, starts
 * the analysis pipeline and subscribes to its CartridgeProcessed event. ScanStage runs each pass
 * and WaitForCompletion blocks on the m_AsyncOp monitor. The completion handlers fire on other
 * threads, set shared flags and pulse that monitor to wake the waiter. Handlers can lower
 * m_ReturnState to Failure, and that field also decides whether the continuous loop keeps going.
 */
using System;
using System.ComponentModel;
using NanoXmlScannerConfig = TalviTo.IO.ConfigSC.ScanLogicKey;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.nCounter.Pipeline;
using n = TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  //===========================================================================
  //= Package Types                                                           =
  //===========================================================================
  public class NanoScanLogic : NanoWorkflowLogicBase
  {
    //-------------------------------------------------------------------------
    //-  Public Methods                                                       -
    //-------------------------------------------------------------------------
    public NanoScanLogic(NanoWorkflowHelper helper) : base(helper)
    {
      m_Type = n.NanoWorkflowType.ScanFromCDF;
      m_Options = null;
      // The delegate is kept so that the finally in DoScan removes the same handler it added.
      m_OnCompleted = new AsyncCompletedEventHandler(OnScanAsyncCompleted);
      m_Pipeline = new NanoAnalysisService();
    }

    public n.NanoReturnState DoScan(NanoWorkflow options, NanoScanController scanController)
    {
      // Stored for ScanStage and WaitForCompletion, which drive this controller during every pass.
      m_ScanController = scanController;

      try
      {
        Initialize(options);

        Post(string.Format("Do{0}...", m_Type));

        // On failure m_Error already holds the reason. No ScanCompleted subscription or monitor
        // object exists yet.
        if (SetupControllers() == false)
        {
          return n.NanoReturnState.Failure;
        }
        else
        {
          // The AsyncOperation serves as the monitor that WaitForCompletion waits on and the
          // completion handlers pulse.
          m_AsyncOp = AsyncOperationManager.CreateOperation(m_Type);
          // Subscribed before the first ScanAsync call so a fast capture completion cannot be
          // missed.
          scanController.ScanCompleted += m_OnCompleted;

          int iteration = 1;
          m_ReturnState = n.NanoReturnState.Success;
          // Reads the field rather than stageState, so a Failure set by a completion handler also
          // stops continuous scanning.
          while(m_ReturnState == n.NanoReturnState.Success)
          {
            if (m_Options.ScanContinuously == true)
            {
              Post(string.Format("Starting scan iteration number {0}...",
                                 iteration));
            }

            // ScanStage resets m_ReturnState to Success at its start, so one failed pass ends the
            // loop but does not carry into another.
            n.NanoReturnState stageState = ScanStage(iteration);
            if (stageState != n.NanoReturnState.Success)
            {
              m_ReturnState = stageState;
            }
            iteration++;

            // Without continuous scanning, exactly one pass runs, whatever its result.
            if (m_Options.ScanContinuously == false)
            {
              break;
            }
          }
        }
      }
      catch (Exception exception)
      {
        // The exception text goes to m_Error and the run reports Exception instead of rethrowing.
        m_Error = string.Format("Exception: {0}", exception.Message);
        m_ReturnState = n.NanoReturnState.Exception;
      }
      finally
      {
        // Stops the analysis pipeline and drops the capture handler on every exit path.
        m_Pipeline.OnStop();
        scanController.ScanCompleted -= m_OnCompleted;
      }

      return m_ReturnState;
    }

    public void Initialize(NanoWorkflow options)
    {
      // Options must be set before Apply and folder setup. The software version is later copied
      // into the pipeline config by SetupControllers.
      m_Options = options.ScanOptions;
      Apply(options);
      m_Helper.SetupScanFolders(m_WorkflowFolder);
      m_SoftwareVersion = options.SoftwareVersion;
    }

    //-------------------------------------------------------------------------
    //-  Private Methods -- Event Handlers                                    -
    //-------------------------------------------------------------------------
    void OnScanAsyncCompleted(object sender, AsyncCompletedEventArgs args)
    {
      // Raised when capture finishes. It posts the outcome and lowers the result to Failure on
      // error only if nothing worse was recorded.
      PostCompletion("Capture", args.Cancelled, args.Error);

      if (m_ReturnState == n.NanoReturnState.Success)
      {
        if (args.Error != null)
        {
          m_ReturnState = n.NanoReturnState.Failure;
        }
      }

      lock (m_AsyncOp)
      {
        // The flags are set under the lock so WaitForCompletion, which checks m_CaptureComplete
        // under the same lock before each wait, cannot miss this pulse.
        m_CaptureFailed = args.Error != null;
        m_CaptureComplete = true;
        System.Threading.Monitor.Pulse(m_AsyncOp);
      }
    }

    void OnCartridgeProcessed(object sender,
                              NanoCartridgeProcessedEventArgs args)
    {
      PostCompletion("Cartridge Analysis", args.Cancelled, args.Error);

      if (m_ReturnState == n.NanoReturnState.Success)
      {
        if (args.Error != null)
        {
          m_ReturnState = n.NanoReturnState.Failure;
        }
      }

      lock (m_AsyncOp)
      {
        // Each processed cartridge raises this event, but the waiter is woken only once the
        // analysis controller reports it is no longer busy.
        if (m_Pipeline.Controller.IsBusy() == false)
        {
          System.Threading.Monitor.Pulse(m_AsyncOp);
        }
      }
    }
    
    private void PostCompletion(string sType, bool bCancelled, Exception error)
    {
      // Cancelled takes precedence over an error. A cancelled run with an error is posted as a
      // Warning.
      if (bCancelled == true)
      {
        m_WorkflowStatus.Value = string.Format("{0} cancelled", sType);
        m_WorkflowStatus.Type = NanoStatusType.Warning;
      }
      else if (error != null)
      {
        m_WorkflowStatus.Value = string.Format("{0} failed: {1}", sType, error.Message);
        m_WorkflowStatus.Type = NanoStatusType.Failure;
      }
      else
      {
        m_WorkflowStatus.Value = string.Format("{0} complete", sType);
        m_WorkflowStatus.Type = NanoStatusType.Success;
      }

      Poster.PostInfo(m_WorkflowStatus);
    }

    private void ClearState()
    {
      // Clears the previous pass's capture flags and result so WaitForCompletion waits for this
      // pass's events.
      m_ReturnState = n.NanoReturnState.Success;
      m_CaptureComplete = false;
      m_CaptureFailed = false;
    }

    private n.NanoReturnState ScanStage(int iteration)
    {
      // Iterations start at 1. Zero or negative values fail here with m_Error set.
      if (iteration < 1)
      {
        m_Error = "Must specify an iteration number greater than zero";
        return n.NanoReturnState.Failure;
      }

      ClearState();

      // Alter cartridge ID for all reruns, to avoid Stamper folder collision.
      if (iteration > 1)
      {
        NanoDateTime nowTime = NanoDateTime.Now;

        // Reruns walk six slots of Cartridges, so the array must have at least six entries. A
        // shorter or null array throws and DoScan reports Exception. The first iteration adds
        // nothing here and scans what the scan controller already holds.
        for (int index = 0; index < 6; ++index)
        {
          NanoCartridge cart = m_Options.Cartridges[index];
          if (cart != null)
          {
            string originalID = null;
            originalID = cart.ID;
            // Example: ID "ABC" on iteration 3 is added as "ABC-i3".
            cart.ID += string.Format("-i{0}", iteration);

            // Overwrite these fields to refresh for current iteration.
            cart.Index = index;
            cart.Date = nowTime.Date;

            if (m_ScanController.ScanAsyncAdd(cart) == false)
            {
              m_Error = m_ScanController.Error;
              return n.NanoReturnState.Failure;
            }

            // The plain ID is restored after the add, so the next iteration appends "-i4" to "ABC"
            // and not to "ABC-i3".
            cart.ID = originalID;
          }
          else if (m_ScanController.GetState(index) !=
                   TalviTo.DigitalAnalyzer.SC2.Constants.CartridgeState.Idle)
          {
            // An empty slot that the scan controller still treats as non-idle is removed so it is
            // not scanned again.
            m_ScanController.ScanAsyncRemove(index);
          }
        }
      }

      if (m_ScanController.ScanAsync() == false)
      {
        m_Error = m_ScanController.Error;
        return n.NanoReturnState.Failure;
      }

      return WaitForCompletion();
    }

    //-------------------------------------------------------------------------
    //-  Private Methods                                                      -
    //-------------------------------------------------------------------------
    bool SetupControllers()
    {
      // Load general configuration info.
      MainController mainController = m_ScanController.GetMainController();
      // Every failure path below returns false with m_Error set, and DoScan turns that into
      // Failure.
      if (!mainController.RefreshUserSettings())
      {
        m_Error = mainController.Error;
        return false;
      }
      NanoScannerConfig hcssconfig = mainController.Config;
      NanoXmlScannerConfig xmlconfig = hcssconfig.ScanLogic;

      // Barcode auto-reading is switched on in the loaded scanner configuration before the
      // pipeline starts.
      xmlconfig.AutoReadBarcode = true;

      // Start up analysis controller.
      //
      NanoPipelineConfig pipelineConfig = new NanoPipelineConfig();
      if (pipelineConfig.Read() == false)
      {
        m_Error = pipelineConfig.Error;
        return false;
      }
  
      // Setup folders.
      pipelineConfig.Folders.Logs       = hcssconfig.Folders.Logs;
      // Logs, RCC, results, scan and temp folders are all taken from the scanner configuration.
      pipelineConfig.Folders.RCC        = hcssconfig.Folders.RCC;
      pipelineConfig.Folders.Results    = hcssconfig.Folders.Results;
      pipelineConfig.Folders.Scan       = hcssconfig.Folders.Scan;
      pipelineConfig.Folders.Temp       = hcssconfig.Folders.Temp;

      // Record version information.
      pipelineConfig.SoftwareVersion = m_SoftwareVersion;
      // A fixed system type string is recorded for every run.
      pipelineConfig.SystemType      = "Gen3";

      m_Pipeline.OnStart(pipelineConfig);
      if (m_Pipeline.Started == false)
      {
        m_Error = "Failed to start analysis controller";
        return false;
      }
      // Subscribed only after a successful start, because the controller comes from the started
      // pipeline.
      m_Pipeline.Controller.CartridgeProcessed +=
                                   new NanoCartridgeProcessedEventHandler(
                                                 OnCartridgeProcessed);

      // Links the scanner's main controller to this pipeline's analysis controller.
      mainController.LinkActiveAC(m_Pipeline.Controller);

      return true;
    }

    private n.NanoReturnState WaitForCompletion()
    {
      // Has two phases under one lock. First it waits for capture, where a cancel asks the scanner
      // to stop. Then it waits for analysis, where a cancel stops the analysis. Monitor.Wait
      // releases the lock while waiting, which lets the handlers enter and pulse.
      lock (m_AsyncOp)
      {
        bool bRequested = false;

        // Wait for scan capture.
        while (m_CaptureComplete == false)
        {
          // Monitor for a chance to issue a scan cancel.
          if ((System.Threading.Monitor.Wait(m_AsyncOp, 500) == false) &&
              (bRequested == false))
          {
            // Checked only when a 500 ms wait times out. After one request, later ticks just keep
            // waiting for the capture to complete.
            if (m_Helper.Poster.CancellationPending == true)
            {
              // First ask ScanController to cancel.
              Post("Requesting cancellation of scanning...", NanoStatusType.Warning);
              m_ScanController.ScanAsyncCancel();
              bRequested = true;
              // Clearing the flag keeps the capture cancel from also triggering the analysis
              // cancel below. The request is still remembered in bRequested.
              m_Helper.Poster.CancellationPending = false;
            }
          }
        }
        Post("Done tracking scan progress");

        // Wait for analysis.
        int iterationPeriodMS = 500;
        do
        {
          // A pulse skips the checks, and the loop condition re-tests IsBusy. A timeout either
          // handles a new cancel request or exits if analysis is already idle.
          if (System.Threading.Monitor.Wait(m_AsyncOp, iterationPeriodMS) == false)
          {
            if (m_Helper.Poster.CancellationPending == true)
            {
              Post("Cancelling analysis...");
              m_Pipeline.Controller.StopAnalysis();
              break;
            }
            if (m_Pipeline.Controller.IsBusy() == false)
            {
              Post("Ignoring idle analysis...");
              break;
            }
          }
        }
        while (m_Pipeline.Controller.IsBusy() == true);
        Post("Done tracking analysis progress");

        // Check for cancellation
        if ((bRequested == true) || (m_Helper.Poster.CancellationPending == true))
        {
          // A cancel from either phase wins over a capture failure. The flag is cleared so the
          // next run starts without a pending cancel.
          m_Helper.Poster.CancellationPending = false;
          return n.NanoReturnState.Cancel;
        }
      }

      // Read outside the lock, after the capture handler has already set it under the lock.
      if (m_CaptureFailed == true)
      {
        return n.NanoReturnState.Failure;
      }

      return n.NanoReturnState.Success;
    }

    NanoScanOptions m_Options;
    AsyncCompletedEventHandler m_OnCompleted;
    /// <summary>
    /// Created per DoScan call and used only as a lock and pulse target.
    /// </summary>
    AsyncOperation m_AsyncOp;
    n.NanoReturnState m_ReturnState;
    NanoAnalysisService m_Pipeline;
    NanoScanController m_ScanController;
    /// <summary>
    /// Written by OnScanAsyncCompleted on another thread and read by WaitForCompletion under
    /// m_AsyncOp.
    /// </summary>
    bool m_CaptureComplete;
    bool m_CaptureFailed;
    string m_SoftwareVersion;
  }
}
