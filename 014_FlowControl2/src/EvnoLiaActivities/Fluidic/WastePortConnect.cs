/*
 * Connects two ports on the waste manifold through the native valve object. Execute stores the
 * context and reports the activity info. It then calls Connect with Port1 and Port2. A result
 * other than SUCCESS becomes an exception. As in the other activities, the exception is reported
 * through UnhandledError and rethrown so the workflow faults.
 */
namespace EvnoLiaActivities.Fluidic
{
    using System;
    using System.Activities;
    using System.ComponentModel;
    using System.Data.OleDb;
    using PelriNo;
    using TalviTo.DeviceFactory;
    using TalviTo.DeviceInterfaces;
    using nCounterHW.Shared.Types;
    using TalviTo.MicroFluidicsLib;

    [Designer(typeof(ConnectWastePortsDesigner))] 
    public class ConnectWastePorts : EvnoLiaNativeActivity
    {
        public ConnectWastePorts()
        {
            // The default pair is W1 to W2. Both ports can be changed in the designer or the
            // workflow.
            Port1 = WasteManifoldPort.WM_W1;
            Port2 = WasteManifoldPort.WM_W2;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }
        public WasteManifoldPort Port1 { get; set; }
        public WasteManifoldPort Port2 { get; set; }
        

        /// <summary>
        /// Set activity implementation.
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                var valve = GetNativeValve();
                // The ports are passed in property order, so Port1 is the first argument. Whether
                // the order matters is decided by Connect.
                DEVICE_RESULT deviceResult = valve.Connect(Port1, Port2);
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Valve activation: " + deviceResult);
                }
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }

    }
}
