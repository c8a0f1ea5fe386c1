/*
 * Holds the scan-time settings: logging flags, refinement enable and period, a statistics rollover
 * count and windowing limits.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: ScanTimeKey
  //=========================================================================================================
  public class ScanTimeKey {
    public bool LogFiltering;
    public bool LogRefinement;
    public bool RefinementEnabled;
    public int RefinementUpdatePeriod;
    public int StatRolloverCount;
    public bool WindowEnabled;
    public int WindowImpulseMax;
    public int WindowPeriod;
    public int WindowTimeMin;
    public int WindowTransitionMax;

    /// <summary>
    /// Refinement and windowing are on by default and logging is off. The window values start at
    /// 90, 15, 60 and 30, in declaration order.
    /// </summary>
    public ScanTimeKey() {
      LogFiltering = false;
      LogRefinement = false;
      RefinementEnabled = true;
      RefinementUpdatePeriod = 5;
      StatRolloverCount = 100;
      WindowEnabled = true;
      WindowImpulseMax = 90;
      WindowPeriod = 15;
      WindowTimeMin = 60;
      WindowTransitionMax = 30;
    }
  }
}
