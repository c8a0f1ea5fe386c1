namespace TalviTo.Net.Constants
{
    /// <summary>
    /// Unit in which NanoDiskInfo reports disk space.
    /// </summary>
    public enum DiskSpaceType
    {
        /// <summary>
        /// Declared smallest to largest; the numeric values 0 to 3 follow that order.
        /// </summary>
        Bytes,
        KBytes,
        MBytes,
        GBytes
    }
}
