/*
 * Defines the z-scan configuration contracts. The base holds binning, plane count and spacing,
 * focus settings, and builders for acquisition and focus parameters. The multi-channel variant
 * adds access to a channel by index. The single-channel variant adds one color, an exposure time
 * and intensity, and an explicit emission-filter and LED pair.
 */
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public interface INanoZScanConfigBase
    {
        int Binning { get; set; }
        int ChannelCount { get; }
        bool FocusEnabled { get; set; }
        AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter);
        FocusSetObdavo GetFocusParamsOEM();
        AcquireSet FocusSettingsBasic { get; set; }
        FocusSetImpl.OEM FocusSettingsOEM { get; set; }
        bool SingleChannel { get; }
        int ZPlaneCount { get; set; }
        double ZPlaneDelta { get; set; }
    }
    public interface INanoZScanConfigMulti: INanoZScanConfigBase
    {
        IFovChannel GetChannel(int chnIndex);
    }
    public interface INanoZScanConfigSingle: INanoZScanConfigBase
    {
        ChannelColor SingleColor { get; set; }
        int SingleExpIntensity { get; set; }
        int SingleExpTime { get; set; }
        bool SingleMismatch { get; set; }
        NANO_EMISSION_FILTER SingleMismatchEM { get; set; }
        NANO_LED_COLOR SingleMismatchLED { get; set; }
    }
}
