/*
 * Holds a plane z = aX·x + bY·y + c, set from a fitted coefficient array and evaluated at any (x,
 * y) position.
 */
namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoZPlane
    {
        public static double AXIS_SPREAD_MIN = 0.1; 
        public double aX;
        public double bY;
        public double c;

        public NanoZPlane()
        {
            this.aX = 0.0;
            this.bY = 0.0;
            this.c = 0.0; 
        }

        public NanoZPlane( NanoZPlane plane )
        {
            this.aX = plane.aX;
            this.bY = plane.bY;
            this.c = plane.c; 
        }

        /// <summary>
        /// Index 0 is the intercept and indexes 1 and 2 are the x and y slopes, so the array needs
        /// at least three entries.
        /// </summary>
        public void ApplyMVLR(double[] parameters)
        {
            this.aX = parameters[1];
            this.bY = parameters[2];
            this.c = parameters[0];
        }

        public double Evaluate ( double x, double y )
        {
            return ( ( aX * x ) + ( bY * y ) + c );
        }
    }
}
