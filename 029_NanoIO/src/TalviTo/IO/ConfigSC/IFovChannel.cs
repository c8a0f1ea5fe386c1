/*
 * Per-channel field-of-view settings: color, capture order, exposure time and Z offset.
 */
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  public interface IFovChannel {
    ChannelColor Color { get; set; }
    int Order { get; set; }
    int ExpTime { get; set; }
    double ZOffset { get; set; }
  }
}
