/*
 * Coordinates finding, fetching and installing patches through one shared instance.
 * GetAvailableUpdatesAsync asks the local CAB source first and goes to the network source only
 * when the local check reports Failed. It then lets the install engine filter the result.
 * DownloadAsync copies each selected patch into the local cache, either by HTTP or by local copy.
 * InstallAsync hands the selection to the install engine. The source, patchStatus and Note
 * properties are overwritten by these calls, so they describe the most recent one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalviTo.Updater.Core.Configuration;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.Management;
using TalviTo.Updater.Core.TransferEngine;
using TalviTo.Updater.Core.Types;

namespace TalviTo.Updater.Core
{
    /// <summary>
    /// This is the model that Http updates are coordinated through.
    /// </summary>
    class MixedUpdateModel : IUpdateModel
    {
        /// <summary>
        /// Created on the first read of Instance and reused on every later read.
        /// </summary>
        private static MixedUpdateModel instance;

        private MixedUpdateModel()
        {

        }

        /// <summary>
        /// Handier error capture for UpdateModel.
        /// </summary>
        /// <param name="e"></param>
        private void WriteError(Exception e)
        {
            string errMsg = string.Format("MixedUpdateModel Exception\r\nMsg: {0}\r\nStack{1}\r\n", e.Message, e.StackTrace);
            CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.error, errMsg);

            // Only one level of InnerException is logged; exceptions nested deeper than that are
            // not written.
            if (e.InnerException != null)
            {
                errMsg = string.Format("Inner Exception\r\nMsg: {0}\r\nStack{1}", e.InnerException.Message, e.InnerException.StackTrace);
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.error, errMsg);
            }
        }

        internal static MixedUpdateModel Instance
        {
            get
            {
                return instance ?? (instance = new MixedUpdateModel());
            }
        }
        /// <summary>
        /// Source: Local or Network
        /// </summary>
        public SourceType source { get; set; }

        /// <summary>
        /// Set from the management source during GetAvailableUpdatesAsync; a NewPatch result is
        /// lowered to Uptodate when filtering leaves nothing to install.
        /// </summary>
        public PatchStatus patchStatus { get; set; }
        /// <summary>
        /// Copied from the fetched patch list when one comes back; otherwise it keeps its previous
        /// value.
        /// </summary>
        public string Note { get; set; }

        public void SendVersionToUpdater()
        {
            HttpManagement.UpdateUpdater();
        }

        /// <summary>
        /// Returns the list of potentially applicable updates to the system for display given
        /// the updater package resident on the system and the network (if applicable).
        /// </summary>
        /// <returns></returns>
        public async Task<List<IUpdaterItem>> GetAvailableUpdatesAsync()
        {
            // Any exception inside the try is logged by WriteError and swallowed. The caller then
            // gets whatever this held at that point, which is null if the failure came before
            // DetermineApplicablePatches returned.
            List<IUpdaterItem> updaterItems = null;

            try
            {
                var install = InstallEngineFactory.Create();
                source = SourceType.Local;

                //First check the CAB
                var cabIm = ManagementFactory.CreateLocal();
                var patches = await cabIm.GetAvailableUpdatesAsync();
                patchStatus = cabIm.CurrentPatchStatus;

                // Only a Failed local result triggers the network query, and patchStatus and
                // source then come from the network manager. Any other status keeps the CAB's
                // list.
                if (patchStatus == PatchStatus.Failed)
                {
                    //Second check the network
                    source = SourceType.Network;

                    var httpIm = ManagementFactory.CreateHttp();

                    patches = await httpIm.GetAvailableUpdatesAsync();
                    patchStatus = httpIm.CurrentPatchStatus;
                }

                if (patches != null)
                {
                    Note = patches.Note;
                }

                // Determine applicable patches.
                updaterItems = await Task.Run(() => install.DetermineApplicablePatches(patches));

                // The log counts items before filtering (all items, then MSP only) and after
                // filtering (MSP, then MSU); MSU items are the ones logged as OS patches.
                var msiList = patches.OfType<MspPatch>().ToList();
                var targetList = updaterItems.OfType<MspPatch>().ToList();
                var patchList = updaterItems.OfType<MsuPatch>().ToList();
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.info, 
                    string.Format("Updater items in list:{0} Patches in list:{1} Patches after filter:{2} OS Patchs:{3}", 
                    patches.Count, 
                    msiList.Count, 
                    targetList.Count,
                    patchList.Count));

                if (patchStatus == PatchStatus.NewPatch)
                {
                    // For example, a filter that leaves 0 MSP and 0 MSU items turns NewPatch into
                    // Uptodate, while a single MSU item on its own keeps NewPatch.
                    if (targetList.Count == 0 && patchList.Count == 0)
                    {
                        patchStatus = PatchStatus.Uptodate;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }

            return updaterItems;
        }

        /// <summary>
        /// Downloads selected updates into the appropriate local cache.
        /// </summary>
        /// <param name="selectedPatches"></param>
        /// <returns></returns>
        public async Task DownloadAsync(
            List<IUpdaterItem> selectedPatches,
            IProgress<TransferTaskProgressArgs> progressCallback)
        {
            // We need this for now just to know where to cache things downloaded.
            IManagement info = ManagementFactory.Create();

            // taskIndex advances before the File check, so skipped items still use up a slot. For
            // three patches where the second has no file, progress reports indexes 1 and 3 of 3.
            int taskCount = selectedPatches.Count;
            int taskIndex = 0;

            foreach (var patch in selectedPatches)
            {
                taskIndex++;

                if (patch.File == null)
                {
                    continue;
                }

                // The cache location comes from the default management object created above,
                // whichever transfer engine is used next.
                string localDest = info.GetPatchLocalCacheLocation(patch);

                // First default is Http transfer if file has an Url.
                if (patch.Url != null && patch.Url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The scheme test is a case-insensitive prefix match, so both http and https
                    // URLs take this branch; after the loop, source describes the last patch
                    // transferred.
                    source = SourceType.Network;

                    var transferEngine = TransferEngineFactory.CreateHttp();

                    CommonHelper.Logger.LogMessage("calling download for url: " + patch.Url 
                        +  patch.File.FilePath, true);
                    CommonHelper.Logger.LogMessage("saving: " + patch.Name + " at: " + localDest, true);


                    // Url and FilePath are joined with no separator added, so the Url must already
                    // end where FilePath begins; the engine also receives the expected SHA-256
                    // hash.
                    await transferEngine.TransferAsync(
                        source: patch.Url + patch.File.FilePath,
                        localDest: localDest,
                        sha256hash: patch.File.Sha256Hash,
                        progressCallback: progressCallback,
                        taskIndex: taskIndex,
                        taskCount: taskCount);

                }
                // Otherwise, local-local copy.
                else
                {
                    // Without an http-style Url, FilePath is treated as a local path and copied
                    // directly into the cache location.
                    source = SourceType.Local;

                    var transferEngine = TransferEngineFactory.CreateLocal();

                    await transferEngine.TransferAsync(
                        source: patch.File.FilePath,
                        localDest: localDest,
                        sha256hash: patch.File.Sha256Hash,
                        progressCallback: progressCallback,
                        taskIndex: taskIndex,
                        taskCount: taskCount);
                }
            }
         }

        /// <summary>
        /// Installs updates into the system.
        /// </summary>
        /// <param name="selectedPatches"></param>
        /// <returns></returns>
        public async Task<UpdateResult> InstallAsync(
            List<IUpdaterItem> selectedPatches,
            IProgress<InstallProgressArgs> progressCallback,
            System.Threading.CancellationTokenSource cancelToken)
        {
            var install = InstallEngineFactory.Create();
            // Progress reporting and cancellation pass straight through to the install engine, and
            // its result is returned unchanged.
            return await install.InstallPatchesAsync(selectedPatches, progressCallback, cancelToken);
        }

        public Task<List<IUpdaterItem>> AddUserCabAsync(string cabPath)
        {
            // This model accepts no user-supplied CAB path; every call ends in
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }

}
