/*
 * Event delegate and arguments that carry a NanoStatusInfo, exposed read-only through Info.
 */
using System;

namespace TalviTo.DigitalAnalyzer.SC2 {
  public delegate void StatusInfoChangedEventHandler(Object sender, StatusInfoChangedEventArgs e);

  public class StatusInfoChangedEventArgs : EventArgs {
    private NanoStatusInfo m_Info;
    public StatusInfoChangedEventArgs(NanoStatusInfo info) {
      m_Info = info;
    }

    public NanoStatusInfo Info { get { return m_Info; } }
  }
}
