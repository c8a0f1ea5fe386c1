using System;
using System.Collections.Generic;
using System.IO;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.ConfigNDA;
using TalviTo.AnalyzerLib;
using TalviTo.Imaging;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using Xunit;

namespace Program.Tests
{
    // writes the imager config the scanner tests also write, and drives the one ImagingController
    [Collection("DeviceConfig")]
    public class nCounterImagerControllerTests
    {
        [Fact]
        public void ConfiguredChannelsBecomeAcquireParamsInTheirOrder()
        {
            var converter = new ImagerParamsConverter();
            IFovChannel[] channels =
            {
                new FovChannel { Color = ChannelColor.Red, Order = 2, ExpTime = 300, ZOffset = 0.5 },
                new FovChannel { Color = ChannelColor.Green, Order = 1, ExpTime = 100, ZOffset = 0 },
            };

            AcquireParams acquire = converter.GetAcquire(channels);

            Assert.Equal(2, acquire.channelParams.Count);
            Assert.Equal(LightEngine.LED_COLOR.GREENYELLOW, acquire.channelParams[0].ledColor);
            Assert.Equal(LightEngine.EMISSION_FILTER_COLOR.GREEN, acquire.channelParams[0].emissionColor);
            Assert.Equal(LightEngine.LED_COLOR.RED, acquire.channelParams[1].ledColor);
            Assert.Equal(LightEngine.EMISSION_FILTER_COLOR.RED, acquire.channelParams[1].emissionColor);
            Assert.Equal(300f, acquire.channelParams[1].exposureTime);
            Assert.Equal(0.5, acquire.channelParams[1].zOffset);
        }

        [Fact]
        public void TwoChannelsOfTheSameOrderAreRefused()
        {
            var converter = new ImagerParamsConverter();
            IFovChannel[] channels = { new FovChannel { Order = 1 }, new FovChannel { Order = 1 } };

            Assert.Null(converter.GetAcquire(channels));
        }

        [Fact]
        public void HotPixelsAreTheBrightestEvenWhenThresholdPixelsComeFirst()
        {
            // dark image 4x1: two pixels at the threshold intensity 5 before the brightest (9); top 2 = 9 and one 5
            ushort[] raw = { 5, 5, 9, 1 };
            int[] hist = new int[16];
            foreach (ushort v in raw)
                hist[v]++;
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(raw, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                NanoPixel[] top = new TalviTo.Imaging.DarkNoiseHelper(1, 4).GetHotPixels(handle.AddrOfPinnedObject(), hist, 2);

                Assert.Equal(5, top[0].ADU);
                Assert.Equal(9, top[1].ADU);
                Assert.Equal(2, top[1].X);
            }
            finally
            {
                handle.Free();
            }
        }

        [Fact]
        public void CaptureBeforeInitializeIsRefused()
        {
            ImagingController.Instance.InitObjects();

            var ex = Assert.Throws<Exception>(() => ImagingController.Instance.CaptureFov(new NanoCoordinate(), null, null));
            Assert.Equal("Instrument controller not initialized.", ex.Message);
        }

        [Fact]
        public void InitializedControllerCapturesAFourChannelFovFromTheSimulatedScannerAndWritesIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ImagerTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var config = new NanoScannerConfig();
            config.Settings.SimulateHW = SettingsKey.SimulationMode.All;   // all simulated: the file-less NanoScannerSim
            config.Folders.Scan = dir;
            config.Fov.Image.Height = 1440;
            config.Fov.Image.Width = 1920;
            for (int i = 0; i < 4; i++)
                config.Fov.Channels[i].Order = i;
            Directory.CreateDirectory("DeviceConfig");
            NanoScannerConfigFile.Write(config);
            string file = null, here = null;
            try
            {
                Assert.True(ImagingController.Instance.Initialize());
                var channels = new List<NanoChannelParams>();
                for (int i = 0; i < 4; i++)
                    channels.Add(new NanoChannelParams { ExposureTimeMS = 100 });
                var ex = Assert.Throws<Exception>(() => ImagingController.Instance.CaptureFov(new NanoCoordinate(10, 20, 30), null, channels.GetRange(0, 2)));
                Assert.StartsWith("Fewer than four input channel params", ex.Message);

                file = ImagingController.Instance.CaptureFov(new NanoCoordinate(10, 20, 30), null, channels);

                Assert.True(File.Exists(file), file);
                Assert.Contains("_F10.20.30", file);
                Assert.True(new FileInfo(file).Length > 4 * 1440 * 1920);

                // no coordinate given and no move: the FoV is taken where the stage stands
                here = ImagingController.Instance.CaptureFov(null, null, channels);
                Assert.True(File.Exists(here), here);
                Assert.Contains("_F10.20.30", here);
            }
            finally
            {
                File.Delete(Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"));
                if (file != null) File.Delete(file);
                if (here != null) File.Delete(here);
                Directory.Delete(dir, true);
            }
        }
    }
}
