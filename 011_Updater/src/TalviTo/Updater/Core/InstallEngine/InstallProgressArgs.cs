namespace TalviTo.Updater.Core.InstallEngine
{
   public class InstallProgressArgs
    {
        private string _message;

        internal InstallProgressArgs()
        {
        }

        /// <summary>
        /// Every field except the message is copied, so the copy's Message falls back to the
        /// generated text until one is set.
        /// </summary>
        internal InstallProgressArgs(InstallProgressArgs existing)
        {
            CurrentProgress = existing.CurrentProgress;
            TotalProgess = existing.TotalProgess;
            ActionName = existing.ActionName;
            ActionData = existing.ActionData;
            CurrentStepProgress = existing.CurrentStepProgress;
            TotalSteps = existing.TotalSteps;
        }

        /// <summary>
        /// Gets or sets the current progress.
        /// </summary>
        /// <value>The current progress.</value>
        public int CurrentProgress { get; set; }

        /// <summary>
        /// Gets or sets the total progess.
        /// </summary>
        /// <value>The total progess.</value>
        public int TotalProgess { get; set; }

        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        /// <value>The name of the action.</value>
        public string ActionName { get; set; }

        /// <summary>
        /// Gets the action data.
        /// </summary>
        /// <value>The action data.</value>
        public string ActionData { get; set; }

        /// <summary>
        /// Gets the current step progress.
        /// </summary>
        /// <value>The current step progress.</value>
        public int CurrentStepProgress { get; set; }

        /// <summary>
        /// Gets the total steps.
        /// </summary>
        /// <value>The total steps.</value>
        public int TotalSteps { get; set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                // A null or empty message means the text is built from the step counts. Setting ""
                // restores that behaviour.
                if (string.IsNullOrEmpty(_message))
                {
                    // Step 0 means no update has started yet.
                    if (CurrentStepProgress == 0)
                        return "Preparing to Install Updates";
                    // For example, CurrentStepProgress 2 and TotalSteps 5 give "Installing Update
                    // 2 of 5".
                    return string.Format("Installing Update {0} of {1}", CurrentStepProgress, TotalSteps);
                }
                return _message;
            }
            set { _message = value; }
        }
    }
}
