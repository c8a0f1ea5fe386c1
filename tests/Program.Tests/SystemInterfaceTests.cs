using System.Collections.Generic;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using Xunit;

namespace Program.Tests
{
    public class SystemInterfaceTests
    {
        class CopleyErrorSink : ICopleyErrorsInterface
        {
            public List<COPLEY_DEVICE> Devices;
            public void SetCopleyErrors(List<COPLEY_DEVICE> copleyErrorsIn) { Devices = copleyErrorsIn; }
        }

        [Fact]
        public void BoardErrorsReachTheCopleyListenerAndRaiseTheMappedResult()
        {
            var sink = new CopleyErrorSink();
            var response = new AsyncResponse { CopleyErrorsInterface = sink };
            // Setting Errors passes the Copley devices to the sink at once: 73 maps to MAGNET_2,
            // while 9 adds no device.
            response.Errors = new List<int> { 73, 9 };

            Assert.Equal(new List<COPLEY_DEVICE> { COPLEY_DEVICE.MAGNET_2 }, sink.Devices);
            // Each code appears with its name, in the order given.
            Assert.Equal("SIB errors: 73 (Copley4DisableMagnet2Axis), 9 (DataOutOfRange)", response.GetErrorMessage());
            var ex = Assert.Throws<nCounterHWException>(() => response.ThrowIfHasErrors());
            // With these errors, the thrown reason is CommandHardwareMotorDriverError.
            Assert.Equal(RESULT.CommandHardwareMotorDriverError, ex.Reason);
        }

        [Fact]
        public void FailedTaskWithoutBoardErrorsStillReportsFailure()
        {
            // The Error state alone counts as completed and yields a generic message.
            var response = new AsyncResponse { CurrentState = AsyncResponse.State.Error };
            Assert.True(response.HasCompleted);
            Assert.Equal("Task did not complete successfully.", response.GetErrorMessage());
            // With no board errors, this must not throw, even in the Error state.
            response.ThrowIfHasErrors();
        }
    }
}
