/*
 * Runs the lane-center calibration for slot 1: the user confirms the cartridge placement, the
 * stage moves over the slot, edge detection refines the center, and the result can be written back
 * to configuration. DoLaneCenters drives the sequence through AcceptInitial and AcceptLaneCenter,
 * which calls FindLaneCenters and IsInBounds. Measured centers are kept in m_Data and turned into
 * results by NanoLaneCentersMath. CancelAsync reaches the edge controller through
 * m_ActiveEdgeController, which is set only once edge detection has started.
 */
using System;
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoScout.NanoAlgorithms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  public class NanoLaneCentersLogic : NanoWorkflowLogicBase
  {
    /// <summary>
    /// Set in FindLaneCenters so CancelAsync can stop a running edge search; it stays null until
    /// the first search.
    /// </summary>
    private EdgeController m_ActiveEdgeController;
    /// <summary>
    /// Assigned at the start of DoLaneCenters; the helper methods read it, so they must run after
    /// that assignment.
    /// </summary>
    private NanoLaneCentersOptions m_Options;
    private NanoLaneCentersData m_Data;
    /// <summary>
    /// Only gates the Y-axis checks in IsInBounds; nothing shown here sets it, so it stays at its
    /// default false.
    /// </summary>
    private bool m_UseNS;

    //------------------------------------------------------------------------
    public NanoLaneCentersLogic(NanoWorkflowHelper helper) : base(helper)
    {
      m_Type = NanoWorkflowType.LaneCenters;
      // Holds six entries; FindLaneCenters stores slot n at index n - 1.
      m_Data = new NanoLaneCentersData(6);
    }

    private MainController Controller { get { return m_Helper.Controller; } }

    public override void CancelAsync()
    {
      // Stops the edge search first, then lets the base class cancel the rest of the workflow.
      if (m_ActiveEdgeController != null)
      {
        m_ActiveEdgeController.CancelAsync();
      }
      base.CancelAsync();
    }

    private NanoReturnState AcceptInitial(NanoCoordinate position, int slotNum)
    {
      // Wait for door to be closed
      if (m_Helper.WaitForDoor() == NanoReturnState.Cancel) return NanoReturnState.Cancel;
      // The door is locked before the stage moves and unlocked afterwards, so the user can only
      // reach the slot while the stage is still.
      if (!m_Helper.LockDoor(true))
      {
        m_Error = m_Helper.Error;
        return NanoReturnState.Failure;
      }
      // Move over slot
      Post(string.Format("Moving to slot {0} at {1}", slotNum, NanoWorkflowHelper.ToCoordStr(position)));
      Controller.MoveSafeTo(position, true);
      if (!m_Helper.LockDoor(false))
      {
        m_Error = m_Helper.Error;
        return NanoReturnState.Failure;
      }
      InputRequestedEventArgs e = new InputRequestedEventArgs();
      e.Buttons = MessageBoxButtons.YesNo;
      e.Message = string.Format("Place cartridge in slot {0}.  Do you accept the initial center position for slot {0}?", slotNum);
      NanoInputResponse r = m_Helper.WaitForResponse(e);
      // No and Cancel both end the workflow here; there is no retry for the initial position.
      if (r == NanoInputResponse.Cancel || r == NanoInputResponse.No) return NanoReturnState.Cancel;
      return NanoReturnState.Success;
    }

    //------------------------------------------------------------------------
    private NanoReturnState AcceptLaneCenter(NanoCoordinate position, int slotNum)
    {
      bool bFirstTime = false;
      NanoInputResponse result;
      do
      {
        // A fresh copy is taken on each pass because FindLaneCenters overwrites its coordinate
        // with the detected center. A retry after No therefore searches again from the configured
        // position rather than from the last result.
        NanoCoordinate slot = new NanoCoordinate(position);
        // Wait for door to be closed
        if (m_Helper.WaitForDoor() == NanoReturnState.Cancel) return NanoReturnState.Cancel;
        if (!m_Helper.LockDoor(true))
        {
          m_Error = m_Helper.Error;
          return NanoReturnState.Failure;
        }
        // Move over slot
        if (!bFirstTime)
        {
          Post(string.Format("Moving to slot {0} at {1}", slotNum, NanoWorkflowHelper.ToCoordStr(slot)));
          Controller.MoveSafeTo(slot, false);
          bFirstTime = true;
        }
        m_Options.ClearResults();
        // Any non-success result, including an exception inside FindLaneCenters, is reported to
        // the caller as Failure.
        if (FindLaneCenters(slot, slotNum) != NanoReturnState.Success)
        {
          return NanoReturnState.Failure;
        }
        // When the prompt is turned off, the first detected center is accepted without asking.
        // Otherwise the door is unlocked so the user can inspect before answering.
        if (m_Options.Config.PromptAcceptLaneCenter != NanoUserInputCustom.False)
        {
          // Wait for door to be opened
          if (!m_Helper.LockDoor(false))
          {
            m_Error = m_Helper.Error;
            return NanoReturnState.Failure;
          }
          InputRequestedEventArgs e = new InputRequestedEventArgs();
          e.Buttons = MessageBoxButtons.YesNoCancel;
          e.Message = string.Format("Accept lane center for slot {0}?", slotNum);
          result = m_Helper.WaitForResponse(e);
        }
        else result = NanoInputResponse.Yes;
      }
      while (result == NanoInputResponse.No);
      if (result == NanoInputResponse.Yes) return NanoReturnState.Success;
      return NanoReturnState.Cancel;
    }

    //------------------------------------------------------------------------
    public NanoReturnState DoLaneCenters(NanoWorkflow options)
    {
      // Only slot 1 is measured here. Every return inside the try still passes through the finally
      // block, so the log is always closed.
      NanoReturnState result = NanoReturnState.Success;
      m_Options = options.LaneCentersOptions;
      try
      {
        // Apply general AFU options, log good
        Apply(options);
        CreateLog("Limits");
        if (m_Options.Config.PromptAcceptInitialLaneCenter == NanoUserInputCustom.True)
        {
          result = AcceptInitial(m_Options.Config.SlotPosition1, 1);
          if (result != NanoReturnState.Success) return result;
        }
        result = AcceptLaneCenter(m_Options.Config.SlotPosition1, 1);
        if (result != NanoReturnState.Success) return result;
        Post("Computing workflow results...");
        NanoLaneCentersMath math = new NanoLaneCentersMath();
        // A null result means the math failed, and its error message is passed on.
        NanoLaneCentersResult x = math.ComputeResults(m_Data);
        if (x == null)
        {
          m_Error = math.Error;
          return NanoReturnState.Failure;
        }
        m_Options.LaneCenterResults = x;
        // Wait for user to accept or not accept the results
        if (options.LaneCentersOptions.Config.PromptUpdateConfiguration == NanoUserInputCustom.True)
        {
          InputRequestedEventArgs e = new InputRequestedEventArgs();
          e.Buttons = MessageBoxButtons.YesNo;
          e.Message = "Update slot centers in configuration?";
          NanoInputResponse r = m_Helper.WaitForResponse(e);
          if (r == NanoInputResponse.Yes)
          {
            // Update configuration
            Post("Updating slot centers in configuration...");
            // The slot centers are written to configuration first, and only then is the completion
            // screen updated; if the write fails, the screen is left alone.
            if (!UpdateConfiguration(x)) return NanoReturnState.Failure;
            if (!options.WorkflowConfigKey.Apply(x))
            {
              m_Error = "Failed to update completion screen";
              return NanoReturnState.Failure;
            }
          }
        }
        return NanoReturnState.Success;
      }
      catch (System.Exception e)
      {
        LogDoException(e, options.Status);
        return NanoReturnState.Exception;
      }
      finally
      {
        CloseLog();
      }
    }

    private NanoReturnState FindLaneCenters(NanoCoordinate slotCenter, int slotNumber)
    {
      // Each call writes a separate timestamped CSV log, which is closed in the finally block on
      // every path.
      string sFile = string.Format(@"{0}\{1}_ED_XYZ.csv", m_WorkflowFolder, DateTimeStamp);
      NanoLogFile log = new NanoLogFile(sFile);
      try
      {
        EdgeController edgeController = Controller.GetEdgeController();
        edgeController.m_LogFileED = log;
        edgeController.GlossyExpTime = m_Options.Config.GlossyExpTime;
        m_ActiveEdgeController = edgeController;
        // A glossy surface switches the capture layout and uses the configured glossy exposure
        // time set just above.
        NanoEdgeCaptureLayout captureLayout = NanoEdgeCaptureLayout.BackToBack;
        if (m_Options.Config.GlossySurface)
        {
          captureLayout = NanoEdgeCaptureLayout.BackToBackGlossy;
        }
        NanoEdgeAlignment edgeCenter = edgeController.FindEdges(slotCenter, captureLayout);
        if ((edgeCenter == null) || !edgeCenter.Valid)
        {
          m_Error = string.Format("Edge detection failed: {0}", edgeController.ErrorType);
          return NanoReturnState.Failure;
        }
        // The caller's coordinate is updated in place, which is why AcceptLaneCenter passes in a
        // copy.
        slotCenter.X = edgeCenter.GetCenterEW();
        slotCenter.Y = edgeCenter.GetCenterNS();
        Post(string.Format("ED results: {0:0.0}, {1:0.0}", slotCenter.X, slotCenter.Y));
        Poster.ClearProgress();
        Poster.ClearImageInfo();
        NanoStageLimits caseLimits = edgeController.DetCapLimits(slotCenter);
        Post("ED Limits with EC: " + NanoWorkflowHelper.ToLimitStr(caseLimits));
        // Before the result is stored, the capture limits around the new center must lie inside
        // the stage limits.
        if (!IsInBounds(caseLimits, Controller.Scanner.GetStageLimits()))
        {
          m_Error = "Lane center not safetly within stage limits";
          return NanoReturnState.Failure;
        }
        // The center is saved and the stage is moved to it only after the bounds check passes.
        m_Data.EDResults[slotNumber - 1] = slotCenter;
        Controller.Scanner.MoveAbsolute(MoveAxisType.XY, slotCenter.X, slotCenter.Y, 0);
        Post("Completed Edge Detection process");
      }
      catch (System.Exception e)
      {
        m_Error = e.Message;
        return NanoReturnState.Exception;
      }
      finally
      {
        NanoFileHelper.CloseLogFile(log);
      }
      return NanoReturnState.Success;
    }

    //------------------------------------------------------------------------
    private bool IsInBounds(NanoStageLimits edge, NanoStageLimits stage)
    {
      if (edge.XLimit.Lower < stage.XLimit.Lower) return false;
      if (edge.XLimit.Upper > stage.XLimit.Upper) return false;
      if (m_UseNS)
      {
        if (edge.YLimit.Lower < stage.YLimit.Lower) return false;
        if (edge.YLimit.Upper > stage.YLimit.Upper) return false;
      }
      return true;
    }

    /// <summary>
    /// The DA configuration is written before the ST file, so a DA failure leaves the ST file
    /// untouched. A failure in the ST write, however, can leave the DA configuration already
    /// updated.
    /// </summary>
    private bool UpdateConfiguration(NanoLaneCentersResult result)
    {
      try
      {
        // Update DA configuration
        NanoWorkflowConfiguration cfg = new NanoWorkflowConfiguration();
        if (!cfg.WriteToDA(result))
        {
          m_Error = "Failed to update DA configuration: " + cfg.Error;
          return false;
        }
        // Update ST configuration
        NanoWorkflowFile file = new NanoWorkflowFile();
        if (!file.Write(result))
        {
          m_Error = "Failed to update ST configuration: " + file.Error;
          return false;
        }
        return true;
      }
      catch (System.Exception e)
      {
        m_Error = "Failed to update configuration: " + e.Message;
        return false;
      }
    }
  }
}
