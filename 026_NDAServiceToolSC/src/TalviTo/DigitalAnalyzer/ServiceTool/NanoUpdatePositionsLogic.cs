/*
 * Shifts the stored stage and workflow positions in the scanner configuration by one common
 * offset. DoUpdateWorkflowPositions takes its options from the workflow, backs up the
 * configuration, and derives the offset from the desired position and the stage's slot 1. It then
 * applies the offset to each workflow position and writes the configuration file. The offset is
 * kept in m_Delta between ComputeResults and Update, so Update depends on a successful
 * ComputeResults first. Every position is posted before and after its change.
 */
using System;
using System.Collections.Generic;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  public class NanoUpdatePositionsConfig
  {
    protected bool m_Enable;

    //------------------------------------------------------------------------
    public NanoUpdatePositionsConfig()
    {
      m_Enable = true;
    }

    [XmlNanoUserHidden]
    public bool Enable
    {
      get { return m_Enable; }
      set { m_Enable = value; }
    }
  }

  public class NanoUpdatePositionsOptions
  {
    private NanoUpdatePositionsConfig m_Config;
    private StageKey                  m_Stage;
    private NanoCoordinate            m_DesiredPosition;

    //------------------------------------------------------------------------
    public NanoUpdatePositionsOptions()
    {
      m_Config = new NanoUpdatePositionsConfig();
      // Stays null until a caller sets it; ComputeResults then fails with an error instead of
      // computing.
      m_Stage = null;
      m_DesiredPosition = new NanoCoordinate();
    }

    public NanoUpdatePositionsConfig Config { get { return m_Config; } set { m_Config = value; } }
    public NanoCoordinate DesiredPosition { get { return m_DesiredPosition; } set { m_DesiredPosition = value; } }
    public StageKey Stage { get { return m_Stage; } set { m_Stage = value; } }

    /// <summary>
    /// Always returns an empty list.
    /// </summary>
    public System.Collections.ArrayList GetResultsForDisplay()
    {
      return new System.Collections.ArrayList();
    }

    public string GetResults(string sDateTime)
    {
      // Joins the time text and the workflow type name with a comma, e.g.
      // "<time>,UpdateWorkflowPositions".
      return string.Format("{0},{1}", sDateTime, NanoWorkflowType.UpdateWorkflowPositions);
    }
  }

  public class NanoUpdatePositionsLogic : NanoWorkflowLogicBase
  {
    private NanoUpdatePositionsOptions m_Options;
    /// <summary>
    /// Null until ComputeResults succeeds; UpdatePosition and UpdatePositions read it without a
    /// check.
    /// </summary>
    private NanoCoordinate m_Delta;

    //------------------------------------------------------------------------
    public NanoUpdatePositionsLogic(NanoWorkflowHelper helper) : base(helper)
    {
      m_Type = NanoWorkflowType.UpdateWorkflowPositions;
      m_Delta = null;
    }

    private bool ComputeResults()
    {
      if (m_Options.Stage == null)
      {
        m_Error = "Input stage key cannot be NULL";
        return false;
      }
      // The offset comes from the desired position and the stored slot 1, and the same offset is
      // applied to every position Update changes.
      m_Delta = NanoCoordinate.Subtract(m_Options.DesiredPosition, m_Options.Stage.Slot1);
      Post("Delta = " + NanoWorkflowHelper.ToCoordStr(m_Delta));
      NanoCoordinate slot1 = new NanoCoordinate(m_Options.Stage.Slot1); // the stage keeps slot 1 only: the other slots are placed from it
      const string Stage = "Stage";
      // Every pass starts from the same copy of the original slot 1, so with capacity 3 the posts
      // are "Stage 1 old", "Stage 1 new" through "Stage 3 new", each pair showing the same
      // coordinates. With capacity 0 slot 1 is left unchanged.
      for (int i = 0; i < m_Options.Stage.CartridgeCapacity; i++)
      {
        string sType = Stage + " " + (i + 1);
        NanoCoordinate coord = new NanoCoordinate(slot1);
        Report(coord, false, sType);
        coord.Add(m_Delta);
        Report(coord, true, sType);
        // After the loop, slot 1 holds the original slot 1 plus the offset, which Update later
        // writes back with the stage.
        m_Options.Stage.Slot1 = coord;
      }
      return true;
    }

    //------------------------------------------------------------------------
    public NanoReturnState DoUpdateWorkflowPositions(NanoWorkflow options)
    {
      // ComputeResults and Update read the stage and desired position from these options, so they
      // must be set first.
      m_Options = options.UpdateWorklowOptions;
      try
      {
        // Apply general AFU options, log good
        Apply(options);

        // Back up DA and ST configuration files
        Post("Backing up configuration...");
        NanoWorkflowConfiguration config = new NanoWorkflowConfiguration();
        // The backup runs before anything is changed; if it fails, the configuration is left
        // untouched.
        if (!config.BackupApps(options.LogFolderBackup))
        {
          PostFailure(string.Format("Failed to backup configuration: {0}", config.Error));
          return NanoReturnState.Failure;
        }
        Post("Computing new workflow positions...");
        if (!ComputeResults())
        {
          PostFailure(string.Format("Failed to compute new workflow positions: {0}", m_Error));
          return NanoReturnState.Failure;
        }
        // Update configuration
        Post("Updating workflow positions in configuration...");
        // Update stores its error in m_Error but posts no failure message here.
        if (!Update()) return NanoReturnState.Failure;
        return NanoReturnState.Success;
      }

      catch (System.Exception e)
      {
        // Update catches its own exceptions, so this handles failures from Apply, the backup or
        // ComputeResults.
        LogDoException(e, options.Status);
        return NanoReturnState.Exception;
      }
    }

    private void Report(NanoCoordinate coord, bool bNew, string sType)
    {
      string sNew = bNew ? "new" : "old";
      // Produces text such as "MeasureOffsets 2 new = ..." from the type label, old or new, and
      // the coordinate.
      string sResult = string.Format("{0} {1} = {2}", sType, sNew, NanoWorkflowHelper.ToCoordStr(coord));
      Post(sResult);
    }

    private bool Update()
    {
      try
      {
        NanoWorkflowConfigFile configFile = NanoWorkflowConfigFile.NewInstance;
        NanoWorkflowConfig config = configFile.WorkflowConfig;
        // MeasureFlatness and MeasureBackground take only the Z part of the offset; the others
        // take the full offset.
        UpdatePositions(config.MeasureFlatness.Positions, NanoWorkflowType.MeasureFlatness, true);
        UpdatePositions(config.MeasureOffsets.Positions, NanoWorkflowType.MeasureOffsets, false);
        UpdatePosition(config.FilterSettling.InitialPosition, NanoWorkflowType.FilterSettling, false);
        UpdatePosition(config.ZStability.InitialPosition, NanoWorkflowType.ZStability, false);
        UpdatePosition(config.MeasureBackground.InitialPosition, NanoWorkflowType.MeasureBackground, true);
        UpdatePosition(config.LaneCenters.SlotPosition1, NanoWorkflowType.LaneCenters, false);

        // The stage object carries the slot 1 that ComputeResults shifted, so it is written
        // together with the workflow positions.
        configFile.ScannerConfig.Stage = m_Options.Stage;
        if (!configFile.WriteConfigFile())
        {
          m_Error = configFile.Error;
          return false;
        }
        return true;
      }
      catch (System.Exception e)
      {
        // The exception is turned into a false return with m_Error set, so the caller reports
        // Failure rather than Exception.
        LogResults(string.Format("Update Exception: {0}", e.Message));
        m_Error = e.Message;
        return false;
      }
    }

    private void UpdatePosition(NanoCoordinate coord, NanoWorkflowType workflow, bool zOnly)
    {
      string sType = workflow.ToString();
      Report(coord, false, sType);
      // The coordinate object from the configuration is changed in place, so WriteConfigFile later
      // saves the shifted value.
      if (zOnly)
      {
        coord.Z += m_Delta.Z;
      }
      else
      {
        coord.Add(m_Delta);
      }
      Report(coord, true, sType);
    }

    private void UpdatePositions(List<NanoCoordinate> coords, NanoWorkflowType workflow, bool zOnly)
    {
      // Labels are numbered from 1; an empty list changes and posts nothing.
      for (int i = 0; i < coords.Count; i++)
      {
        string sType = workflow + " " + (i + 1);
        NanoCoordinate coord = coords[i];
        Report(coord, false, sType);
        if (zOnly)
        {
          coord.Z += m_Delta.Z;
        }
        else
        {
          coord.Add(m_Delta);
        }
        Report(coord, true, sType);        
      }
    }
  }
}
