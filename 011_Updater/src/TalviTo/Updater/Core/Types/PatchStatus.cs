using TalviTo.Updater.Core.WinTrust;
namespace TalviTo.Updater.Core.Types
{
    /// <summary>
    /// Describes the current status of distributed patch file.
    /// </summary>
    public enum PatchStatus
    {
        /// <summary>
        /// Distributed patch could not be determined to be valid.
        /// </summary>
        Failed,
        /// <summary>
        /// No new patches are found.
        /// </summary>
        NoPatch,
        /// <summary>
        /// Patch is already up-to-date.
        /// </summary>
        Uptodate,
        /// <summary>
        /// New Patch is found.
        /// </summary>
        NewPatch,
        /// <summary>
        /// A Future release.
        /// </summary>
        FuturePatch
    }
}
