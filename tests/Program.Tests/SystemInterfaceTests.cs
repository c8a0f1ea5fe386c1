using System;
using System.Collections.Generic;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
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
            response.Errors = new List<int> { 73, 9 };

            Assert.Equal(new List<COPLEY_DEVICE> { COPLEY_DEVICE.MAGNET_2 }, sink.Devices);
            Assert.Equal("SIB errors: 73 (Copley4DisableMagnet2Axis), 9 (DataOutOfRange)", response.GetErrorMessage());
            var ex = Assert.Throws<nCounterHWException>(() => response.ThrowIfHasErrors());
            Assert.Equal(RESULT.CommandHardwareMotorDriverError, ex.Reason);
        }

        [Fact]
        public void FailedTaskWithoutBoardErrorsStillReportsFailure()
        {
            var response = new AsyncResponse { CurrentState = AsyncResponse.State.Error };
            Assert.True(response.HasCompleted);
            Assert.Equal("Task did not complete successfully.", response.GetErrorMessage());
            response.ThrowIfHasErrors();
        }

        // the board answering the power status query (PM) with the bits of the bottle reader (BARCODE_2) and the pump manifold
        class PowerStatusBoard : IDriver
        {
            public SIBResponse Send(SIBMessage message) { return Send(message, true); }
            public SIBResponse Send(SIBMessage message, bool bLog) { return new SIBResponse(message.CommandType) { Parameters = new[] { "66" } }; }
            public void Read(string command, out string[] readResponse, out List<int> errors) { Read(command, out readResponse, out errors, true); }
            public void Read(string command, out string[] readResponse, out List<int> errors, bool bLog) { readResponse = null; errors = null; }
            public void Write(string command, string value, out List<int> errors) { errors = null; }
            public void Write(string command, string value, out List<int> errors, bool bLog) { errors = null; }
        }

        [Fact]
        public void PowerStatusGivesTheStateOfEachDevice()
        {
            // SystemInterface.GetPower's task, which PowerTask also runs before switching one device
            Type type = typeof(DEVICES).Assembly.GetType("SystemInterfaceBoardDriver.Tasks.GetPowerTask");
            var task = (AsyncTask<GetPowerResponse>)Activator.CreateInstance(type, new object[] { (Action<GetPowerResponse>)(r => { }), new PowerStatusBoard() });

            GetPowerResponse response = task.RunSync();

            Assert.Null(response.Exception);
            Assert.True(response.Enabled[DEVICES.BOTTLE_READER] && response.Enabled[DEVICES.PUMP_MANIFOLD]);
            Assert.False(response.Enabled[DEVICES.CAMERA]);
            Assert.Equal(66, response.GetEncodedState());
        }
    }
}
