/*
 * Holds a spot-density limit (an enable flag, a skip flag and a value per square micrometre) and a
 * copy constructor that duplicates it.
 */
namespace TalviTo.IO.ConfigIP {
  //=========================================================================================================
  // Class definition
  //=========================================================================================================
  public class SpotDensityLimitKey {
    //-------------------------------------------------------------
    // Members
    //-------------------------------------------------------------
    public bool Enable;
    public bool SkipRemainingChannels;
    public double ValuePerSquareUM;

    public SpotDensityLimitKey() {
    }
    /// <summary>
    /// Copies all three fields; a null argument throws NullReferenceException.
    /// </summary>
    public SpotDensityLimitKey(SpotDensityLimitKey obj) {
      Enable = obj.Enable;
      SkipRemainingChannels = obj.SkipRemainingChannels;
      ValuePerSquareUM = obj.ValuePerSquareUM;
    }
  }
}
