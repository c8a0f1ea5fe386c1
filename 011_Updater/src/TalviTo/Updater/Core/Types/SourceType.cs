namespace TalviTo.Updater.Core.Types
{
    /// <summary>
    /// Describes what type of provider is distributing Updates.
    /// </summary>
    public enum SourceType
    {
        /// <summary>
        /// Source is located local filesystem.
        /// </summary>
        Local,
        /// <summary>
        /// Source is located on a network center
        /// </summary>
        Network
    }
}
