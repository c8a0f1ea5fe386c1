using System.Linq;
using TalviTo.DigitalAnalyzer.SC2;
using Xunit;

namespace Program.Tests
{
    public class IoTests
    {
        [Fact]
        public void SampleLanesAlternateOverThePhysicalRowsAndMapBack()
        {
            int[] physical = Enumerable.Range(1, 12).Select(SystemHelper.MapSampleLaneToPhysicalLane).ToArray();

            Assert.Equal(new[] { 1, 3, 5, 7, 9, 11, 2, 4, 6, 8, 10, 12 }, physical);
            Assert.Equal(Enumerable.Range(1, 12), physical.Select(SystemHelper.MapPhysicalLaneToSampleLane));
            Assert.Equal(0, SystemHelper.MapSampleLaneToPhysicalLane(13));
        }

        [Theory]
        [InlineData("C1234AB", true)]
        [InlineData("C12-34", false)]
        [InlineData("", false)]
        public void CartridgeBarcodeIsLettersAndDigitsOnly(string barcode, bool valid)
        {
            Assert.Equal(valid, SystemHelper.IsBarcodeValid(barcode));
        }
    }
}
