/*
 * Holds the scanner configuration, and values derived from it, for one controller. Set stores a
 * NanoScannerConfig and hands the same object to the NanoScannerIO, so file IO and these accessors
 * read one configuration. Each section accessor returns the matching part of that config. LocalKey
 * keeps values that are not part of the config: the default and maximum checker boards, which
 * SettingsReader fills, and an error log name.
 */
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.SC2
{
    class Settings
    {
        /// <summary>
        /// This field is internal, static and writable, so it is shared by every Settings instance.
        /// </summary>
        internal static int HW_GEN = 3;

        NanoScannerConfig m_Config;
        NanoScannerIO m_ScannerIO;
        private LocalKey m_Local;

        internal Settings()
        {
            // Config stays null until Set is called, so any section accessor used before then
            // dereferences null and throws NullReferenceException.
            m_Config = null;
            m_Local = new LocalKey();
            m_ScannerIO = new NanoScannerIO();
        }

        public void Set(NanoScannerConfig config)
        {
            m_Config = config;
            // Keeps ScannerIO on the same config instance, so a later Set also changes the config
            // used for slot file saving.
            m_ScannerIO.Config = config;
        }

        #region Accessors

        internal AutoFocusKey AutoFocus
        {
            get
            {
                return m_Config.AutoFocus;
            }
        }

        internal CartridgeKey Cartridge
        {
            get
            {
                return m_Config.Cartridge;
            }
        }

        internal EdgeDetectionKey EdgeDetection
        {
            get
            {
                return m_Config.EdgeDetection;
            }
        }

        internal FoldersKey Folders
        {
            get
            {
                return m_Config.Folders;
            }
        }

        internal FineFocusKey FineFocus
        {
            get
            {
                return m_Config.FineFocus;
            }
        }

        internal FovKey Fov
        {
            get
            {
                return m_Config.Fov;
            }
        }

        internal LaneKey Lane
        {
            get
            {
                return m_Config.Lane;
            }
        }

        /// <summary>
        /// Unlike the section accessors, this one works before Set is called, because LocalKey is
        /// created in the constructor.
        /// </summary>
        internal Settings.LocalKey Local
        {
            get
            {
                return m_Local;
            }
        }

        internal RoughFocusKey RoughFocus
        {
            get
            {
                return m_Config.RoughFocus;
            }
        }

        internal RoughFocusExtKey RoughFocusExt
        {
            get
            {
                return m_Config.RoughFocusExt;
            }
        }

        internal RoughFocusLogicKey RoughFocusLogic
        {
            get
            {
                return m_Config.RoughFocusLogic;
            }
        }

        internal ScanLogicKey ScanLogic
        {
            get
            {
                return m_Config.ScanLogic;
            }
        }

        internal StageKey Stage
        {
            get
            {
                return m_Config.Stage;
            }
        }

        internal SurfaceDetectionKey SurfaceDetection
        {
            get
            {
                return m_Config.SurfaceDetection;
            }
        }

        //<-- added for error recovery
        internal ErrorRecoveryKey ErrorRecovery
        {
            get
            {
                return m_Config.ErrorRecovery;
            }
        }

        //added for light engine
        internal LightEngineTestKey LightEngineTest
        {
            get
            {
                return m_Config.LightEngineTest;
            }
        }

        // note: The following element(s) are not exported by define but may be useful...

        internal NanoScannerConfig Config
        {
            get
            {
                return m_Config;
            }
        }

        internal NanoScannerIO ScannerIO
        {
            get
            {
                return m_ScannerIO;
            }
        }

        #endregion


        #region SUBCLASSES

        #region LOCAL SETTINGS : values local to this project not exported

        internal class LocalKey
        {
            internal NanoCheckerBoard CheckerBoardMax;
            internal NanoCheckerBoard CheckerBoardDefault;
            internal string ErrorLogName;

            internal LocalKey()
            {
                // Both boards stay null until SettingsReader.Read loads them; DetermineMaxFovCount
                // and SettingsReader.DetermineSPFPath dereference them without a null check.
                CheckerBoardMax = null;
                CheckerBoardDefault = null;
                ErrorLogName = "nCounterImagerSC.log";
            }
        }

        #endregion

        #endregion
    }


}
