using nCounterHW.Shared.Types;
using TalviTo.Utility.MotionControl;
using Xunit;

namespace Program.Tests
{
    public class NordadexTests
    {
        static CopleyStepnet StartedStage(short node)
        {
            var stage = new CopleyStepnet(new CopleyStepnet.CopleySettings
            {
                CanPort = "CAN0", CanNode = node, Lead = 1.0, MoveTimeoutMs = 1000, HomeTimeoutMs = 1000,
                NegativeSoftwareLimitUm = -10, PositiveSoftwareLimitUm = 100
            });
            Assert.Equal(RESULT.RESULT_OK, stage.Init());
            Assert.Equal(RESULT.RESULT_OK, stage.Start());
            return stage;
        }

        [Fact]
        public void StageHomesThenMovesAndReportsPosition()
        {
            var stage = StartedStage(41);
            Assert.Equal(RESULT.STAGE_MUST_BE_HOMED_TO_MOVE, stage.MoveTo(5.0));
            Assert.Equal(RESULT.RESULT_OK, stage.Home());
            Assert.True(stage.IsHomed);
            Assert.Equal(RESULT.RESULT_OK, stage.MoveTo(42.5));
            Assert.Equal(RESULT.RESULT_OK, stage.WhereNow(out double pos));
            Assert.Equal(42.5, pos, 6);
        }

        [Fact]
        public void MoveBelowSoftLimitIsRefused()
        {
            var stage = StartedStage(42);
            stage.Home();
            Assert.Equal(RESULT.RESS_POSITION_OUTSIDE_SOFT_LIMIT, stage.MoveTo(-20.0));
            stage.WhereNow(out double pos);
            Assert.Equal(0.0, pos, 6);
        }
    }
}
