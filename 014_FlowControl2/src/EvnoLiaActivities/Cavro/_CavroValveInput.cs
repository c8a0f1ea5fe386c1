/*
 * Sends the Cavro "I" command to the device named by DeviceIndexCalculated.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroValveInput : CavroBase
    {

        [RequiredArgument]
        public InArgument<string> DeviceIndexCalculated { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "I";
                // Must be set before base.Execute, which uses DeviceIndex for the "/" prefix when
                // starting a command and for the idle poll.
                this.DeviceIndex = DeviceIndexCalculated.Get(context);
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
