/*
 * Waits for a pressure sensor's readings to settle. The workflow's MonitorExtension must already
 * be sampling pressure, and GetHistory only returns the chosen sensor's history while the
 * monitor's timer is enabled. Execute polls that history every CheckPeriodMS and compares each
 * latest reading with the one from the previous poll. It stops when the change falls below
 * PressureDeltaThreshold or once TimeoutSec has passed. Reaching the timeout is only reported as
 * status; it does not raise an error.
 */
using System;
using System.Activities;
using System.ComponentModel;
using EvnoLiaActivities.Base;
using PelriNo;


namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(WaitForPressureDecayDesigner))]
    public sealed class WaitForPressureDecay : EvnoLiaNativeActivity
    {
        #region Private Member Variables
        private int _TimeoutSec = 30;           // Default timeout, in seconds.
        private int _CheckPeriodMS = 500;       // Default read period, in milliseconds.
        private double _PressureDeltaThreshold = 0.05;   // Pressure difference threshold, in atms
        /// <summary>
        /// Chooses which sensor history GetHistory takes from the monitor's PressureHistories.
        /// </summary>
        private MonitorExtension.PressureSensorEnum _Sensor;
        #endregion  // Private Member Variables


        #region Properties
        /// <summary>
        /// These attributes hide the property from the designer's property grid and from designer
        /// serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string DeviceIndex { get; set; }


        public MonitorExtension.PressureSensorEnum Sensor
        {
            get { return _Sensor; }
            set { _Sensor = value; }
        }



        public int CheckPeriodMS
        {
            get { return this._CheckPeriodMS; }
            set { this._CheckPeriodMS = value; }
        }


        public int TimeoutSec
        {
            get { return this._TimeoutSec; }
            set { this._TimeoutSec = value; }
        }


        public double PressureDeltaThreshold
        {
            get { return this._PressureDeltaThreshold; }
            set { this._PressureDeltaThreshold = value; }
        }


        #endregion  // Properties


        #region Overrides

        /// <summary>
        /// Returns PressureHistory object or null if not active.
        /// </summary>
        /// <param name="mExt"></param>
        /// <returns></returns>
        private SensorHistory GetHistory(MonitorExtension mExt)
        {
            // Returns null when there is no extension, no pressure timer, or a timer that is
            // stopped. Execute turns that null into an exception.
            if (mExt != null && mExt.PressureTimer != null && mExt.PressureTimer.Enabled)
            {
                return mExt.PressureHistories.GetHistory(_Sensor);
            }
            return null;
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatusNow(this.ActivityInfo());
                MonitorExtension mExt = this._Context.GetExtension<MonitorExtension>();
                SensorHistory pressHist = GetHistory(mExt);
                if (pressHist == null)
                {
                    throw new Exception("Active PressureHistory object not found.");
                }
                mExt.AddSummaryReading(this._Sensor);   // Must be called within an Execute() method.

                // This baseline is captured before the first sleep, so the first comparison covers
                // one full check period.
                SensorReading prevReading = pressHist.LastReading;
                TimeSpan timeoutSpan = TimeSpan.FromSeconds(TimeoutSec);

                DateTime startTimer = DateTime.Now;
                while (true)
                {
                    // Sleeping here blocks the workflow thread for the whole wait, which can last
                    // up to about TimeoutSec plus one period.
                    System.Threading.Thread.Sleep(this._CheckPeriodMS);
                    TimeSpan elapsedSpan = DateTime.Now - startTimer;
                    SensorReading latest = pressHist.LastReading; 

                    // Example: a previous reading of 1.20 and a latest reading of 1.23 give 0.03.
                    // That is below the default 0.05, so the pressure counts as stable.
                    double difference = Math.Abs(latest.Value - prevReading.Value);
                    this.OutputStatusNow(string.Format("Pressure delta = {0:0.000}", difference));

                    // Stability is tested before the timeout, so a stable reading on the poll that
                    // also passes the timeout still counts as stable.
                    if (difference < PressureDeltaThreshold)
                    {
                        this.OutputStatusNow(string.Format("Pressure stable after {0:0.0} seconds.", elapsedSpan.TotalSeconds));
                        break;
                    }
                    else if (elapsedSpan > timeoutSpan)
                    {
                        // The loop exits and the activity completes normally, so later steps run
                        // even though the pressure never settled.
                        this.OutputStatusNow(string.Format("Timeout: Pressure not stable after {0} seconds.", (int)timeoutSpan.TotalSeconds));
                        break;
                    }
                    // Each poll compares consecutive readings, not the reading taken at the start.
                    // Slow steady drift can therefore pass as stable.
                    prevReading = latest;
                }
            }// try
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }

        }
        #endregion  // Overrides
    }
}
