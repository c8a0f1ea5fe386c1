/*
 * Holds the camera image size, orientation, magnification and pixel size, and derives the
 * micrometres per pixel.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FovImageInfo
  //=========================================================================================================
  public class FovImageInfo {
    public int Height;
    public int Width;
    public int Orientation;
    public double Magnification;
    public double PixelSize;

    public FovImageInfo() {
      Height = 512;
      Width = 512;
      Orientation = 0;
      Magnification = 40.0;
      PixelSize = 6.45;
    }

    // util
    public double GetUmPerPx() {
      return PixelSize / Magnification;
    }
  }
}
