/*
 * Uses the folders in a NanoScannerConfig for two jobs: checking whether a cartridge ID already
 * has an RCC zip for today, and writing cartridge CDF files into the temp folder. Config must be
 * set before any call. IsCartridgeIDUnique catches every exception, and the save methods report
 * CDF write failures through Error.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigNDA;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;

namespace TalviTo.IO {
  /// <summary>
  /// Used to access scanner recovery information on a client.
  /// </summary>
  public class NanoScannerIO {
    private NanoScannerConfig m_Config;
    private string m_Error;

    public NanoScannerIO() {
      m_Config = null;
      m_Error = null;
    }

    public NanoScannerIO(NanoScannerConfig config) {
      m_Config = config;
      m_Error = null;
    }

    #region Properties

    public NanoScannerConfig Config {
      get { return m_Config; }
      set { m_Config = value; }
    }

    public string Error {
      get { return m_Error; }
    }

    #endregion

    public bool IsCartridgeIDUnique(string cartridgeID) {
      try {
        string sDate = NanoDateTime.Now.Date;
        // For date D and ID C1, the files checked are <RCC>\D_C1_RCC.ZIP and
        // <Recycle>\D\D_C1_RCC.ZIP.
        string sDateTag = string.Format("{0}_{1}", sDate, cartridgeID);
        string sRccPath = string.Format("{0}\\{1}_RCC.ZIP", m_Config.Folders.RCC, sDateTag);
        string sRecyclePath = string.Format("{0}\\{1}\\{2}_RCC.ZIP", m_Config.Folders.Recycle, sDate, sDateTag);
        if (System.IO.File.Exists(sRccPath) || System.IO.File.Exists(sRecyclePath)) return false;
        return true;
      }
      catch (Exception ex) {
        m_Error = ex.ToString();
        return false;
      }
    }

    public bool SaveSlotNumberedCDF(NanoCartridge cartridge, string subFolder) {
      string folderPath = m_Config.Folders.Temp + "\\" + subFolder;
      // Named by slot as Index + 1, so index 0 writes 1.cdf.
      string filePath = String.Format("{0}\\{1}.cdf", folderPath, cartridge.Index + 1);
      if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
      return SaveSystemCDF(cartridge, filePath);
    }

    public bool SaveTempCDF(NanoCartridge cartridge) {
      // Unlike the slot-numbered variant, this method does not create the temp folder.
      string filePath = m_Config.Folders.Temp + "\\" + cartridge.ID + ".cdf";
      return SaveSystemCDF(cartridge, filePath);
    }

    private bool SaveSystemCDF(NanoCartridge cartridge, string sFilePath) {
      NanoCDFFile cdfFile = new NanoCDFFile(sFilePath);
      cdfFile.SaveSystemValues = true;
      cdfFile.Cartridge = cartridge;
      if (!cdfFile.Write()) {
        m_Error = "Failed to save CDF: " + cdfFile.Error;
        return false;
      }
      return true;
    }
  }

}
