/*
 * Lists cartridge states; Idle is an alias that shares Undefined's value, zero.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum CartridgeState
      {
        Undefined = 0,
        Waiting,
        Scanning,
        Scanned,
        Cancelled,
        Idle = Undefined // the service tool's (026) name
      }
  }
