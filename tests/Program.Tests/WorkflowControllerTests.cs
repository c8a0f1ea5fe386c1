using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.Gen3.WC;
using Xunit;
using StatusClassType = TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType;

namespace Program.Tests
{
    public class WorkflowControllerTests
    {
        /// <summary>
        /// Builds one scanner event from its five fields and returns the status the checker
        /// assigns. The checker is built with null, so every case here must map without that
        /// constructor argument.
        /// </summary>
        static StatusClassType Check(NanoScanStatusType type, NanoScanActionType action, NanoScanEventLevel level, NanoScanEventState state, NanoScanReasonType reason)
        {
            var info = new NanoScanStatusInfo { EventType = type, ActionInfo = new NanoScanActionInfo { ActionType = action, EventLevel = level, EventState = state, ReasonType = reason } };
            return new ScanProgressChecker(null).CheckScanProgress(info);
        }

        [Fact]
        public void ScannerEventsBecomeTheSampleScanStatusTheControllerRecords()
        {
            // Started and completed scans are checked at different levels, cartridge and lane.
            // Skipped work splits into abort or error by its reason: user abort versus no focus.
            Assert.Equal(StatusClassType.ScanProcessing, Check(NanoScanStatusType.SystemAction, NanoScanActionType.Scan, NanoScanEventLevel.Cartridge, NanoScanEventState.Started, NanoScanReasonType.None));
            Assert.Equal(StatusClassType.ScanComplete, Check(NanoScanStatusType.SystemAction, NanoScanActionType.Scan, NanoScanEventLevel.Lane, NanoScanEventState.Complete, NanoScanReasonType.None));
            Assert.Equal(StatusClassType.ScanAbort, Check(NanoScanStatusType.SystemAction, NanoScanActionType.CartridgeSkipped, NanoScanEventLevel.Lane, NanoScanEventState.Complete, NanoScanReasonType.UserAbort));
            Assert.Equal(StatusClassType.ScanError, Check(NanoScanStatusType.SystemAction, NanoScanActionType.LaneSkipped, NanoScanEventLevel.Lane, NanoScanEventState.Complete, NanoScanReasonType.NoFocus));
            // A message event maps to None even though it carries a scan action.
            Assert.Equal(StatusClassType.None, Check(NanoScanStatusType.Message, NanoScanActionType.Scan, NanoScanEventLevel.Lane, NanoScanEventState.Started, NanoScanReasonType.None));
        }
    }
}
