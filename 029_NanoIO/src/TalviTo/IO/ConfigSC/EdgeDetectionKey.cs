/*
 * Holds the edge-detection settings. It inherits bin size, exposure and color from AcquireSet. It
 * adds an algorithm type, offsets, deviation cutoffs and two lists of displacements.
 */
using System.Collections.Generic;
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: EdgeDetectionKey
  //=========================================================================================================
  public class EdgeDetectionKey : AcquireSet {
    public int AlgType;
    public bool Enabled;
    public double XScanWellOffset;
    public double ZOffsetWell;
    public double ZOffsetGlue;
    public NanoXY FovOverlap;
    public NanoXY LaneSearch;
    public double TimeEstimate;
    public double PctDevCutoffX;
    public double PctDevCutoffY;
    public double ExpFeatureStdDevX;
    public double ExpFeatureStdDevY;
    public double GlueSlitToCenterNS;
    public double GlueSlitToCenterEW;

    public List<NanoXY> ECDisplacementXDir;
    public List<NanoXY> ECDisplacementYDir;

    /// <summary>
    /// AlgType is a plain int field holding a FocusType value cast to int; it is not tied to
    /// FocusSet. Both displacement lists start empty rather than null, and the two NanoXY fields
    /// are new instances.
    /// </summary>
    public EdgeDetectionKey() {
      AlgType = (int)FocusType.EdgeDetectAvgFilter;
      Enabled = true;
      XScanWellOffset = 0.0;
      ZOffsetWell = 0.0;
      ZOffsetGlue = 0.0;
      FovOverlap = new NanoXY();
      LaneSearch = new NanoXY();
      TimeEstimate = 0;
      PctDevCutoffX = 0.0;
      PctDevCutoffY = 0.0;
      ExpFeatureStdDevX = 0.0;
      ExpFeatureStdDevY = 0.0;
      ECDisplacementXDir = new List<NanoXY>();
      ECDisplacementYDir = new List<NanoXY>();
      // The NS distance starts at 5000 and the EW distance at -1850.
      GlueSlitToCenterNS = 5000;
      // SW return positive values for EW slot distance from the slot to the FOV, NOT the opposite.
      GlueSlitToCenterEW = -1850;
    }
  }
}
