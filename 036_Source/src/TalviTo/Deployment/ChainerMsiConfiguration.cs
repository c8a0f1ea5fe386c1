using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Deployment.WindowsInstaller;

namespace TalviTo.Deployment
{
    //=========================================================================
    // The MSIs ChainerRun installs, upgrades or removes, read from
    // ChainerMsiConfiguration.xml beside the program
    //-------------------------------------------------------------------------
    public class ChainerMsiConfiguration
    {
        public const string ConfigName = "ChainerMsiConfiguration.xml";
        private static string m_Error;

        /// <summary>
        /// Each MsiFile element sits directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("MsiFile")]
        public List<MsiFile> MsiFileList { get; set; } = new List<MsiFile>();

        public static string Error
        {
            get { return m_Error; }
        }

        public static ChainerMsiConfiguration ReadSettings(ref string err)
        {
            // Resolved against the program's folder, not the current directory, so the file is
            // found however the chainer is started.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigName);
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    return (ChainerMsiConfiguration)new XmlSerializer(typeof(ChainerMsiConfiguration)).Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether a missing file or malformed XML, returns null with the
                // reason in err, so callers must check for null.
                err = string.Format("Failed to read {0}: {1}", path, ex.Message);
                return null;
            }
        }

        public static ActionResult Install(MsiFile msiFile)
        {
            return Run(msiFile, () => Installer.InstallProduct(msiFile.FilePath, msiFile.CommandLine ?? string.Empty));
        }

        public static ActionResult Upgrade(MsiFile msiFile)
        {
            // The newer MSI's Upgrade table replaces the installed version
            return Install(msiFile);
        }

        public static ActionResult Uninstall(MsiFile msiFile)
        {
            return Run(msiFile, () =>
            {
                ProductInstallation installed = MsiPropertyTable.IsInstalled(msiFile.DisplayName);
                // If nothing is installed under that name, the uninstall does nothing and still
                // reports Success.
                if (installed != null)
                {
                    Installer.ConfigureProduct(installed.ProductCode, 0, InstallState.Absent, msiFile.CommandLine ?? string.Empty);
                }
            });
        }

        private static ActionResult Run(MsiFile msiFile, Action action)
        {
            try
            {
                Installer.SetInternalUI(InstallUIOptions.Silent);
                action();
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // This is static and never cleared on success, so it holds only the latest failure
                // of any MsiFile.
                m_Error = string.Format("{0} {1} failed: {2}", msiFile.InstallType, msiFile.DisplayName, ex.Message);
                return ActionResult.Failure;
            }
        }
    }
}
