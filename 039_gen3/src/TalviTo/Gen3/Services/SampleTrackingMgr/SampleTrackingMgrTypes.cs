namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    // Named by ServiceControl's using aliases; no member is read
    public enum SampleDocType
    {
    }

    /// <summary>
    /// Also empty; it is only named, never given a member.
    /// </summary>
    public enum BottleVolumeMLType
    {
    }
}
