/*
 * Holds the InstrumentGui section of the configuration file. It has plain attributes for cursor,
 * shutdown, timing and run-list settings, a VideoList of Video items, and one nested object per
 * screen or panel element. XmlSerializer fills it while reading the System root. ValidateSettings
 * requires the section itself but none of its children. GetBottleByType is its only logic, and it
 * picks one bottle record out of the BottleLevels child by name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
//using nCounterUtils;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Core
{
  public class InstrumentGui
  {
    /// <summary>
    /// Only VideoList is created up front, so a file without a VideoList element still gives an
    /// empty list; each nested screen object stays null unless its element is present.
    /// </summary>
    public InstrumentGui ()
    {
      m_VideoList = new List<VideoItem>();
    }

    // Instrument GUI Info
    //
    private bool m_ShowCursor;
    [XmlAttribute(AttributeName = "ShowCursor", DataType = "boolean")]
    public bool ShowCursor
    {
      get { return m_ShowCursor; }
      set { m_ShowCursor = value; }
    }

    private bool m_ShutdownOS;
    [XmlAttribute(AttributeName = "ShutdownOS", DataType = "boolean")]
    public bool ShutdownOS
    {
      get { return m_ShutdownOS; }
      set { m_ShutdownOS = value; }
    }

    private int m_HWPowerDownCheckTime;
    [XmlAttribute(AttributeName = "HWPowerDownCheckTime", DataType = "int")]
    public int HWPowerDownCheckTime
    {
      get { return m_HWPowerDownCheckTime; }
      set { m_HWPowerDownCheckTime = value; }
    }

    private int m_CancelHWReadyCheckTime;
    [XmlAttribute(AttributeName = "CancelHWReadyCheckTime", DataType = "int")]
    public int CancelHWReadyCheckTime
    {
      get { return m_CancelHWReadyCheckTime; }
      set { m_CancelHWReadyCheckTime = value; }
    }

    private int m_MaxRunsToDisplay;
    [XmlAttribute(AttributeName = "MaxRunsToDisplay", DataType = "int")]
    public int MaxRunsToDisplay
    {
      get { return m_MaxRunsToDisplay; }
      set { m_MaxRunsToDisplay = value; }
    }

    private List<VideoItem> m_VideoList;
    /// <summary>
    /// Items are read and written as Video elements inside a VideoList wrapper; with IsNullable
    /// false, a null list is simply left out when serializing.
    /// </summary>
    [XmlArrayItem(ElementName = "Video", Type = typeof(VideoItem)),
     XmlArray(ElementName = "VideoList", IsNullable = false)]
    public List<VideoItem> VideoList
    {
      get { return m_VideoList; }
      set { m_VideoList = value; }
    }

    // Nested chid element of MainScreen
    private MainScreen m_MainScreen;
    /// <summary>
    /// IsNullable false here and on the following elements means a null child is omitted on write
    /// rather than emitted with xsi:nil; on read, a missing element leaves the property null.
    /// </summary>
    [XmlElement(ElementName = "MainScreen", IsNullable = false)]
    public MainScreen MainScreen
    {
      get { return m_MainScreen; }
      set { m_MainScreen = value; }
    }

    // Nested chid element of MaintenanceScreen
    private MaintenanceScreen m_MaintenanceScreen;
    [XmlElement(ElementName = "MaintenanceScreen", IsNullable = false)]
    public MaintenanceScreen MaintenanceScreen
    {
      get { return m_MaintenanceScreen; }
      set { m_MaintenanceScreen = value; }
    }

    // Nested chid element of DataScreen
    private DataScreen m_DataScreen;
    [XmlElement(ElementName = "DataScreen", IsNullable = false)]
    public DataScreen DataScreen
    {
      get { return m_DataScreen; }
      set { m_DataScreen = value; }
    }

    // Nested chid element of ServiceToolScreen
    private ServiceToolScreen m_ServiceToolScreen;
    [XmlElement(ElementName = "ServiceToolScreen", IsNullable = false)]
    public ServiceToolScreen ServiceToolScreen
    {
      get { return m_ServiceToolScreen; }
      set { m_ServiceToolScreen = value; }
    }

    // Nested chid element of QuickStartScreen
    private QuickStartScreen m_QuickStartScreen;
    [XmlElement(ElementName = "QuickStartScreen", IsNullable = false)]
    public QuickStartScreen QuickStartScreen
    {
      get { return m_QuickStartScreen; }
      set { m_QuickStartScreen = value; }
    }

    // Nested chid element of ProgressScreen
    //
    private ProgressScreen m_ProgressScreen;
    [XmlElement(ElementName = "ProgressScreen", IsNullable = false)]
    public ProgressScreen ProgressScreen
    {
      get { return m_ProgressScreen; }
      set { m_ProgressScreen = value; }
    }

    // Nested chid element of BottleLevels
    private BottleLevels m_BottleLevelInfo;
    /// <summary>
    /// Several properties differ from their element names: BottleLevelInfo maps to BottleLevels,
    /// QuickStartInfo to QuickStart, DownloadDataInfo to DownloadData and DrawerInfo to Drawer, so
    /// XPath strings passed to the attribute helpers must use the element names.
    /// </summary>
    [XmlElement(ElementName = "BottleLevels", IsNullable = false)]
    public BottleLevels BottleLevelInfo
    {
      get { return m_BottleLevelInfo; }
      set { m_BottleLevelInfo = value; }
    }

    // Nested chid element of QuickStart
    private QuickStartItem m_QuickStartInfo;
    [XmlElement(ElementName = "QuickStart", IsNullable = false)]
    public QuickStartItem QuickStartInfo
    {
      get { return m_QuickStartInfo; }
      set { m_QuickStartInfo = value; }
    }

    // Nested chid element of DownloadData
    private DownloadData m_DownloadData;
    [XmlElement(ElementName = "DownloadData", IsNullable = false)]
    public DownloadData DownloadDataInfo
    {
      get { return m_DownloadData; }
      set { m_DownloadData = value; }
    }

    // Nested chid element of Drawer
    private Drawer m_DrawInfo;
    [XmlElement(ElementName = "Drawer", IsNullable = false)]
    public Drawer DrawerInfo
    {
      get { return m_DrawInfo; }
      set { m_DrawInfo = value; }
    }

    // Nested chid element of AnimateScreen
    private AnimateScreen m_AnimateScreen;
    [XmlElement(ElementName = "AnimateScreen", IsNullable = false)]
    public AnimateScreen AnimateScreen
    {
      get { return m_AnimateScreen; }
      set { m_AnimateScreen = value; }
    }

    #region Support methods

    /// <summary>
    /// Maps the exact, case-sensitive names Waste, Cleaning, Elution and Immobilization to the
    /// matching bottle of BottleLevelInfo. Any other text, including null or "waste", returns null
    /// without touching BottleLevelInfo. For the four known names BottleLevelInfo must be set,
    /// since it is dereferenced without a check.
    /// </summary>
    public Bottle GetBottleByType (string type)
    {
      Bottle bottle = null;

      if (type == "Waste")
      {
        bottle = this.BottleLevelInfo.WasteInfo;
      }

      else if (type == "Cleaning")
      {
        bottle = this.BottleLevelInfo.CleaningInfo;
      }

      else if (type == "Elution")
      {
        bottle = this.BottleLevelInfo.ElutionInfo;
      }

      else if (type == "Immobilization")
      {
        bottle = this.BottleLevelInfo.ImmobilizationInfo;
      }

      return bottle;
    }

    #endregion

  }
}
