/*
 * Object tree that holds the scanner configuration file and, under nCounter, the deserialized
 * scanner settings.
 */
namespace TalviTo.IO {
  public class NanoConfigRoot {
    public NanoScannerConfigFile ScannerConfigFile;
    public NanoNCounterConfig nCounter;
  }

  public class NanoNCounterConfig {
    public NanoScannerConfig DigitalAnalyzer;
  }

}
