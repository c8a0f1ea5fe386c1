using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TalviTo.Updater.Core.Types;

namespace TalviTo.Updater.Core.InstallEngine
{
    /// <summary>
    /// Applicability filtering and installation are separate calls; outcomes such as
    /// NothingToUpdate or SignatureInvalid come back as UpdateResult values.
    /// </summary>
    internal interface IInstallEngine
    {
        /// <summary>
        /// Returns list of applicable patches from a list of patches.
        /// </summary>
        List<IUpdaterItem> DetermineApplicablePatches(List<IUpdaterItem> candidatePatches);
        /// <summary>
        /// Installs a list of patches.
        /// </summary>
        Task<UpdateResult> InstallPatchesAsync( List<IUpdaterItem> patchesToInstall, IProgress<InstallProgressArgs> progressCallback , CancellationTokenSource cancelToken);

    }
}
