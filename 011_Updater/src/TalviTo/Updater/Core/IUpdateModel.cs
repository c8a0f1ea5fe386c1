/*
 * Declares the public update workflow: list available updates, download a selected subset with
 * transfer progress, install it with progress and cancellation, or add a user-supplied cab.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.TransferEngine;
using TalviTo.Updater.Core.Types;

namespace TalviTo.Updater.Core
{
    public interface IUpdateModel
    {
        Task<List<IUpdaterItem>> GetAvailableUpdatesAsync();
        Task DownloadAsync(List<IUpdaterItem> selectedPatches, IProgress<TransferTaskProgressArgs> progressCallback);
        /// <summary>
        /// Takes the CancellationTokenSource itself rather than a token, so the installer can
        /// cancel as well as observe.
        /// </summary>
        Task<UpdateResult> InstallAsync(List<IUpdaterItem> selectedPaches, IProgress<InstallProgressArgs> progressCallback, CancellationTokenSource cancelToken);
        Task<List<IUpdaterItem>> AddUserCabAsync(string cabPath);
        void SendVersionToUpdater();
        SourceType source { get;}
        PatchStatus patchStatus { get; }

        string Note { get;}
    }
}
