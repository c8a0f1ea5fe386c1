/*
 * Declares a private parameterless void delegate type.
 */
using TalviTo.DigitalAnalyzer.SC2.Constants;


namespace TalviTo.DigitalAnalyzer.SC2
{
    public partial class NanoScanController
    {

        private delegate void StartupAsyncHandler();

    } // CLASS


} // NAMESPACE
