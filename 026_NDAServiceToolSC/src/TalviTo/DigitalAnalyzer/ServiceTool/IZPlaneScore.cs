/*
 * Exposes a settable Z position for one scored plane.
 */
using System;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public interface IZPlaneScore
    {
        Double Position { get; set; }
    }
}
