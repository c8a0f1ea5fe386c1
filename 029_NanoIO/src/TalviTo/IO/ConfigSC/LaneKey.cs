/*
 * Holds the lane dimensions and glue height, with the glue height starting at 22.5.
 */
using TalviTo.IO;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: LaneKey
  //=========================================================================================================
  public class LaneKey {
    public NanoSize Dimensions;
    public double GlueHeight;

    public LaneKey() {
      Dimensions = new NanoSize();
      GlueHeight = 22.5;
    }
  }
}
