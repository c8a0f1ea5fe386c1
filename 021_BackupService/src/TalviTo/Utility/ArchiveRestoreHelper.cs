using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TalviTo.Utility
{
    // Builds the archive area that the backup service zips: the <ArchiveDirectory> folders of the archive
    // manifest (the format 017's ManifestHelper reads), each taken by its Classification, and the registry settings.
    public static class ArchiveRestoreHelper
    {
        public static string Error { get; private set; }

        // the manifest's element naming a folder's place on this kind of instrument
        static string LocationTag(SettingsHelper.Instrument instrument)
        {
            return instrument.isGen3 || instrument.Type == SettingsHelper.Instrument.RUODigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.RUOPrepStation ? "RuoLocation"
                : instrument.Type == SettingsHelper.Instrument.OEMDigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.OEMPrepStation ? "OemLocation"
                : instrument.Type == SettingsHelper.Instrument.DuoDigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.DuoPrepStation || instrument.Type == SettingsHelper.Instrument.DuoDigitalWithLifeDb ? "DuoLocation"
                : "DxLocation";
        }

        // the archive area's folder for a manifest folder: its last name, numbered when an earlier manifest folder has that name
        static string ArchiveName(XElement dir, string locationTag)
        {
            Func<XElement, string> name = d => ((string)d.Element(locationTag) ?? (string)d.Element("Default") ?? "").Trim().TrimEnd('\\', '/').Split('\\', '/').Last();
            int same = dir.ElementsBeforeSelf("ArchiveDirectory").Count(d => string.Equals(name(d), name(dir), StringComparison.OrdinalIgnoreCase));
            return same == 0 ? name(dir) : name(dir) + "." + same;
        }

        // the web app's backup: data, logs and settings gathered in the archive area and zipped beside it; the zip's path, or the error
        public static string createArchive(string manifestFile, SettingsHelper.Instrument instrument, string archiveArea)
        {
            if (Directory.Exists(archiveArea))
                Directory.Delete(archiveArea, true);
            if (!createArchive(manifestFile, instrument, archiveArea, null, true, DateTime.MinValue, true, false, null, 7, 0, true, false, null, null))
                return Error;
            string zipFile = archiveArea + ".zip";
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zipFile, archiveArea, true, null);
            return zipFile;
        }

        // the web app's restore: a backup zip unpacked in the archive area and each manifest folder put back in its place
        public static string restoreArchive(string manifestFile, SettingsHelper.Instrument instrument, string archiveArea, string zipFile,
            bool includeData, bool includeSettings, bool overwrite)
        {
            try
            {
                if (string.IsNullOrEmpty(manifestFile) || !File.Exists(manifestFile))
                    return "Manifest File does not exist";
                string unpacked = Path.Combine(archiveArea, Path.GetFileNameWithoutExtension(zipFile));
                if (Directory.Exists(unpacked))
                    Directory.Delete(unpacked, true);
                new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(zipFile, unpacked, null);
                string locationTag = LocationTag(instrument);
                int restored = 0;
                foreach (XElement dir in XDocument.Load(manifestFile).Element("ArchiveManifest").Elements("ArchiveDirectory"))
                {
                    string target = ((string)dir.Element(locationTag) ?? (string)dir.Element("Default") ?? "").Trim();
                    string classification = ((string)dir.Element("Classification") ?? "").Trim().ToLower();
                    string source = Path.Combine(unpacked, ArchiveName(dir, locationTag));
                    if (target.Length == 0 || !Directory.Exists(source))
                        continue;
                    if ((classification.StartsWith("data") && !includeData) || (classification.StartsWith("setting") && !includeSettings))
                        continue;
                    foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    {
                        string dest = Path.Combine(target, file.Substring(source.Length).TrimStart('\\', '/'));
                        if (!overwrite && File.Exists(dest))
                            continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        File.Copy(file, dest, true);
                        restored++;
                    }
                }
                return string.Format("Restore Successful: {0} files", restored);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static bool createArchive(string manifestFile, SettingsHelper.Instrument instrument, string archiveArea,
            string[] runNames, bool includeData, DateTime logsSince, bool includeSettings, bool includeRuns, string password,
            int compressionLevel, int maxFiles, bool overwrite, bool verify, string comment, Action<string> progress)
        {
            Error = null;
            try
            {
                if (string.IsNullOrEmpty(manifestFile) || !File.Exists(manifestFile))
                {
                    Error = "Manifest File does not exist";
                    return false;
                }
                Directory.CreateDirectory(archiveArea);
                string locationTag = LocationTag(instrument);
                int copied = 0;
                foreach (XElement dir in XDocument.Load(manifestFile).Element("ArchiveManifest").Elements("ArchiveDirectory"))
                {
                    string source = ((string)dir.Element(locationTag) ?? (string)dir.Element("Default") ?? "").Trim();
                    string classification = ((string)dir.Element("Classification") ?? "").Trim().ToLower();
                    XElement archive = dir.Element("Archive");
                    if ((string)archive?.Attribute("Exclude") == "true" || source.Length == 0 || !Directory.Exists(source))
                        continue;
                    if ((classification.StartsWith("data") && !includeData) || (classification.StartsWith("setting") && !includeSettings))
                        continue;
                    bool recursive = archive?.Attribute("Recursive") != null ? (string)archive.Attribute("Recursive") == "true" : classification.Length > 0;
                    string filter = ((string)dir.Element("FileFilter") ?? "*.*").Trim();
                    foreach (string file in Directory.GetFiles(source, filter, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        if (classification.StartsWith("log") && File.GetLastWriteTime(file) < logsSince)
                            continue;
                        if (maxFiles > 0 && copied >= maxFiles)
                            break;
                        string target = Path.Combine(archiveArea, ArchiveName(dir, locationTag), file.Substring(source.Length).TrimStart('\\', '/'));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                        copied++;
                        progress?.Invoke(file);
                    }
                }
                if (includeSettings)
                    SettingsHelper.saveRegistry(Path.Combine(archiveArea, "registry.txt"), instrument);
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
    }
}
