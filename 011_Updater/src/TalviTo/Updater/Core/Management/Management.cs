/*
 * Looks for updates on ready removable drives: every .zip under each drive root is opened, its
 * updates.cab read for a patch definition and its ospatchlist.xml read for MSU patches. Across all
 * zips the definition with the highest version above the installed one wins, keeping MSU entries
 * gathered earlier, and OS patches from each zip are appended. Patch file paths are stored as the
 * zip path followed by the entry path, which GetPatchLocalCacheLocation later splits at ".zip".
 * CurrentPatchStatus holds the outcome after the call; null is returned when no removable drive is
 * ready or the scan fails outright.
 */
using TalviTo.Gen3.Core;
using TalviTo.Updater.Core.Configuration;
using TalviTo.Updater.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ionic.Zip;
using System.Threading.Tasks;
using TalviTo.Updater.Core.Utility;

namespace TalviTo.Updater.Core.Management
{
    /// <summary>
    /// Removable-media source of updates, chosen by ManagementFactory.Create when UpdateLocation
    /// does not begin with "http".
    /// </summary>
    internal class Management : IManagement
    {
        /// <summary>
        /// Set by GetAvailableUpdatesAsync to Failed, NoPatch, FuturePatch or NewPatch depending on
        /// what the scan found.
        /// </summary>
        public PatchStatus CurrentPatchStatus { get; set; }

