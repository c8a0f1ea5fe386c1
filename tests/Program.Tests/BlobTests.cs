using nCounterHW.Shared.Types;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO;
using Xunit;

namespace Program.Tests
{
    [Collection("DeviceConfig")]
    public class BlobTests
    {
        [Theory]
        [InlineData(RESULT.AXIS_LIMIT, ErrorRecoveryLevel.None)]           // stage limit: no recovery
        [InlineData(RESULT.XYZ_SETTLING_WAIT_TO_HALT_FAILED, ErrorRecoveryLevel.Cmd)]
        [InlineData(RESULT.SYSTEM_INTERFACE_BOARD_TIMEOUT_ERROR, ErrorRecoveryLevel.HW)]
        public void ErrorCodeMapsToItsRecoveryLevelAndDescribesTheFailure(RESULT rc, ErrorRecoveryLevel level)
        {
            var helper = new NanoErrorHelper();

            // Each code maps to one level, and the error text always starts with the IC failure
            // prefix.
            helper.MapErrorToRecovery(rc);

            Assert.Equal(level, helper.ErrorLevel);
            Assert.Equal(rc, helper.ErrorCode);
            Assert.StartsWith("IC failure: ", helper.Error);
        }

        [Fact]
        public void OkAfterAnExceptionKeepsTheErrorAndNoRecovery()
        {
            var helper = new NanoErrorHelper();
            helper.SetException("camera gone");

            // RC_OK after an exception keeps the exception text and sets no recovery; the hardware
            // description reads NA.
            helper.MapErrorToRecovery(RESULT.RC_OK);

            Assert.Equal(ErrorRecoveryLevel.None, helper.ErrorLevel);
            Assert.Equal("camera gone", helper.Error);
            Assert.Equal("NA", helper.ErrorDescHW);
        }

        [Fact]
        public void SimulatedStageMovesOnlyTheNamedAxes()
        {
            NanoScanner scanner = new NanoScannerSim(string.Empty, string.Empty);

            Assert.Equal(IRESULT.OK, scanner.MoveAbsolute(MoveAxisType.ALL_AXES, 100, 200, 30));
            // With XY, the z of 99 is ignored, so Z stays at the earlier 30.
            Assert.Equal(IRESULT.OK, scanner.MoveAbsolute(MoveAxisType.XY, 5, 6, 99));
            NanoCoordinate now = scanner.GetStagePosition();

            Assert.Equal(new[] { 5.0, 6.0, 30.0 }, new[] { now.X, now.Y, now.Z });
        }

        [Fact]
        public void SimulatedAcquireWithoutAZKeepsTheStageZ()
        {
            NanoScanner scanner = new NanoScannerSim(string.Empty, string.Empty);

            Assert.Equal(IRESULT.OK, scanner.MoveAbsolute(MoveAxisType.ALL_AXES, 100, 200, 30));
            // NaN z: no Z given
            Assert.Equal(IRESULT.OK, scanner.Acquire(5, 6, double.NaN, new TalviTo.AnalyzerLib.AcquireResults()));
            NanoCoordinate now = scanner.GetStagePosition();

            Assert.Equal(new[] { 5.0, 6.0, 30.0 }, new[] { now.X, now.Y, now.Z });
        }

        [Fact]
        public void DeviceScannerRefusesCommandsUntilConnected()
        {
            var device = new NanoScannerIC(string.Empty, string.Empty);
            // Options are applied but nothing is connected, so every command below fails or gives
            // null.
            device.ApplyOptions();
            NanoScanner scanner = device;

            Assert.False(scanner.IsConnected());
            Assert.Equal(IRESULT.FAIL, scanner.LightEngineIsReady());
            Assert.Null(scanner.GetStagePosition());
        }
    }
}
