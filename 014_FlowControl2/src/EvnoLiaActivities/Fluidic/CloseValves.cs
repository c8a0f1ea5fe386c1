/*
 * Closes every valve in the comma-separated Signals list, e.g. "3,5", which CacheMetadata requires
 * to lie between 1 and 34.
 */
using System.Activities;
using System.ComponentModel;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(PelriNo.OpenValvesDesigner))]
    public class CloseValves : BinaryValveBase
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }
        public string Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            // FlowState mode with false maps to the device Close call.
            Execute(context, BinaryValveBase.ToggleMode.FlowState, false);
        }
    }
}
