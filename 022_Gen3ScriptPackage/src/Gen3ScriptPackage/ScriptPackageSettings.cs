/*
 * Process-wide singleton holding the schema version in effect. ScriptGroupFactory and
 * ScriptPackageFactory reset it to the default, and Manifest.ReadXml sets it from the manifest
 * being read, so its value is whatever the last of these calls left. Instance is created lazily
 * with double-checked locking.
 */
using System;

namespace Gen3ScriptPackage
{
    public sealed class ScriptPackageSettings
    {
        #region Private Fields
        private static volatile ScriptPackageSettings instance;
        private static object syncRoot = new Object();
        #endregion

        #region Private Constructor
        private ScriptPackageSettings() { }
        #endregion

        #region Public Properties
        public static ScriptPackageSettings Instance
        {
            get
            {
                // instance is volatile so the unlocked first check sees a fully built object; the
                // second check inside the lock stops two threads from both creating one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ScriptPackageSettings();
                    }
                }

                return instance;
            }
        }

        public Version CurrentSchemaVersion
        {
            get { return m_CurrentSchemaVersion; }
            set { m_CurrentSchemaVersion = value; }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Holds the library default until a factory or a manifest read changes it.
        /// </summary>
        private Version m_CurrentSchemaVersion = new Version(Helpers.DefaultSchemaVersion);
        #endregion
    }
}
