/*
 * Exposes read-only status for the controller and forwards private accessors for the startup task,
 * scan task, scanner and cartridge slots to the wrapped MainController, so every part of this
 * class reads the same state.
 */
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.CC;


namespace TalviTo.DigitalAnalyzer.SC2
{
    public partial class NanoScanController
    {

        // ----- Public API Level -----

        public bool IsBusy
        {
            get
            {
                // True while either the scan job or the startup job is active; Shutdown refuses to
                // proceed while this holds.
                return (this.ScanTask.IsActive || this.StartupTask.IsActive);
            }
        }

        public bool IsInitialized
        {
            get
            {
                return m_Controller.IsInitialized;
            }
        }


        // ----- Private API Level -----

        private NanoStartupTask StartupTask
        {
            get
            {
                return m_Controller.StartupTask;
            }
        }

        private NanoScanTask ScanTask
        {
            get
            {
                return m_Controller.ScanTask;
            }
        }

        private NanoScanner Scanner
        {
            get
            {
                return m_Controller.Scanner;
            }
        }

        private CartridgeModel[] Cartridges
        {
            get
            {
                return m_Controller.Cartridges;
            }
        }

    } // CLASS

} // NAMESPACE
