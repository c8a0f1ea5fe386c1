/*
 * Wraps Storyboard.Begin in a Task that completes when Completed fires. The handler unsubscribes
 * itself first, and a null storyboard yields a faulted task instead of throwing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Animation;

namespace UpdaterGui
{
    public static class StoryboardExtensions
    {
        public static Task BeginAsync(this Storyboard storyboard)
        {
            var tcs = new TaskCompletionSource<bool>();
            if (storyboard == null)
            {
                tcs.SetException(new ArgumentNullException());
            }
            else
            {
                EventHandler onComplete = null;

                onComplete = (s, e) =>
                {
                    storyboard.Completed -= onComplete;
                    tcs.SetResult(true);
                };

                storyboard.Completed += onComplete;
                storyboard.Begin();
            }
            return tcs.Task;
        }
    }
}
