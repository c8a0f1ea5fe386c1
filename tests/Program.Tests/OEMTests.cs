using nCounterHW.Shared.Types;
using TalviTo.Gen3.CC;
using TalviTo.SystemLib;
using Xunit;

namespace Program.Tests
{
    public class OEMTests
    {
        [Fact]
        public void OEMControllerAnswersBottleStatesFromTheSystemLibrary()
        {
            // With every device simulated, the answers come from the simulators: elution present,
            // wash not low, waste not full.
            var lib = new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                simulatingBottleManager = true, simulatingBottleReader = true, simulatingCardReader = true,
                simulatingDrawer = true, simulatingFanControl = true, simulatingPowerManager = true
            });
            ISystemController oem = new OEMController(lib);

            Assert.Equal(ISTATE_CODE.YES, oem.IsBottlePresent(BOTTLE_TYPE.ELUTION));
            Assert.Equal(ISTATE_CODE.NO, oem.IsBottleLow(BOTTLE_TYPE.WASH));
            Assert.Equal(ISTATE_CODE.NO, oem.IsWasteBottleFull());
        }

        [Fact]
        public void OEMControllerWithoutSystemLibraryFailsWithItsReason()
        {
            // A null library is accepted here. Each call then reports failure, with the reason in
            // Error, instead of throwing.
            ISystemController oem = new OEMController(null);

            Assert.Equal(IRESULT_CODE.FAIL, oem.OpenDrawer());
            Assert.Equal("Invalid system library object.", oem.Error);
            // State queries give ISTATE_CODE.FAIL rather than YES or NO.
            Assert.Equal(ISTATE_CODE.FAIL, oem.IsDrawerOpen());
            string barcode;
            Assert.Equal(IRESULT_CODE.FAIL, oem.ReadBottleBarcode(BOTTLE_TYPE.IMMOB, out barcode));
        }
    }
}
