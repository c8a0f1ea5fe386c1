/*
 * Sends a Cavro "M" command with the required Milliseconds value, so 1500 becomes "M1500";
 * CavroPump uses this as the terminating step that sends its whole chain.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroDelay : CavroBase
    {

        [RequiredArgument]
        public InArgument<Int32> Milliseconds { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "M" + Milliseconds.Get(context).ToString();
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
