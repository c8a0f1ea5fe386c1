using System;
using TalviTo.AnalyzerLib;
using TalviTo.Imaging;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using Xunit;

namespace Program.Tests
{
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
        public void CaptureBeforeInitializeIsRefused()
        {
            ImagingController.Instance.InitObjects();

            var ex = Assert.Throws<Exception>(() => ImagingController.Instance.CaptureFov(new NanoCoordinate(), null, null));
            Assert.Equal("Instrument controller not initialized.", ex.Message);
        }
    }
}
