/*
 * Declares the handler delegate for events carrying input requests.
 */
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public delegate void InputRequestedEventHandler(object sender, InputRequestedEventArgs e);
}
