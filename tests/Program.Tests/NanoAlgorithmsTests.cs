using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoScout.NanoAlgorithms;
using Xunit;

namespace Program.Tests
{
    public class NanoAlgorithmsTests
    {
        // A rising series with a bump: the absolute maximum is the last plane, the bump stands out most locally.
        private static readonly float[] Scores = { 1, 2, 3, 4, 5, 9, 7, 8, 9, 10 };

        [Fact]
        public void RoughFocusPicksAbsoluteOrLocallyRelativeMaximum()
        {
            var analyzer = new NanoFocusAnalyzer();

            analyzer.FocusMethod = NanoRoughFocusMethod.AbsoluteMax;
            Assert.Equal(9, analyzer.DetermineBestZScore(new ArrayList(Scores)));

            analyzer.FocusMethod = NanoRoughFocusMethod.RelativeMax;
            Assert.Equal(5, analyzer.DetermineBestZScore(new ArrayList(Scores)));

            // the step focus of the scan's surface detection (FocusController.ConfirmFocusTypeStep) takes the peak score
            analyzer.FocusMethod = NanoRoughFocusMethod.RmsStdDev;
            Assert.Equal(9, analyzer.DetermineBestZScore(new ArrayList(Scores)));
        }

        [Fact]
        public void BestFocalScoreIsTheScoredPlaneOrNullWithError()
        {
            var analyzer = new NanoFocusAnalyzer { FocusMethod = NanoRoughFocusMethod.AbsoluteMax };
            var planes = new ArrayList(Scores.Select((s, z) => new NanoFocalScore(s, z * 0.5)).ToArray());

            NanoFocalScore best = analyzer.DetermineBestZFocalScore(planes);
            Assert.Same(planes[9], best);

            Assert.Null(analyzer.DetermineBestZFocalScore(new ArrayList()));
            Assert.Contains("Best Focal-Score not found", analyzer.Error);
        }

        [Fact]
        public void AccelerationScoreIsHigherForTheSharperImage()
        {
            // 64 x 64 16-bit images of vertical bars 8 pixels apart: sharp edges, or the same range as ramps
            Func<Func<int, int>, double> score = bar =>
            {
                ushort[] pixels = Enumerable.Range(0, 64 * 64).Select(i => (ushort)(1000 + bar(i % 64 % 8))).ToArray();
                GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                try
                {
                    var image = new NanoImage(64, 64, NanoImageBitFormat._16U, 1, pin.AddrOfPinnedObject());
                    var analyzer = new NanoFocusAnalyzer { ZScoreMethod = NanoZScoreMethod.AverageAccelerationMask1,
                        ROILayout = NanoROIFocusLayout.SingleFullField, QuadrantSize = NanoDFTSize._64 };
                    return analyzer.ComputeZFocalScore(image, 0).Score;
                }
                finally { pin.Free(); }
            };

            double sharp = score(x => x < 4 ? 0 : 2000);
            double blurred = score(x => 500 * (x < 4 ? x : 8 - x));
            Assert.True(sharp > 4 * blurred && blurred > 0, sharp + " vs " + blurred);
        }

        [Fact]
        public void QuadrantAccelerationScoreIsTheMeanOfTheCornerScores()
        {
            // 128 x 128 16-bit image of sharp vertical bars, scored in the four far-corner 64 x 64 quadrants
            ushort[] pixels = Enumerable.Range(0, 128 * 128).Select(i => (ushort)(i % 128 % 8 < 4 ? 1000 : 3000)).ToArray();
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                var image = new NanoImage(128, 128, NanoImageBitFormat._16U, 1, pin.AddrOfPinnedObject());
                var analyzer = new NanoFocusAnalyzer { ZScoreMethod = NanoZScoreMethod.AverageAccelerationMask1,
                    ROILayout = NanoROIFocusLayout.FarCornerQuadrantSquares, QuadrantSize = NanoDFTSize._64 };
                NanoFocalScore score = analyzer.ComputeZFocalScore(image, 0);

                Assert.Equal(4, score.ROIScores.Count);
                double mean = score.ROIScores.Cast<NanoFocalScore>().Average(r => r.Score);
                Assert.True(mean > 0);
                Assert.Equal(mean, score.Score, 6);

                // a quadrant larger than the image gives no score: the error is reported, not a null reference
                analyzer.QuadrantSize = NanoDFTSize._256;
                var ex = Assert.Throws<Exception>(() => analyzer.ComputeZScore(image));
                Assert.Equal("Quadrant size too large", ex.Message);
            }
            finally { pin.Free(); }
        }

        [Theory]
        [InlineData(-90, 270)]
        [InlineData(330, 0)]
        [InlineData(100, 90)]
        public void SpotSorterTakesTheNearestQuarterTurn(int orientation, int expected)
        {
            var normalize = typeof(NanoFocusAnalyzer).Assembly.GetType("TalviTo.NanoScout.StringCalling.NanoSpotSorter").GetMethod("Normalize");
            Assert.Equal(expected, normalize.Invoke(null, new object[] { orientation }));
        }

        [Fact]
        public void HoodRegionIsClippedToTheImage()
        {
            // in a 4 x 8 image, a 12-pixel wide row starting 2 pixels left holds the first row's 8 pixels, none of the next row;
            // a 6-pixel high column starting 1 pixel above holds the first column's 4 pixels, none past the image end
            var hoodType = typeof(NanoFocusAnalyzer).Assembly.GetType("TalviTo.NanoScout.StringCalling.NanoHood");
            object hood = Activator.CreateInstance(hoodType, 4, 8);
            Assert.True((bool)hoodType.GetMethod("SetROI").Invoke(hood, new object[] { -2, 0, 1, 12 }));
            Assert.Equal(Enumerable.Range(0, 8), (int[])hoodType.GetMethod("GetROIIndexArray").Invoke(hood, null));
            Assert.True((bool)hoodType.GetMethod("SetROI").Invoke(hood, new object[] { 0, -1, 6, 1 }));
            Assert.Equal(new[] { 0, 8, 16, 24 }, (int[])hoodType.GetMethod("GetROIIndexArray").Invoke(hood, null));
        }
    }
}
