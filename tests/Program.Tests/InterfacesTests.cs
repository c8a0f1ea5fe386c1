using System;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using Xunit;

namespace Program.Tests
{
    public class InterfacesTests
    {
        [Fact]
        public void SystemLibraryReadsBottlesFromTheSimulatedBoard()
        {
            var lib = new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                simulatingBottleManager = true, simulatingBottleReader = true, simulatingCardReader = true,
                simulatingDrawer = true, simulatingFanControl = true, simulatingPowerManager = true
            });

            Assert.Equal(RESULT.SUCCESS, lib.IsBottlePresent(BOTTLE_TYPE.BOTTLE_TYPE_BUFFER, out bool present));
            Assert.True(present);
            Assert.Equal(RESULT.SUCCESS, lib.IsBottleLow(BOTTLE_TYPE.BOTTLE_TYPE_ETOH, out bool low));
            Assert.False(low);
            Assert.Equal(RESULT.SUCCESS, lib.IsWasteBottleFull(out bool full));
            Assert.False(full);
        }

        [Fact]
        public void PowerOfADeviceThatIsOffReadsAsInvalidData()
        {
            var lib = new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                simulatingBottleManager = true, simulatingBottleReader = true, simulatingCardReader = true,
                simulatingDrawer = true, simulatingFanControl = true, simulatingPowerManager = true
            });

            // the simulated board reports no device powered
            Assert.Equal(RESULT.INVALID_DATA, lib.GetPower(SystemLibrary.SYSTEM_DEVICE.CardReader));

            // a board that does not answer is a failure, not every device off
            var board = new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                simulatingBottleManager = true, simulatingBottleReader = true, simulatingCardReader = true,
                simulatingDrawer = true, simulatingFanControl = true, simulatingPowerManager = false
            });
            Assert.Equal(RESULT.LIB_CLASS_COMM_ERR, board.GetPower(out var devices));
            Assert.Equal(RESULT.LIB_CLASS_COMM_ERR, board.GetPower(SystemLibrary.SYSTEM_DEVICE.CardReader));
            Assert.ThrowsAny<Exception>(() => new TalviTo.AnalyzerLib.PowerManager(false).GetPower(out var analyzerDevices));
        }
    }
}
