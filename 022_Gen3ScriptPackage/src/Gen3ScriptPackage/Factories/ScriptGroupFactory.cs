/*
 * Builds a ScriptGroup from the XAML stream of its parent script file, after resetting the shared
 * schema version.
 */
using System;
using System.IO;

namespace Gen3ScriptPackage.Factories
{
    public static class ScriptGroupFactory
    {
        public static ScriptGroup Create(Stream ParentXamlFileStream)
        {
            ScriptGroup ScriptGroup = null;

            // ScriptPackageSettings is a process-wide singleton that Manifest.ReadXml overwrites
            // with the version it reads, so it is put back to the default before the file is
            // built.
            ScriptPackageSettings.Instance.CurrentSchemaVersion = new Version(Helpers.DefaultSchemaVersion);

            ScriptFile ScriptFile = ScriptFileFactory.CreateFromXamlStream(ParentXamlFileStream);
            ScriptGroup = new ScriptGroup(ScriptFile);

            return ScriptGroup;
        }
    }
}
