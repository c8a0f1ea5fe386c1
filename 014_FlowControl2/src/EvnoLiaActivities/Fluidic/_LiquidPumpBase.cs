/*
 * Provides shared helpers for pump activities that get their pump and valve controllers from
 * factories. Each helper refreshes the factory's static Simulate flag from the workflow
 * configuration before every creation. SetupPump routes the controller's status messages into
 * OutputStatus and sets its DeviceIndex. The valve helpers read the open valves or deactivate a
 * configured list.
 */
using System;
using System.Windows;
using System.Activities;
using System.Linq;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.DeviceFactory;

namespace EvnoLiaActivities.Fluidic
{
    public class LiquidPumpBase : EvnoLiaNativeActivity
    {
        public LiquidPumpBase()
            : base()
        {
            this.DeviceIndex = "1";
            this.DeviceIndexRequired = true;
        }

        public TalviTo.DeviceInterfaces.ILiquidPump SetupPump()
        {
            TalviTo.DeviceFactory.LiquidPumpFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

            var PumpController = TalviTo.DeviceFactory.LiquidPumpFactory.ConfigFactory();
            PumpController.baseObj.OnStatusMsg += new TalviTo.DeviceInterfaces.StatusMsg(this.OutputStatus);
            PumpController.DeviceIndex = this.DeviceIndex;

            return PumpController;
        }

        internal void SetValvesToSafeWaste()
        {
            TalviTo.DeviceFactory.BinaryValveFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

            var ValveController = TalviTo.DeviceFactory.BinaryValveFactory.ConfigFactory();

            // ValvesOffWaste is a comma-separated list: "3, 4" parses to {3, 4}, while an empty
            // entry makes int.Parse throw.
            var valveList = WorkflowConfiguration.ReadGeneral("ValvesOffWaste").Split(',');

            int[] valves = valveList.Select<string, int>(x => int.Parse(x)).ToArray();

            var res = ValveController.Deactivate(valves);

            if (res != TalviTo.DeviceInterfaces.DEVICE_RESULT.SUCCESS)
            {
                throw new Exception("Error during Valve deactivation: " + res);
            }
        }

        internal bool CheckValvesSafe()
        {
            bool bResult = true;

            TalviTo.DeviceFactory.BinaryValveFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

            var ValveController = TalviTo.DeviceFactory.BinaryValveFactory.ConfigFactory();
            int[] open, close;

            var res = ValveController.GetStatus(out open, out close);

            if (res != TalviTo.DeviceInterfaces.DEVICE_RESULT.SUCCESS)
            {
                throw new Exception("Error during Valve check safe state: " + res);
            }

            // Returns false only when exactly one valve is open and it is the WasteValve; no open
            // valves, several open valves, or one other valve all count as safe. The Length test
            // guards open[0].
            if ((open.Length > 0) && open[0] == Convert.ToInt32(WorkflowConfiguration.ReadGeneral("WasteValve")) && open.Length == 1)
                bResult = false;

            return bResult;
        }
    }
}
