/*
 * Sends a Cavro "S" command with the required Speed value, so 40 becomes "S40"; CavroPump runs it
 * non-terminating, so it only starts the shared command.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroSetSpeed : CavroBase
    {
        [RequiredArgument]
        public InArgument<Int32> Speed { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "S" + Speed.Get(context).ToString();
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
