/*
 * Holds the scan-logic switches and counts, including barcode reading, empty-lane and poor-block
 * limits, and dark-image use.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: ScanLogicKey
  //=========================================================================================================
  public class ScanLogicKey {
    public bool AutoReadBarcode;
    public int BlocksPerEmptyLane;
    public int DarkImageCount;
    public int DarkImageTime;
    public int FovPerPoorBlock;
    public bool PreLoadExFilter;
    public bool UseDarkImage;
    public bool UsePreviousZPlane;

    /// <summary>
    /// Dark images are on by default, with a count of 3 and a time of 999. Both block counts start
    /// at 10, and the remaining flags are off.
    /// </summary>
    public ScanLogicKey() {
      AutoReadBarcode = false;
      BlocksPerEmptyLane = 10;
      DarkImageCount = 3;
      DarkImageTime = 999;
      FovPerPoorBlock = 10;
      PreLoadExFilter = false;
      UseDarkImage = true;
      UsePreviousZPlane = false;
    }
  }
}
