using System;
using System.IO;
using System.Threading;
using TalviTo.IO;
using TalviTo.IO.ConfigIP;
using TalviTo.IO.Constants;
using TalviTo.nCounter.Pipeline;
using TalviTo.NanoScout;
using TalviTo.NanoScout.StringCalling;
using Xunit;

namespace Program.Tests
{
    public class NanoAnalysisWSTests : IDisposable
    {
        /// <summary>
        /// A folder unique to each test instance. xUnit makes a new instance per test, so each
        /// Dispose removes only its own folder.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "NanoAnalysisWSTests_" + Guid.NewGuid().ToString("N"));

        public NanoAnalysisWSTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        [Fact]
        public void LaneTakesItsCodesAndSystemApfFromTheRlfFile()
        {
            string rlf = Path.Combine(m_Dir, "Lib1.rlf");
            File.WriteAllLines(rlf, new[]
            {
                "[Header]", "Version=3.0", "Date=20261210", "NSpot=6", "Backbone=DV1", "NBasePair=100",
                "ClassCount=1", "ClassKey0=1", "ClassName0=Endogenous", "ClassActive0=1",
                "[Content]", "ColumnCount=8", "RecordCount=1",
                "Columns=Classification,TargetSeq,BarCode,GeneName,ProbeID,Species,Accession,Comments",
                "Record1=1,ACGT,BGYRBG,ACTB,P1,Hs,NM_1,c",
            });
            var lane = new NanoLane();
            var processor = new NanoFovProcessor(lane);

            // No database provider is set, so ImportRLF has to work from the file alone.
            Assert.Null(NanoAnalysisController.DBProvider);
            Assert.True(processor.ImportRLF(rlf), processor.Error);

            Assert.Equal("n6_vDV1", lane.Sample.SystemAPF);
            Assert.Equal("ACTB", ((NanoCode)lane.CodeList["BGYRBG"]).GeneName);
            Assert.Equal(972, lane.CodeList.Count);
        }

        [Fact]
        public void RlfDocumentWithoutDatabaseProviderIsRefused()
        {
            string err = null;

            // Without a provider the result is null, and the error comes back through ref.
            Assert.Null(NanoAnalysisController.GetRLFDocument("20261210", ref err));
            Assert.Equal("Invalid database provider.", err);
        }

        [Fact]
        public void FovsQueuedWhenTheWorkerIsStoppedAreStillReported()
        {
            var worker = new NanoFovWorker(new NanoFovProcessor(new NanoLane()));
            int reported = 0;
            // Interlocked because reports arrive on pool threads.
            worker.FovProcessed += (sender, e) => Interlocked.Increment(ref reported);
            for (int fov = 1; fov <= 3; fov++)
                worker.PostWork(new NanoFovImageTag { Fov = fov.ToString() });

            SynchronizationContext.SetSynchronizationContext(null);   // as in the service: reports go to the thread pool
            worker.Start();
            worker.Stop();   // stops when the queue is empty

            // Reports can still arrive after Stop returns; this polls for up to 100 × 50 ms = 5 s.
            for (int wait = 0; wait < 100 && reported < 3; wait++)
                Thread.Sleep(50);
            Assert.Equal(3, reported);
        }

        [Fact]
        public void AFovProcessedTwiceLeavesTheLaneFreeForTheOtherWorkers()
        {
            var lane = new NanoLane();
            var processor = new NanoFovProcessor(lane);
            string image = Path.Combine(m_Dir, "F1.tif");
            File.WriteAllText(image, "");
            lane.FovList.Add(1, new NanoFovMetrix());   // FOV 1 already in the lane

            // A FOV already in the lane is refused.
            Assert.False(processor.Process(new NanoFovImageTag { Fov = "1", Info = new FileInfo(image) }));

            // If Process left the lane locked, this thread would block and the 5 s Join would
            // fail. IsBackground keeps a blocked thread from holding the process open.
            var other = new Thread(() => { lane.Lock(); lane.UnLock(); }) { IsBackground = true };
            other.Start();
            Assert.True(other.Join(5000));
        }

        [Fact]
        public void FlatRateIcccTakesTheInverseShareOffTheReverseCode()
        {
            var lane = new NanoLane();
            lane.CodeList.Add("BGYRRY", new NanoCode { Code = "BGYRRY", ValidCount = 1000 });
            // YRRYGB is BGYRRY read backwards, the reverse code.
            lane.CodeList.Add("YRRYGB", new NanoCode { Code = "YRRYGB", ValidCount = 30 });
            var settings = new ICCCKey { CorrectionMode = InvCorrectionMode.FlatRate, FlatInverseRate = 0.02 };

            Assert.Equal(ICCCReturnState.Success, new NanoLaneProcessor().ApplyICCC(lane, settings));

            Assert.Equal(1000, ((NanoCode)lane.CodeList["BGYRRY"]).ValidCount);
            // 30 - 1000 × 0.02 = 10; the forward code's count is left unchanged.
            Assert.Equal(10, ((NanoCode)lane.CodeList["YRRYGB"]).ValidCount);
            Assert.Equal(0.02, lane.LaneMetrics.InverseRateApplied);
        }
    }
}
