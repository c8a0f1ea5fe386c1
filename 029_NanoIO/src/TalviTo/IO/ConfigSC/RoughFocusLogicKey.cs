/*
 * Holds the numeric tolerances and offsets for rough-focus search logic as public fields with set
 * defaults.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: RoughFocusLogicKey
  //=========================================================================================================
  public class RoughFocusLogicKey {
    //---------------------------------------------------------
    // Members
    //---------------------------------------------------------  
    public bool HandleOtherSurface;
    public double StartSearchOffset;
    public double NoSearchBuffer;
    public double GlueHeightTolerance;
    public int NStdDev;

    /// <summary>
    /// Starts with the other-surface flag off, a start offset of 6.5, a no-search buffer of 13.0, a
    /// glue-height tolerance of 3.5 and 4 standard deviations.
    /// </summary>
    public RoughFocusLogicKey() {
      HandleOtherSurface = false;
      StartSearchOffset = 6.5;
      NoSearchBuffer = 13.0;
      GlueHeightTolerance = 3.5;
      NStdDev = 4;
    }
  }
}
