/*
 * Scan status codes with fixed, gapped values, so a cast from a raw integer must hit one exactly.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanStatusType
      {
        Message = 0,
        Pause = 4,
        SystemAction = 9,
        CancelledWorkflow = 10, ActionRequired = 11 // the service tool's (035) names
      }
  }
