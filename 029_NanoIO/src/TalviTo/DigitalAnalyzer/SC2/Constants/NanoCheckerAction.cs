/*
 * Checker trigger kinds and actions; each alias reuses one of the three action values 0 to 2.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants {
  public enum NanoCheckerTriggers { Default, ErrorCorrection }
  public enum NanoCheckerActions { Ignore, Capture, AFCapture, None = Ignore, Register = Capture, Focus = AFCapture, AF = AFCapture }
}
