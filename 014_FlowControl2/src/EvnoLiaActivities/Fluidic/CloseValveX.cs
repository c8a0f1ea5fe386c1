/*
 * Closes the single valve whose number comes from the SignalCalculated argument; with no Signals
 * property, m_Signals stays empty and ParseValveNumbers uses the computed value.
 */
using System.Activities;
using System.ComponentModel;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(PelriNo.OpenValveXDesigner))]
    public class CloseValveX : BinaryValveBase
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }
        public InArgument<int> SignalCalculated
        {
            get { return m_SignalCalculated; }
            set { m_SignalCalculated = value; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            // FlowState mode with false issues a device Close.
            Execute(context, BinaryValveBase.ToggleMode.FlowState, false);
        }
    }
}
