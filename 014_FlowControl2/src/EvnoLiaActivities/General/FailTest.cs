/*
 * Flags the run as failed by filling the FailTestExtension with run status, required user action,
 * message and pause flag, and can pause the workflow. Nothing is recorded when SimulateFailTest is
 * on or no extension is registered.
 */
using System;
using System.Activities;
using System.Activities.Tracking;
namespace EvnoLiaActivities.General
{
    public sealed class FailTest : EvnoLiaNativeActivity
    {	
        [RequiredArgument]
        public FailTestExtension.RUN_STATUS RunStatus { get; set; }
        public FailTestExtension.USER_ACTION_REQUIRED UserAction { get; set; }
        [RequiredArgument]
        public string Message { get; set; }
        public Boolean Pause { get; set; }
        /// <summary>
        /// Must be true because Execute may create a bookmark, and the workflow runtime rejects
        /// bookmarks from activities that cannot induce idle.
        /// </summary>
        protected override Boolean CanInduceIdle
        {
            get { return true; }
        }
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Pausing without a user action fails validation, so a paused run always states what
            // the user must do.
            if (Pause && UserAction == FailTestExtension.USER_ACTION_REQUIRED.NONE)
            {
                metadata.AddValidationError("User Action is required if Pausing");
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            _Context = context;
            OutputStatus(ActivityInfo());

            if (!WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateFailTest) && _Context.GetExtension<FailTestExtension>() != null)
            {
                _Context.GetExtension<FailTestExtension>().TestFailed = true;
                _Context.GetExtension<FailTestExtension>().RunStatus = RunStatus;
                _Context.GetExtension<FailTestExtension>().UserAction = UserAction;
                _Context.GetExtension<FailTestExtension>().Message = Message;
                _Context.GetExtension<FailTestExtension>().Pause = Pause;

                if (Pause)
                {
                    // The bookmark has no callback, so the workflow goes idle until "FailTest" is
                    // resumed. The tracking record hands the filled extension to the tracking
                    // participants.
                    _Context.CreateBookmark("FailTest");

                    var record = new CustomTrackingRecord("FailTest")
                    {
                        Data =
                        {
                            { "FailTestExtension", _Context.GetExtension<FailTestExtension>() }
                        }
                    };
                    context.Track(record);
                }
            }
        }
    }
}
