/*
 * Loads the scanner configuration file into a new Settings, returning null and keeping a message
 * in Error when loading fails.
 */
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;

namespace TalviTo.Imaging
{
    public class SettingsReader
    {
        private string m_Error;
        public SettingsReader()
        {
            m_Error = null;
        }
        #region Properties
        public string Error { get { return m_Error; } }
        #endregion Properties
        /// <summary>
        /// A null result means failure, and Error then holds the reason.
        /// </summary>
        public Settings Read()
        {
            Settings settings = new Settings();

            if (!RefreshConfig(settings))
                return null;

            return settings;
        }
        #region Private Helpers
        private bool RefreshConfig(Settings settings)
        {
            if (settings == null)
            {
                m_Error = "Cannot refresh null Settings";
                return false;
            }
            NanoScannerConfigFile configFile = NanoScannerConfigFile.NewInstance;
            NanoScannerConfig config = configFile.ScannerConfig;
            if (config == null)
            {
                // The config file object supplies its own error text when it fails to produce a
                // configuration.
                m_Error = configFile.Error;
                return false;
            }
            if (settings.Config != null)
            {
                // The Folders key of an already loaded configuration replaces the newly read one,
                // so folder settings survive the reload.
                config.Folders = settings.Config.Folders;
            }

            settings.Set(config);
            return true;
        }
        #endregion
    }
}
