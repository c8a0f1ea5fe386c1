/*
 * Runs one scanner or drawer command at a time on a BackgroundWorker and reports its outcome as
 * status messages and events. Each public *Async method packs a task and its arguments into a
 * NanoCommandJob, and DoWorkAsync stores it in m_Job and starts the worker only if it is idle.
 * DoWork then dispatches on the task, and the task methods read their arguments back from m_Job,
 * post text through StatusHelper and report progress through the worker. Progress carrying
 * scored-image arguments becomes SnapImageScored; progress with no state becomes WorkUpdated.
 * StatusHelper and ScanController must be assigned before any job starts, because the worker
 * thread uses them.
 */
using System;
using System.ComponentModel;
using System.Threading;

using TalviTo.IO;
using TalviTo.Gen3.CC;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  /// <summary>
  /// Bundles a task with its positional arguments; the task method that consumes the job casts each
  /// Args slot by index, so the order set by the caller must match.
  /// </summary>
  public class NanoCommandJob
  {
    public NanoCommandTask Task;
    public object[] Args;

    public NanoCommandJob(NanoCommandTask task)
    {
      Task = task;
      Args = null;
    }
  }

  public class CommandHelper
  {
    #region member variables

    public bool m_UseFilterND;
    public StatusViewHelper StatusHelper;
    public NanoScanController ScanController;

    private BackgroundWorker m_Worker;
    private NanoCommandJob m_Job;
    private bool m_ResumePending;
    private bool m_Paused;
    private string m_Error;

    /// <summary>
    /// Static, so every CommandHelper instance shares one logo state; ToggleLogo flips it only when
    /// the controller accepts the change.
    /// </summary>
    public static bool IsLogoPowerOn = true;

    #endregion member variables


    #region constructor
    public CommandHelper()
    {
      m_UseFilterND = false;
      m_ResumePending = false;
      m_Paused = false;
      m_Job = null;

      // prepare a background worker to manage asynchronous, non-blocking commands
      m_Worker = new BackgroundWorker();
      m_Worker.WorkerReportsProgress = true;
      m_Worker.WorkerSupportsCancellation = true;
      m_Worker.DoWork += new DoWorkEventHandler(DoWork);
      m_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkCompleted);
      m_Worker.ProgressChanged += new ProgressChangedEventHandler(OnWorkUpdate);
    }

    #endregion constructor

    #region public interface

    public string Error
    {
      get { return m_Error; }
    }

    private NanoScanner Scanner
    {
      get { return ScanController.GetNanoScanner(); }
    }

    public void PauseAsync()
    {
      m_Paused = true;
    }

    public void ResumeAsync()
    {
      m_ResumePending = true;
    }

    /// <summary>
    /// Only WaitForResume checks CancellationPending, so a cancel interrupts the drawer wait and
    /// nothing else; other tasks run to completion.
    /// </summary>
    public void CancelAsync()
    {
      if (!m_Worker.IsBusy)
        return;

      // assert cancel flag;
      // the event handler should be responsible for clearing the flag
      m_Worker.CancelAsync();
    }

    public bool MoveToAsync(MoveAxisType axis, double x, double y, double z, AcquireSet acqSet)
    {
      // Slot 4 may hold a null acqSet, in which case MoveTo moves without snapping.
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.MoveTo);
      job.Args = new object[5] { axis, x, y, z, acqSet };
      return DoWorkAsync(job);
    }

    public bool MoveToLoadAsync()
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.MoveToLoad);
      return DoWorkAsync(job);
    }

    public bool ToggleLogoAsync()
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.ToggleLogo);
      return DoWorkAsync(job);
    }

    public bool OperateDrawerAsync()
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.OperateDrawer);
      return DoWorkAsync(job);
    }

    public bool OpenDrawerAsync()
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.OpenDrawer);
      return DoWorkAsync(job);
    }

    public bool CloseDrawerAsync()
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.CloseDrawer);
      return DoWorkAsync(job);
    }

    public bool SnapAsync(AcquireSet acqSet)
    {
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.Snap);
      job.Args = new object[1] { acqSet };
      return DoWorkAsync(job);
    }

    /// <summary>
    /// Handlers attached here receive the worker as sender and every progress report, including the
    /// drawer's 50% report; the constructor's own handlers were subscribed first, so they run
    /// first.
    /// </summary>
    public void SetCompletedHandler(RunWorkerCompletedEventHandler handler)
    {
      m_Worker.RunWorkerCompleted += handler;
    }

    public void SetProgessHandler(ProgressChangedEventHandler handler)
    {
      m_Worker.ProgressChanged += handler;
    }

    #endregion public interface

    #region progess reporting

    public event ScanImageScoredEventHandler SnapImageScored;
    /// <summary>
    /// Runs when OnWorkUpdate passes it the state of a progress report; a state of another type
    /// becomes null from the as-cast.
    /// </summary>
    private void ReportSnapImageScored(object state)
    {
      ScanImageScoredEventArgs args = state as ScanImageScoredEventArgs;
      if (SnapImageScored != null)
        SnapImageScored(this, args);
    }

    public event RunWorkerCompletedEventHandler WorkCompleted;
    /// <summary>
    /// Re-raises completion with this helper as sender, so subscribers can tell which helper
    /// finished.
    /// </summary>
    private void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (WorkCompleted != null)
        WorkCompleted(this, e);
    }

    public event ProgressChangedEventHandler WorkUpdated;
    private void OnWorkUpdate(object sender, ProgressChangedEventArgs e)
    {
      // OperateDrawer's progress state is a NanoCommandJob, which matches neither branch, so it
      // raises no helper event and is seen only by handlers from SetProgessHandler.
      if (e.UserState != null)
      {
        if (e.UserState is ScanImageScoredEventArgs)
          ReportSnapImageScored(e.UserState);
      }
      else
      {
        if (WorkUpdated != null)
          WorkUpdated(this, e);
      }
    }

    #endregion progess reporting

    #region private implementation stuff

    // all heavy lifting is done here after we've been asked to do some task
    private void DoWork(object obj, DoWorkEventArgs args)
    {
      IRESULT res = IRESULT.NOERROR;
      IRESULT_CODE ires = IRESULT_CODE.NOERROR;
      // Each branch sets only one of res or ires; the other keeps NOERROR, so checking both below
      // reports whichever failed.
      switch (m_Job.Task)
      {
        case NanoCommandTask.MoveToHome:
          res = MoveToHome();
          break;
        case NanoCommandTask.MoveTo:
          res = MoveTo();
          break;
        case NanoCommandTask.Snap:
          res = Snap();
          break;
        case NanoCommandTask.MoveToLoad:
          ires = MoveToLoad();
          break;
        case NanoCommandTask.OperateDrawer:
          ires = OperateDrawer();
          break;
        case NanoCommandTask.OpenDrawer:
          ires = OpenDrawer();
          break;
        case NanoCommandTask.CloseDrawer:
          ires = CloseDrawer();
          break;
        case NanoCommandTask.ToggleLogo:
          ires = ToggleLogo();
          break;
        default:
          // The unknown-task path returns without a failure report, so only the status line
          // records it.
          Post(String.Format("Unknown command type: {0}", m_Job.Task));
          return;
      }
      if (ires != IRESULT_CODE.NOERROR)
      {
        PostCommandFailure(ires);
      }
      else if (res != IRESULT.NOERROR)
      {
        PostCommandFailure(res);
      }
    }
    private bool DoWorkAsync(NanoCommandJob job)
    {
      if (m_Worker.IsBusy)
      {
        // m_Error is written only here and never cleared, so it may describe an earlier rejected
        // call.
        m_Error = "Worker is busy";
        return false;
      }

      // m_Job changes only while the worker is idle, so the running task never sees it replaced
      // mid-run.
      m_Job = job;
      m_Worker.RunWorkerAsync();
      return true;
    }

    private IRESULT MoveTo()
    {
      MoveAxisType axis = (MoveAxisType)m_Job.Args[0];
      double x = (double)m_Job.Args[1];
      double y = (double)m_Job.Args[2];
      double z = (double)m_Job.Args[3];
      AcquireSet acqSet = null;
      // A four-element Args array is accepted, and it moves without a snap.
      if (m_Job.Args.Length >= 5)
      {
        acqSet = (AcquireSet)m_Job.Args[4];
      }

      Post(String.Format("Starting move in {0} to ({1:0.0}, {2:0.0}, {3:0.00})...", axis, x, y, z));
      IRESULT result = Scanner.MoveAbsolute(axis, x, y, z);
      if (result == IRESULT.NOERROR)
      {
        Post("Move to complete");
        if (acqSet != null)
        {
          // A snap failure replaces the move's NOERROR, so the caller sees the snap result.
          result = Snap(acqSet);
        }
      }
      else
        Post("Move failed: " + Scanner.Error);

      return result;
    }
    private IRESULT_CODE MoveToLoad()
    {
      Post("Moving stage to LOAD position...");
      ScanController.GetNanoScanner();
      ISTATE_CODE icode = ScanController.GetSystemController().IsDrawerOpen();
      // The stage moves only when the sensor positively reports the door closed; an open or
      // unreadable sensor both stop here.
      if (icode == ISTATE_CODE.SET)
      {
        Post("Door must be closed prior to moving to the load position");
        return IRESULT_CODE.ERR_COMMAND_FAILED;
      }
      else if (icode == ISTATE_CODE.UNKNOWN)
      {
        Post("Failed to check door sensor status");
        return IRESULT_CODE.ERR_COMMAND_FAILED;
      }
      MainController controller = ScanController.GetMainController();
      IRESULT iret = controller.MoveToLoadPosition();
      if (iret == IRESULT.NOERROR)
      {
        Post("Stage move complete");
        return IRESULT_CODE.NOERROR;
      }
      else
      {
        Post("Stage move failed: " + controller.Error);
        return IRESULT_CODE.ERR_COMMAND_FAILED;
      }
    }

    private IRESULT MoveToHome()
    {
      Post("Moving stage to HOME position...");
      IRESULT result = Scanner.MoveHome();
      if (result == IRESULT.NOERROR)
      {
        Post("Stage move complete");
      }
      else
        Post("Move failed: " + Scanner.Error);

      return result;
    }

    // open the door, wait for a resume from the user, then close it
    private IRESULT_CODE OperateDrawer()
    {
      // This job is created only to identify the drawer wait in the progress report below; it is
      // not queued.
      NanoCommandJob job = new NanoCommandJob(NanoCommandTask.OperateDrawer);
      string sResult = "";
      IRESULT_CODE iResult = OpenDrawer();
      if (iResult != IRESULT_CODE.NOERROR)
        return iResult;

      //while the drawer is open, the user can load samples and then resume
      m_Worker.ReportProgress(50, job);
      sResult = String.Format("Waiting for the user to resume operation");
      Post(sResult);
      int delta = WaitForResume();
      // Integer division truncates, so a wait of 2500 ms is reported as 2 seconds.
      sResult = String.Format("Resumed drawer operation after waiting for {0} seconds", delta/1000);
      Post(sResult);

      // The drawer is closed after a cancel as well, because WaitForResume returns on cancellation
      // too.
      return CloseDrawer();
    }

    private IRESULT_CODE OpenDrawer()
    {
      Post("Opening drawer...");
      IRESULT_CODE res = ScanController.GetSystemController().OpenDrawer();
      if (res == IRESULT_CODE.NOERROR)
        Post("Drawer open");
      else
        Post("Command failed: " + Scanner.Error);

      return res;
    }
    private IRESULT_CODE CloseDrawer()
    {
      Post("Closing drawer...");
      IRESULT_CODE result = ScanController.GetSystemController().CloseDrawer();
      if (result == IRESULT_CODE.NOERROR)
        Post("Drawer closed");
      else
        Post("Command failed: " + Scanner.Error);

      return result;
    }

    private IRESULT_CODE ToggleLogo()
    {
      // The requested state is the opposite of the shared flag: with IsLogoPowerOn true, false is
      // sent, and on success the flag becomes false.
      Boolean bNewState = (IsLogoPowerOn == false);
      Post("Toggling Logo LED state...");
      IRESULT_CODE result = ScanController.GetSystemController().EnableLogoLEDs(bNewState);
      if (IRESULT_CODE.NOERROR == result)
      {
        Post("Logo LED on = " + bNewState);
        IsLogoPowerOn = !IsLogoPowerOn;
      }
      else
        Post("Command failed: " + result);

      return result;
    }

    private void Post(string message)
    {
      StatusHelper.PostInfo("Command", message);
    }
    private void PostCommandFailure(IRESULT_CODE iRes)
    {
      StatusHelper.PostInfo("Command", String.Format("Failure: IRESULT={0}", iRes));
    }
    private void PostCommandFailure(IRESULT iRes)
    {
      StatusHelper.PostInfo("Command", String.Format("Failure: IRESULT={0}", iRes));
    }

    private IRESULT Snap()
    {
      AcquireSet acqSet = (AcquireSet)m_Job.Args[0];
      return Snap(acqSet);
    }
    /// <summary>
    /// Every setup or capture failure returns ERR_INVALID_PARAM, with the controller's error text
    /// in the posted status.
    /// </summary>
    private IRESULT Snap(AcquireSet acqSet)
    {
      Post(String.Format("Snaping a {0} picture over {1} ms",
        acqSet.Color, acqSet.ExpTime));

      // setup the image controller to acquire this color
      var i_Controller = ScanController.GetMainController();
      // With m_UseFilterND set, the overload taking an extra true argument configures the acquire;
      // otherwise the single-argument overload is used.
      if (m_UseFilterND == true)
      {
        if (false == i_Controller.ImageController.SetStateMod(acqSet, true))
        {
          Post("Failed to setup ND-based acquire: " + i_Controller.ImageController.Error);
          return IRESULT.ERR_INVALID_PARAM;
        }
      }
      else if (false == i_Controller.ImageController.SetStateMod(acqSet))
      {
        Post("Failed to setup acquire: " + i_Controller.ImageController.Error);
        return IRESULT.ERR_INVALID_PARAM;
      }

      // The encoder position is read before the capture, so the reported coordinates are those at
      // the start of the exposure.
      NanoCoordinate coords = ScanController.GetNanoScanner().GetEncoderPosition();
      NanoAcquireResults chan = i_Controller.ImageController.CaptureChannel();
      if (chan == null)
      {
        Post("Snap failed: " + i_Controller.ImageController.Error);
        return IRESULT.ERR_INVALID_PARAM;
      }

      Post("Snap complete");

      NanoImageResults scanResult = new NanoImageResults();
      // Only channel index 0 contributes to the average intensity.
      scanResult.AverageIntensity = NanoWorkflowHelper.GetAverage(chan, 0);
      scanResult.XPosition = coords.X;
      scanResult.YPosition = coords.Y;
      scanResult.ZPosition = coords.Z;

      // No image reference is attached; the event carries only the score and the position.
      ScanImageScoredEventArgs e = new ScanImageScoredEventArgs((NanoImageRef)null, scanResult);
      // Passing scored-image state makes OnWorkUpdate raise SnapImageScored instead of
      // WorkUpdated.
      m_Worker.ReportProgress(0, e);
      return IRESULT.NOERROR;
    }

    /// <summary>
    /// Blocks the worker thread by polling every 100 ms and returns the elapsed time as a count of
    /// intervals, for example 25 polls give 2500 ms.
    /// </summary>
    private int WaitForResume()
    {
      int pollingInterval = 100;
      int totalTime = 0;

      string statusString;

      // The wait sets m_Paused itself, so it pauses whether or not PauseAsync was called.
      m_Paused = true;
      while (m_Paused)
      {
        Thread.Sleep(pollingInterval);
        totalTime += pollingInterval;
        // Cancellation is checked before resume; a pending resume flag is left set when a cancel
        // ends the wait.
        if (m_Worker.CancellationPending == true)
        {
          m_Paused = false;
          statusString = String.Format("User cancelled the operate drawer event.");
          Post(statusString);
        }
        else if (m_ResumePending)
        {
          m_Paused = false;
          m_ResumePending = false;
        }
      }
      return totalTime;

    }
    #endregion private implementation stuff
  }
}
