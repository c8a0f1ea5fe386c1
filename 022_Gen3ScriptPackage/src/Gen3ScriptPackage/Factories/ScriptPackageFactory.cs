/*
 * Turns a package specification into a ScriptPackage. It creates one ScriptGroup per master XAML
 * path, stamps each with the specification's privilege and assays, and collects the script files
 * those groups reference into the package without duplicates.
 */
using System;
using System.Linq;

namespace Gen3ScriptPackage.Factories
{
    public static class ScriptPackageFactory
    {
        #region Public Methods
        public static ScriptPackage CreateFromXaml(ScriptPackageSpecification PackageSpecification)
        {
            ScriptPackageSettings.Instance.CurrentSchemaVersion = new Version(Helpers.DefaultSchemaVersion);
            // The package is stamped with the current UTC time, which the constructor also uses as
            // its updated date.
            ScriptPackage Package = new ScriptPackage(PackageSpecification.Name, PackageSpecification.Version, DateTime.UtcNow);

            // Parse and add script groups
            foreach (string MasterScriptPath in PackageSpecification.ScriptGroupXamlPaths)
            {
                ScriptGroup Group = new ScriptGroup(new ScriptFile(MasterScriptPath));
                Group.Privilege = PackageSpecification.Privilege;
                foreach (string Assay in PackageSpecification.Assays)
                {
                    Group.AssayTypes.Add(Assay);
                }

                // A script type already found in the XAML is kept; the specification's type only
                // fills an empty one.
                if (string.IsNullOrEmpty(Group.ScriptType))
                {
                    Group.ScriptType = PackageSpecification.ScriptType;
                }

                Group.SetParentPackage(Package);
                Package.ScriptGroups.Add(Group);

                foreach (Script S in Group.Scripts)
                {
                    S.ScriptFile.AddScriptGroupParent(Group);
                    // Contains uses ScriptFile's equality, so a file shared by several scripts or
                    // groups is listed once, while each group is still recorded as one of its
                    // parents.
                    if (!Package.ScriptFiles.Contains(S.ScriptFile))
                    {
                        Package.ScriptFiles.Add(S.ScriptFile);
                    }
                }
            }

            return Package;
        }
        #endregion
    }
}
