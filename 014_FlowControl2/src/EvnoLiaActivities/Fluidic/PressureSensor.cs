/*
 * Starts or stops pressure monitoring through the workflow's MonitorExtension. OnOff chooses
 * between StartPressureMonitor, which receives IntervalMS, and EndPressureMonitor. If no
 * MonitorExtension is registered, the activity only reports its info.
 */
namespace EvnoLiaActivities.Fluidic
{
    using System;
    using System.Activities;
    using TalviTo.SystemLib;

    public class PressureSensor : EvnoLiaNativeActivity
    {
        public bool OnOff { get; set; }
        /// <summary>
        /// The polling interval defaults to 250 ms. It is handed to StartPressureMonitor unchanged,
        /// because the setter does no range check.
        /// </summary>
        private int _Interval = 250;
        public int IntervalMS
        {
            get
            {
                return _Interval;
            }
            set
            {
                _Interval = value;
            } 
        }
        
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());
                
                // If the extension is absent, neither call is made and no error is raised.
                if (this._Context.GetExtension<MonitorExtension>() != null)
                {
                    if (OnOff)
                    {
                        this._Context.GetExtension<MonitorExtension>().StartPressureMonitor(IntervalMS);
                    }
                    else
                    {
                        this._Context.GetExtension<MonitorExtension>().EndPressureMonitor();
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
