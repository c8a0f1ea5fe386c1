using System;
using System.IO;
using System.Linq;
using TalviTo.IO;
using TalviTo.IO.Constants;
using Xunit;

namespace Program.Tests
{
    public class nCounterIOTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "nCounterIOTests_" + Guid.NewGuid().ToString("N"));

        public nCounterIOTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        [Fact]
        public void RccWrittenFromLaneReadsBackSampleLaneAndActiveCodes()
        {
            var lane = new NanoLane { ID = 3, FovCount = 280 };
            lane.Sample.ID = "S-17";
            lane.Sample.GeneRLF = "PanCancer";
            lane.CodeClassList.Add(1, new NanoCodeClass { Key = 1, Name = "Endogenous", Active = 1 });
            lane.CodeClassList.Add(2, new NanoCodeClass { Key = 2, Name = "Reserved", Active = 0 });
            lane.CodeList.Add("BGYRBG", new NanoCode { Code = "BGYRBG", ClassKey = 1, GeneName = "ACTB", ValidCount = 42 });
            lane.CodeList.Add("RYRYRY", new NanoCode { Code = "RYRYRY", ClassKey = 2, GeneName = "Hidden", ValidCount = 7 });
            var writer = new NanoRCCFile(Path.Combine(m_Dir, "lane03.RCI")) { Lane = lane };

            Assert.True(writer.Write(LaneFileType.RCC, "1.0"), writer.Error);

            var reader = new NanoRCCFile(Path.Combine(m_Dir, "lane03.RCC"));
            Assert.True(reader.Read(), reader.Error);
            Assert.Equal("1.0", reader.FileVersion);
            Assert.Equal("S-17", reader.Lane.Sample.ID);
            Assert.Equal(3, reader.Lane.ID);
            Assert.Equal(280, reader.Lane.FovCount);
            Assert.Single(reader.Lane.CodeList);
            var code = (NanoCode)reader.Lane.CodeList["BGYRBG"];
            Assert.Equal("ACTB", code.GeneName);
            Assert.Equal(42, code.ValidCount);
        }

        [Fact]
        public void LaneMissingCodesIsCompletedTo972WithAnExtendedClass()
        {
            var lane = new NanoLane();
            lane.CodeClassList.Add(1, new NanoCodeClass { Key = 1, Name = "Endogenous", Active = 1 });
            lane.CodeList.Add("BGYRBG", new NanoCode { Code = "BGYRBG", ClassKey = 1, GeneName = "ACTB", ValidCount = 42 });

            Assert.True(NanoRCCFile.AssertRecordingOfAll972(lane));
            Assert.Equal(972, lane.CodeList.Count);
            Assert.Equal("ACTB", ((NanoCode)lane.CodeList["BGYRBG"]).GeneName);
            Assert.Equal(972, ((NanoCode)lane.CodeList["RYRYRY"]).ClassKey);
            Assert.Equal("Extended", ((NanoCodeClass)lane.CodeClassList[972]).Name);
            Assert.False(NanoRCCFile.AssertRecordingOfAll972(lane));
        }

        private NanoRLFFile Rlf(params string[] records)
        {
            string path = Path.Combine(m_Dir, "Lib1.rlf");
            File.WriteAllLines(path, new[]
            {
                "[Header]", "Version=3.0", "Date=20261210", "NSpot=6", "Backbone=DV1", "NBasePair=100",
                "ClassCount=1", "ClassKey0=1", "ClassName0=Endogenous", "ClassActive0=1",
                "[Content]", "ColumnCount=8", "RecordCount=" + records.Length,
                "Columns=Classification,TargetSeq,BarCode,GeneName,ProbeID,Species,Accession,Comments",
            }.Concat(records));
            return new NanoRLFFile(path);
        }

        [Fact]
        public void RlfReadsHeaderClassesAndCodes()
        {
            var rlf = Rlf("Record1=1,ACGT,BGYRBG,ACTB,P1,Hs,NM_1,c", "Record2=1,ACGT,RYBGRY,GAPDH,P2,Hs,NM_2,c");

            Assert.True(rlf.Read(), rlf.Error);
            Assert.Equal(NanoBackboneType.DV1, rlf.BackboneType);
            Assert.Equal(6, rlf.NSpot);
            Assert.Equal("Endogenous", ((NanoCodeClass)rlf.Classifications[0]).Name);
            Assert.Equal(new[] { "BGYRBG", "RYBGRY" }, rlf.CodeList.Keys.Cast<string>());
            Assert.Equal("GAPDH", ((NanoCode)rlf.CodeList["RYBGRY"]).GeneName);
        }

        [Fact]
        public void RlfReadTwiceBySameObjectReadsTheSameCodes()
        {
            var rlf = Rlf("Record1=1,ACGT,BGYRBG,ACTB,P1,Hs,NM_1,c", "Record2=1,ACGT,RYBGRY,GAPDH,P2,Hs,NM_2,c");

            Assert.True(rlf.Read(), rlf.Error);
            Assert.True(rlf.Read(), rlf.Error);
            Assert.Equal(new[] { "BGYRBG", "RYBGRY" }, rlf.CodeList.Keys.Cast<string>());
        }

        [Fact]
        public void IniSectionKeepsAValueHoldingAnEqualsSignAndSkipsALineWithout()
        {
            var list = NanoSSVReader.ConvertINISectionToSortedList(new System.Collections.ArrayList { "Comments=a=b", "no value", "Date=20261210" });

            Assert.Equal("a=b", list["Comments"]);
            Assert.Equal("20261210", list["Date"]);
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void MtxFovMetricsAreReadAsWrittenUnderACommaDecimalCulture()
        {
            var lane = new NanoLane { ID = 1, FovCount = 1 };
            lane.Sample.ID = "S-1";
            lane.CodeClassList.Add(1, new NanoCodeClass { Key = 1, Name = "Endogenous", Active = 1 });
            lane.CodeList.Add("BGYRBG", new NanoCode { Code = "BGYRBG", ClassKey = 1, GeneName = "ACTB", ValidCount = 42 });
            var fov = new NanoFovMetrix { ID = 1 };
            fov.Coords.X = 1.5f;
            fov.FocusQuality = 0.25f;
            lane.FovList.Add(fov.ID, fov);
            var writer = new NanoRCCFile(Path.Combine(m_Dir, "lane01.RCI")) { Lane = lane };
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                Assert.True(writer.Write(LaneFileType.MTX, "1.3"), writer.Error);

                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var reader = new NanoRCCFile(Path.Combine(m_Dir, "lane01.MTX"));
                Assert.True(reader.Read(), reader.Error);
                var read = (NanoFovMetrix)reader.Lane.FovList[1];
                Assert.Equal(1.5f, read.Coords.X);
                Assert.Equal(0.25f, read.FocusQuality);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void MtxWrittenAndReadUnderACommaDecimalCultureKeepsLaneAndFovMetrics()
        {
            var lane = new NanoLane { ID = 1, FovCount = 1, BindingDensity = 1.25 };
            lane.LaneMetrics.InverseRateObs = 0.5;
            lane.CodeClassList.Add(1, new NanoCodeClass { Key = 1, Name = "Endogenous", Active = 1 });
            lane.CodeList.Add("BGYRBG", new NanoCode { Code = "BGYRBG", ClassKey = 1, GeneName = "ACTB", ValidCount = 42 });
            var fov = new NanoFovMetrix { ID = 1 };
            fov.Coords.X = 1.5f;
            lane.FovList.Add(fov.ID, fov);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var writer = new NanoRCCFile(Path.Combine(m_Dir, "lane01.RCI")) { Lane = lane };
                Assert.True(writer.Write(LaneFileType.MTX, "2.1"), writer.Error);

                var reader = new NanoRCCFile(Path.Combine(m_Dir, "lane01.MTX"));
                Assert.True(reader.Read(), reader.Error);
                Assert.Equal(1.25, reader.Lane.BindingDensity);
                Assert.Equal(0.5, reader.Lane.LaneMetrics.InverseRateObs);
                Assert.Equal(1.5f, ((NanoFovMetrix)reader.Lane.FovList[1]).Coords.X);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void FovImageWithANonNumericFovPartIsSkippedByTheFolderScan()
        {
            File.WriteAllText(Path.Combine(m_Dir, "20261210_C1_L1_F012.TIF"), "");
            File.WriteAllText(Path.Combine(m_Dir, "20261210_C1_L1_Fx12.TIF"), "");

            var tags = new NanoFovImageTagParser().GetTags(m_Dir);

            Assert.Equal(12, Assert.Single(tags).FovID);
        }

        [Fact]
        public void RlfWithACodeOfTheWrongLengthIsRefused()
        {
            var rlf = Rlf("Record1=1,ACGT,BGYRBG,ACTB,P1,Hs,NM_1,c", "Record2=1,ACGT,BGY,SHORT,P3,Hs,NM_3,c");

            Assert.False(rlf.Read());
            Assert.Contains("invalid lengths identified: BGY", rlf.Error);
        }

        [Fact]
        public void RccWhoseFirstSectionIsNotHeaderIsRefused()
        {
            string path = Path.Combine(m_Dir, "bad.RCC");
            File.WriteAllText(path, "<Sample_Attributes>\nID,S1\n</Sample_Attributes>\n");
            var reader = new NanoRCCFile(path);

            Assert.False(reader.Read());
            Assert.Contains("[Header] should be the first section tag", reader.Error);
        }
    }
}
