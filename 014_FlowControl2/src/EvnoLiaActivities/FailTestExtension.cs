using System.Activities;

namespace EvnoLiaActivities
{
    /// <summary>Workflow extension used to manage the fail test workflow items. </summary>
    public class FailTestExtension
    {
        // Workflow control constants
        public const string FAIL_TEST_BOOKMARK = "FailTest";

        // Various operation states the test can exist within
        public enum RUN_STATUS { READY, ERROR };
        public enum USER_ACTION_REQUIRED { NONE, INSERT_CARD, REMOVE_STICKER, ADD_STICKER, STICKER_CHECK_LIMIT_REACHED, OTHER };

        public bool Pause;

        /// <summary> Current operational state of the test. </summary>
        public RUN_STATUS RunStatus { get; set; }

        /// <summary> Determined within evaluation of which action the user should perform. </summary>
        public USER_ACTION_REQUIRED UserAction { get; set; }

        /// <summary>Message for pass/fail or further instructions.</summary>
        public string Message { get; set; }

        /// <summary>If the test has failed.</summary>
        public bool TestFailed { get; set; }

        /// <summary>
        /// Returns to READY with no user action, message or failure. Pause is left as it was.
        /// </summary>
        public void Reset()
        {
            TestFailed = false;
            Message = null;
            RunStatus = RUN_STATUS.READY;
            UserAction = USER_ACTION_REQUIRED.NONE;
        }

        /// <summary>
        /// A null Message prints as empty, because string.Format treats null arguments as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RunStatus={0} UserAction={1} TestFailed={2} Message={3}", RunStatus, UserAction, TestFailed, Message);
        }
    }
}
