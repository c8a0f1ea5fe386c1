using System;
using TalviTo.Gen3.Instrument;
using Xunit;

namespace Program.Tests
{
    public class Gen3Tests
    {
        [Fact]
        public void ScanProgressSplitsTheRunIntoItsPhases()
        {
            // post-hyb 1 h, scan 1 h, system reset 20 min of a 2 h 20 min protocol
            var time = new RunProcessTime(3600, 3600, 1200, 8400);
            Assert.Equal(43, time.TotalPostHybPercent);
            Assert.Equal(43, time.TotalScanPercent);
            Assert.Equal(14, time.TotalSystemResetPercent);

            // scan half done, nothing left of it: the reset time is what remains
            time.UpdateForScan(0, 50);
            Assert.Equal(65, time.PercentComplete);
            Assert.Equal(100, time.CurrentPostHybPercent);
            Assert.Equal(51, time.CurrentScanPercent);
            Assert.Equal("0:20:00", time.ToTimeLeft());

            // with no reset left, a scan with nothing remaining that reports 0 % counts as done
            time = new RunProcessTime(3600, 3600, 0, 7200);
            time.UpdateForScan(0, 0);
            Assert.Equal(100, time.PercentComplete);
            Assert.Equal(100, time.CurrentScanPercent);
        }
    }
}
