/*
 * Gathers every scanner configuration section from the ConfigNDA and ConfigSC namespaces into one
 * root object. The constructor fills each section with its defaulted instance.
 */
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigIP;
using TalviTo.IO.ConfigSC;

namespace TalviTo.IO {
  public class NanoScannerConfig {
    /// <summary>
    /// XmlSerializer writes ConfigVersion as an attribute of the root element instead of as a child
    /// element. It is not set in the constructor, so it stays null until assigned or read from a
    /// file.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string ConfigVersion;
    public FluidicsKey Fluidics;
    public FoldersKey Folders;
    public SimulationKey Simulation;
    public SettingsKey Settings;
    public StateKey State;

    public AutoFocusKey AutoFocus;
    public CartridgeKey Cartridge;
    public EdgeDetectionKey EdgeDetection;
    public ErrorRecoveryKey ErrorRecovery;
    public FineFocusKey FineFocus;
    public FovKey Fov;
    public LaneKey Lane;
    public RoughFocusKey RoughFocus;
    public RoughFocusExtKey RoughFocusExt;
    public RoughFocusLogicKey RoughFocusLogic;
    public ScanLogicKey ScanLogic;
    public ScanTimeKey ScanTime;
    public SpotDensityOffsetKey SpotDensityOffset;
    public StageKey Stage;
    public SurfaceDetectionKey SurfaceDetection;
    public LightEngineTestKey LightEngineTest;

    /// <summary>
    /// Every section field is non-null after construction, so callers can read defaults from any
    /// section without null checks. Values read from a file then replace these instances.
    /// </summary>
    public NanoScannerConfig() {
      Fluidics = new FluidicsKey();
      Folders = new FoldersKey();
      Simulation = new SimulationKey();
      Settings = new SettingsKey();
      State = new StateKey();

      AutoFocus = new AutoFocusKey();
      Cartridge = new CartridgeKey();
      EdgeDetection = new EdgeDetectionKey();
      ErrorRecovery = new ErrorRecoveryKey();
      FineFocus = new FineFocusKey();
      Fov = new FovKey();
      Lane = new LaneKey();
      RoughFocus = new RoughFocusKey();
      RoughFocusExt = new RoughFocusExtKey();
      RoughFocusLogic = new RoughFocusLogicKey();
      ScanLogic = new ScanLogicKey();
      ScanTime = new ScanTimeKey();
      SpotDensityOffset = new SpotDensityOffsetKey();
      Stage = new StageKey();
      SurfaceDetection = new SurfaceDetectionKey();
      LightEngineTest = new LightEngineTestKey();
    }
  }
}
