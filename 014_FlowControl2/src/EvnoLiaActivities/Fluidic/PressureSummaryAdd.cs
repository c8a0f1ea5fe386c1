/*
 * Asks the workflow's MonitorExtension to add a summary reading for the selected pressure sensor.
 * The sensor comes from the Sensor property. If no MonitorExtension is registered, the call is
 * skipped without error. Any exception from the extension goes to UnhandledError and is rethrown.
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

    public class PressureSummaryAdd : EvnoLiaNativeActivity
    {
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }

        private MonitorExtension.PressureSensorEnum _Sensor;
        public MonitorExtension.PressureSensorEnum Sensor
        {
            get 
            { 
                return _Sensor; 
            }
            set { _Sensor = value; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                MonitorExtension monitorExtension = _Context.GetExtension<MonitorExtension>();
                if (monitorExtension != null)
                {
                    // The work is done entirely by the extension, and this activity passes only
                    // the sensor.
                    monitorExtension.AddSummaryReading(_Sensor);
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
