/*
 * Moves liquid with the configured pump controller: it checks the valve state, builds the
 * controller through SetupPump and runs one motion with the given volume, speed, direction, wait
 * flag and delay. A non-success result or a failed valve check throws. The catch reports the error
 * and then rethrows, so the workflow sees the failure.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Activities;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.DeviceFactory;
using PelriNo;

namespace EvnoLiaActivities.Fluidic
{
    [Designer(typeof(LiquidPumpDesigner))]
    public sealed class LiquidPump : LiquidPumpBase
    {
        private bool _Dispense = true;
        public bool Dispense { get { return this._Dispense; } set { this._Dispense = value; } }

        private bool _WaitForPumpAfter = true;
        public bool WaitForPumpAfter { get { return this._WaitForPumpAfter; } set { this._WaitForPumpAfter = value; } }

        public double Speed { get; set; } // In uL/min
        [RequiredArgument]
        public InArgument<Nullable<Double>> VolumeUL { get; set; }
        public bool OverrideValveCheck { get; set; }

        private int _Delay = 0;
        public int Delay { get { return this._Delay; } set { this._Delay = value; } }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                // Unsafe valves stop the motion unless OverrideValveCheck is set; CheckValvesSafe
                // itself throws when the valve status cannot be read.
                if (!CheckValvesSafe() && !OverrideValveCheck)
                {
                    throw new Exception("Valves not in safe state for pump operation.");
                }

                var PumpController = SetupPump();

                // .Value throws when VolumeUL evaluates to null, which reaches the catch like any
                // other failure.
                var res = PumpController.Motion(VolumeUL.Get(_Context).Value, Speed, Dispense, WaitForPumpAfter, Delay);
                if (res != TalviTo.DeviceInterfaces.DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during pump motion: " + res);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
