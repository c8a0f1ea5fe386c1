/*
 * Builds a Settings object from the scanner configuration file and the SPF scan patterns that file
 * names. Read first loads the config through RefreshConfig, then reads the default and maximum SPF
 * files into the settings' LocalKey. Any failure returns null with the reason in Error.
 */
using TalviTo.IO;
using System;

namespace TalviTo.DigitalAnalyzer.SC2
{
    class SettingsReader
    {
        private string m_Error;

        internal SettingsReader()
        {
            m_Error = null;
        }

        internal string Error
        {
            get
            {
                return m_Error;
            }
        }

        internal string DetermineSPFPath(Settings settings, int nFovLane)
        {
            string path;
            // The maximum pattern is chosen only when the lane needs more FOVs than the default
            // pattern has active items and maximum resolution is enabled. With 100 default items,
            // 150 FOVs picks the maximum file, while 100 FOVs, or a disabled maximum, picks the
            // default.
            if ((nFovLane > settings.Local.CheckerBoardDefault.DetermineActiveItemCount()) &&
                (settings.Config.Settings.ResolutionMaxEnabled > 0))
            {
                path = DetermineSPFPath(settings.Config, true);
            }
            else
            {
                path = DetermineSPFPath(settings.Config, false);
            }
            return path;
        }

        internal string DetermineSPFPath(NanoScannerConfig config, bool bMax)
        {
            string path = String.Format("{0}\\SPF\\", config.Folders.System);
            if (bMax)
            {
                return path + config.Settings.FileNameMaximumSPF;
            }
            return path + config.Settings.FileNameDefaultSPF;
        }

        internal Settings Read()
        {
            Settings settings = new Settings();
            if (!RefreshConfig(settings))
            {
                return null;
            }

            string spfPath = null;

            NanoCheckerReader reader = new NanoCheckerReader();

            spfPath = DetermineSPFPath(settings.Config, false);
            if (!reader.Read(spfPath))
            {
                m_Error = reader.Error;
                return null;
            }
            // The default board is captured before the same reader is reused for the maximum
            // pattern.
            settings.Local.CheckerBoardDefault = reader.Board;

            spfPath = DetermineSPFPath(settings.Config, true);
            if (!reader.Read(spfPath))
            {
                m_Error = reader.Error;
                return null;
            }
            settings.Local.CheckerBoardMax = reader.Board;

            return settings;
        }

        internal bool RefreshConfig(Settings settings)
        {
            if(settings == null)
            {
                m_Error = "Cannot refresh null Settings";
                return false;
            }

            NanoScannerConfigFile file = NanoScannerConfigFile.NewInstance;
            NanoScannerConfig config = file.ScannerConfig;
            if (config == null)
            {
                m_Error = ((NanoConfigFileBase)file).Error;
                return false;
            }

            // pass foldering until ready for new config file support
            if (settings.Config != null)
            {
                // On the first load settings.Config is null, so the new file's folders are used;
                // on a refresh the previous Folders object is carried over.
                config.Folders = settings.Config.Folders;
            }

            settings.Set(config);
            return true;
        }


    } // CLASS


} // NAMESPACE
