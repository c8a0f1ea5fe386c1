/*
 * Wraps a NanoScanner so callers can drive the light engine by channel color instead of by
 * individual LED and filter values.
 */
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO.Constants;
namespace TalviTo.Imaging
{
    public class NanoScannerHelper
    {
        private NanoScanner m_Scanner;
        public NanoScannerHelper(NanoScanner scanner)
        {
            m_Scanner = scanner;
        }
        public string Error { get { return m_Scanner.Error; } }
        public IRESULT LE_TurnOn(ChannelColor color)
        {
            // Filters are set before the LED is switched on; if the filter call fails, the LED is
            // left alone and that failure code is returned.
            LightEngine.EXCITATION_FILTER_COLOR exColor = ImagerParamsConverter.ToEX(color);
            LightEngine.EMISSION_FILTER_COLOR emColor = ImagerParamsConverter.ToEM(color);
            IRESULT res = m_Scanner.LightEngineSetFilterColors(exColor, emColor);
            if (res == IRESULT.IRESULT_OK)
            {
                LightEngine.LED_COLOR ledColor = ImagerParamsConverter.ToLED(color);
                res = m_Scanner.LightEngineTurnOnLed(ledColor);
            }
            return res;
        }
        /// <summary>
        /// Only the LED is derived from the color, and the filters are left as they are.
        /// </summary>
        public IRESULT LE_SetIntensity(ChannelColor color, byte intensity)
        {
            LightEngine.LED_COLOR ledColor = ImagerParamsConverter.ToLED(color);
            return m_Scanner.LightEngineSetIntensityLed(ledColor, intensity);
        }
    }
}
