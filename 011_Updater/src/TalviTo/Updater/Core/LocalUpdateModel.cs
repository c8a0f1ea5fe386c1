#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalviTo.Gen3.Core;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.Management;
using TalviTo.Updater.Core.TransferEngine;
using TalviTo.Updater.Core.Types;

#endregion

namespace TalviTo.Updater.Core
{
    /// <summary>
    /// updater Interface for getting local content, that is, patches and user supplied cabs
    /// </summary>
    public class LocalUpdateModel : IUpdateModel
    {
        private static LocalUpdateModel _instance;

        /// <summary>
        /// Constructor
        /// </summary>
        private LocalUpdateModel()
        {

        }

        /// <summary>
        /// Accessor if they really want it
        /// </summary>
        internal static LocalUpdateModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access. The constructor is private, so this is the only way
                    // to get an instance.
                    _instance = new LocalUpdateModel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// don't care
        /// </summary>
        public SourceType source { get; set; }

        /// <summary>
        /// don't care
        /// </summary>
        public PatchStatus patchStatus { get; set; }

        /// <summary>
        /// the most recent patch note to use for the entire suite
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// don't care
        /// </summary>
        public void SendVersionToUpdater()
        {
            HttpManagement.UpdateUpdater();
        }
        /// <summary>
        /// get the list of local patches
        /// </summary>
        /// <returns>list of local patches</returns>
        public async Task<List<IUpdaterItem>> GetAvailableUpdatesAsync()
        {
            // determine what's available needs to be done twice in the update sequence
            // once before download and once now
            // also, the determination is not a straight read of management layer response
            var mgmt = ManagementFactory.Create();
            Func<List<IUpdaterItem>> determineApplicablePatches = null;
            var install = InstallEngineFactory.Create();
            PatchDefinition allPatches = await mgmt.GetAvailableUpdatesAsync();
            List<IUpdaterItem> filteredPatches;
            if (null != allPatches)
            {
                // The note changes only when a definition came back; otherwise the previous note
                // remains.
                Note = allPatches.Note;
                determineApplicablePatches = () => { return install.DetermineApplicablePatches(allPatches); };
                // The applicability check runs on a thread-pool thread, and only when management
                // returned a definition.
                filteredPatches = await Task.Run(determineApplicablePatches);
            }
            else
            {
                // A null definition yields an empty list, never null, so callers can iterate
                // without a check.
                filteredPatches = new List<IUpdaterItem>();
            }
            // The first figure counts all items and the other two count only MspPatch entries. For
            // example, 5 items with 3 MSPs, of which 1 applies, logs 5, 3 and 1.
            var allMspPatches = null == allPatches ? new List<MspPatch>() : allPatches.OfType<MspPatch>().ToList();
            var filteredMspPatches = filteredPatches.OfType<MspPatch>().ToList();
            CommonHelper.Logger.LogMessage (MessageType.DEBUG,
                $"Updater items in list:{(null == allPatches ? 0 : allPatches.Count)} Patches in list:{allMspPatches.Count} Patches after filter:{filteredMspPatches.Count}");

            return filteredPatches;
        }

        /// <summary>
        /// get the individual patches to their initial holding area
        /// note I wouldn't blame concurrency for this failing
        /// </summary>
        /// <param name="selectedPatches">patches to download</param>
        /// <param name="progressCallback">for reporting</param>
        /// <returns>completed task</returns>
        public async Task DownloadAsync(List<IUpdaterItem> selectedPatches, IProgress<TransferTaskProgressArgs> progressCallback)
        {
            // can't see any good way to do this besides one at a time . . .
            var transferer = TransferEngineFactory.Create();
            var mgmt = ManagementFactory.Create();

            var count = 0;
            var total = selectedPatches.Count;

            foreach (var iUpdaterItem in selectedPatches)
            {
                // The count goes up before the null-file skip, so progress keeps each item's
                // position. Item 3 of 5 reports 3 even when item 2 was skipped.
                count++;
                // will iterate a few with groups (cabs that aren't one per patch) but not gonna worry
                if (null == iUpdaterItem.File)
                {
                    continue;
                }

                // The target layout depends on which management implementation the factory
                // returns.
                var targetPath = mgmt.GetPatchLocalCacheLocation(iUpdaterItem);
                var localPath = iUpdaterItem.File.FilePath;

                // Each transfer is awaited before the next starts. The item's SHA-256 hash is
                // passed along with the paths.
                await transferer.TransferAsync(localPath, targetPath, iUpdaterItem.File.Sha256Hash, progressCallback,
                    count, total);
            }
        }

        /// <summary>
        /// install everything in the patch definition
        /// </summary>
        /// <param name="selectedPaches">patch defintion</param>
        /// <param name="progressCallback">for reporting</param>
        /// <param name="cancelToken"></param>
        /// <returns>completed task</returns>
        public async Task<UpdateResult> InstallAsync(List<IUpdaterItem> selectedPaches,
            IProgress<InstallProgressArgs> progressCallback, CancellationTokenSource cancelToken)
        {
            var install = InstallEngineFactory.Create();

            return await install.InstallPatchesAsync(selectedPaches, progressCallback, cancelToken);

        }

        /// <summary>
        /// don't see how it hurts to expose this method independent of Management, but not going to design with it in mind
        /// </summary>
        /// <param name="cabPath">cab to unpack</param>
        /// <returns></returns>
        public Task<List<IUpdaterItem>> AddUserCabAsync(string cabPath)
        {
            // This method always throws, so callers must not depend on it.
            throw new NotSupportedException();
        }
    }
}
