/*
 * Reads an XML manifest in two ways. ArchiveManifest turns the children of an ArchiveManifest root
 * into archive-directory, restore-file and registry-filter descriptions plus a VersionChecker.
 * CheckManifest runs each test listed under a ManifestList root through GoldCheck or
 * SettingsHelper and returns a text report. The nested types hold one path or filter per
 * instrument family and pick one by the Instrument.Type a caller passes in, so one manifest entry
 * serves several instrument kinds. Both entry points change the process-wide current directory to
 * the manifest's folder after loading it, so later relative paths resolve there. Errors met while
 * parsing the loaded manifest are caught and written into the report text rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Collections.Generic;

namespace TalviTo.Utility
{

    public class ManifestHelper
    {
        /// <summary>
        /// Category of an archived directory or registry filter, produced by prefix matching in
        /// ClassifcationFromString; none is the result for any text that matches no prefix.
        /// </summary>
        public enum restoreClassifcation
        {
            data,
            log,
            settings,
            none
        }


        /// <summary>
        /// One ArchiveDirectory element of the manifest: a source or target path per instrument
        /// family plus the flags that steer archiving and restoring that directory.
        /// </summary>
        public class ArchiveDirectory
        {
            /// <summary>
            /// The five location fields are never null after construction, because the constructor
            /// turns null into an empty string; MachineLocation picks one of them.
            /// </summary>
            public string DxLocation;
            public string DuoLocation;
            public string OemLocation;
            public string RuoLocation;
            public string LifeLocation;
            public restoreClassifcation restoreType;
            /// <summary>
            /// Defaults to true for any classified directory and false for none, unless the
            /// manifest's Archive/Recursive attribute says otherwise.
            /// </summary>
            public bool Recursive;
            public bool ArchiveExclude;
            /// <summary>
            /// Taken as given, without the null-to-empty step the locations get; from
            /// ArchiveManifest it is at least the "*.*" default.
            /// </summary>
            public string FileFilter;
            /// <summary>
            /// CleanRestore defaults to false and OverwriteRestore to true when the Restore
            /// attributes are missing or unrecognised.
            /// </summary>
            public bool CleanRestore;
            public bool OverwriteRestore;

            /// <summary>
            /// Case-insensitive, whitespace-tolerant parse of "true"/"false". For example " True "
            /// becomes true, while "yes", "1", null or "" all give defaultVal instead of failing.
            /// </summary>
            private static bool ConvertString(string boolRep, bool defaultVal)
            {
                if (string.IsNullOrEmpty(boolRep))
                {
                    return defaultVal;
                }
                else
                {
                    boolRep = boolRep.Trim().ToUpper();

                    if (boolRep.Equals("TRUE"))
                    {
                        return true;
                    }
                    else if (boolRep.Equals("FALSE"))
                    {
                        return false;
                    }
                    else
                    {
                        return defaultVal;
                    }
                }
            }

            /// <summary>
            /// Parameter order puts restore (the classification text) before ls (the Life
            /// location); ArchiveManifest passes its values in exactly this order. The
            /// classification is parsed first because the Recursive default depends on it.
            /// </summary>
            public ArchiveDirectory(string dx,string duo,string oem, string ruo,string restore,string ls, string clean,string overwrite,
                string recursive,string archiveExclude,string fileFilter)

            {
                this.DxLocation = dx ?? string.Empty;
                this.DuoLocation = duo ?? string.Empty;
                this.OemLocation = oem ?? string.Empty;
                this.RuoLocation = ruo ?? string.Empty;
                this.LifeLocation = ls ?? string.Empty;
                this.restoreType = ClassifcationFromString(restore);
                this.FileFilter = fileFilter;
                this.CleanRestore = ConvertString(clean, false);
                this.OverwriteRestore = ConvertString(overwrite, true);
                // Example: classification "Data files" gives data, so a missing Recursive
                // attribute (passed as null) yields true. "Images" gives none, so it yields false
                // unless Recursive="true".
                this.Recursive = ConvertString(recursive, restoreType != restoreClassifcation.none);
                this.ArchiveExclude = ConvertString(archiveExclude, false);
            }

            /// <summary>
            /// Chooses the location for the instrument's family. Unknown gets an empty string, and
            /// any type not listed here, including the Dx types, falls through to DxLocation.
            /// </summary>
            public string MachineLocation(SettingsHelper.Instrument instrument)
            {
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.unknown) { return string.Empty; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoPassMerge || instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoGoogle) { return DuoLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem1 || instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem2) { return OemLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.RuoSystem || instrument.Type == SettingsHelper.Instrument.InstrumentType.Ruo3D || instrument.Type == SettingsHelper.Instrument.InstrumentType.SphereX) { return RuoLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Life) { return LifeLocation; }
                return DxLocation;
            }

            /// <summary>
            /// Lowercases the text, then matches on prefixes in order data, log, setting.
            /// "Settings" and "setting" both give settings, "Logs" gives log, "database" gives
            /// data. The argument must not be null, since ToLower is called on it directly.
            /// </summary>
            public static restoreClassifcation ClassifcationFromString(string restoreType)
            {

                restoreType = restoreType.ToLower();

                if (restoreType.StartsWith("data"))
                {
                    return restoreClassifcation.data;
                }
                else if (restoreType.StartsWith("log"))
                {
                    return restoreClassifcation.log;
                }
                else if (restoreType.StartsWith("setting"))
                {
                    return restoreClassifcation.settings;
                }
                else
                {
                    return restoreClassifcation.none;
                }
            }

        }

        /// <summary>
        /// A registry pass filter (with a Life-specific variant) and the category it belongs to,
        /// built from one RestoreRegistry element.
        /// </summary>
        public class RestoreRegistry
        {
            /// <summary>
            /// Filter path choice is delegated to Filters.FilterLocation, so Life instruments get
            /// the Life filter and all others the pass filter.
            /// </summary>
            public Filters filterFile;
            public restoreClassifcation restoreType;

            public RestoreRegistry(string filter, string lifeFilter, string classification)
            {
                this.filterFile = new Filters(filter, lifeFilter);
                this.restoreType = ClassifcationFromString(classification);
            }

            /// <summary>
            /// Same prefix rules as ArchiveDirectory.ClassifcationFromString. A null argument fails
            /// on ToLower; ArchiveManifest always passes a string, defaulting to "settings".
            /// </summary>
            public static restoreClassifcation ClassifcationFromString(string restoreType)
            {

                restoreType = restoreType.ToLower();

                if (restoreType.StartsWith("data"))
                {
                    return restoreClassifcation.data;
                }
                else if (restoreType.StartsWith("log"))
                {
                    return restoreClassifcation.log;
                }
                else if (restoreType.StartsWith("setting"))
                {
                    return restoreClassifcation.settings;
                }
                else
                {
                    return restoreClassifcation.none;
                }
            }

        }


        /// <summary>
        /// Decides whether an instrument's software image version is one the manifest supports,
        /// using comma-separated lists of accepted versions per family.
        /// </summary>
        public class VersionChecker
        {
            /// <summary>
            /// Each field holds a comma-separated list such as "2.1, 2.3", split and trimmed only
            /// when a check runs.
            /// </summary>
            private string dxImages;
            private string duoImages;
            private string ruoImages;

            public VersionChecker(string dx,string duo,string ruo)
            {
                this.dxImages = dx;
                this.duoImages = duo;
                this.ruoImages = ruo;
            }

            /// <summary>
            /// Reads the instrument description stored in an archive area, so a backup can be
            /// checked against the supported versions before it is used.
            /// </summary>
            public bool checkBackup(string archiveArea)
            {
                SettingsHelper.Instrument instrument = SettingsHelper.Instrument.GetArchivedInstrument(archiveArea);
                return checkImageVersion(instrument);
            }

            /// <summary>
            /// Same check for the instrument this code is running on.
            /// </summary>
            public bool checkMachine()
            {
                SettingsHelper.Instrument instrument = SettingsHelper.Instrument.GetInstrument();
                return checkImageVersion(instrument);
            }


            /// <summary>
            /// Unknown instruments always fail. Oem1/Oem2 and RuoSystem/Ruo3D always pass without
            /// looking at a version, so only the remaining types reach the list comparison.
            /// </summary>
            private bool checkImageVersion(SettingsHelper.Instrument instrument)
            {
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.unknown)
                {
                    return false;
                }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem2 || instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem1)
                {
                    return true;
                }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.RuoSystem || instrument.Type == SettingsHelper.Instrument.InstrumentType.Ruo3D)
                {
                    return true;
                }

                // Strips quotes and whitespace from both ends of the stored version. Example:
                // "\"2.3\"\r\n" becomes 2.3, which then matches an entry " 2.3" after that entry
                // is trimmed.
                string version = instrument.Version.Trim("\"\r\t\n ".ToCharArray());

                string[] imageList;

                // Life shares the Duo list, SphereX uses the Ruo list and every other type, the Dx
                // types included, uses the Dx list.
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoPassMerge || instrument.Type == SettingsHelper.Instrument.InstrumentType.Life || instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoGoogle  )
                {
                    imageList = duoImages.Split(',');
                }
                else if (instrument.Type == SettingsHelper.Instrument.InstrumentType.SphereX)
                {
                    imageList = ruoImages.Split(',');
                }
                else
                {
                    imageList = dxImages.Split(',');
                }


                // Exact, case-sensitive match of each trimmed entry; an empty list string splits
                // to one empty entry, so only an empty version can match it.
                foreach(string image in imageList)
                {
                    if (version.Equals(image.Trim()))
                    {
                        return true;
                    }
                }
                return false;

            }

        }

        /// <summary>
        /// One RestoreSettings element: per-family locations of a settings file, with pass and Life
        /// filters and an optional instrument filter.
        /// </summary>
        public class RestoreFile
        {
            /// <summary>
            /// Unlike ArchiveDirectory, these are stored exactly as passed, so null stays null.
            /// </summary>
            public string DxLocation;
            public string DuoLocation;
            public string OemLocation;
            public string RuoLocation;
            public string LifeLocation;
            public string PassFilter;
            public string LifeFilter;
            public string instrumentFilter;

            /// <summary>
            /// Leaves instrumentFilter null; only the eight-argument overload below sets it.
            /// </summary>
            public RestoreFile(string dx, string duo,string oem, string ruo,string life, string filter, string lifeFilter)
            {
                this.DxLocation = dx;
                this.DuoLocation = duo;
                this.OemLocation = oem;
                this.RuoLocation = ruo;
                this.LifeLocation = life;
                this.PassFilter = filter;
                this.LifeFilter  =lifeFilter;
            }

            /// <summary>
            /// Chains to the seven-argument constructor first, then records the instrument filter;
            /// ArchiveManifest always uses this overload.
            /// </summary>
            public RestoreFile(string dx, string duo,string oem, string ruo,string life, string filter, string lifeFilter, string instFilter) : this(dx,duo,oem,ruo,life,filter,lifeFilter)
            {
                this.instrumentFilter = instFilter;
            }


            /// <summary>
            /// Same family-to-location mapping as ArchiveDirectory.MachineLocation: unknown gives
            /// empty, unlisted types give DxLocation.
            /// </summary>
            public string MachineLocation(SettingsHelper.Instrument instrument)
            {
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.unknown) { return string.Empty; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoPassMerge || instrument.Type == SettingsHelper.Instrument.InstrumentType.DuoGoogle) { return DuoLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem1 || instrument.Type == SettingsHelper.Instrument.InstrumentType.Oem2) { return OemLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.RuoSystem || instrument.Type == SettingsHelper.Instrument.InstrumentType.Ruo3D || instrument.Type == SettingsHelper.Instrument.InstrumentType.SphereX) { return RuoLocation; }
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Life) { return LifeLocation; }
                return DxLocation;
            }

            

            /// <summary>
            /// Only Life instruments get LifeFilter. Every other type gets PassFilter, unknown
            /// included, whereas MachineLocation returns empty for unknown.
            /// </summary>
            public string FilterLocation(SettingsHelper.Instrument instrument)
            {
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Life) { return LifeFilter; }
                return PassFilter;
            }

        }


        /// <summary>
        /// Pair of filter paths used by RestoreRegistry, chosen by instrument type.
        /// </summary>
        public class Filters
        {
            public string PassFilter;
            public string LifeFilter;

            public Filters(string defaultFilter, string lifeFilter)
            {
                this.PassFilter = defaultFilter;
                this.LifeFilter = lifeFilter;
            }

            /// <summary>
            /// Returns LifeFilter for Life instruments and PassFilter for every other type.
            /// </summary>
            public string FilterLocation(SettingsHelper.Instrument instrument)
            {
                if (instrument.Type == SettingsHelper.Instrument.InstrumentType.Life) { return LifeFilter; }
                return PassFilter;
            }


        }

        /// <summary>
        /// Returns the text of a named child element, or defaultValue untouched when that child is
        /// absent. A present but empty child returns an empty string, not the default. Trimming
        /// removes only characters from Path.GetInvalidPathChars (control characters such as CR, LF
        /// and tab), not spaces. So "\r\n  C:\Data\r\n" becomes "  C:\Data".
        /// </summary>
        private static string GetStringWithDefault(XElement element, string name, string defaultValue)
        {
            XElement node = element.Element(name);
            if (node == null)
            {
                return defaultValue;
            }

            char[] invalidFileNameChars = Path.GetInvalidPathChars();

            return node.Value.Trim(invalidFileNameChars);
        }

        /// <summary>
        /// Default applies both when the child element is missing and when it lacks the attribute.
        /// The explicit string cast of a missing XAttribute gives null, which triggers the default.
        /// A null default, as ArchiveManifest passes for Recursive, comes back as null; any other
        /// result is whitespace-trimmed.
        /// </summary>
        private static string GetAttributeWithDefault(XElement element, string nodeName, string attribute, string defaultValue)
        {
            XElement node = element.Element(nodeName);
            if (node == null)
            {
                return defaultValue;
            }

            string attr = (string)node.Attribute(attribute) ?? defaultValue;

            return attr != null ? attr.Trim() : attr;


        }


        /// <summary>
        /// Parses the manifest into the ref arrays and sets manifestInfo to a log of what was read.
        /// It returns false if the file is missing, an element is unknown, or parsing throws.
        /// versionsSupported is only replaced when a VersionSupport element exists, the last one
        /// winning.
        /// </summary>
        public static bool ArchiveManifest(string manifestFile,ref ArchiveDirectory[] directories,ref RestoreFile[] restoreFiles,ref RestoreRegistry[] registryFilter,ref string manifestInfo,
            ref VersionChecker versionsSupported)
        {
            bool success = true;
            // Emptied up front so an early return or a thrown exception leaves these two outputs
            // empty. registryFilter is assigned only after the whole loop succeeds.
            directories = new ArchiveDirectory[0];
            restoreFiles = new RestoreFile[0];

            StringBuilder sb = new StringBuilder();
            
            string mf = manifestFile.Trim();
            

            List<ArchiveDirectory> dirList = new List<ArchiveDirectory>();
            List<RestoreFile> setList = new List<RestoreFile>();
            List<RestoreRegistry> registryList = new List<RestoreRegistry>();

            

            if (string.IsNullOrEmpty(mf))
            {
                manifestInfo = "Manifest File not defined";
                return false;
            }
            // The two early returns set manifestInfo to a short message only, without the host and
            // file header built below.
            if (!File.Exists(mf)) {
                manifestInfo = "Manifest File does not exist"; 
                return false;
            }

            TextReader reader = null;

            // Header of the log: upper-cased host name, manifest path and the current local time.
            sb.AppendFormat("\r\nSystem {0}", Dns.GetHostName().ToUpper() );
            sb.AppendFormat("\r\nManifest File: {0}.\r\nArchive File {1}.",mf,DateTime.Now);

            
            string currentDirectory = Path.GetDirectoryName(mf);

            
            try
            {
                char[] invalidFileNameChars = Path.GetInvalidPathChars();

                // Loading happens before the current directory changes, so mf itself resolves
                // against the caller's current directory.
                XDocument doc = XDocument.Load(mf);

                // directory backstop for relative paths.
                if (!string.IsNullOrEmpty(currentDirectory)) Directory.SetCurrentDirectory(currentDirectory);


                // A manifest without an ArchiveManifest root makes this lookup null, and the
                // failure lands in the general catch below.
                foreach (XElement element in doc.Element("ArchiveManifest").Elements())
                {
                    // type is in the tag at the beginning of the element eg <ArchiveDirectory>
                    string type = element.Name.LocalName;

                    if (type.Equals("ArchiveDirectory"))
                    {
                        // Default is the fallback for every location and for the classification,
                        // so one Default line can serve all instrument families.
                        string dflt = GetStringWithDefault(element, "Default", string.Empty);

                        string dx = GetStringWithDefault(element, "DxLocation", dflt);
                        string duo = GetStringWithDefault(element, "DuoLocation", dflt);
                        string ruo = GetStringWithDefault(element, "RuoLocation", dflt);
                        string oem = GetStringWithDefault(element, "OemLocation", dflt);
                        string life = GetStringWithDefault(element,"LsLocation", dflt);
                        string filter = GetStringWithDefault(element, "FileFilter", "*.*");
                        string classification = GetStringWithDefault(element, "Classification", dflt);

                        // Restore and Archive are child elements whose attributes carry the flags,
                        // for example <Restore Clean="true" Overwrite="false"/>. Recursive gets
                        // null so ArchiveDirectory can choose its default from the classification.
                        string clean = GetAttributeWithDefault(element, "Restore", "Clean", "false");
                        string overwrite = GetAttributeWithDefault(element, "Restore", "Overwrite", "true");
                        string recursive = GetAttributeWithDefault(element, "Archive", "Recursive", null);
                        string archive_excl = GetAttributeWithDefault(element, "Archive", "Exclude", "false");

                        dirList.Add(new ArchiveDirectory(dx, duo, oem, ruo, classification, life, clean, overwrite, recursive,archive_excl, filter));

                        // The log line shows only the Dx and Duo paths, which may be the shared
                        // Default.
                        sb.AppendFormat("Directory: {0}/{1} class:{2}\r\n",dx,duo,classification);



                    }
                    else if (type.Equals("RestoreSettings"))
                    {
                        string dflt = GetStringWithDefault(element, "Default", string.Empty);
                        


                        string dx = GetStringWithDefault(element, "DxLocation", dflt);
                        string duo = GetStringWithDefault(element, "DuoLocation", dflt);
                        string oem = GetStringWithDefault(element, "OemLocation", dflt);
                        string ruo = GetStringWithDefault(element, "RuoLocation", dflt);
                        string life = GetStringWithDefault(element, "LsLocation", dflt);
                        // PassFilter falls back to Default, and LsFilter falls back to whatever
                        // PassFilter resolved to.
                        string filter = GetStringWithDefault(element, "PassFilter", dflt);
                        string lifeFilter = GetStringWithDefault(element, "LsFilter", filter);
                        string instFilter = GetStringWithDefault(element, "InstrumentFilter", dflt);


                        setList.Add(new RestoreFile(dx,duo,oem,ruo,life,filter,lifeFilter,instFilter));
                        sb.AppendFormat("Setting File: {0}/{1} filter {2}\r\n", dx,duo, filter);
                    }
                    else if (type.Equals("RestoreRegistry"))
                    {

                        // PassFilter is required here; a missing one throws, which abandons the
                        // rest of the manifest through the general catch.
                        string filter = element.Element("PassFilter").Value.Trim(invalidFileNameChars);
                        string lifeFilter = GetStringWithDefault(element, "LsFilter", filter);

                        // Registry filters count as settings unless a Classification says
                        // otherwise.
                        string classification = GetStringWithDefault(element, "Classification", "settings");

                        registryList.Add(new RestoreRegistry(filter,lifeFilter,classification));

                        sb.AppendFormat("Registry Filter: {0} ({1}) \r\n", filter, lifeFilter);
                    }
                    else if (type.Equals("VersionSupport"))
                    {

                        // A missing list becomes an empty string, so that family passes only an
                        // empty version.
                        string dx = GetStringWithDefault(element, "DxImage", string.Empty);
                        string duo = GetStringWithDefault(element, "DuoImage", string.Empty);
                        string ruo = GetStringWithDefault(element, "RuoImage", string.Empty);

                        versionsSupported = new VersionChecker(dx,duo,ruo);
                    }
                    else
                    {
                        // Unknown elements are logged and mark failure, but parsing continues with
                        // the next element.
                        sb.AppendFormat("Manifest Error: Unknown Test {0}\r\n", type);
                        success = false;
                    }
                }
                // Reached only when the loop finishes without an exception, so partial lists are
                // never published.
                directories = dirList.ToArray();
                restoreFiles = setList.ToArray();
                registryFilter = registryList.ToArray();

            }
            catch (System.Xml.XmlException xe)
            {
                sb.AppendFormat("Manifest File has an XML issue: {0}.\r\n",xe.Message);
                success = false;
            }
            catch (Exception ex)
            {
                sb.Append(ex.Message + "\r\n" + ex.StackTrace);
                success = false;
            }
            finally
            {
                //Close the reader.
                if (reader != null) reader.Close();
            }
            
            
            manifestInfo = sb.ToString();
            return success;




        }
        
        /// <summary>
        /// Runs every test element under a ManifestList root and returns a report. When repair is
        /// true, Gold* tests write gold values back; *CheckOnly tests only compare. The returned
        /// text is never null: it is either a short error or the full report.
        /// </summary>
        public static string CheckManifest(string manifestFile, bool repair)
        {
            bool writeback = false;
            StringBuilder sb = new StringBuilder();

            string mf = manifestFile.Trim();

            if (string.IsNullOrEmpty(mf))
            {
                return "Manifest File not defined";
            }

            // The catch covers Path.GetFullPath, which can throw for a malformed name before any
            // report header is written.
            try
            {
                if (!File.Exists(mf))
                {
                    return string.Format("Manifest File {0} does not exist", Path.GetFullPath(mf));
                }
            }
            catch
            {
                return string.Format("Manifest File Name {0} is not a valid filename",mf);
            }

            TextReader reader = null;

            sb.AppendFormat("\r\nSystem {0}", Dns.GetHostName());
            sb.AppendFormat("\r\nManifest File: {0}.\r\n{2} started at {1}.\r\n", mf, DateTime.Now, repair ? "Replacement" : "Test");

            int testsPassed = 0;
            int testsFailed = 0;

            // Marks the end of the header; the pass/fail summary is inserted here after all tests
            // run, so it reads above the per-test details.
            int offset = sb.Length;

            string currentDirectory = Path.GetDirectoryName(mf);
            
            try
            {
                // open the manifest xml file and run all the stated tests.

                char[] invalidFileNameChars = "\r\n\" \t".ToCharArray();

                XDocument doc = XDocument.Load(mf);

                // directory backstop for relative paths.
                if (!string.IsNullOrEmpty(currentDirectory)) Directory.SetCurrentDirectory(currentDirectory);
                
                foreach (XElement element in doc.Element("ManifestList").Elements())
                {
                    sb.AppendLine();
                    // type is in the tag at the beginning of the element eg <GoldRegistryTest>
                    string type = element.Name.LocalName;

                    if (type == "GoldRegistryTest" || type == "RegistryCheckOnly")
                    {
                        // GoldValues and PassFilter are required. A missing one throws, ends all
                        // remaining tests and leaves only the error summary.
                        string goldNum = element.Element("GoldValues").Value.Trim(invalidFileNameChars);
                        string passFilter = element.Element("PassFilter").Value.Trim(invalidFileNameChars);

                        if (type == "RegistryCheckOnly")
                        {
                            sb.AppendFormat("{0} Registry with values in {1} if in pass filter file {2}.\r\n", "Only Compare",goldNum, passFilter);
                            writeback = false;
                        }
                        else
                        {
                            sb.AppendFormat("{0} Registry with values in {1} if in pass filter file {2}.\r\n", repair ? "Update" : "Compare", goldNum, passFilter);
                            writeback = repair;
                        }
                        // On failure the GoldCheck logs are joined one per line into the report.
                        if (GoldCheck.CompareRegistry(goldNum, passFilter, writeback)) { testsPassed++; sb.AppendLine("All Ok"); }
                        else { testsFailed++; sb.AppendLine(string.Join("\r\n",GoldCheck.GetLogs().ToArray())); }



                    } else if (type == "GoldFileTest" || type == "FileCheckOnly")
                    {
                        string goldNum = element.Element("GoldValues").Value.Trim(invalidFileNameChars);
                        string passFilter = element.Element("PassFilter").Value.Trim(invalidFileNameChars);
                        string file = element.Element("SystemFile").Value.Trim(invalidFileNameChars);

                        if (type == "FileCheckOnly")
                        {
                            sb.AppendFormat("{0} Settings File {1} with values in {2} if in pass filter file {3}.\r\n", "Only Compare", file, goldNum, passFilter);
                            writeback = false;
                        }
                        else
                        {
                            sb.AppendFormat("{0} Settings File {1} with values in {2} if in pass filter file {3}.\r\n", repair ? "Update" : "Compare", file, goldNum, passFilter);
                            writeback = repair;
                        }

                        string missedTest;

                        // An empty or null result from the settings check means success; any other
                        // text is the failure detail appended to the report.
                        if (string.IsNullOrEmpty(missedTest = SettingsHelper.checkAllSettings(goldNum, file, passFilter, writeback)))
                        { testsPassed++; sb.AppendLine("All Ok"); }
                        else { testsFailed++; sb.AppendLine(missedTest); }
                    }
                    else if (type == "GoldXmlFileCheck" || type == "XmlFileCheckOnly")
                    {
                        string goldNum = element.Element("GoldValues").Value.Trim(invalidFileNameChars);
                        string passFilter = element.Element("PassFilter").Value.Trim(invalidFileNameChars);
                        string file = element.Element("SystemFile").Value.Trim(invalidFileNameChars);

                        // InstrumentFilter is optional; without it an empty instrument type is
                        // passed to the XML check.
                        XElement instrumentNode = element.Element("InstrumentFilter");

                        string instrType = string.Empty;

                        if (instrumentNode != null)
                        {
                            instrType = instrumentNode.Value.Trim(invalidFileNameChars);
                        }

                        if (type == "XmlFileCheckOnly")
                        {
                            sb.AppendFormat("{0} XML Settings File {1} with values in {2} if in pass filter file {3}.\r\n", "Only Compare", file, goldNum, passFilter);
                            writeback = false;
                        }
                        else
                        {
                            sb.AppendFormat("{0} XML Settings File {1} with values in {2} if in pass filter file {3}.\r\n", repair ? "Update" : "Compare", file, goldNum, passFilter);
                            writeback = repair;
                        }

                        string missedTest;

                        if (string.IsNullOrEmpty(missedTest = SettingsHelper.checkXmlSettings(goldNum, file, passFilter, instrType, writeback,false)))
                        { testsPassed++; sb.AppendLine("All Ok"); }
                        else { testsFailed++; sb.AppendLine(missedTest); }

                    }
                    else
                    {
                        // Unknown test types are reported but counted neither as passed nor
                        // failed, so the summary can still say all tests succeeded.
                        sb.AppendLine("Manifest Error: Unknown Test " + type);
                    }

                }
                if (testsFailed == 0)
                {
                    // Example: 4 tests all passing inserts "All 4 Tests Succeeded"; 3 passing and
                    // 1 failing inserts "Tests 3 Succeeded  1 Failed".
                    sb.Insert(offset, string.Format("All {0} Tests Succeeded\r\n", testsPassed));

                }
                else
                {
                    sb.Insert(offset, string.Format("Tests {0} Succeeded  {1} Failed\r\n", testsPassed, testsFailed));
                }

            }
            catch (System.Xml.XmlException xe)
            {
                sb.AppendFormat("Manifest File has an XML issue: {0}.\r\n", xe.Message);
                // After an exception the counts are not inserted; this note takes their place at
                // the same offset.
                sb.Insert(offset, "Not all test run due to Manifest File issue.\r\n");
            }
            catch (Exception ex)
            {
                sb.Append(ex.Message + "\r\n" + ex.StackTrace);
                sb.Insert(offset, "Not all test run due to Error.\r\n");
            }
            finally
            {
                //Close the reader.
                if (reader != null) reader.Close();
            }

            return sb.ToString();

        }


    }
}
