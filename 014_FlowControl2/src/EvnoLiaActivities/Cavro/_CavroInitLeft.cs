/*
 * Sends the Cavro "Y" command through CavroBase, prefixed with "/" and DeviceIndex when it starts
 * a new command, as in "/1Y".
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public class CavroInitLeft : CavroBase
    {
        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                this.CommandText = "Y";
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
