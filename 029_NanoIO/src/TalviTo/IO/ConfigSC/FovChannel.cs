/*
 * Describes one imaging channel through the IFovChannel properties: its color, dye ID, exposure
 * time, acquisition order and Z offset.
 */
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FovChannel
  //=========================================================================================================
  public class FovChannel : IFovChannel {
    public ChannelColor Color { get; set; }
    public string DyeID { get; set; }
    public int ExpTime { get; set; }
    public int Order { get; set; }
    public double ZOffset { get; set; }

    /// <summary>
    /// Starts as Red with a null DyeID and zeros. FovKey then gives each channel its own color.
    /// </summary>
    public FovChannel() {
      Color = ChannelColor.Red;
      DyeID = null;
      ExpTime = 0;
      Order = 0;
      ZOffset = 0;
    }
    /// <summary>
    /// Copies all five properties; the DyeID string is shared, which is harmless because strings
    /// cannot change. A null argument throws NullReferenceException.
    /// </summary>
    public FovChannel(FovChannel channel) {
      Color = channel.Color;
      DyeID = channel.DyeID;
      ExpTime = channel.ExpTime;
      Order = channel.Order;
      ZOffset = channel.ZOffset;
    }
  }
}