        public async Task<PatchDefinition> GetAvailableUpdatesAsync()
        {
            PatchDefinition patches = new PatchDefinition();
            List<string> foundPatches = new List<string>();
            // Stays Failed when null is returned because no removable drive is ready.
            CurrentPatchStatus = PatchStatus.Failed;

            CommonHelper.Logger.LogMessage(MessageType.Instrument, "Checking Removble Media for Patches");

            try
            {
                // Where is lazy, so the drives are queried once by Count() and again by the
                // foreach below.
                var patchLocations = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady);
                if (patchLocations == null || patchLocations.Count() == 0)
                    return null;

                // Drives exist, so the baseline becomes NoPatch until a zip yields something.
                CurrentPatchStatus = PatchStatus.NoPatch;
                var currentVersion = SqlHelper.GetSwVersion();
                VersionInfo vInfoCurr = new VersionInfo(currentVersion);
                // vCurrentVersion is raised as newer definitions are accepted, so each later zip
                // has to beat the best found so far, not just the installed version.
                System.Version vCurrentVersion = new System.Version(currentVersion);

                foreach (var patchLocation in patchLocations)
                {
                    // Searches each drive root, such as E:\, and all its subfolders for *.zip.
                    foreach( string FilePath in SafeFileEnumerator.EnumerateFiles(patchLocation.RootDirectory.Name, "*.zip", System.IO.SearchOption.AllDirectories))
                    {
                        try
                        {
                            //check for gen3CoreUpdate
                            var updPatches = ExtractPatchDefObjFromZip(FilePath);
                            // Null means the zip has no readable definition; its OS patch list is
                            // still checked below.
                            if (updPatches != null)
                            {
                                //find max version
                                System.Version maxVersion = new System.Version(updPatches[0].Version);
                                foreach (var up in updPatches)
                                {
                                    var thisVersion = new System.Version(up.Version);
                                    if (maxVersion < thisVersion)
                                    {
                                        maxVersion = thisVersion;
                                    }
                                }

                                //Determine if update is futurePatch
                                foreach (var updatePatch in updPatches)
                                {
                                    // Exact type test, so only entries whose runtime type is
                                    // MspPatch itself are checked.
                                    if (updatePatch.GetType() == typeof(MspPatch))
                                    {
                                        // FuturePatch is chosen only while the status is still
                                        // NoPatch, the MSP target is not compatible with the
                                        // installed version and the zip offers something newer;
                                        // once a zip has set NewPatch, later zips cannot turn it
                                        // into FuturePatch.
                                        if (!vInfoCurr.isCompatible(((MspPatch)updatePatch).GetTargetFromXmlDef())
                                            && CurrentPatchStatus == PatchStatus.NoPatch
                                            && vCurrentVersion < maxVersion)
                                        {
                                            CurrentPatchStatus = PatchStatus.FuturePatch;
                                        }
                                    }
                                }

                                // Any zip with a definition sets NewPatch unless FuturePatch was
                                // chosen, whether or not its version beats the current one.
                                if (CurrentPatchStatus != PatchStatus.FuturePatch)
                                    CurrentPatchStatus = PatchStatus.NewPatch;
                                // Example: installed 3.1, zip A offers 3.2 and is taken, zip B
                                // offers 3.3 and replaces it, then zip C offers 3.2 and is ignored
                                // because the bar is now 3.3.
                                if (vCurrentVersion < maxVersion)
                                {
                                    vCurrentVersion = maxVersion;
                                    foreach (var u in updPatches)
                                    {
                                        u.File.FilePath = FilePath + u.File.FilePath;
                                    }
                                    // MSU entries gathered from earlier zips are carried into the
                                    // new list; earlier non-MSU entries are dropped with the
                                    // replaced definition.
                                    foreach (var p in patches)
                                    {
                                        if (p is MsuPatch)
                                            updPatches.Add(p);
                                    }
                                    patches = updPatches;
                                }
                            }



                            //Check for OSPatches and add them to the patchlist
                            CommonHelper.Logger.LogMessage("Checking Removble Media for osPatch list", true);
                            // The zip is opened a second time for ospatchlist.xml, whether or not
                            // it held a definition.
                            using (ZipFile zip = ZipFile.Read(FilePath))
                            {
                                var osPatchIndex = @"ospatchlist.xml";
                                if (zip[osPatchIndex] != null)
                                {
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        zip[osPatchIndex].Extract(ms);
                                        // Rewound after extraction so XElement.Load reads the XML
                                        // from the start.
                                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                                        CommonHelper.Logger.LogMessage("found osPatch list", true);

                                        List<string> osFoundPatches = new List<string>();
                                        XElement xmlTree = XElement.Load(ms);
                                        IEnumerable<XElement> patch = from a in xmlTree.Descendants("MsuPatch")
                                                                      select a;
                                        foreach (XElement a in patch)
                                        {
                                            MsuPatch p = new MsuPatch(a);
                                            // Named MsuPatch entries get the zip path prefixed to
                                            // their file path and are appended to the current
                                            // list, so a later definition replacement keeps them
                                            // through the MSU carry-over.
                                            if (p.Name != null)
                                            {
                                                var tmpFilepath = p.File.FilePath;
                                                p.File.FilePath = FilePath + tmpFilepath;
                                                osFoundPatches.Add(p.Name);
                                                patches.Add(p);
                                            }
                                        }
                                        // Any OS patch found sets NewPatch, overriding NoPatch or
                                        // FuturePatch, and fills Note only when it is empty.
                                        if (osFoundPatches.Count > 0)
                                        {
                                            CurrentPatchStatus = PatchStatus.NewPatch;
                                            if (patches.Note == null || patches.Note == string.Empty)
                                                patches.Note = "OS patches found and will be installed.";
                                        }
                                    }
                                }
                            }

                        }
                        catch(Exception ex)
                        {
                            // A failing zip is logged and skipped so the scan continues with the
                            // next file.
                            CommonHelper.Logger.LogMessage("Error determining patch status of " + FilePath, true);
                            CommonHelper.Logger.LogMessage(string.Format("Msg:{0}\r\nStack:{1}", ex.Message, ex.StackTrace), true);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-file handling, such as drive enumeration or an
                // unparsable installed version, log message and inner exception and return null
                // with status Failed.
                CommonHelper.Logger.LogMessage(string.Format("Msg:{0}\r\nStack:{1}", ex.Message, ex.StackTrace), true);
                if (ex.InnerException != null)
                    CommonHelper.Logger.LogMessage(string.Format("Inner Msg:{0}\r\n  Stack:{1}", ex.InnerException.Message, ex.InnerException.StackTrace), true);
                CurrentPatchStatus = PatchStatus.Failed;
                return null;
            }

            var sbLogger = new StringBuilder();
            foreach (var d in patches)
            {
                // Entries with an empty description or path are logged as having no data; the list
                // itself is returned unchanged.
                if (d.Description == "" || d.File.FilePath == "")
                {
                    sbLogger.AppendLine("patch has no data");
                    continue;
                }
                sbLogger.AppendLine(d.Description + " " + d.File.FilePath);
            }
            CommonHelper.Logger.LogMessage(sbLogger.ToString(), true);
            return patches;
        }
        /// <summary>
        /// Returns the patch definition from the updates.cab inside the zip, or null when the zip
        /// cannot be read, holds no cab, the cab has no definition or deserialization fails; each
        /// failure is logged with the file name.
        /// </summary>
        private PatchDefinition ExtractPatchDefObjFromZip(string zipFile)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    if (zip["updates.cab"] != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            zip["Updates.cab"].Extract(ms);
                            // Rewound so ExtractPatchDefXmlFromCab reads the extracted cab from
                            // its start.
                            ms.Seek(0, System.IO.SeekOrigin.Begin);
                            using (Stream updateDefXml = ManagmentHelper.ExtractPatchDefXmlFromCab(ms))
                            {
                                if (updateDefXml != null)
                                {
                                    var defSerializer = new XmlSerializer(typeof(PatchDefinition));
                                    return (PatchDefinition)defSerializer.Deserialize(updateDefXml);
                                }
                            }
                        }
                    }
                }
            }
            catch (ZipException)
            {
                // Files matching *.zip that are not zip archives get their own message and fall
                // through to null.
                CommonHelper.Logger.LogMessage("Zip Exception: Unable to read as zip file, " + zipFile, true);
            }
            catch (Exception ex)
            {
                CommonHelper.Logger.LogMessage("Error reading file " + zipFile, true);
                CommonHelper.Logger.LogMessage(string.Format("Msg:{0}\r\nStack:{1}", ex.Message, ex.StackTrace), true);
            }

            return null;
        }

        public string GetPatchLocalCacheLocation(IUpdaterItem patch)
        {
            string target = patch.File.FilePath;
            int indx = target.IndexOf(".zip");
            var targetFile = target.Substring(indx + 6);
            return Path.Combine(UpdaterConfig.Instance.LocalCacheLocation, patch.Id.ToString("B").ToUpper(), targetFile);
        }
    }
}
