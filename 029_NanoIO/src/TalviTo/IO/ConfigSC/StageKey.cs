using TalviTo.IO;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class Scanner.StageKey
  //=========================================================================================================
  public class StageKey {
    public double ObjectiveSafeZ;
    /// <summary>
    /// Not read from XML, so after deserialization this stays 1 unless code sets it.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore] // the old config file does not consider multi-slot
    public int CartridgeCapacity;

    /// <summary>
    /// The Slot1 setter does not store the given object; it stores new NanoCoordinate(value). The
    /// getter returns the stored instance, so edits made through it change this key.
    /// </summary>
    private NanoCoordinate m_CartridgeCenter; // umeters   

    public StageKey() {
      ObjectiveSafeZ = 0.0;    // Z at the origin nadir.
      CartridgeCapacity = 1;
      m_CartridgeCenter = new NanoCoordinate();
    }

    //---------------------------------------------
    // NESTED ACCESSORs
    //---------------------------------------------
    public NanoCoordinate Slot1 { get { return m_CartridgeCenter; } set { m_CartridgeCenter = new NanoCoordinate(value); } }
  }
}
