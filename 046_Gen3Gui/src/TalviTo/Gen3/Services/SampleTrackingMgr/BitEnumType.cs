namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    /// <summary>
    /// Value of a bit column held as an int (Run.Active, Sample.Active). No file of the first commit holds it.
    /// </summary>
    public enum BitEnumType
    {
        /// <summary>
        /// The numeric values equal the stored bit, 0 or 1.
        /// </summary>
        OFF = 0,
        ON = 1
    }
}
