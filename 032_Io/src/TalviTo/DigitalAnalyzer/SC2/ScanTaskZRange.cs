using TalviTo.NanoCore;
using TalviTo.AnalyzerLib;

namespace TalviTo.DigitalAnalyzer.SC2
{
  /// <summary>
  /// Defines the class to scan task action range, only used internally
  /// </summary>
  class NanoZRange
  {
    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
    public NanoZRange(double center, double range)
    {
      Center = center;
      Value = range;
    }

    /// <summary>
    /// Center of the range for a standard scan
    /// </summary>
    public double Center { set; get; }

    /// <summary>
    /// Get upper limit of Z for the scan
    /// </summary>
    public double Max
    {
      get
      {
        // Value is the full width, half on each side. With Center 10 and Value 4, Max is 12 and
        // Min is 8.
        return Center + (Value / 2);
      }
    }

    /// <summary>
    /// Get lower limit of Z for the scan
    /// </summary>
    public double Min
    {
      get
      {
        return Center - (Value / 2);
      }
    }

    /// <summary>
    /// Set or get the range
    /// </summary>
    public double Value { set; get; }

    /// <summary>
    /// Adjust if exceeding any negative or positive limit
    /// </summary>
    /// <param name="negLimit">Negative maximum</param>
    /// <param name="posLimit">Positive limit</param>
    public void ConfineWithin(double negLimit, double posLimit)
    {
      // The buffer pushes the range inside the limit rather than leaving it touching the limit.
      // With negLimit -50 and Value 20, Center becomes -37.5 and Min becomes -47.5.
      double buffer = 2.5;
      if (Min < negLimit)
      {
        Center = negLimit + (Value / 2) + buffer;
        // Only one side is adjusted per call; after a low-side shift, Max is not checked against
        // posLimit.
        return;
      }
      if (Max > posLimit)
      {
        // With posLimit 50 and Value 20, Center becomes 37.5 and Max becomes 47.5.
        Center = posLimit - (Value / 2) - buffer;
      }
    }

    #endregion
  }
}
