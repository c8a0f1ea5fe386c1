/*
 * Static helpers that read simulation flags and valve settings from the workflow configuration and
 * drive the system library and the binary valves. SetupSysLibObj builds a SystemLibrary and, as a
 * side effect, overwrites the options of the shared AnalyzerLibrary instance. The valve helpers
 * set the static BinaryValveFactory.Simulate flag before asking the factory for a valve.
 */
using System;
using System.Linq;
using System.Activities;
using TalviTo.DeviceInterfaces;
using TalviTo.DeviceFactory;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using TalviTo.Gen3.Core;
using TalviTo.AnalyzerLib;

namespace EvnoLiaActivities.Base
{
    public partial class CoreCalls
    {
        /// <summary>
        /// SimulateImaging covers the bottle and card readers, camera, optics and Z motion.
        /// Simulate covers the drawer, fan, power manager and clamp. SimulateSystem covers XY
        /// motion and sensors. The analyzer options live on the process-wide instance, so each call
        /// resets them for every user of AnalyzerLibrary.Instance.
        /// </summary>
        public static SystemLibrary SetupSysLibObj()
        {
            bool Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
            bool SimulateImaging = WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateImaging);
            bool SimulateSystem = WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateSystem);

            var SysClient = new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                clientName = "MicroFluidics",
                simulatingBottleManager = SimulateImaging,
                simulatingBottleReader = SimulateImaging,
                simulatingCardReader = SimulateImaging,
                simulatingDrawer = Simulate,
                simulatingFanControl = Simulate,
                simulatingPowerManager = Simulate
            });

            AnalyzerLibrary.Instance.libraryOptions = new AnalyzerLibrary.LibraryOptions 
            {
                simulatingBarcodeReader = SimulateImaging,
                simulatingCamera = SimulateImaging,
                simulatingDichroic = SimulateImaging,
                simulatingFilterWheel = SimulateImaging,
                simulatingLightengine = SimulateImaging,
                simulatingXYMotion = SimulateSystem,
                simulatingZMotion = SimulateImaging,
                simulatingClamp = Simulate,
                simulatingSensors = SimulateSystem
            };

            return SysClient;
        }

        public static void ClearValvesToWaste()
        {
            BinaryValveFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
            TalviTo.DeviceInterfaces.IBinaryValve internal_valve = BinaryValveFactory.ConfigFactory();

            // ValvesOffWaste must be a comma-separated list of integers; "3,5, 7" becomes {3, 5,
            // 7}, since int.Parse allows surrounding spaces. An empty item, for example from a
            // trailing comma, throws FormatException, and a missing setting makes Split fail on
            // null.
            string[] valvesToDeactivateAsString = WorkflowConfiguration.ReadGeneral("ValvesOffWaste").Split(new char[] { ',' });
            int[] valvesToDeactivate = valvesToDeactivateAsString.Select(x => int.Parse(x)).ToArray();
            var returnCode = internal_valve.Deactivate(valvesToDeactivate);
            if (returnCode != DEVICE_RESULT.SUCCESS)
            {
                throw new Exception("Error during Valve deactivation: " + returnCode);
            }
        }

        public static bool CheckValvesSafe()
        {
            var returnValue = true;
            BinaryValveFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
            TalviTo.DeviceInterfaces.IBinaryValve internal_valve = BinaryValveFactory.ConfigFactory();

            int[] activeValves; int[] powered;
            TalviTo.DeviceInterfaces.DEVICE_RESULT dr = internal_valve.GetStatus(out activeValves, out powered);
            if (dr != DEVICE_RESULT.SUCCESS)
            {
                throw new Exception("Error during Valve check safe state: " + dr);
            }

            // Only one state counts as unsafe: exactly one active valve, and it is the configured
            // WasteValve. With waste valve W, {W} gives false, while {W, 4} or no active valves
            // give true. The powered array is not consulted.
            if ((activeValves.Length > 0) && (activeValves[0] == Convert.ToInt32(WorkflowConfiguration.ReadGeneral("WasteValve"))) && (activeValves.Length == 1))
            {
                returnValue = false;
            }

            return returnValue;
        }
    }
}
