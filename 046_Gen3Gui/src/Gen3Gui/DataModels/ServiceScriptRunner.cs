using TalviTo.Gen3.Services;
using System;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;

namespace Gen3Gui.DataModels
{
  /// <summary>
  /// Starts a service run script.
  /// </summary>
  public class ServiceScriptRunner
  {
    #region Member Variables

    private GuiClientControl      clientGuiControl;
    private Run                   m_Run;
    private string                m_Error;
    private bool                  m_ReadyToStart;

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public ServiceScriptRunner()
    {
      clientGuiControl = GuiClientControl.Instance;

      this.EstimatedRunTime = TimeSpan.Zero;

      // A placeholder run lets ScriptName and RunName be read before Initialize without
      // dereferencing null. Initialize replaces it.
      m_Run = new Run();
      m_Run.ScriptInfo = new TalviTo.Gen3.Services.WorkflowMgr.Script();
    }

    #region Properties

    /// <summary>
    /// Gets the script name.
    /// </summary>
    public string ScriptName
    {
      get { return m_Run.ScriptInfo.Name; }
    }

    /// <summary>
    /// Gets the run name.
    /// </summary>
    public string RunName
    {
      get { return m_Run.Name; }
    }

    /// <summary>
    /// Gets the estimated time it will take to complete the run.
    /// </summary>
    public TimeSpan EstimatedRunTime { get; private set; }

    /// <summary>
    /// Gets the error message if any.
    /// </summary>
    public string Error
    {
      get { return m_Error; }
      private set
      {
        m_Error = value;
        Log("ServiceScriptRunner: Error: " + value);
      }
    }

    #endregion

    #region Start/Stop

    /// <summary>
    /// Initializes the runner.
    /// </summary>
    /// <param name="sScript">The script name</param>
    /// <param name="scriptType">The script type</param>
    /// <returns>True if succeeded, False if not.</returns>
    public bool Initialize(string sScript, ScriptType scriptType)
    {
      try
      {
        DatabaseProvider dbProvider = clientGuiControl.DBProvider;
        var scriptGroup = dbProvider.GetScriptGroupByNameAndType(sScript, scriptType);

        if (scriptGroup == null)
        {
          // Setting Error also logs it.
          this.Error = dbProvider.Error;
          return false;
        }

        var estimatedProcessTimeInSeconds = 0;
        var scriptFiles = dbProvider.GetScriptFilesByGroups(scriptGroup);

        foreach (var scriptFile in scriptFiles)
        {
          estimatedProcessTimeInSeconds += scriptFile.ProcessTimeInSeconds;
        }

        // The total is the sum of every file's process time. For example, files of 120, 300 and 60
        // s give 480 s, shown as 0:08:00. No files gives a zero estimate.
        this.EstimatedRunTime = new TimeSpan(0, 0, estimatedProcessTimeInSeconds);

        // Build the Run parameters.

        m_Run = new Run();
        m_Run.Name = clientGuiControl.GetNextServiceRunName(sScript);
        m_Run.User = "TalviTo";

        m_Run.ScriptInfo = new TalviTo.Gen3.Services.WorkflowMgr.Script(scriptGroup.ID, null);
        m_Run.ScriptInfo.Name = sScript;

        // Only set after the lookup, the estimate and the run parameters have all succeeded.
        m_ReadyToStart = true;
        return true;        
      }
      catch (Exception ex)
      {
        Error = $"Failed to initialize: {ex.Message}";
        Log(ex.ToString());
        return false;
      }
    }

    /// <summary>
    /// Logs the given message.
    /// </summary>
    /// <param name="sMessage">The message to log.</param>
    private void Log(string sMessage)
    {
      clientGuiControl.Log.LogMessage(sMessage, true);
    }

    /// <summary>
    /// Starts the run.
    /// </summary>
    /// <returns>True if successful, False if not.</returns>
    public bool Start()
    {
      if (m_ReadyToStart == false)
      {
        Error = "Must initialize before starting a run.";
        return false;
      }

      WorkflowProvider wfProvider = clientGuiControl.WFProvider;
      if (!wfProvider.StartServiceRun(m_Run))
      {
        Error = wfProvider.Error;
        return false;
      }

      // Cleared only after a successful start, so the same run cannot be started twice. A failed
      // start keeps it set, which allows a retry.
      m_ReadyToStart = false;
      return true;
    }

    #endregion
  }
}
