/*
 * Loads the scanner configuration XML from the folder named by the ConfigurationPath app setting,
 * sets its ScannerID from the registry, validates it and can write it back. NewInstance reads the
 * file and throws on failure, while Write saves a config that the caller supplies. Both go through
 * ApplyFirstContent, which stores the config in the NanoConfigRoot, validates it and builds the
 * property set only after validation passes. Failures from validation or writing leave their text
 * in Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Configuration;
using System.Xml.Schema;
using Microsoft.Win32;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;

namespace TalviTo.IO {
  public sealed class NanoScannerConfigFile : NanoConfigFileBase {
    private const string SCAN_CORE_CONFIG_FILE_NAME = @"nCounterImagerConfig.xml";

    private string m_configFilePath;
    private NanoConfigRoot m_ConfigRoot;
    private ConfigProperties m_ConfigProps;

    /// <summary>
    /// Stamped into ConfigVersion on each write; Version(1, 0).ToString() gives "1.0".
    /// </summary>
    private System.Version SCAN_CORE_CONFIG_VERSION = new System.Version(1, 0);

    /// <summary>
    /// Throws when ConfigurationPath is missing or empty. The file itself is not opened here, so
    /// Write can create a file that does not exist yet.
    /// </summary>
    private NanoScannerConfigFile() {
      m_Error = null;
      m_ConfigRoot = new NanoConfigRoot();
      m_ConfigRoot.ScannerConfigFile = this;
      m_ConfigRoot.nCounter = new NanoNCounterConfig();

      string configFolderPath = ConfigurationManager.AppSettings["ConfigurationPath"];
      if (String.IsNullOrEmpty(configFolderPath)) {
        throw new Exception("ConfigurationPath setting is missing from EXE's app.config.");
      }
      m_configFilePath = Path.Combine(configFolderPath, SCAN_CORE_CONFIG_FILE_NAME);
    }

    /// <summary>
    /// Each get builds a new instance and reads the file. File-open and XML errors are not caught
    /// here and reach the caller, while validation failures throw with the Error text.
    /// </summary>
    public static NanoScannerConfigFile NewInstance {
      get {
        NanoScannerConfigFile configFile = new NanoScannerConfigFile();
        if (!configFile.ReadConfigFile()) {
          throw new Exception(configFile.Error);
        }
        return configFile;
      }
    }

    public NanoScannerConfig ScannerConfig {
      get { return m_ConfigRoot.nCounter.DigitalAnalyzer; }
      set { m_ConfigRoot.nCounter.DigitalAnalyzer = value; }
    }

    // The serial number is stored in the InstrumentSerialNumber registry key.
    private static string QueryInstrumentSerialNumber(ref string err) {
      string regKeyPath = @"Software\TalviTo\Gen3";
      string serialNumber = null;
      RegistryKey hKLM = Registry.LocalMachine;
      RegistryKey regKey = null;
      string name = "InstrumentSerialNumber";
      try {
        // Opened read-only under HKEY_LOCAL_MACHINE; if the key is missing, err is set and the
        // method returns null instead of throwing.
        regKey = hKLM.OpenSubKey(regKeyPath, false);
        if (regKey == null) {
          err = string.Format("Failed to open '{0}\\{1}' registry key.", regKeyPath, name);
          return null;
        }
        try {
          // If the value is missing, GetValue returns null, so ToString throws and the catch turns
          // that into err.
          serialNumber = regKey.GetValue(name).ToString();
        } catch (Exception ex) {
          err = string.Format("{0}-{1}", name, ex.Message);
          return null;
        }
        return serialNumber;
      }
      catch (Exception ex) {
        err = ex.ToString();
        return null;
      }
    }

    private bool ReadConfigFile() {
      NanoScannerConfig scannerConfig;
      using (FileStream s = new FileStream(m_configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        XmlSerializer serializer = new XmlSerializer(typeof(NanoScannerConfig));
        scannerConfig = (NanoScannerConfig)serializer.Deserialize(s);
      }

      // ScannerID is filled from the serial number under the registry.
      string err = null;
      // If the lookup fails, err is set and the ScannerID read from the file is kept.
      string instSN = QueryInstrumentSerialNumber(ref err);
      if (String.IsNullOrEmpty(err)) {
        scannerConfig.Settings.ScannerID = instSN;
      }

      return ApplyFirstContent(scannerConfig);
    }

    public bool PostDeserialization(NanoScannerConfig scannerConfig) {
      Version configVersion;
      // A non-null ConfigVersion must parse as a version string, or the Version constructor
      // throws.
      if (scannerConfig.ConfigVersion != null) {
        configVersion = new Version(scannerConfig.ConfigVersion);
      }

      if (!ValidateContent(scannerConfig)) return false;
      return true;
    }

    private bool ApplyFirstContent(NanoScannerConfig scannerConfig) {
      // Stored before validation, so the root holds this config even when validation fails.
      m_ConfigRoot.nCounter.DigitalAnalyzer = scannerConfig;
      if (!PostDeserialization(scannerConfig)) return false;
      m_ConfigProps = NanoConfigNavigator.GetProperties(m_ConfigRoot, false, "");
      return true;
    }

    public static void Write(NanoScannerConfig scannerConfig) {
      NanoScannerConfigFile configFile = new NanoScannerConfigFile();
      // Does not read the existing file; if validation or the write fails, it throws with the
      // Error text.
      if (configFile.ApplyFirstContent(scannerConfig) && configFile.WriteConfigFile()) return;
      throw new Exception(configFile.Error);
    }

    public bool WriteConfigFile() {
      // Validated again because ScannerConfig can be replaced after loading.
      if (!ValidateContent(m_ConfigRoot.nCounter.DigitalAnalyzer)) return false;
      try {
        // FileMode.Create truncates an existing file; the version stamp also changes the config
        // held in memory.
        using (FileStream s = new FileStream(m_configFilePath, FileMode.Create, FileAccess.Write, FileShare.Write)) {
          m_ConfigRoot.nCounter.DigitalAnalyzer.ConfigVersion = SCAN_CORE_CONFIG_VERSION.ToString();
          XmlSerializer serializer = new XmlSerializer(typeof(NanoScannerConfig));
          serializer.Serialize(s, m_ConfigRoot.nCounter.DigitalAnalyzer);
        }
        return true;
      }
      catch (Exception ex) {
        m_Error = ex.Message;
        // Adds each inner exception message on its own line, so an outer exception with one inner
        // exception gives two lines.
        for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException) {
          m_Error += Environment.NewLine;
          m_Error += iex.Message;
        }
        return false;
      }
    }

    private bool ValidateContent(NanoScannerConfig config) {
      if (!ValidateChannelOrders(config.Fov.Channels)) {
        m_Error = "Invalid channel order values." + Environment.NewLine + Environment.NewLine;
        m_Error += "Channel order must be between 0 and 3" + Environment.NewLine;
        m_Error += "and unique for each channel.";
        return false;
      }

      // Only 1920 by 1440 is accepted unless SimulateHW is All; for example, 1280 by 1024 passes
      // only in full simulation.
      if (config.Fov.Image.Height != 1440 || config.Fov.Image.Width != 1920) {
        if (config.Settings.SimulateHW != TalviTo.IO.ConfigNDA.SettingsKey.SimulationMode.All) {
          m_Error = "Invalid camera size specified.";
          return false;
        }
      }
      return true;
    }

    public static bool ValidateChannelOrders(IEnumerable<IFovChannel> channels) {
      int[] orders = new int[4] { 0, 0, 0, 0 };
      foreach (IFovChannel ch in channels) {
        // Checked before indexing, so an order outside 0 to 3 returns false instead of throwing.
        if (ch.Order < 0 || ch.Order > 3) return false;
        orders[ch.Order]++;
      }
      // Each slot must be used exactly once: orders 0, 1, 2, 2 leave slot 3 at zero and fail, and
      // an empty list also fails.
      for (int i = 0; i < orders.Length; i++) {
        if (orders[i] != 1) return false;
      }
      return true;
    }
  }
}
