using System.Collections;
using System.Linq;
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
    }
}
