using System;
using log4net;
using TalviTo.DeviceInterfaces;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;


namespace TalviTo.MicroFluidicsLib
{
    /// <summary>
    /// Owns the two pumps, the two magnet motors and the valve bank, all built with the same
    /// simulate flag.
    /// </summary>
    public class MicroFluidicsClass
    {

        public LiquidPump BufferPump { get; private set; }
        public LiquidPump ImmobolizationPump { get; private set; }
        public SingleAxisMotor Magnet1 { get; private set; }
        public SingleAxisMotor Magnet2 { get; private set; }
        public BinaryValve Valves { get; private set; }
        
        private readonly ILog _logger = LogManager.GetLogger(typeof (MicroFluidicsClass));
        private bool m_Simulate;

        public MicroFluidicsClass(bool bSimulate)
        {
            BufferPump = new LiquidPump(bSimulate);
            ImmobolizationPump = new LiquidPump(bSimulate);
            Magnet1 = new SingleAxisMotor(bSimulate);
            Magnet2 = new SingleAxisMotor(bSimulate);
            Valves = new BinaryValve(bSimulate);
            m_Simulate = bSimulate;
        }

        /// <summary>
        /// Builds a new interface on every call: the mock one when simulating, the hardware one
        /// otherwise.
        /// </summary>
        private ISystemInterface GetSIB()
        {
            ISystemInterface sib;
            if (!m_Simulate)
                sib = new SystemInterfaceCreator().Create();
            else
                sib = new MockSystemInterfaceCreator().Create();
            return sib;
        }

        private RESULT EnableCopleyController(COPLEY_DEVICE device, bool enable)
        {
            return GetSIB().EnableCopleyController(device, enable);
        }

        public RESULT InitAndStart()
        {
            _logger.Info("Fluidic motors: init and start - START");
            // Init the MicroFluidics libary
            RESULT thisResult;
            // After the first call in the process, this returns OK without touching the config
            // again.
            thisResult = MicroFluidicsLibrary.Instance.Init();
            if (thisResult != RESULT.RESULT_OK)
                return thisResult;

            // Valves to waste
            try
            {
                // Valves go to waste before any pump or magnet starts. Each step returns on its
                // first failure, so later devices stay uninitialised and earlier ones are left
                // running.
                if (!ClearValvesToWasteEx())
                    return RESULT.RESULT_SIB_DRIVER_INIT_ERROR;
            }
            catch (Exception e)
            {
                // An exception from the valve calls becomes an unhandled-error result rather than
                // propagating.
                _logger.Info("Failed to assert waste valve state: " + e.Message);
                return RESULT.RESULT_SIB_UNHANDLED_ERROR;
            }

            // Init and Start the PumpA 
            BufferPump.SetPumpType(LiquidPump.PumpType.BufferPump);
            thisResult = BufferPump.InitPump_Core();
            if (thisResult != RESULT.RESULT_OK)
                return thisResult;

            // Init and Start the PumpB
            ImmobolizationPump.SetPumpType(LiquidPump.PumpType.ImmobilizePump);
            thisResult = ImmobolizationPump.InitPump_Core();
            if (thisResult != RESULT.RESULT_OK)
                return thisResult;

            // Init and Start Magnet1
            Magnet1.DeviceIndex = "1";
            thisResult = Magnet1.Init_Core();
            if (thisResult != RESULT.RESULT_OK)
                return thisResult;

            // Init and Start Magnet2
            Magnet2.DeviceIndex = "2";
            thisResult = Magnet2.Init_Core();
            if (thisResult != RESULT.RESULT_OK)
                return thisResult;
            
            _logger.Info("Fluidic motors: init and start - END");
            return RESULT.RESULT_OK;
        }

        /// <summary>
        /// Clears the valves to the waste valve, making sure all other valves are closed.
        /// <para />
        /// This should essentially prepare the fluidics system for communication with the waste reservoir (i.e. 'open')
        /// </summary>
        /// <returns>success</returns>
        public bool ClearValvesToWasteEx()
        {
            bool success = true;
            const int WASTE_VALVE_ADDRESS = 17;

            // Addresses run 1 to 34 (index 0 gives 1, index 33 gives 34). This includes the waste
            // valve, which is closed here and reopened below.
            int[] valvesToClose = new int[34];
            for (int i = 0; i < valvesToClose.Length; i++)
            {
                valvesToClose[i] = i + 1;
            }

            DEVICE_RESULT deactivateResult = Valves.Deactivate(valvesToClose);
            if (deactivateResult != DEVICE_RESULT.DEVICE_RESULT_SUCCESS)
                success = false;

            // Runs even if the deactivate call failed. The method returns false if either call
            // fails.
            DEVICE_RESULT activateResult = Valves.Activate(new[] { WASTE_VALVE_ADDRESS });
            if (activateResult != DEVICE_RESULT.DEVICE_RESULT_SUCCESS)
                success = false;

            return success;
        }

        /// <summary>
        /// Via GetStatus(), queries for all fluidics valve states to confirm that each valve is closed
        /// <para />
        /// EXPECTED STATE FOR IDLE: The only valve that should be opened is the waste valve
        /// <returns><c>true</c>, if state is as expected, <c>false</c> otherwise.</returns>
        /// </summary>
        private bool CheckValvesOpenToWaste()
        {
            bool expectHasWasteOnly = false;
            int WASTE_VALVE_ADDRESS = 17;
            int[] openValves;
            int[] closedValves;

            DEVICE_RESULT statusResult = Valves.GetStatus(out openValves, out closedValves);
            if (statusResult != DEVICE_RESULT.DEVICE_RESULT_SUCCESS)
                throw new Exception("Could not get valve status.");

            // False if no valve is open, or if any valve besides waste is open. A failed status
            // query throws instead of returning false.
            if (openValves.Length == 1 && openValves[0] == WASTE_VALVE_ADDRESS)
                expectHasWasteOnly = true;

            return expectHasWasteOnly;
        }
    }
}
