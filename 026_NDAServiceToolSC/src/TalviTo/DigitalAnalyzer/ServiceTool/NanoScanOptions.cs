/*
 * Holds the options for a scan workflow: the cartridges to scan, whether to scan continuously, and
 * an attached config object with no members. The System.Xml.Serialization attribute marks the
 * static folder path to be left out of XML serialization. NanoScanLogic reads Cartridges and
 * ScanContinuously at run time.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  //===========================================================================
  //=  Public Types                                                           =
  //===========================================================================
  public class NanoScanFromCDFConfig
  {
    /// <summary>
    /// Has no members, so a new instance carries no settings.
    /// </summary>
    public NanoScanFromCDFConfig()
    {
    }
  }

  //---------------------------------------------------------------------------
  //- ScanConfig                                                              -
  //---------------------------------------------------------------------------
  public class NanoScanOptions
  {
    //-------------------------------------------------------------------------
    //-  Constructors                                                         -
    //-------------------------------------------------------------------------
    public NanoScanOptions()
    {
      // The config is created before Clear, and Clear does not touch it, so Config is never null
      // after construction.
      m_Config = new NanoScanFromCDFConfig();
      Clear();
    }

    //-------------------------------------------------------------------------
    //-  Public Properties                                                    -
    //-------------------------------------------------------------------------
    public NanoScanFromCDFConfig Config
    {
      get { return m_Config; }
      set { m_Config = value; }
    }

    /// <summary>
    /// Null after construction or Clear. Repeated scans in NanoScanLogic index six slots of this
    /// array, with null entries meaning empty slots.
    /// </summary>
    public NanoCartridge[] Cartridges
    {
      get { return m_Cartridges; }
      set { m_Cartridges = value; }
    }

    public bool ScanContinuously
    {
      get { return m_ScanContinuously; }
      set { m_ScanContinuously = value; }
    }

    //-------------------------------------------------------------------------
    //-  Public Methods                                                       -
    //-------------------------------------------------------------------------
    public void Clear()
    {
      // Resets the scan choices only. The Config object is kept.
      m_Cartridges = null;
      m_ScanContinuously = false;
    }

    //-------------------------------------------------------------------------
    //-  Instance Data                                                        -
    //-------------------------------------------------------------------------
    NanoScanFromCDFConfig m_Config;
    NanoCartridge[] m_Cartridges;
    bool m_ScanContinuously;

    //-------------------------------------------------------------------------
    //-  Constants and Statics                                                -
    //-------------------------------------------------------------------------
    [XmlIgnore]
    public static string CDF_FOLDER = @"C:\TalviTo\nCounter\ServiceTool\Workflows\ScanFromCDF\CDFData";
  }
}
