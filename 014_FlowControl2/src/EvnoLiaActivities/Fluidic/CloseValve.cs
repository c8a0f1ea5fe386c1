/*
 * Closes one valve chosen by the ValveName enum, whose setter writes its integer value into the
 * base signal list. The constructor default of P2_CM keeps that list non-empty, so validation
 * passes.
 */
using System.Activities;
using System.ComponentModel;
using TalviTo.DeviceInterfaces;
using nCounterHW.Shared.Types;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(PelriNo.OpenValveDesigner))]
    public class CloseValve : BinaryValveBase
    {
        private ValveName m_ValveName;

        public CloseValve()
        {
            // Assigned through the setter, so m_Signals is set as well.
            ValveName = ValveName.P2_CM;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }

        public ValveName ValveName
        {
            get { return m_ValveName; }
            set
            {
                m_ValveName = value;
                SetSignalsTo(value);
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            Execute(context, BinaryValveBase.ToggleMode.FlowState, false);
        }
    }
}
