using TalviTo.Updater.Core.Types;
using Microsoft.Deployment.WindowsInstaller;

namespace TalviTo.Updater.Core.InstallEngine
{
    /// <summary>
    /// Result of the install operation.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// Update installation was successful.
        /// </summary>
        Success,
        /// <summary>
        /// Update installation was successful, but reboot is required for complete installation.
        /// </summary>
        SuccessRebootPending,
        /// <summary>
        /// Another update installation is in progress but a is reboot pending.
        /// </summary>
        InProgressRebootPending,
        /// <summary>
        /// No updates are found to be applicable after evaluating available updates for applicability
        /// and matching their versions with the current running system.
        /// </summary>
        NothingToUpdate,
        /// <summary>
        /// When signatures are invalid.
        /// </summary>
        SignatureInvalid,
        /// <summary>
        /// Installation failed.
        /// </summary>
        Fail,
    }
}
