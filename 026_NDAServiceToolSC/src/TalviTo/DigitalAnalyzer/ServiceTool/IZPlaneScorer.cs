/*
 * Scores an image taken at a given Z, exposing any error text.
 */
using TalviTo.NanoCore;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public interface IZPlaneScorer
    {
        string Error { get; }
        NanoImageResults Score(NanoImage image, double zPosition);
    }
}
