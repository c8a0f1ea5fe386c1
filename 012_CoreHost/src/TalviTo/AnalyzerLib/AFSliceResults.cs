/*
 * Holds one autofocus slice: z position, focus score, pixel intensity range and measured light.
 */
namespace TalviTo.AnalyzerLib
{
    public class AFSliceResults
    {
        public double z = 0;
        public double score = 0;
        public ushort minIntensity = 0;
        public ushort avgIntensity = 0;
        public ushort maxIntensity = 0;
        public double measuredLightIntensity = 0;
    }
}
