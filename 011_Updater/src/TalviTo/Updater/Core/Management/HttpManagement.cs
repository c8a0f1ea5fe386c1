/*
 * Asks an update server, through the MgrClient service, where this instrument's update list is,
 * downloads that cab with the default credentials and a client certificate, and reads a patch
 * definition out of it. It then tries an ospatchlist.xml in the same server folder and appends its
 * MSU entries. GetAvailableUpdatesAsync records its outcome in CurrentPatchStatus as it goes, so a
 * caller reads the status after awaiting the result. The instrument serial number comes from the
 * registry and the installed version from SqlHelper, and both go to the server together with the
 * hostname. GetPatchLocalCacheLocation maps a returned patch to its folder under the local cache.
 */
using MgrClient;
using MgrClient.ServiceReference;
using Ionic.Zip;
using Microsoft.Win32;
using TalviTo.Gen3.Core;
using TalviTo.Updater.Core.Configuration;
using TalviTo.Updater.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalviTo.Updater.Core.Management
{
    /// <summary>
    /// Network source of updates; ManagementFactory.Create picks it when the configured
    /// UpdateLocation begins with "http".
    /// </summary>
    internal class HttpManagement : IManagement
    {
        /// <summary>
        /// Outcome of the last GetAvailableUpdatesAsync run: Failed until a step succeeds, then
        /// Uptodate or NewPatch.
        /// </summary>
        public PatchStatus CurrentPatchStatus { get; set; }


        /// <summary>
        /// Logs an exception at Error level together with the caller's context text; both catch
        /// blocks of GetAvailableUpdatesAsync use it.
        /// </summary>
        private void WriteError(Exception e, string info)
        {
            // Argument {2} is placed first, so the text reads header, caller info, message, then
            // stack.
            string errorDesc = string.Format("HttpManagament Exception\r\n{2}\r\nMsg: {0}\r\nStack{1}", e.Message, e.StackTrace, info);

            CommonHelper.Logger.LogMessage(MessageType.Error, errorDesc);
        }

        /// <summary>
        /// HKLM subkey opened by ReadRegistryForSerialNumber.
        /// </summary>
        public static string TalviToGen3RegKey = @"Software\TalviTo\Gen3";
        public static string Gen3RegKey = @"Gen3";

        /// <summary>
        /// Returns the InstrumentSerialNumber value under HKLM\Software\TalviTo\Gen3 as a string,
        /// or an empty string when the key is missing, the value is missing (ToString on the null
        /// from GetValue throws and lands in the catch) or reading fails for any other reason.
        /// </summary>
        private static string ReadRegistryForSerialNumber()
        {
            string talviToGen3SubKey = string.Empty;

            RegistryKey hklm = Registry.LocalMachine;
            RegistryKey key = null;
            String strSerialNo = "InstrumentSerialNumber";

            try
            {
                key = hklm.OpenSubKey(TalviToGen3RegKey);
                if (key == null)
                {
                    return talviToGen3SubKey;
                }

                talviToGen3SubKey = key.GetValue(strSerialNo).ToString();
                return talviToGen3SubKey;
            }
            catch
            {
                return talviToGen3SubKey;
            }
        }
        /// <summary>
        /// Connects to the update server and sends it the serial number, hostname and installed
        /// version through GetUpdateListLocation; any exception, including a failed connection, is
        /// swallowed without logging.
        /// </summary>
        public static void UpdateUpdater()
        {
            try
            {
                ManagerClient client = new ManagerClient();
                client.ConnectClient(UpdaterConfig.Instance.UpdateServerLocation);
                UpdateManagerClient updateClient = client.ClientInstance;

                var currentVersion = SqlHelper.GetSwVersion();
                var hostname = System.Net.Dns.GetHostName();

                String serialNumber = ReadRegistryForSerialNumber();

                CommonHelper.Logger.LogMessage($@"Update Software Version to Updater as {hostname}({serialNumber}) version:{currentVersion}", true);

                updateClient.GetUpdateListLocation(serialNumber, hostname, currentVersion);

            }
            catch
            {

            }
        }


        /// <summary>
        /// Returns the patches to install: the definition from the downloaded cab when its highest
        /// version beats the installed one, plus any MSU entries from ospatchlist.xml. Returns an
        /// empty definition when the server gives no list location, when no client certificate is
        /// available or when the response is null.
        /// </summary>
        public async Task<PatchDefinition> GetAvailableUpdatesAsync()
        {
            // Starting at Failed means any early return or exception leaves that status unless a
            // later step sets another value.
            CurrentPatchStatus = PatchStatus.Failed;
            var sbLogger = new StringBuilder();
            sbLogger.Append("Http GetAvailableUpdate:");

            var patches = new PatchDefinition();
            try
            {
                ManagerClient client = new ManagerClient();
                client.ConnectClient(UpdaterConfig.Instance.UpdateServerLocation);
                UpdateManagerClient updateClient = client.ClientInstance;
                var currentVersion = SqlHelper.GetSwVersion();
                VersionInfo vInfoCurr = new VersionInfo(currentVersion);
                // The version string must parse as System.Version (two to four numeric parts);
                // otherwise the constructor throws and the outer catch logs and rethrows.
                System.Version vCurrentVersion = new System.Version(currentVersion);
                var hostname = System.Net.Dns.GetHostName();

                String serialNumber = ReadRegistryForSerialNumber();

                CommonHelper.Logger.LogMessage($@"Querying Network for Update List as {hostname}({serialNumber}) version:{currentVersion}", true);
                // An empty or whitespace location means the server has nothing for this
                // instrument, so the result is empty with status Uptodate and the OS patch list is
                // not tried.
                String updateListLocation = updateClient.GetUpdateListLocation(serialNumber, hostname, currentVersion);
                if (String.IsNullOrWhiteSpace(updateListLocation))
                {
                    CurrentPatchStatus = PatchStatus.Uptodate;
                    return patches;
                }

                sbLogger.AppendFormat(@"Update: {0} Service Location: {1}", UpdaterConfig.Instance.UpdateServerLocation, updateListLocation);
                CommonHelper.Logger.LogMessage(sbLogger.ToString(), true);

                // The list is fetched with the process's default credentials and the client
                // certificate from CommonHelper.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(updateListLocation);
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                X509Certificate clientCertificate = CommonHelper.GetClientCertificate();

                // Without a certificate no request is made; the status stays Failed and the OS
                // patch step is skipped as well.
                if (clientCertificate == null)
                {
                    CurrentPatchStatus = PatchStatus.Failed;
                    return patches;
                }

                httpWebRequest.ClientCertificates.Add(clientCertificate);

                string PatchLocalCache;
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    if (response == null)
                        return patches;

                    // Getting a response counts as success; the status is Uptodate unless a newer
                    // version is found below.
                    CurrentPatchStatus = PatchStatus.Uptodate;

                    String patchLocalCacheLocation = UpdaterConfig.Instance.LocalCacheLocation;
                    // The cab always lands under the same name in the cache folder, and any
                    // previous copy is deleted first so the download replaces it whole.
                    PatchLocalCache = patchLocalCacheLocation + @"\downloadUpdates.cab";
                    sbLogger.Append(" Format");

                    if (!Directory.Exists(patchLocalCacheLocation))
                        Directory.CreateDirectory(patchLocalCacheLocation);

                    if (File.Exists(PatchLocalCache))
                        File.Delete(PatchLocalCache);

                    Directory.CreateDirectory(Path.GetDirectoryName(PatchLocalCache));
                    //download

                    using (StreamWriter patchFormatFile = new StreamWriter(PatchLocalCache))
                    {
                        // Raw response bytes go into the writer's base stream; the enclosing using
                        // blocks close the file and response before the file is reopened for
                        // reading below.
                        await response.GetResponseStream().CopyToAsync(patchFormatFile.BaseStream);
                    }
                }

                //read
                using (StreamReader updateReader = new StreamReader(PatchLocalCache))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Anonymous objects are immutable, so this placeholder is replaced by a
                        // new instance of the same shape once the folder URL is known.
                        var patchSource = new { patchSourceUrl = string.Empty };
                        updateReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                        // The whole cab is copied into memory and rewound so
                        // ExtractPatchDefXmlFromCab reads it from the start.
                        await updateReader.BaseStream.CopyToAsync(ms);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        //extract patchdefinition
                        using (Stream updateDefXml = ManagmentHelper.ExtractPatchDefXmlFromCab(ms))
                        {
                            // A null stream means the cab holds no patch definition; the result is
                            // then an empty definition with status Uptodate.
                            if (updateDefXml != null)
                            {
                                var defSerializer = new XmlSerializer(typeof(PatchDefinition));
                                var updatePatches = (PatchDefinition)defSerializer.Deserialize(updateDefXml);
                                // Seeds the maximum with the first entry; an empty definition
                                // makes this index throw, which the outer catch logs and rethrows.
                                System.Version maxVersion = new System.Version(updatePatches[0].Version);
                                // System.Version compares part by part as numbers, so 3.10.0 ranks
                                // above 3.9.5.
                                foreach (var up in updatePatches)
                                {
                                    var thisVersion = new System.Version(up.Version);
                                    if (maxVersion < thisVersion)
                                    {
                                        maxVersion = thisVersion;
                                    }
                                    CommonHelper.Logger.LogMessage("path for patch: " + up.File.FilePath, true);
                                }

                                if (vCurrentVersion < maxVersion)
                                {
                                    CurrentPatchStatus = PatchStatus.NewPatch;
                                    patches = updatePatches;
                                }
                            }
                            else
                            {
                                // No Gen3Core Update
                                CurrentPatchStatus = PatchStatus.Uptodate;
                                patches = new PatchDefinition();

                            }
                        }

                        patchSource = new { patchSourceUrl = updateListLocation.Substring(0, updateListLocation.LastIndexOf("/") + 1) };
                        CommonHelper.Logger.LogMessage("url for patch: " + patchSource.patchSourceUrl, true);
                        // Every kept entry gets that folder URL; on an empty result this does
                        // nothing.
                        patches.ForEach(p => p.Url = patchSource.patchSourceUrl);
                    }
                }

                //check OSPatches
                try
                {
                    // The OS patch list is looked for as ospatchlist.xml in the same server folder
                    // as the update list.
                    var patchUrl = updateListLocation.Substring(0, updateListLocation.LastIndexOf("/") + 1);
                    patchUrl += "ospatchlist.xml";
                    CommonHelper.Logger.LogMessage("trying patchfolder: " + patchUrl, true);

                    httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(patchUrl);
                    httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    // A missing certificate here ends the method with the core result and its
                    // status as they stand.
                    clientCertificate = CommonHelper.GetClientCertificate();

                    if (clientCertificate == null)
                    {
                        CommonHelper.Logger.LogMessage(sbLogger.ToString(), true);
                        return patches;
                    }

                    httpWebRequest.ClientCertificates.Add(clientCertificate);

                    using (var response = await httpWebRequest.GetResponseAsync())
                    {
                        if (response == null)
                            return patches;

                        String patchLocalCacheLocation = UpdaterConfig.Instance.LocalCacheLocation;
                        // Saved under a fixed name in the cache, replacing any previous copy.
                        PatchLocalCache = patchLocalCacheLocation + @"\ospatchlist.xml";

                        if (!Directory.Exists(patchLocalCacheLocation))
                            Directory.CreateDirectory(patchLocalCacheLocation);

                        if (File.Exists(PatchLocalCache))
                            File.Delete(PatchLocalCache);

                        Directory.CreateDirectory(Path.GetDirectoryName(PatchLocalCache));
                        //download
                        using (StreamWriter patchFormatFile = new StreamWriter(PatchLocalCache))
                        {
                            await response.GetResponseStream().CopyToAsync(patchFormatFile.BaseStream);
                        }
                    }
                    CommonHelper.Logger.LogMessage("try to read the xml file", true);
                    var patchPath = updateListLocation.Substring(0, updateListLocation.LastIndexOf("/") + 1);
                    List<string> foundPatches = new List<string>();
                    XElement xmlTree = XElement.Load(PatchLocalCache);
                    // Descendants finds MsuPatch elements at any depth of the downloaded XML.
                    IEnumerable<XElement> msuPatchElements = from a in xmlTree.Descendants("MsuPatch")
                                                  select a;
                    foreach (XElement a in msuPatchElements)
                    {
                        MsuPatch p = new MsuPatch(a);
                        // Elements whose MsuPatch has no Name are skipped; accepted ones get the
                        // server folder URL and are appended after any core entries.
                        if (p.Name != null)
                        {
                            p.Url = patchPath;
                            foundPatches.Add(p.Name);
                            patches.Add(p);
                        }
                    }
                    // Any accepted OS patch sets NewPatch even when the core definition was not
                    // newer, and fills Note only if the definition left it empty.
                    if (foundPatches.Count > 0)
                    {
                        CurrentPatchStatus = PatchStatus.NewPatch;
                        if (patches.Note == null || patches.Note == string.Empty)
                            patches.Note = "OS patches found and will be installed.";
                    }
                    else
                    {
                        // Reached when the XML loaded but yielded no named MsuPatch entries.
                        CommonHelper.Logger.LogMessage("couldn't read the xml file", true);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the OS patch step, such as a web error when the server has no
                    // ospatchlist.xml, are logged and dropped so the core result is still
                    // returned.
                    WriteError(ex, sbLogger.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures before the OS patch step are logged with the accumulated context and
                // passed on to the caller; CurrentPatchStatus keeps whatever value it had reached.
                WriteError(ex, sbLogger.ToString());
                throw ex;
            }

            CommonHelper.Logger.LogMessage(sbLogger.ToString(), true);
            return patches;
        }

        /// <summary>
        /// Builds cache root, then the patch Id formatted with "B" and upper-cased, then the file
        /// name taken from File.FilePath; each part is logged before combining.
        /// </summary>
        public string GetPatchLocalCacheLocation(IUpdaterItem patch)
        {
            CommonHelper.Logger.LogMessage("combine 1 :" + UpdaterConfig.Instance.LocalCacheLocation, true);
            CommonHelper.Logger.LogMessage("combine 2 :" + patch.Id.ToString("B").ToUpper(), true);
            CommonHelper.Logger.LogMessage("combine 3 :" + Path.GetFileName(patch.File.FilePath), true);
            return Path.Combine(UpdaterConfig.Instance.LocalCacheLocation, patch.Id.ToString("B").ToUpper(), Path.GetFileName(patch.File.FilePath));
        }
    }
}
