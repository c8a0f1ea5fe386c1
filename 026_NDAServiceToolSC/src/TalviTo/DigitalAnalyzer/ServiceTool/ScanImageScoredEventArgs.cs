/*
 * Declares the handler delegate for events raised when a scan image has been scored.
 */
using TalviTo.NanoCore;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public delegate void ScanImageScoredEventHandler(object sender, ScanImageScoredEventArgs e);
}
