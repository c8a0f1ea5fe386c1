/*
 * Scan event states, Started 1 and Complete 2; zero matches neither.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanEventState
      {
        Started = 1,
        Complete = 2,
      }
  }
