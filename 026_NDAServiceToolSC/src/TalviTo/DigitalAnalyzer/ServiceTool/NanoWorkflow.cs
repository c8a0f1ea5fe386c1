/*
 * Holds the state of one service-tool workflow run: the selected workflow type, a config key, the
 * scanner assembly, log-folder paths and one options object per workflow type. All of these are
 * created up front, so every exposer returns a usable object. MapHiveToOptions first reads the
 * general options from a workflow file, then asks the config key to update only the options object
 * that matches WorkflowType. After a run, LogResults asks that options object for a result string
 * and appends it to the service log as one CSV row, with a timestamp and the type name. Set must
 * supply the log file before AppendServiceLogHeaders, LogResults or ToServiceLog is used; each
 * write opens the file for append and closes it again.
 */
using System;
using System.IO;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  public class NanoWorkflow
  {
    /// <summary>
    /// Text of the last failure reported by MapHiveToOptions; it can also be written through the
    /// Error property.
    /// </summary>
    private string m_Error;
    private string m_ScannerID;
    private string m_SoftwareVersion;
    /// <summary>
    /// The log folder paths are only stored and exposed here; nothing in this class reads them.
    /// </summary>
    private string m_LogFolderRoot;
    private string m_LogFolderImages;
    private string m_LogFolderEvents;
    private string m_LogFolderWorkflows;
    private string m_LogFolderSystem;
    private string m_LogFolderBackup;
    private string m_LogFolderConfiguration;


    /// <summary>
    /// Null until assigned; MapHiveToOptions refuses to run without it.
    /// </summary>
    private NanoWorkflowKey m_WorkflowConfigKey;
    private NanoAssemblyST m_Assembly;
    /// <summary>
    /// Not created by the constructor, so ScannerConfig returns null until a caller sets it.
    /// </summary>
    private NanoScannerConfig m_ScannerConfig;

    private NanoWorkflowType m_WorkflowType;
    private NanoStatusInfo m_Status;
    /// <summary>
    /// Supplied through Set; it is null before that, so any log write would throw.
    /// </summary>
    private NanoLogFile m_ServiceLog;

    private NanoAutoCalibrationOptions m_AutoCalibrationOptions;
    private NanoAutoCalAdjOptions m_AutoCalAdjOptions;
    private NanoBarcodeReadOptions m_BarcodeReadOptions;
    private NanoBottleReadOptions m_BottleReadOptions;
    private NanoDarkNoiseOptions m_DarkNoiseOptions;
    private NanoFilterSettlingConfig m_FilterSettlingConfig;
    private NanoFlatnessOptions m_FlatnessOptions;
    private NanoFlatnessScanOptions m_FlatnessScanOptions;
    private NanoGeneralOptions m_GeneralOptions;
    private NanoLaneCentersOptions m_LaneCentersOptions;
    private NanoMeasurePowerConfig m_MeasurePowerOptions;
    private NanoOffsetsOptions m_OffsetsOptions;
    private NanoPowerCycleOptions m_PowerCycleOptions;
    private NanoProfileLedTempOptions m_ProfileLedTempOptions;
    private NanoScanOptions m_ScanOptions;
    private NanoSearchOptions m_SearchOptions;
    private NanoBackgroundOptions m_BackgroundOptions;
    private NanoUpdatePositionsOptions m_UpdateWorklowOptions;
    private NanoUniformityTestOptions m_UniformityOptions;
    /// <summary>
    /// MapHiveToOptions uses this one object for both the ZScan and ZStability workflow types.
    /// </summary>
    private NanoZScanOptionsSingle m_ZScanOptions;
    private NanoZScanOptionsMulti m_ZScanOptionsMulti;
    private NanoZScanOptionsSteel m_ZScanOptionsSteel;
    private NanoZScanOptionsQuartz m_ZScanOptionsQuartz;

    public NanoWorkflow()
    {
      m_Status = new NanoStatusInfo();
      m_Assembly = new NanoAssemblyST();
      m_WorkflowConfigKey = null;

      // Default version label, which callers can overwrite through SoftwareVersion.
      m_SoftwareVersion = "5s Service Tool";

      // Every options object is created here so MapHiveToOptions and LogResults can use them
      // without null checks, unless a setter later replaces one with null.
      m_AutoCalAdjOptions = new NanoAutoCalAdjOptions();
      m_AutoCalibrationOptions = new NanoAutoCalibrationOptions();
      m_BarcodeReadOptions = new NanoBarcodeReadOptions();
      m_BottleReadOptions = new NanoBottleReadOptions();
      m_DarkNoiseOptions = new NanoDarkNoiseOptions();
      m_FilterSettlingConfig = new NanoFilterSettlingConfig();
      m_FlatnessOptions = new NanoFlatnessOptions();
      m_FlatnessScanOptions = new NanoFlatnessScanOptions();
      m_GeneralOptions = new NanoGeneralOptions();
      m_LaneCentersOptions = new NanoLaneCentersOptions();
      m_MeasurePowerOptions = new NanoMeasurePowerConfig();
      m_OffsetsOptions = new NanoOffsetsOptions();
      m_PowerCycleOptions = new NanoPowerCycleOptions();
      m_ProfileLedTempOptions = new NanoProfileLedTempOptions();
      m_SearchOptions = new NanoSearchOptions();
      m_ScanOptions = new NanoScanOptions();
      m_BackgroundOptions = new NanoBackgroundOptions();
      m_UpdateWorklowOptions = new NanoUpdatePositionsOptions();
      m_UniformityOptions = new NanoUniformityTestOptions();
      m_ZScanOptions = new NanoZScanOptionsSingle();
      m_ZScanOptionsMulti = new NanoZScanOptionsMulti();
      m_ZScanOptionsSteel = new NanoZScanOptionsSteel();
      m_ZScanOptionsQuartz = new NanoZScanOptionsQuartz();
    }

    #region Exposers

    #region Primitive Exposers

    public NanoAssemblyST AnalyzerKey
    {
      get { return m_Assembly; }
    }

    public NanoWorkflowKey WorkflowConfigKey
    {
      get { return m_WorkflowConfigKey; }
      set { m_WorkflowConfigKey = value; }
    }

    public NanoScannerConfig ScannerConfig
    {
      get { return m_ScannerConfig; }
      set { m_ScannerConfig = value; }
    }

    public NanoGeneralOptions GeneralOptions
    {
      get { return m_GeneralOptions; }
      set { m_GeneralOptions = value; }
    }

    public string Error
    {
      get { return m_Error; }
      set { m_Error = value; }
    }

    public string ScannerID
    {
      get { return m_ScannerID; }
      set { m_ScannerID = value; }
    }

    public string SoftwareVersion
    {
      get { return m_SoftwareVersion; }
      set { m_SoftwareVersion = value; }
    }

    public string LogFolderRoot
    {
      get { return m_LogFolderRoot; }
      set { m_LogFolderRoot = value; }
    }

    public string LogFolderWorkflows
    {
      get { return m_LogFolderWorkflows; }
      set { m_LogFolderWorkflows = value; }
    }

    public string LogFolderImages
    {
      get { return m_LogFolderImages; }
      set { m_LogFolderImages = value; }
    }

    public string LogFolderSystem
    {
      get { return m_LogFolderSystem; }
      set { m_LogFolderSystem = value; }
    }

    public string LogFolderBackup
    {
      get { return m_LogFolderBackup; }
      set { m_LogFolderBackup = value; }
    }

    public string LogFolderConfiguration
    {
      get { return m_LogFolderConfiguration; }
      set { m_LogFolderConfiguration = value; }
    }

    public string LogFolderEvents
    {
      get { return m_LogFolderEvents; }
      set { m_LogFolderEvents = value; }
    }


    public NanoWorkflowType WorkflowType
    {
      get { return m_WorkflowType; }
      set { m_WorkflowType = value; }
    }

    public NanoStatusInfo Status
    {
      get { return m_Status; }
      set { m_Status = value; }
    }

    #endregion Primitive Exposers

    #region Options Exposers

    public NanoAutoCalAdjOptions AutoCalAdjOptions
    {
      get { return m_AutoCalAdjOptions; }
      set { m_AutoCalAdjOptions = value; }
    }

    public NanoAutoCalibrationOptions AutoCalibrationOptions
    {
      get { return m_AutoCalibrationOptions; }
      set { m_AutoCalibrationOptions = value; }
    }

    public NanoBarcodeReadOptions BarcodeReadOptions
    {
      get { return m_BarcodeReadOptions; }
      set { m_BarcodeReadOptions = value; }
    }

    public NanoBottleReadOptions BottleReadOptions
    {
      get { return m_BottleReadOptions; }
      set { m_BottleReadOptions = value; }
    }

    public NanoBackgroundOptions BackgroundOptions
    {
      get { return m_BackgroundOptions; }
      set { m_BackgroundOptions = value; }
    }

    public NanoDarkNoiseOptions DarkNoiseOptions
    {
      get { return m_DarkNoiseOptions; }
      set { m_DarkNoiseOptions = value; }
    }

    public NanoFilterSettlingConfig FilterSettlingConfig
    {
      get { return m_FilterSettlingConfig; }
      set { m_FilterSettlingConfig = value; }
    }

    public NanoFlatnessOptions FlatnessOptions
    {
      get { return m_FlatnessOptions; }
      set { m_FlatnessOptions = value; }
    }
    
    public NanoFlatnessScanOptions FlatnessScanOptions
    {
      get { return m_FlatnessScanOptions; }
      set { m_FlatnessScanOptions = value; }
    }

    public NanoLaneCentersOptions LaneCentersOptions
    {
      get { return m_LaneCentersOptions; }
      set { m_LaneCentersOptions = value; }
    }

    public NanoMeasurePowerConfig MeasurePowerOptions
    {
      get { return m_MeasurePowerOptions; }
      set { m_MeasurePowerOptions = value; }
    }

    public NanoOffsetsOptions OffsetsOptions
    {
      get { return m_OffsetsOptions; }
      set { m_OffsetsOptions = value; }
    }

    public NanoPowerCycleOptions PowerCycleOptions
    {
      get { return m_PowerCycleOptions; }
      set { m_PowerCycleOptions = value; }
    }

    public NanoProfileLedTempOptions ProfileLedTempOptions
    {
      get { return m_ProfileLedTempOptions; }
      set { m_ProfileLedTempOptions = value; }
    }

    public NanoSearchOptions SearchOptions
    {
      get { return m_SearchOptions; }
      set { m_SearchOptions = value; }
    }

    public NanoScanOptions ScanOptions
    {
      get { return m_ScanOptions; }
      set { m_ScanOptions = value; }
    }

    public NanoUpdatePositionsOptions UpdateWorklowOptions
    {
      get { return m_UpdateWorklowOptions; }
      set { m_UpdateWorklowOptions = value; }
    }

    public NanoUniformityTestOptions UniformityOptions
    {
      get { return m_UniformityOptions; }
      set { m_UniformityOptions = value; }
    }

    public NanoZScanOptionsSingle ZScanOptions
    {
      get { return m_ZScanOptions; }
      set { m_ZScanOptions = value; }
    }

    public NanoZScanOptionsMulti ZScanOptionsMulti
    {
      get { return m_ZScanOptionsMulti; }
      set { m_ZScanOptionsMulti = value; }
    }

    public NanoZScanOptionsSteel ZScanOptionsSteel
    {
      get { return m_ZScanOptionsSteel; }
      set { m_ZScanOptionsSteel = value; }
    }

    public NanoZScanOptionsQuartz ZScanOptionsQuartz
    {
      get { return m_ZScanOptionsQuartz; }
      set { m_ZScanOptionsQuartz = value; }
    }





    #endregion Options Exposers

    #endregion Exposers

    #region HIVE

    /// <summary>
    /// Writes one header row for each workflow type that LogResults records, all with the same
    /// sDateTime. Later result rows can then be matched to their header by the type name in the
    /// second field. The file is opened once, all rows are appended, then it is closed.
    /// </summary>
    public void AppendServiceLogHeaders(string sDateTime)
    {
      string sLine = null;

      m_ServiceLog.Open(FileMode.Append);
      // Flatness rows have fixed column names: two tilts and three degree values.
      sLine = string.Format("{0},{1},TiltX,TiltY,DegreesBackLeft,DegreesBackRight,DegreesFront", sDateTime, NanoWorkflowType.MeasureFlatness);
      m_ServiceLog.Append(sLine);


      sLine = string.Format("{0},{1}", sDateTime, NanoWorkflowType.MeasureOffsets);
      // Adds four columns, each named "Offset" followed by the ChannelColor name of values 0 to 3,
      // one per channel.
      for (int i = 0; i < 4; i++)
      {
        sLine += string.Format(",{0}{1}", "Offset", (ChannelColor)i);
      }
      m_ServiceLog.Append(sLine);

      sLine = string.Format("{0},{1}", sDateTime, NanoWorkflowType.MeasureBackground);
      for (int i = 0; i < 4; i++)
      {
        sLine += string.Format(",{0}{1}", "Bkg", (ChannelColor)i);
      }
      m_ServiceLog.Append(sLine);


      // Lane center rows carry one X and one Y column.
      sLine = string.Format("{0},{1},X1,Y1", sDateTime, NanoWorkflowType.LaneCenters);
      m_ServiceLog.Append(sLine);

      // Builds 12 columns, with stats in the outer loop and channels in the inner one. All four
      // Min columns come first, then Max, then EPMS; each is named "Fid" plus the stat plus the
      // ChannelCode name of 0 to 3.
      string[] stats = new string[]{"Min", "Max", "EPMS"};
      string data = "";
      for (int s=0; s<stats.Length; s++)
      {
        for (int i = 0; i < 4; i++)
        {
          data += string.Format(",Fid{0}{1}", stats[s], (ChannelCode)i);
        }
      }
      // The data string already begins with a comma, so no separator is placed between the type
      // name and it.
      sLine = string.Format("{0},{1}{2}", sDateTime, NanoWorkflowType.AutoCalAdj, data);
      m_ServiceLog.Append(sLine);

      m_ServiceLog.Close();
    }

    #endregion HIVE

    /// <summary>
    /// Must be called before any method that writes the service log.
    /// </summary>
    public void Set(NanoLogFile serviceLog)
    {
      m_ServiceLog = serviceLog;
    }

    /// <summary>
    /// Only the flatness options are reset; other options objects keep their values.
    /// </summary>
    public void Clear()
    {
      m_FlatnessOptions.Clear();
    }

    #region 5s Hive Type Helpers

    /// <summary>
    /// Only AutoCalAdj, MeasureFlatness, LaneCenters, MeasureBackground and MeasureOffsets produce
    /// a row; any other type writes nothing and still returns true.
    /// </summary>
    public bool LogResults()
    {
      // Any exception from GetResults or from the file writes, including a log file never supplied
      // through Set, is swallowed and reported as false; m_Error is left unchanged.
      try
      {
        if (m_WorkflowType == NanoWorkflowType.AutoCalAdj)
          ToServiceLog(m_AutoCalAdjOptions.GetResults());
        else if (m_WorkflowType == NanoWorkflowType.MeasureFlatness)
          ToServiceLog(m_FlatnessOptions.GetResults());
        else if (m_WorkflowType == NanoWorkflowType.LaneCenters)
          ToServiceLog(m_LaneCentersOptions.GetResults());
        else if (m_WorkflowType == NanoWorkflowType.MeasureBackground)
          ToServiceLog(m_BackgroundOptions.GetResults());
        else if (m_WorkflowType == NanoWorkflowType.MeasureOffsets)
          ToServiceLog(m_OffsetsOptions.GetResults());
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }


    /// <summary>
    /// Maps the HIVE configuration onto the options of the current workflow type
    /// </summary>
    public bool MapHiveToOptions()
    {
      bool bResult = true;
      if (m_WorkflowConfigKey == null)
      {
        m_Error = "No config key to map options from";
        return false;
      }

      // The general options are read for every workflow type before the type-specific step; if
      // that read fails, no type-specific options are updated.
      NanoWorkflowFile wrk = new NanoWorkflowFile();
      if (!wrk.Read(m_GeneralOptions))
      {
        m_Error = String.Format("Failed to read General options: {0}", wrk.Error);
        return false;
      }

      // Each branch lets the config key fill the options object for this type. Branches that pass
      // the field by ref allow Update to replace the object itself rather than only its contents.
      if (m_WorkflowType == NanoWorkflowType.AutoCalAdj)
      {
        bResult = m_WorkflowConfigKey.Update(m_AutoCalAdjOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.AutoCalibration)
      {
        bResult = m_WorkflowConfigKey.Update(m_AutoCalibrationOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.BarcodeRead)
      {
        bResult = m_WorkflowConfigKey.Update(m_BarcodeReadOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.BarcodeReadBottle)
      {
        bResult = m_WorkflowConfigKey.Update(m_BottleReadOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.FilterSettling)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_FilterSettlingConfig);
      }
      else if (m_WorkflowType == NanoWorkflowType.MeasureFlatness)
      {
        bResult = m_WorkflowConfigKey.Update(m_FlatnessOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.FlatnessScan)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_FlatnessScanOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.LaneCenters)
      {
        bResult = m_WorkflowConfigKey.Update(m_LaneCentersOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.MeasureBackground)
      {
        bResult = m_WorkflowConfigKey.Update(m_BackgroundOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.MeasureDarkNoise)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_DarkNoiseOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.MeasureOffsets)
      {
        bResult = m_WorkflowConfigKey.Update(m_OffsetsOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.MeasurePower)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_MeasurePowerOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.PowerCycle)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_PowerCycleOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.ProfileLedTemp)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ProfileLedTempOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.ScanFromCDF)
      {
        bResult = m_WorkflowConfigKey.Update(m_ScanOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.Search)
      {
        bResult = m_WorkflowConfigKey.Update(m_SearchOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.UniformityTest)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_UniformityOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.UpdateWorkflowPositions)
      {
        bResult = m_WorkflowConfigKey.Update(m_UpdateWorklowOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.ZScan)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ZScanOptions);
      }
      else if (m_WorkflowType == NanoWorkflowType.ZScanMulti)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ZScanOptionsMulti);
      }
      else if (m_WorkflowType == NanoWorkflowType.ZScanSteel)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ZScanOptionsSteel);
      }
      else if (m_WorkflowType == NanoWorkflowType.ZScanQuartz)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ZScanOptionsQuartz);
      }
      else if (m_WorkflowType == NanoWorkflowType.ZStability)
      {
        bResult = m_WorkflowConfigKey.Update(ref m_ZScanOptions);
      }
      else
      {
        // Any type without a branch is rejected, and its name is put in the error text.
        m_Error = string.Format("Workflow type {0} not supported", m_WorkflowType);
        return false;
      }

      // Only the config key's error is copied; on success m_Error keeps whatever it held before.
      if (!bResult)
      {
        m_Error = m_WorkflowConfigKey.Error;
      }
      return bResult;
    }

    #endregion 5s Hive Type Helpers

    #region Workflow Outputs

    #region Service Log

    /// <summary>
    /// Records the workflow results to the service log
    /// </summary>
    /// <param name="sWorkflowResult"></param>
    private void ToServiceLog(string sWorkflowResult)
    {
      // The row is stamped with the time of writing and laid out as timestamp, workflow type name,
      // then the result string, e.g. "<time>,MeasureOffsets,<results>".
      string sDateTime = NanoDateTime.NowDateTime;

      m_ServiceLog.Open(FileMode.Append);
      m_ServiceLog.Append(string.Format("{0},{1},{2}", sDateTime, m_WorkflowType, sWorkflowResult));
      m_ServiceLog.Close();
    }

    /// <summary>
    /// Public variant that writes a caller-supplied header line just before the data row, both
    /// within one open and close of the file; the header gets no timestamp prefix.
    /// </summary>
    public void ToServiceLog(string sWorkflowHeader, string sWorkflowResult)
    {
      string sDateTime = NanoDateTime.NowDateTime;

      m_ServiceLog.Open(FileMode.Append);
      m_ServiceLog.Append(sWorkflowHeader);
      m_ServiceLog.Append(string.Format("{0},{1},{2}", sDateTime, m_WorkflowType, sWorkflowResult));
      m_ServiceLog.Close();
    }


    #endregion Service Log

    #endregion Workflow Outputs
  }
}
