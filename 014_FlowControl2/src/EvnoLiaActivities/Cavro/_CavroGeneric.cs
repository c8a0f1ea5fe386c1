/*
 * Sends the caller's Command text through CavroBase with IsGenericCommand set, so the text is
 * always appended and a first command gets no "/" and DeviceIndex prefix.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroGeneric : CavroBase
    {
        [RequiredArgument]
        public InArgument<string> Command { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                IsGenericCommand = true;
                CommandText = Command.Get(context);
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
