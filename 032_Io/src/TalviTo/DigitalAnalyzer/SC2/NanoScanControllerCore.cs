using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;

using TalviTo.IO;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.CC;


namespace TalviTo.DigitalAnalyzer.SC2
{
    public partial class NanoScanController
    {

        #region Private Data

        // controller
        private MainController m_Controller;

        // error state
        private string m_Error;

        // startup called state
        private bool m_StartupCalled;

        // run logger
        private Logger m_RunLogger;

        #endregion


        #region Public API

        public NanoScanController()
        {
            NanoStartupTask startupTrigger = new NanoStartupTask();
            startupTrigger.m_OnReportCompletion = StartupAsyncReportCompletion;
            startupTrigger.m_OnReportProgress = StartupAsyncReportProgress;
            // Startup info goes to the scan info handler, so both tasks report info through one
            // callback.
            startupTrigger.m_OnReportInfo = ScanAsyncReportInfo;

            NanoScanTask scanTrigger = new NanoScanTask();
            scanTrigger.m_OnReportCompletion = ScanAsyncReportCompletion;
            scanTrigger.m_OnReportProgress = ScanAsyncReportProgress;
            scanTrigger.m_OnReportImage = ScanAsyncReportImage;
            scanTrigger.m_OnReportInfo = ScanAsyncReportInfo;

            // create main controller
            m_Controller = new MainController(startupTrigger, scanTrigger);

            // no error state to start with            
            m_Error = null;

            // setup no called yet
            m_StartupCalled = false;
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }


        /// <summary>
        /// Logger for run events; passed on to the main controller.
        /// </summary>
        public Logger RunLogger
        {
            get
            {
                return m_RunLogger;
            }
            set
            {
                m_RunLogger = value;
                // Also hands the logger to the main controller so both log to the same run logger.
                if (m_Controller != null)
                {
                    m_Controller.RunLogger = value;
                }
            }
        }


        /// <summary>
        /// Determines maximum cell pool size with default FOV pattern.
        /// </summary>
        public int DetermineMaxFovCount()
        {
            NanoCheckerBoard board = null;
            // Any value above zero selects the max checkerboard, the same rule
            // SettingsReader.DetermineSPFPath uses.
            if (m_Controller.Settings.Config.Settings.ResolutionMaxEnabled > 0)
            {
                board = m_Controller.Settings.Local.CheckerBoardMax;
            }
            else
            {
                board = m_Controller.Settings.Local.CheckerBoardDefault;
            }
            return (board.DetermineActiveItemCount());
        }


        /// <summary>
        /// Determines maximum fov count for input SPF file.
        /// </summary>
        public int DetermineMaxFovCount(string spfPath)
        {
            NanoCheckerReader reader = new NanoCheckerReader();
            bool bOK = reader.Read(spfPath);
            // On a failed read, Error is set and 0 is returned, so a zero count alone does not
            // tell failure from an empty board.
            if (!bOK)
            {
                m_Error = reader.Error;
                return 0;
            }
            return (reader.Board.DetermineActiveItemCount());
        }


        /// <summary>
        /// Gets the NanoScanner (Control Software) interface.
        /// </summary>
        public NanoScanner GetNanoScanner()
        {
            // This needs IsInitialized, while GetSystemController and GetMainController need
            // IsSetup instead.
            if (m_Controller.IsInitialized)
            {
                return m_Controller.Scanner;
            }
            m_Error = "Scanner not yet initialized";
            return null;
        }


        /// <summary>
        /// Gets the SystemController (Gen3 CC) interface.
        /// </summary>
        public ISystemController GetSystemController()
        {
            if (m_Controller.IsSetup)
            {
                return m_Controller.SystemController;
            }
            m_Error = "System not yet setup";
            return null;
        }


        /// <summary>
        /// Gets the MainController interface.
        /// </summary>
        public MainController GetMainController()
        {
            if (m_Controller.IsSetup)
            {
                return m_Controller;
            }
            m_Error = "Main Controller not yet setup";
            return null;
        }


        /// <summary>
        /// Gets cartridge state for input stage index.
        /// </summary>
        public CartridgeState GetState(int slotIndex)
        {
            CartridgeState state = CartridgeState.Undefined;
            // slotIndex is not range-checked, so an index outside the array throws
            // IndexOutOfRangeException; an empty slot gives Undefined.
            CartridgeModel cartridge = m_Controller.Cartridges[slotIndex];
            if (cartridge != null)
            {
                state = cartridge.m_State;
            }
            return state;
        }

        #endregion


        #region Setup Methods

        /// <summary>
        /// Setup NanoScanner for client usage post-Connect: Default, no fluidic init
        /// </summary>
        public bool Setup()
        {
            return Setup(false);
        }


        /// <summary>
        /// Setup NanoScanner for client usage post-Connect: option to include fluidic init.
        /// </summary>
        public bool Setup(bool bInitFluidics)
        {
            // On failure the controller's own error text is copied into Error.
            if (!m_Controller.Setup(bInitFluidics))
            {
                m_Error = m_Controller.Error;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if stage is safe
        /// </summary>
        public bool IsStageSafe()
        {
            // Only ISTATE.TRUE counts as safe; every other state returns false.
            return (ISTATE.TRUE == Scanner.IsStageSafe());
        }

        /// <summary>
        /// Shutdown NanoScanner control software default: no HW power off.
        /// </summary>
        public bool Shutdown()
        {
            return Shutdown(false);
        }


        /// <summary>
        /// Shutdown NanoScanner control software: with option to power off.
        /// </summary>
        public bool Shutdown(bool bPowerOffHW)
        {
            // Every step is tried even after an earlier one fails; bOK collects the result and
            // Error holds the last failure message.
            bool bOK = true;

            // cannot allow shutdown while actively scanning
            if (this.IsBusy)
            {
                m_Error = "Cannot shutdown IC SW while scanning.";
                return false;
            }
            
            // disable system level communications; note that restarting SW does not require restarting HW as long as HW remains powered
            if (bPowerOffHW)
            {
                // Power off needs a SystemController; without one, the disconnect below is skipped
                // too and false is returned.
                if (m_Controller.SystemController != null)
                {
                    if (m_Controller.SystemController.SystemStop() != IRESULT_CODE.IRESULT_SUCCESS)
                    {
                        m_Error = "Failed to power down IC HW.";
                        bOK = false;
                    }
                }
                else
                {
                    m_Error = "Cannot power down IC HW without initialized IC SW.";
                    bOK = false;
                }
            }

            // SW will remain initialized following failed power down
            if (m_Controller.SystemController != null)
            {
                // Disconnect is still tried after a failed SystemStop.
                if (m_Controller.SystemController.Disconnect() != IRESULT_CODE.IRESULT_SUCCESS)
                {
                    m_Error = "Failed to shutdown IC SW.";
                    bOK = false;
                }
            }
            return bOK;
        }

        #endregion Setup Methods


        /// <summary>
        /// Moves stage to the Load position.
        /// </summary>
        public bool UnloadCartridges()
        {
            bool bOK = m_Controller.UnloadCartridges();
            if(!bOK)
            {
                // A fixed message is stored here; the controller's error text is not copied.
                m_Error = "Failed to move stage to the load position";
            }
            return bOK;
        }
    }
}
