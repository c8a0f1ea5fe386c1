/*
 * Lists device kinds; None is zero, so an unset value reads as None.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoDeviceType
      {
        None = 0,
        Acquire,
        Camera,
        Stage,
        Scan,
        Device,
        Scanner,
        AlgorithmSettings
      }
  }
