/*
 * Switches valves on or off according to OnOffValue, taking valve numbers from the comma list in
 * Signals or from the computed SignalCalculated, through the base Execute in Activation mode.
 */
using System;
using System.Activities;
using System.ComponentModel;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(PelriNo.BinaryValveDesigner))]
    public class BinaryValve : BinaryValveBase
    {
        public Boolean OnOffValue { get; set; }
        public string Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }

        public InArgument<int> SignalCalculated
        {
            get { return m_SignalCalculated; }
            set { m_SignalCalculated = value; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            // True calls the device's Activate, false its Deactivate.
            Execute(context, BinaryValveBase.ToggleMode.Activation, OnOffValue);
        }
    }
}
