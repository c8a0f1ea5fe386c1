namespace TalviTo.DigitalAnalyzer.SC2.Constants {
  public enum NanoCheckerTriggers { Default, ErrorCorrection }
  public enum NanoCheckerActions { Ignore, Capture, AFCapture }
}
