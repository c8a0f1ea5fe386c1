/*
 * Activity that reads the file named by SPF through ScanController, hands the resulting board to
 * the Board output argument and logs its block count.
 */
using System;
using System.Activities;
using TalviTo.Imaging;
using TalviTo.DigitalAnalyzer.SC2;
using System.Activities.Tracking;
using nCounterHW.Shared.Types;

namespace EvnoLiaActivities.Imaging
{
    public sealed class ReadSPF : EvnoLiaNativeActivity
    {
        public ReadSPF() : base()
        {
            DeviceIndexRequired = false;
        }

        public string SPF { set; get; }
        public OutArgument<NanoCheckerBoard> Board { set; get; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Only emptiness is checked at design time; a path that cannot be read only shows up
            // when Execute runs.
            if (String.IsNullOrEmpty(SPF))
            {
                metadata.AddValidationError("SPF is required.");
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                var pf = new ScanController();
                var board = pf.ReadSPF(SPF);
                // A null board leaves Board unset and writes no block-count message, so later
                // activities see the argument's default.
                if (board != null)
                {
                    OutputStatus("Board read, block count: " + board.Blocks.Count);
                    Board.Set(_Context, board);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
