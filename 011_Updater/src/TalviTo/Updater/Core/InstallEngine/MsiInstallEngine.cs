/*
 * Decides which updater items apply to this machine and installs them through Windows Installer
 * and the Windows standalone update installer, reporting progress as it goes.
 * DetermineApplicablePatches keeps every full MSI package, adds MSP patches that Windows Installer
 * finds applicable to related installed products and that are not yet installed, and checks MSU
 * packages against the hotfix IDs reported by WMI. InstallPatchesAsync checks signatures, sends
 * Windows Installer messages to ParseWindowsInstallerMessage, applies a patch named "Updater"
 * first, stops a service, then runs MSU, MSP and MSI items in that order. The progress fields are
 * instance state that the message handler changes between reports, so concurrent runs on one
 * instance would share them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Deployment.WindowsInstaller;
using TalviTo.Gen3.Core;
using TalviTo.Updater.Core.Configuration;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.Management;
using TalviTo.Updater.Core.Types;
using TalviTo.Updater.Core.WinTrust;


namespace TalviTo.Updater.Core.InstallEngine
{
    /// <summary>
    /// Implements IInstallEngine over the Windows Installer DTF API, WMI and the wusa tool; the
    /// private fields below hold progress state carried from one installer message to the next.
    /// </summary>
    class MsiInstallEngine : IInstallEngine
    {
        #region Private Members
        /// <summary>
        /// Running progress built up across Windows Installer messages; it is replaced at the start
        /// of each install run, and callers are given copies made through the copy constructor.
        /// </summary>
        private InstallProgressArgs _currentProgressInfo = new InstallProgressArgs();
        
        /// <summary>
        /// Set from field 3 of a Progress reset message being 0; it decides whether step sizes and
        /// increments add to or subtract from CurrentProgress.
        /// </summary>
        private bool _bForwardProgress = false;
        /// <summary>
        /// When true, each ActionData message moves CurrentProgress by _currentActionStepSize;
        /// every ActionStart clears it, and a Progress enable message sets or clears it.
        /// </summary>
        private bool _bEnableActionStep = false;
        /// <summary>
        /// While true, a Progress reset leaves the totals alone; it is set from field 4 of reset
        /// messages and also held true while wusa runs.
        /// </summary>
        private bool _bScriptInProgress = false;
        /// <summary>
        /// Signed tick count per ActionData message, already negated when progress runs backward.
        /// </summary>
        private int _currentActionStepSize = 0;
        /// <summary>
        /// Last CommonData field-2 string counted, so the same string arriving twice in a row adds
        /// only one step.
        /// </summary>
        private string _currentStep = string.Empty;
        #endregion
        #region IInstallEngine Members
        /// <summary>
        /// Builds a log text from the message and stack trace of the exception and of one level of
        /// inner exception; deeper inner exceptions are left out.
        /// </summary>
        private string FormatException(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("MsiInstallEngine Exception\r\nMsg: {0}\r\nStack{1}", e.Message, e.StackTrace);
            if (e.InnerException != null)
            {
                sb.AppendFormat("MsiInstallEngine Exception\r\nMsg: {0}\r\nStack{1}", e.InnerException.Message, e.InnerException.StackTrace);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the items to install: all MsiInstaller items, plus applicable uninstalled
        /// MspPatch items, plus MsuPatch items that pass the hotfix check. Items of other types are
        /// dropped; any failure is logged and the exception is thrown again.
        /// </summary>
        public List<IUpdaterItem> DetermineApplicablePatches(List<IUpdaterItem> allPatches)
        {
            var msiPatches = new List<IUpdaterItem>();

            // Full MSI packages are always kept, whatever is already installed.
            msiPatches.InsertRange(0, allPatches.OfType<MsiInstaller>().ToList());
            var mspPatches = allPatches.OfType<MspPatch>().ToList();
            var msuPatches = allPatches.OfType<MsuPatch>().ToList();

            try
            {
                // With no MSP or MSU items there is nothing to check, so WMI and Windows Installer
                // are not queried.
                if (mspPatches.Count == 0 && msuPatches.Count == 0)
                {
                    return msiPatches;
                }

                // Passed to Union so that a patch found applicable for more than one related
                // product appears only once in the result.
                var comparer = new MsiPatchIdComparer();
                // The XML patch definitions are the form that Installer.DetermineApplicablePatches
                // compares and returns.
                string[] patchdefs = mspPatches.Select(u => u.XmlPatchDefinition).ToArray();
                if (patchdefs.Length > 0)
                {
                    // Each configured upgrade code is formatted as an uppercase braced GUID, and
                    // GetRelatedProducts lists the installed products that share it.
                    foreach (var upgradecode in UpdaterConfig.Instance.UpgradeCodes)
                    {
                        foreach (
                            var msi in
                                ProductInstallation.GetRelatedProducts(upgradecode.ToString("B").ToUpper()))
                        {
                            // Returns the subset of the given definitions that apply to this
                            // product in the per-machine context; a null or empty result skips the
                            // product.
                            var applicablePatches = Installer.DetermineApplicablePatches(msi.ProductCode, patchdefs, null, null, UserContexts.Machine);
                            if (applicablePatches != null && applicablePatches.Count > 0)
                            {
                               
                                // Patch codes already registered for this product in any patch
                                // state; Guid.Parse throws on a malformed code, which reaches the
                                // outer catch.
                                var installedPatchGuids =
                                    PatchInstallation.GetPatches(null, msi.ProductCode, null,
                                        UserContexts.Machine, PatchStates.All).Select(p => Guid.Parse(p.PatchCode));

                                // Joins each MspPatch to the applicable definitions by exact
                                // string equality, reads the patch GUID from its definition, and
                                // keeps only patches that have a GUID and are not already
                                // installed for this product.
                                var validPatches = (from a in (from m in mspPatches
                                                               join ap in applicablePatches on
                                                                   m.XmlPatchDefinition equals ap
                                                               select new { au = m, ap })
                                                    select new { au = a, patchguid = MspPatch.GetPatchIdFromXmlDef(a.au.XmlPatchDefinition) })
                                    .Where(
                                        a => a.patchguid != null && !installedPatchGuids.Contains(a.patchguid.Value))
                                    .Select(a => a.au.au);
                                // Newly found patches go ahead of the items already collected, and
                                // the comparer removes any duplicates.
                                msiPatches = validPatches.Union(msiPatches, comparer).ToList();
                            }
                        }
                    }
                }

                // Hotfix IDs of installed OS updates, used to decide whether each MSU package is
                // still needed.
                var installedpatches = new List<string>();

                using (ManagementObjectSearcher opathSearcher = new ManagementObjectSearcher())
                {
                    // Win32_QuickFixEngineering lists installed OS updates; only their HotFixID is
                    // read.
                    opathSearcher.Query.QueryString = "SELECT HotFixID FROM Win32_QuickFixEngineering";
                    foreach (ManagementObject obj in opathSearcher.Get())
                    {
                        CommonHelper.Logger.LogMessage("installed patch: " + obj["HotFixID"].ToString(), true);
                        installedpatches.Add(obj["HotFixID"].ToString());
                    }
                }

                // Each MSU item is matched by its uppercased Name against the collected hotfix
                // IDs.
                foreach (MsuPatch patch in msuPatches)
                {
                    if (installedpatches.Count > 0 && !installedpatches.Contains(patch.Name.ToUpper()))
                    {
                        msiPatches.Add(patch);
                        CommonHelper.Logger.LogMessage("adding " + patch.Name, true);
                    }
                    else
                    {
                        CommonHelper.Logger.LogMessage("skipping " + patch.Name, true);
                    }
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.LogMessage(MessageType.Error, FormatException(e), "MsiInstallEngine");
                throw e;
            }
            return msiPatches;
        }

        /// <summary>
        /// Verifies and installs the given items and maps the outcome to an UpdateResult; every
        /// exception is caught at the end, logged and turned into Fail, so the caller never sees an
        /// exception.
        /// </summary>
        public async Task<UpdateResult> InstallPatchesAsync(List<IUpdaterItem> patchesToInstall, IProgress<InstallProgressArgs> progressCallback, CancellationTokenSource cancelToken)
        {
            CommonHelper.Logger.LogMessage(MessageType.Informative, "Starting Install Patches Async");

            // The handler captures the progress callback and cancel token, so each Windows
            // Installer message can report progress and check for cancellation.
            ExternalUIRecordHandler windowsInstallerRecordHandler = (msgType, rec, buttons, icon, defButton) => ParseWindowsInstallerMessage(msgType, rec, progressCallback, cancelToken);
            try
            {
                // An empty list returns before any UI, logging or signature setup takes place.
                if (patchesToInstall.Count <= 0)
                {
                    return UpdateResult.NothingToUpdate;
                }

                _currentProgressInfo = new InstallProgressArgs();
                _currentProgressInfo.TotalProgess = 100; //Message Action - Total progress must be set to > 0 to enable
                progressCallback.Report(new InstallProgressArgs(_currentProgressInfo));

                var mgmt = ManagementFactory.Create();
                // Every item is checked before anything is installed; a single failure ends the
                // run with SignatureInvalid and nothing is applied.
                foreach (IUpdaterItem p in patchesToInstall)
                {
                    if (p is MsuPatch)
                    {
                        // MSU packages only need a valid Authenticode signature.
                        if (WinTrust.WinTrust.WinVerifyTrust(mgmt.GetPatchLocalCacheLocation(p)))
                        {
                            CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Signature verified for: {0}", p.Name));
                        }
                        else
                        {
                            CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Signature invalid for patch: {0}", p.Name));
                            return UpdateResult.SignatureInvalid;
                        }
                    }
                    else
                    {
                        // Other packages need a valid signature and a signing certificate whose
                        // hash string exactly equals the configured PatchCertificateHash.
                        if (WinTrust.WinTrust.WinVerifyTrust(mgmt.GetPatchLocalCacheLocation(p)))
                        {
                            var cert = X509Certificate.CreateFromSignedFile(mgmt.GetPatchLocalCacheLocation(p));
                            if (cert.GetCertHashString() != UpdaterConfig.Instance.PatchCertificateHash)
                            {
                                CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Signature invalid for patch: {0}", p.Name));
                                return UpdateResult.SignatureInvalid;
                            }
                            else
                            {
                                CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Signature verified for: {0}", p.Name));
                            }
                        }
                        else
                        {
                            CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Signature invalid for patch: {0}", p.Name));
                            return UpdateResult.SignatureInvalid;
                        }
                    }
                }

                // Timestamped base name, used both for the install log file and as the transaction
                // name.
                string logName = string.Format("{0}-TalviToUpdates", DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff"));
                // Silent internal UI together with the external handler routes the selected
                // message types to ParseWindowsInstallerMessage, with no installer dialogs shown.
                Installer.SetInternalUI(InstallUIOptions.Silent);

                Installer.SetExternalUI(windowsInstallerRecordHandler,
                                       InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning
                                       | InstallLogModes.ActionStart | InstallLogModes.ActionData | InstallLogModes.Progress
                                       | InstallLogModes.CommonData);

                // One step per item to install.
                _currentProgressInfo.TotalSteps = patchesToInstall.Count;

                // Logs are grouped in a year-month folder under the configured location;
                // CreateDirectory does nothing if the folder already exists.
                string dirName = Path.Combine(UpdaterConfig.Instance.UpdateLogLocation, "Updater", DateTime.Now.ToString("yyyy-MM"));
                Directory.CreateDirectory(dirName);

                // The last two arguments append to an existing log and flush every line, so the
                // log stays complete if the process stops partway.
                Installer.EnableLog(
                                   InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning
                                   | InstallLogModes.Info | InstallLogModes.ResolveSource | InstallLogModes.ActionStart
                                   | InstallLogModes.ActionData | InstallLogModes.PropertyDump | InstallLogModes.Verbose
                                   | InstallLogModes.RMFilesInUse, //MsiLogModes.CommonData can hang updater
                                   Path.Combine(dirName, string.Format("{0}-install.log", logName)), true, true);

                // The self-update patch is applied on its own only when exactly one item name
                // contains "Updater", compared case-sensitively; with zero or several matches this
                // step is skipped.
                List<IUpdaterItem> nsUpdaters = patchesToInstall.Where(p => p.Name.Contains("Updater")).ToList();
                if (nsUpdaters.Count == 1)
                {
                    try
                    {
                        CommonHelper.Logger.LogMessage("Updater Patch Being Installed.", true);
                        string patchPath = mgmt.GetPatchLocalCacheLocation(nsUpdaters[0]);
                        // Runs on a thread pool thread so the caller is not blocked;
                        // REBOOT=Suppress stops Windows Installer from restarting the machine
                        // itself.
                        await Task.Run(() => Installer.ApplyPatch(patchPath, "REBOOT=Suppress REINSTALL=ALL REINSTALLMODE=acmus"));
                        CommonHelper.Logger.LogMessage("Updater Patch Install complete", true);
                        CommonHelper.Logger.LogMessage(string.Format("RebootInitiated={0}", Installer.RebootInitiated), true);
                        CommonHelper.Logger.LogMessage(string.Format("RebootRequired={0}", Installer.RebootRequired), true);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // If the self-update needs a reboot, the run stops here:
                    // InProgressRebootPending when other items remain, SuccessRebootPending when
                    // it was the only item.
                    if (Installer.RebootRequired)
                    {
                        if (patchesToInstall.Count > 1)
                        {
                            return UpdateResult.InProgressRebootPending;
                        }

                        return UpdateResult.SuccessRebootPending;
                    }
                }

                // The service is stopped before MSU, MSP and MSI installs; if it cannot be
                // stopped, none of them run.
                if(!ServiceStop("Gen3ServiceHost"))
                {
                    CommonHelper.Logger.LogMessage("Unable to stop service; Update aborted.", true);
                    return UpdateResult.Fail;
                }

                var msuPatches = patchesToInstall.OfType<MsuPatch>().ToList();
                if (msuPatches.Count > 0)
                {
                    // Each MSU item is resolved to its local cached file path.
                    List<string> patchNames = msuPatches.Select(p => mgmt.GetPatchLocalCacheLocation(p)).ToList();
                    CommonHelper.Logger.LogMessage(string.Format("{0} Patch Being Installed", string.Join(", ", patchNames)), true);

                    foreach (string n in patchNames)
                    {
                        InstallProgressArgs tempArgs = new InstallProgressArgs();
                        tempArgs.TotalProgess = 100;
                        tempArgs.TotalSteps = 1;
                        tempArgs.CurrentProgress = 0;
                        tempArgs.Message = "Installing OS Patches...";
                        // wusa installs the package quietly and without restarting; the path is
                        // quoted so spaces in it survive.
                        Process patchrun = Process.Start("wusa", "\"" + n + "\" /quiet /norestart");
                        // Shares the script flag with the message handler for as long as wusa
                        // runs.
                        _bScriptInProgress = true;
                        // Adds one to progress every 30 seconds until wusa exits, cycling between
                        // 55 and 95: after 96 waits progress goes from 96 back to 55. The same
                        // tempArgs object is reported each time.
                        while (!patchrun.HasExited)
                        {
                            tempArgs.CurrentProgress++;
                            if (tempArgs.CurrentProgress > 95)
                                tempArgs.CurrentProgress = 55;
                            progressCallback.Report(tempArgs);
                            patchrun.WaitForExit(30000);
                        }
                        _bScriptInProgress = false;
                        // The exit code is read before Close releases the process handle.
                        int exitCode = patchrun.ExitCode;
                        patchrun.Close();
                        // Any other exit code ends the run with Fail, so later MSU files and every
                        // MSP and MSI item are not installed.
                        if (exitCode != 0 && exitCode != 3010 && exitCode != 2359302) // 3010: reboot required, 2359302: already installed
                        {
                            CommonHelper.Logger.LogMessage(MessageType.Error, string.Format("OS patch {0} failed with exit code {1}", n, exitCode), "MsiInstallEngine");
                            return UpdateResult.Fail;
                        }
                    }
                    _currentProgressInfo.Message = "";
                }

                //Only run the transaction for MSP patches
                using (Transaction trans = new Transaction(logName, TransactionAttributes.None))
                {
                    try
                    {
                        // All MSP patches are applied in a single call inside the transaction; an
                        // exception rolls the transaction back and is thrown again to the outer
                        // catch, which returns Fail.
                        var mspPatches = patchesToInstall.OfType<MspPatch>().ToList();
                        List<string> patchPaths = mspPatches.Select(p => mgmt.GetPatchLocalCacheLocation(p)).ToList();

                        if (patchPaths.Count > 0)
                        {
                            CommonHelper.Logger.LogMessage(string.Format("{0} Patch Being Installed", string.Join(", ", patchPaths)), true);
                            // A null product code lets Windows Installer apply the patches to
                            // every installed product they target.
                            await Task.Run(() => Installer.ApplyMultiplePatches(patchPaths, null, "REINSTALL=ALL REINSTALLMODE=acmus"));
                        }
                        // Commit runs even when there are no MSP patches to apply.
                        trans.Commit();

                        if (patchPaths.Count > 0)
                        {
                            // The version saved through SqlHelper comes from the last item in the
                            // whole list, which is not necessarily an MSP patch.
                            string version = patchesToInstall.Last().Version;
                            CommonHelper.Logger.LogMessage(string.Format("Patch Install complete, last version {0}", version), true);
                            CommonHelper.Logger.LogMessage(string.Format("RebootInitiated={0}", Installer.RebootInitiated), true);
                            CommonHelper.Logger.LogMessage(string.Format("RebootRequired={0}", Installer.RebootRequired), true);
                            SqlHelper.SetSwVersion(version);
                        }
                    }
                    catch (Exception)
                    {
                        trans.Rollback();
                        throw;
                    }
                }
                // Full MSI packages are installed one at a time, after the transaction and with an
                // empty command line; the first failure reaches the outer catch.
                var msiInstallers = patchesToInstall.OfType<MsiInstaller>().ToList();
                if (msiInstallers.Count > 0)
                {
                    List<string> msiPackages = msiInstallers.Select(p => mgmt.GetPatchLocalCacheLocation(p)).ToList();
                    foreach (var msi in msiPackages)
                    {
                        try
                        {
                            CommonHelper.Logger.LogMessage(string.Format("{0} Installer Being Installed", msi), true);
                            await Task.Run(() => Installer.InstallProduct(msi, string.Empty));
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                // Any MSU install leads to a reboot-pending result, even when wusa reported that
                // the update was already installed.
                if (Installer.RebootRequired || msuPatches.Count > 0)
                {
                    return UpdateResult.SuccessRebootPending;
                }

                return UpdateResult.Success;

            }
            catch (Exception e)
            {
                // Items applied before the failure stay installed, and the stopped service is not
                // restarted here.
                CommonHelper.Logger.LogMessage(MessageType.Error, FormatException(e), "MsiInstallEngine");
                return UpdateResult.Fail;
            }
        }

        /// <summary>
        /// External UI handler for Windows Installer: it updates the shared progress state from
        /// each message, reports a copy, and returns Cancel once cancellation is requested.
        /// </summary>
        private MessageResult ParseWindowsInstallerMessage(InstallMessage msgType, Record rec,
            IProgress<InstallProgressArgs> progressCallback,
            CancellationTokenSource cancelToken)
        {

            // The cancel check comes before any state change; returning Cancel makes Windows
            // Installer end the current install.
            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                return MessageResult.Cancel;
            }
            switch (msgType)
            {
                //Start of a new step in the transaction
                case InstallMessage.ActionStart:
                    _bEnableActionStep = false; //MSP patch files will send a progress bar, don't enable yet
                    // Field 2 of an ActionStart record holds the action name.
                    if (rec != null && rec.FieldCount >= 2)
                    {
                        _currentProgressInfo.ActionName = rec.GetString(2);
                    }
                    break;
                //Sent with additional information (limited to 1 string) about what is happening in the step (ActionStart corresponds to the name of the current step)

                case InstallMessage.ActionData:
                    //Enabling ActionData for progress bar updates
                    if (_currentProgressInfo.TotalProgess > 0)
                    {
                        // Field 1 of an ActionData record holds the action's data text.
                        if (rec != null && rec.FieldCount >= 1)
                        {
                            _currentProgressInfo.ActionData = rec.GetString(1);
                            if (_bEnableActionStep)
                            {
                                _currentProgressInfo.CurrentProgress += _currentActionStepSize;
                            }
                        }
                    }
                    break;
                case InstallMessage.CommonData:

                    // Only CommonData records of type 1 are counted, and a new step is added only
                    // when field 2 differs from the previous one; an alternating pair of strings
                    // would count every time.
                    if (rec != null && rec.GetInteger(1) == 1)
                    {
                        if (_currentStep != rec.GetString(2))
                        {
                            //Make sure we are not duplicating the step.
                            _currentStep = rec.GetString(2);
                            _currentProgressInfo.CurrentStepProgress += 1;
                        }
                    }
                    break;
                //Sent to a running installation to inform it of progress processing data
                case InstallMessage.Progress:
                    if (rec != null && rec.FieldCount > 0)
                    {
                        // Field 1 selects the progress subtype: 0 reset, 1 action step setup, 2
                        // increment, 3 script in progress.
                        switch (rec.GetInteger(1))
                        {
                            case 0: //ProgressFieldReset
                                // Reset: field 2 is the tick total, field 3 the direction (0
                                // forward), field 4 marks script generation. The check just below
                                // uses the flag left by the earlier reset or by wusa; the flag is
                                // then updated from this record for the next reset.
                                _bForwardProgress = rec.GetInteger(3) == 0;
                                if (!_bScriptInProgress)
                                {
                                    // Ticks are added to the running total rather than replacing
                                    // it: starting at 100, a forward reset of 5000 gives a total
                                    // of 5100 with progress 0, and a backward reset sets progress
                                    // to 5100.
                                    _currentProgressInfo.TotalProgess += rec.GetInteger(2);
                                    if (_bForwardProgress)
                                    {
                                        _currentProgressInfo.CurrentProgress = 0;
                                    }
                                    else
                                    {
                                        _currentProgressInfo.CurrentProgress = _currentProgressInfo.TotalProgess;
                                    }
                                }

                                //Check if a script is in progress
                                _bScriptInProgress = rec.GetInteger(4) == 1;
                                break;
                            case 1: //ProgressFieldEnable
                                // A nonzero field 3 turns on per-ActionData movement by field 2
                                // ticks; for example, a step of 10 while running backward is
                                // stored as -10.
                                if (rec.GetInteger(3) != 0)
                                {
                                    _bEnableActionStep = true; //Enable the action step CurrentProgress Update
                                    int stepSize = rec.GetInteger(2);
                                    _currentActionStepSize = _bForwardProgress ? stepSize : stepSize * -1;
                                }
                                else
                                {
                                    _bEnableActionStep = false;
                                }
                                break;
                            case 2: //ProgressFieldIncrement

                                // Moves progress by field 2 ticks, subtracting when the direction
                                // is backward.
                                if (_currentProgressInfo.TotalProgess > 0)
                                {
                                    var incrementSize = rec.GetInteger(2);
                                    _currentProgressInfo.CurrentProgress += _bForwardProgress ? incrementSize : incrementSize * -1;
                                }
                                break;
                            case 3: //ProgressFieldScriptInProgress
                                break;
                        }
                    }
                    break;
                case InstallMessage.FatalExit:
                    break;

                case InstallMessage.Error:
                    break;
            }

            // A copy is reported for every message, including types that change nothing.
            progressCallback.Report(new InstallProgressArgs(_currentProgressInfo));

            // OK lets Windows Installer continue with its own default handling.
            return MessageResult.OK;
        }

        /// <summary>
        /// Returns true when the service is not in the Running state (stop-pending and paused
        /// included) or reaches Stopped within five minutes. An empty name, a missing service, a
        /// refused stop or a timeout, which WaitForStatus raises as an exception, all return false
        /// after logging.
        /// </summary>
        public bool ServiceStop(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                CommonHelper.Logger.LogMessage(MessageType.Error, string.Format("Service name cannot be empty"));
                return false;
            }
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    CommonHelper.Logger.LogMessage(MessageType.Informative, string.Format("Service {0} is already in a stopped state", serviceName));
                    return true;
                }
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 5, 0));
            }
            catch (Exception e)
            {
                CommonHelper.Logger.LogMessage(MessageType.Error, string.Format("Failed to stop service - {0}", e.Message));
                return false;
            }
            return true;
        }

        #endregion
    }
}
