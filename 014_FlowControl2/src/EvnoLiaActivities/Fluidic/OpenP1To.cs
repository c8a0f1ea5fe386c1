/*
 * A workflow activity that sets the P1 valve to a chosen position. Execute stores the context and
 * reports the activity info. It then gets the valve from GetNativeValve and calls OpenP1To with
 * the Valve property. Any result other than SUCCESS is thrown as an exception, and the catch block
 * passes every exception to UnhandledError before rethrowing it, so the activity faults.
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

    [Designer(typeof(OpenPXToDesigner))] 
    public class OpenP1To : EvnoLiaNativeActivity
    {
        public OpenP1To()
        {
            // The position defaults to CM. The workflow or designer can set another value before
            // the activity runs.
            Valve = ValveNameP1.CM;
        }


        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }
        public ValveNameP1 Valve { get; set; }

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
                // The device result carries the failure reason, and it is embedded in the
                // exception text so the logged message names the code.
                DEVICE_RESULT deviceResult = valve.OpenP1To(Valve);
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
