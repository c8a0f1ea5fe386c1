namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Represents coordinates in stage space.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Parameterless constructor. Used for deserialization
        /// </summary>
        public Position()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        public Position(double x, double y, double z)
        {
            // No range or NaN check is made, so any double, including NaN or infinity, is stored
            // as given. Instances made with the parameterless constructor keep 0 for all three
            // coordinates until the setters run.
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        /// <value>
        /// The x.
        /// </value>
        public double X { get; set; }
        
        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>
        /// The y.
        /// </value>
        public double Y { get; set; }
        
        /// <summary>
        /// Gets or sets the z.
        /// </summary>
        /// <value>
        /// The z.
        /// </value>
        public double Z { get; set; }
    }
}
