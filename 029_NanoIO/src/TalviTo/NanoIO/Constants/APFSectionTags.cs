/*
 * Section tag numbers 0 to 4, with Header as 0.
 */
namespace TalviTo.NanoIO.Constants {
  public enum APFSectionTags {
    Header = 0x0,
    AlgReporter = 0x1,
    ICCC = 0x2,
    Registration = 0x3,
    SpotDensityLimit = 0x4
  }
}
