/*
 * Holds the spot-density offset settings: an enable flag, a threshold and block-skip limits.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: SpotDensityOffsetKey
  //=========================================================================================================  
  public class SpotDensityOffsetKey {
    public bool Enabled;
    public double SpotDensityThreshold;
    public int SkippedBlockLimit;
    public int ExtraBlocksPerSkip;

    /// <summary>
    /// Disabled by default, with a threshold of 2.0, a skip limit of 3 and no extra blocks per
    /// skip.
    /// </summary>
    public SpotDensityOffsetKey() {
      Enabled = false;
      SpotDensityThreshold = 2.0;
      SkippedBlockLimit = 3;
      ExtraBlocksPerSkip = 0;
    }
  }
}
