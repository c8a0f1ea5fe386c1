/*
 * Workflow activity that logs its inputs, obtains a valve through GetNativeValve and resets all
 * valves. It fails the activity when the device returns anything but SUCCESS.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Activities.Tracking;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using System.Windows;
using PelriNo;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(CommentDesigner))]
    public class ResetAllValves : EvnoLiaNativeActivity
    {
        public ResetAllValves(): base()
        {          
        }

        /// <summary>
        /// Redeclares DeviceIndex so it is neither shown in the property grid nor written out when
        /// the workflow is serialized.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public String DeviceIndex { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                var valve = GetNativeValve();
                var returnCode = valve.ResetAllValves();
                if (returnCode != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Valve activation: " + returnCode);
                }
            }
            catch (Exception ex)
            {
                // UnhandledError runs first, then the bare throw rethrows the original exception
                // with its stack trace, so the workflow faults.
                UnhandledError(ex);
                throw;
            }
        }
    }
}
