using System;
using System.Runtime.InteropServices;
using TalviTo.AnalyzerLib;
using Xunit;

namespace Program.Tests
{
    public class CoreHostTests
    {
        static AFSliceResults ScoreImage(Func<int, int, ushort> pixel, int method, out bool scored, int size = 16)
        {
            // Two bytes per 16-bit pixel: a 16 by 16 image takes 512 bytes.
            IntPtr buffer = Marshal.AllocHGlobal(size * size * 2);
            try
            {
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                        Marshal.WriteInt16(buffer, (y * size + x) * 2, (short)pixel(x, y));
                var slice = new AFSliceResults();
                scored = AutoFocusScorer.Score(new ChannelResults { destination = buffer }, size, size, method, slice);
                return slice;
            }
            finally
            {
                // The buffer is freed even when scoring throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void AutofocusScoresSharpImageAboveFlatOne()
        {
            bool scored;
            var flat = ScoreImage((x, y) => 100, 1, out scored);
            Assert.True(scored);
            // Two by two blocks of 50 and 150 alternate, giving edges that the flat image lacks.
            var sharp = ScoreImage((x, y) => (ushort)((x / 2 + y / 2) % 2 == 0 ? 50 : 150), 1, out scored);

            Assert.Equal(0.0, flat.score);
            Assert.True(sharp.score > flat.score);
            Assert.Equal(50, sharp.minIntensity);
            Assert.Equal(150, sharp.maxIntensity);
            Assert.Equal(100, flat.avgIntensity);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AutofocusAverageOfALargeBrightImageIsFullIntensity(int method)
        {
            bool scored;
            // 296 * 296 pixels at 65535 add up to 5,741,914,560, more than a 32-bit integer holds,
            // so the average needs a wider sum.
            var bright = ScoreImage((x, y) => ushort.MaxValue, method, out scored, 296);

            Assert.True(scored);
            Assert.Equal(ushort.MaxValue, bright.avgIntensity);
        }

        [Fact]
        public void AutofocusMethod2ScoresAnImageWhoseSizeIsNotAMultipleOf8()
        {
            bool scored;
            // At 19 the image ends in a partial block of 8 that must still be scored.
            var sharp = ScoreImage((x, y) => (ushort)((x + y) % 2 == 0 ? 50 : 150), 2, out scored, 19);

            Assert.True(scored);
            Assert.True(sharp.score > 0);
        }

        [Fact]
        public void UnknownScoringMethodIsRefused()
        {
            bool scored;
            // Method 3 is not a known method: Score returns false.
            ScoreImage((x, y) => 100, 3, out scored);
            Assert.False(scored);
        }
    }
}
