using System;
using System.Collections;
using System.IO;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoIO.Constants;
using Xunit;

namespace Program.Tests
{
    public class ConstantsTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ConstantsTests_" + Guid.NewGuid().ToString("N"));

        public ConstantsTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        private static NanoImage Page(int height, int width, int magnification)
        {
            var page = new NanoImage(height, width);
            page.MetaData.Software = "nCounter";
            page.MetaData.Magnification = magnification;
            page.MetaData.PixelSize = 0.5;
            return page;
        }

        [Fact]
        public void TifPagesWrittenByNanoImageWriterReadBackWithSizeAndMetaData()
        {
            string path = Path.Combine(m_Dir, "fov.tif");
            var writer = new NanoImageWriter();
            writer.SetFilename(path);
            writer.SetFileType(NanoImageFileType.TIF);
            writer.SetPageBuffer(new ArrayList { Page(4, 6, 20), Page(4, 6, 40) });
            Assert.True(writer.Write(), writer.GetError());
            writer.Dispose();

            byte[] bytes = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0x49, 0x49, 42, 0 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });

            using (var file = new NanoImageFile(path))
            {
                Assert.True(file.Read(), file.Error);
                Assert.Equal(2, file.ImageCount);
                NanoImageMetaData second = file.GetNanoImageInfo(1);
                Assert.Equal("nCounter", second.Software);
                Assert.Equal(40, second.Magnification);
                Assert.Equal(0.5, second.PixelSize);
                Assert.Null(file.GetNanoImageInfo(2));
            }
        }

        [Fact]
        public void FovCoordinatesWrittenOnADayFirstMachineReadBackWithTheirDecimals()
        {
            // LaneController puts the FOV's stage position in each page's metadata; the analysis may read the file on another machine
            string path = Path.Combine(m_Dir, "fov.tif");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                NanoImage page = Page(4, 6, 20);
                page.MetaData.X = 12.5;
                page.MetaData.Z = -0.25;
                var writer = new NanoImageWriter();
                writer.SetFilename(path);
                writer.SetFileType(NanoImageFileType.TIF);
                writer.SetPageBuffer(new ArrayList { page });
                Assert.True(writer.Write(), writer.GetError());
                writer.Dispose();
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

            using (var file = new NanoImageFile(path))
            {
                Assert.True(file.Read(), file.Error);
                NanoImageMetaData info = file.GetNanoImageInfo(0);
                Assert.Equal(12.5, info.X);
                Assert.Equal(-0.25, info.Z);
                Assert.Equal(0.5, info.PixelSize);
            }
        }

        [Fact]
        public void NanoImageFileReportsAFileThatIsNotTiff()
        {
            string path = Path.Combine(m_Dir, "notes.tif");
            File.WriteAllText(path, "not an image");
            using (var file = new NanoImageFile(path))
            {
                Assert.False(file.Read());
                Assert.Contains("Not a TIFF file", file.Error);
            }
        }

        [Fact]
        public void WriterRefusesPagesThatAreNot16Bit()
        {
            var writer = new NanoImageWriter();
            writer.SetFilename(Path.Combine(m_Dir, "rgb.tif"));
            writer.SetPageBuffer(new ArrayList { new NanoImage(SafeIplImage.CreateNew(4, 4, 8, 3)) });
            Assert.False(writer.Write());
            Assert.Contains("Unsupported bit format", writer.GetError());
        }

        [Fact]
        public void ClonedFovKeepsItsChannelImageAndReporterSpotsWhenTheOriginalIsDisposed()
        {
            var channel = new NanoChannel();
            channel.SetImageOriginal(Page(4, 6, 20));
            var reporter = new NanoReporter();
            reporter.AddSpot(new NanoSpot());
            var fov = new NanoFOV();
            fov.AddChannel(channel);
            fov.AddReporter(reporter);

            NanoFOV clone = fov.Clone();
            fov.Dispose();

            Assert.Equal(6, clone.GetWidth());
            Assert.Equal(1, clone.GetReporter(0).GetSpotCount());
            clone.Dispose();
        }
    }
}
