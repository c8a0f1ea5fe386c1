/*
 * Sends the Cavro "Z" command through CavroBase; starting a new command on device 1 it becomes
 * "/1Z" before the delimiter.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public class CavroInitRight : CavroBase
    {
        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "Z";
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
