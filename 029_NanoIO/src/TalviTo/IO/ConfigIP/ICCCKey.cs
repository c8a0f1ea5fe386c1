/*
 * Holds the options for inverse-rate correction as public fields that are read and written
 * directly, plus a copy constructor that duplicates an existing set field by field.
 */
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigIP {
  //=========================================================================================================
  // Class definition
  //=========================================================================================================
  public class ICCCKey {
    //-------------------------------------------------------------
    // Members
    //-------------------------------------------------------------
    public InvCorrectionMode CorrectionMode;
    public int DynamicHighSpikeCount;
    public InvEstMathMode DynamicSpikeMathMode;
    public double FlatInverseRate;
    public double InverseRateMax;
    public bool LimitInverseRate;

    public ICCCKey() {
    }
    /// <summary>
    /// Copies all six fields one by one, so later edits to either object do not reach the other;
    /// passing null throws NullReferenceException on the first read.
    /// </summary>
    public ICCCKey(ICCCKey obj) {
      CorrectionMode = obj.CorrectionMode;
      DynamicHighSpikeCount = obj.DynamicHighSpikeCount;
      DynamicSpikeMathMode = obj.DynamicSpikeMathMode;
      FlatInverseRate = obj.FlatInverseRate;
      InverseRateMax = obj.InverseRateMax;
      LimitInverseRate = obj.LimitInverseRate;
    }
  }
}
