/*
 * Computes one summary figure, chosen by Metric, over a single sensor's pressure history from
 * StartTime onward, and writes it to Result. The value comes from the MonitorExtension's
 * PressureHistories for the selected Sensor. Summarizing happens only while the extension's
 * PressureTimer exists and is enabled. If the extension, the running timer or the sensor history
 * is missing, Result is left unset and nothing is logged beyond the activity info.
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
    using EvnoLiaActivities.Base;

    [Designer(typeof(PressureSummaryDesigner))] 
    public class PressureSummary : EvnoLiaNativeActivity
    {
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceIndex { get; set; }

        private MonitorExtension.PressureSensorEnum _Sensor;
        public MonitorExtension.PressureSensorEnum Sensor
        {
            get { return _Sensor; }
            set { _Sensor = value; }
        }

        /// <summary>
        /// Metric is a plain property, not an InArgument, so it is fixed when the workflow is
        /// designed. It selects the kind of summary that SummarizeValuesSince computes.
        /// </summary>
        [RequiredArgument] public SensorHistory.Metric Metric { get; set; }
        [RequiredArgument] public InArgument<DateTime> StartTime { get; set; }
        [RequiredArgument] public OutArgument<double> Result { get; set; }


        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                MonitorExtension monitorExtension = _Context.GetExtension<MonitorExtension>();
                if (monitorExtension != null)
                {
                    // An enabled timer is treated as the sign that pressure readings are still
                    // being collected.
                    if (monitorExtension.PressureTimer != null && monitorExtension.PressureTimer.Enabled)
                    {
                        SensorHistory sensorHistory = monitorExtension.PressureHistories.GetHistory(_Sensor);
                        if (sensorHistory != null)
                        {
                            // Only values recorded since this time are included in the summary.
                            DateTime timeSinceStart = StartTime.Get(_Context);
                            double result = sensorHistory.SummarizeValuesSince(Metric, timeSinceStart);
                            Result.Set(_Context, result);

                            // The result is logged to three decimal places. For example, 1.23456
                            // is shown as "1.235", while Result keeps the full value.
                            OutputStatus(string.Format("PressureSummary Result = {0:0.000}", result));
                        }
                    }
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
