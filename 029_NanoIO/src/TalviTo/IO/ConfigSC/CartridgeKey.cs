/*
 * Holds the cartridge geometry: its dimensions, a lane count and the lane and well offsets.
 */
using TalviTo.IO;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: CartridgeKey
  //=========================================================================================================
  public class CartridgeKey {
    public NanoSize Dimensions;
    public int LaneCount;
    public int LaneDeltaX;
    public int LaneDeltaYOdd;
    public int LaneDeltaYEven;
    public int WellWidthY;

    /// <summary>
    /// The lane count starts at 12, and all offsets and the well width start at 0.
    /// </summary>
    public CartridgeKey() {
      Dimensions = new NanoSize();
      LaneCount = 12;
      LaneDeltaX = 0;
      LaneDeltaYOdd = 0;
      LaneDeltaYEven = 0;
      WellWidthY = 0;
    }
  }
}
