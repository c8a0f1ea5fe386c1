/*
 * Scan priorities: Normal is zero, and more severe levels are more negative.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanPriorityType
      {
        Critical = -2,
        Warning = -1,
        Normal = 0,
      }
  }
