/*
 * Sends a Cavro "J" command carrying the required TTLOutput value, so 5 becomes "J5", through the
 * shared command buffer and sending path of CavroBase.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroAuxiliaryOutput : CavroBase
    {

        [RequiredArgument]
        public InArgument<Int32> TTLOutput { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "J" + TTLOutput.Get(context).ToString();
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
