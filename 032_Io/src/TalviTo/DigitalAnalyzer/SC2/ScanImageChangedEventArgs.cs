/*
 * Declares delegate signatures for scan image and scan progress change events.
 */
namespace TalviTo.DigitalAnalyzer.SC2
  {
    public delegate void ScanImageChangedEventHandler(object sender, ScanImageChangedEventArgs e);

    public delegate void ScanProgressChangedEventHandler(object sender, ScanProgressChangedEventArgs e);
  }
