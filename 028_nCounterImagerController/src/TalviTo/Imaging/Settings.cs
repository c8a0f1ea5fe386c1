/*
 * Gathers the scanner configuration behind typed key properties and keeps a NanoScannerIO bound to
 * the same configuration object. Set must be called first, because every key property reads
 * through m_Config, which is null after construction.
 */
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;

namespace TalviTo.Imaging
{
    public class Settings
    {
        /// <summary>
        /// Null until Set is called; Config returns null in that state, while the key properties
        /// throw NullReferenceException.
        /// </summary>
        private NanoScannerConfig m_Config;
        private NanoScannerIO m_ScannerIO;

        public Settings()
        {
            m_Config = null;
            // Created once and kept for the object's lifetime; Set rebinds its Config rather than
            // replacing it.
            m_ScannerIO = new NanoScannerIO();
        }
        #region Inline Properties
        public AutoFocusKey AutoFocus { get { return m_Config.AutoFocus; } }
        public CartridgeKey Cartridge { get { return m_Config.Cartridge; } }
        public EdgeDetectionKey EdgeDetection { get { return m_Config.EdgeDetection; } }
        public FoldersKey Folders { get { return m_Config.Folders; } }
        public FineFocusKey FineFocus { get { return m_Config.FineFocus; } }
        public FovKey Fov { get { return m_Config.Fov; } }
        public LaneKey Lane { get { return m_Config.Lane; } }
        public RoughFocusKey RoughFocus { get { return m_Config.RoughFocus; } }
        public RoughFocusExtKey RoughFocusExt { get { return m_Config.RoughFocusExt; } }
        public RoughFocusLogicKey RoughFocusLogic { get { return m_Config.RoughFocusLogic; } }
        public ScanLogicKey ScanLogic { get { return m_Config.ScanLogic; } }
        public StageKey Stage { get { return m_Config.Stage; } }
        public SurfaceDetectionKey SurfaceDetection { get { return m_Config.SurfaceDetection; } }
        public ErrorRecoveryKey ErrorRecovery { get { return m_Config.ErrorRecovery; } }
        public LightEngineTestKey LightEngineTest { get { return m_Config.LightEngineTest; } }
        public NanoScannerConfig Config { get { return m_Config; } }
        public NanoScannerIO ScannerIO { get { return m_ScannerIO; } }
        #endregion Inline Properties
        public void Set(NanoScannerConfig config)
        {
            // Both references are updated together, so the properties and ScannerIO always see the
            // same configuration.
            m_Config = config;
            m_ScannerIO.Config = config;
        }
        internal static int HW_GEN = 3;
    }
}
