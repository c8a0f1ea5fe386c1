using System;
using System.Collections.Generic;
using System.IO;

namespace TalviTo.Updater.Core.Utility
{
    /// <summary>
    /// Names of the update manifest inside the update cab.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Combined as ManifestName + CurrentSchemaVersion + ManifestExtension, giving
        /// "PatchDefinition1.xml". Changing the schema version changes the file name expected
        /// inside cabs.
        /// </summary>
        public const string ManifestName = "PatchDefinition";
        public const int CurrentSchemaVersion = 1;
        public const string ManifestExtension = ".xml";
    }

    /// <summary>
    /// Enumerates files below a folder, skipping the folders that cannot be read.
    /// </summary>
    public static class SafeFileEnumerator
    {
        /// <summary>
        /// The enumeration is lazy and depth-first, and a folder's own files come before those of
        /// its subfolders. A folder that cannot be read yields nothing, neither files nor
        /// subfolders, while its siblings are still searched.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(path, searchPattern);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                yield break;
            }
            foreach (var file in files)
                yield return file;

            // With TopDirectoryOnly the enumeration stops after the first folder's files.
            if (searchOption != SearchOption.AllDirectories)
                yield break;

            string[] folders;
            try
            {
                folders = Directory.GetDirectories(path);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                yield break;
            }
            foreach (var folder in folders)
                foreach (var file in EnumerateFiles(folder, searchPattern, searchOption))
                    yield return file;
        }
    }
}
