/*
 * Scan event levels, Lane 1 and Cartridge 2; zero matches neither.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanEventLevel
      {
        Lane = 1,
        Cartridge = 2,
      }
  }
