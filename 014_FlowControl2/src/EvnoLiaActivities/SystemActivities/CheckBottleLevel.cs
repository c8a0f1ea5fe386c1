/*
 * Activity that asks the SystemLibrary workflow extension whether a bottle type is low and writes
 * the answer to Low. When no such extension is registered, it fails unless the Simulate flag is
 * on; in that case it completes without setting Low.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Activities.Tracking;
using TalviTo.SystemLib;
using TalviTo.DeviceInterfaces;
using PelriNo;

namespace EvnoLiaActivities.SystemActivities
{
    public class CheckBottleLevel : EvnoLiaNativeActivity
    {
        [RequiredArgument]
        public nCounterHW.Shared.Types.BOTTLE_TYPE Bottle { get; set; }
        [RequiredArgument]
        public OutArgument<Boolean> Low { get; set; }

        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public String DeviceIndex { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                SystemLibrary systemLibrary = _Context.GetExtension<SystemLibrary>();
                if (systemLibrary != null)
                {
                    Boolean isLow = true;
                    nCounterHW.Shared.Types.RESULT ret = systemLibrary.IsBottleLow(Bottle, out isLow);
                    // Any result other than OK throws before Low is set, so the output is only
                    // written after a successful read.
                    if (ret != nCounterHW.Shared.Types.RESULT.OK)
                    {
                        throw new Exception("Error checking bottle level: " + ret);
                    }
                    Low.Set(_Context, isLow);

                    OutputStatus(string.Format("{0} bottle low = {1}", Bottle, isLow));
                }
                else if (!EvnoLiaActivities.WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    throw new Exception("No System Library Extension found");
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
