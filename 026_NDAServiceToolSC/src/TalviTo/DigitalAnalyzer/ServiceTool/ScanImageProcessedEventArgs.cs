/*
 * Declares the handler delegate for events raised when a scan image is processed.
 */
using TalviTo.NanoCore;
using TalviTo.NanoScout.NanoAlgorithms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public delegate void ScanImageProcessedEventHandler(object sender, ScanImageProcessedEventArgs e);
}
