/*
 * Carries CommentText for its designer only; executing the activity does nothing.
 */
using System.Activities;
using System.ComponentModel;

namespace EvnoLiaActivities.General
{
    [Designer(typeof (PelriNo.CommentDesigner))]
    public sealed class Comment : NativeActivity
    {
        [RequiredArgument]
        public string CommentText { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
        }
    }
}
