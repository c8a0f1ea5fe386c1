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
                string locationTag = instrument.isGen3 || instrument.Type == SettingsHelper.Instrument.RUODigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.RUOPrepStation ? "RuoLocation"
                    : instrument.Type == SettingsHelper.Instrument.OEMDigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.OEMPrepStation ? "OemLocation"
                    : instrument.Type == SettingsHelper.Instrument.DuoDigitalAnalyzer || instrument.Type == SettingsHelper.Instrument.DuoPrepStation || instrument.Type == SettingsHelper.Instrument.DuoDigitalWithLifeDb ? "DuoLocation"
                    : "DxLocation";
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
                        string target = Path.Combine(archiveArea, Path.GetFileName(source.TrimEnd('\\', '/')), file.Substring(source.Length).TrimStart('\\', '/'));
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
