namespace EvnoLiaActivities.General
{
    using System;
    using System.Activities;
    using System.Activities.Tracking;

    /// <summary>
    /// Pause for UI invocation and device input.  Useful for allowing the workflow thread to continue
    /// without waiting for additional UI input needed to drive the instrument.
    /// </summary>
    public sealed class PauseForUI : System.Activities.NativeActivity
    {
        /// <summary>
        /// Gets or sets Message to display when the workflow pauses.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Allow activity to induce idle
        /// </summary>
        protected override bool CanInduceIdle
        {
            // A workflow activity that creates bookmarks must return true here, or the runtime
            // rejects it.
            get { return true; }
        }       

        /// <summary>
        /// Perform bookmark and send pause message
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        protected override void Execute(NativeActivityContext context)
        {
            // The bookmark has no callback. The workflow stays idle until the host resumes the
            // bookmark named "PauseForUI".
            context.CreateBookmark("PauseForUI");
            // The pause message is tracked after the bookmark exists, so the UI is told only once
            // the workflow is really waiting.
            this.SendPauseMsg(context);
        }

        /// <summary>
        /// Helper method to send pause message
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        private void SendPauseMsg(NativeActivityContext context)
        {
            string strMessage = "Workflow has been paused pending component input.  Please press F5 (Workflow -> Run) to resume when ready.";
            // A null or empty Message falls back to the default text above.
            if (!String.IsNullOrEmpty(this.Message))
            {
                strMessage = this.Message;
            }
            CustomTrackingRecord record = new CustomTrackingRecord("PauseMsg") { Data = { { "Message", strMessage } } };
            context.Track(record);
        }
    }
}
