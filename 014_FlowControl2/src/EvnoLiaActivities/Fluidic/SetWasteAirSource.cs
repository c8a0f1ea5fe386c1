/*
 * Switches the waste air source between atmosphere and the vacuum pump by driving a binary valve
 * through BinaryValveBase. The constructor binds the base signals to the PM_VacuumPump valve.
 * Execute turns Source into an on/off state and calls the base Execute in Activation mode.
 */
namespace EvnoLiaActivities.Fluidic
{
    using System.Activities;
    using System.Activities.Tracking;
    using System.ComponentModel;
    using System.Data.OleDb;
    using PelriNo;
    using TalviTo.DeviceFactory;
    using TalviTo.DeviceInterfaces;
    using nCounterHW.Shared.Types;
    using TalviTo.MicroFluidicsLib;

    [Designer(typeof(SetWasteAirSourceDesigner))] 
    public class SetWasteAirSource : BinaryValveBase
    {
        public SetWasteAirSource()
        {
            // The target valve is fixed at construction. It does not depend on Source.
            this.SetSignalsTo(ValveName.PM_VacuumPump);
            Source = WasteAirSource.ATM;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }
        public WasteAirSource Source { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            // VacuumPump maps to true (valve active). ATM, and any other source, maps to false.
            bool bValveState = Source == WasteAirSource.VacuumPump;

            Execute(context, BinaryValveBase.ToggleMode.Activation, bValveState);
        }
    }
}
