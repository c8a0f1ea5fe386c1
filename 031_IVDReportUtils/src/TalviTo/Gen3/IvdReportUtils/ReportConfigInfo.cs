/*
 * Loads one assay's report settings from a registry subkey under the local machine hive and
 * exposes them as properties. It also builds folder paths by joining the assay path with each
 * folder name. A caller constructs the object, calls Read with an assay key, and on false reads
 * Error for the value name and message that stopped it. Read fills the fields in a fixed order and
 * stops at the first missing or unconvertible value, so later fields keep their earlier contents.
 * The combined path properties are only meaningful once AssayPath and the folder names are set.
 */
using System;
using Microsoft.Win32;

namespace TalviTo.Gen3.IvdReportUtils
{
    public class ReportConfigInfo: IDisposable
    {
        public ReportConfigInfo() {  }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Holds no resources at this level, so it does nothing. Dispose calls it with true, and
        /// derived classes can override it to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// These flags stay false until Read converts the matching registry values.
        /// </summary>
        private bool m_Debug = false;
        private bool m_GeneratePDF = false;
        private bool m_GeneratePDFInProcess = false;
        /// <summary>
        /// Only failure paths of Read assign this, and a successful Read does not clear it, so an
        /// older message can remain.
        /// </summary>
        private string m_Error;
        private string m_Assembly;
        private string m_Namespace;
        private string m_Class;
        private string m_AssayPath;
        private string m_MetaDataFolder;
        private string m_ReportFolder;
        private string m_BinFolder;
        private string m_ExportFolder;
        /// <summary>
        /// After Read this holds the full path to the style file, not just the file name stored in
        /// the registry.
        /// </summary>
        private string m_xslFile;

        public bool Debug
        {
            get { return m_Debug; }
            set { m_Debug = value; }
        }
        public bool GeneratePDF
        {
            get { return m_GeneratePDF; }
            set { m_GeneratePDF = value; }
        }
        public bool GeneratePDFInProcess
        {
            get { return m_GeneratePDFInProcess; }
            set { m_GeneratePDFInProcess = value; }
        }
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }
        public string AssayPath
        {
            get { return m_AssayPath; }
            set { m_AssayPath = value; }
        }
        public string MetaDataFolder
        {
            get { return m_MetaDataFolder; }
            set { m_MetaDataFolder = value; }
        }
        public string ReportFolder
        {
            get { return m_ReportFolder; }
            set { m_ReportFolder = value; }
        }
        public string BinFolder
        {
            get { return m_BinFolder; }
            set { m_BinFolder = value; }
        }
        public string ExportFolder
        {
            get { return m_ExportFolder; }
            set { m_ExportFolder = value; }
        }
        public string Assembly
        {
            get { return m_Assembly; }
            set { m_Assembly = value; }
        }
        public string Namespace
        {
            get { return m_Namespace; }
            set { m_Namespace = value; }
        }
        public string Class
        {
            get { return m_Class; }
            set { m_Class = value; }
        }
        /// <summary>
        /// Joins the two parts with a backslash. For example, AssayPath "C:\A" and BinFolder "bin"
        /// give "C:\A\bin". A null part formats as empty, so before Read this yields "\".
        /// </summary>
        public string BinFilePath
        {
            get { return string.Format("{0}\\{1}", m_AssayPath, m_BinFolder); }
        }
        public string ReportFilePath
        {
            get { return string.Format("{0}\\{1}", m_AssayPath, m_ReportFolder); }
        }
        public string MetaDataFilePath
        {
            get { return string.Format("{0}\\{1}", m_AssayPath, m_MetaDataFolder); }
        }
        public string ExportFilePath
        {
            get { return string.Format("{0}\\{1}", m_AssayPath, m_ExportFolder); }
        }
        /// <summary>
        /// The setter stores the value as given. Read instead composes a full path from AssayPath,
        /// MetaDataFolder and the "xsl" value.
        /// </summary>
        public string ReportStyleFile
        {
            get { return m_xslFile; }
            set { m_xslFile = value; }
        }

        /// <summary>
        /// Returns true only after all twelve named values have been read from
        /// RegKeyAssay\assayKey. A missing key, a missing value or a non-boolean flag returns false
        /// with Error set.
        /// </summary>
        public bool Read(string assayKey)
        {
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey regKey = null;
            String regValue = "";

            // For example, assayKey "X" gives "Software\TalviTo\Gen3\Assay\X", relative to the
            // local machine hive.
            string regPath = string.Format("{0}\\{1}", RegKeyAssay, assayKey);
            try
            {
                // The key is opened read-only. A missing key returns null and is handled by the
                // else branch, while exceptions such as access errors fall to the outer catch.
                regKey = localMachine.OpenSubKey(regPath, false);
                if (regKey != null)
                {
                    regValue = "debug";
                    // A missing value makes GetValue return null, so ToString throws and Error
                    // becomes "debug-" plus the message. Convert.ToBoolean accepts only "True" or
                    // "False" text, ignoring case, so a stored number such as 1 also fails.
                    try { m_Debug = Convert.ToBoolean(regKey.GetValue(regValue).ToString()); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "GeneratePDF";
                    try { m_GeneratePDF = Convert.ToBoolean(regKey.GetValue(regValue).ToString()); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "GeneratePDFInProcess";
                    try { m_GeneratePDFInProcess = Convert.ToBoolean(regKey.GetValue(regValue).ToString()); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }


                    regValue = "AssayPath";
                    try { m_AssayPath = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "MetaDataFolder";
                    try { m_MetaDataFolder = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "ReportFolder";
                    try { m_ReportFolder = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "BinFolder";
                    try { m_BinFolder = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "ExportFolder";
                    try { m_ExportFolder = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "xsl";
                    string xslFile;

                    try { xslFile = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }
                    // Depends on AssayPath and MetaDataFolder having been read above. For example,
                    // "C:\A", "meta" and "r.xsl" give "C:\A\meta\r.xsl".
                    m_xslFile = string.Format("{0}\\{1}\\{2}", m_AssayPath, m_MetaDataFolder, xslFile);

                    regValue = "ReportAssembly";
                    try { m_Assembly = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "ReportNamespace";
                    try { m_Namespace = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regValue = "ReportClass";
                    try { m_Class = regKey.GetValue(regValue).ToString(); }
                    catch (Exception ex) { m_Error = string.Format("{0}-{1}", regValue, ex.Message); return false; }

                    regKey.Close();
                }
                else
                {
                    // Reached when the subkey does not exist, and no fields are changed.
                    m_Error = string.Format("Failed to open registry key {0}.", regPath);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening the key itself. Per-value failures are caught and
                // returned by the inner handlers first.
                m_Error = string.Format("Failed to open registry key {0} - {1}.", regPath, ex.Message);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Base path under the local machine hive. It is a mutable static, and Read reads it on
        /// every call, so reassigning it changes where later reads look.
        /// </summary>
        public static string RegKeyAssay = string.Format("Software\\TalviTo\\Gen3\\Assay");
    }

}
