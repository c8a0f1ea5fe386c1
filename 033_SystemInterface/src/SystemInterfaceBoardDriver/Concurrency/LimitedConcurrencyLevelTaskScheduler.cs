using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SystemInterfaceBoardDriver.Concurrency
{
    // Provides a task scheduler that ensures a maximum concurrency level while 
    // running on top of the ThreadPool.
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// One flag per thread, not per instance. It is true only while the current thread is
        /// inside the drain loop, and inlining relies on it.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;

        /// <summary>
        /// Counts worker items queued or draining. It is changed only under the _tasks lock and
        /// never exceeds _maxDegreeOfParallelism.
        /// </summary>
        private int _delegatesQueuedOrRunning;

        #region Constructors
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // A limit below one would never start a worker, and queued tasks would never run.
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }
        #endregion
        #region TaskScheduler required methods
        /// <summary>
        /// Gets the maximum concurrency level supported by this scheduler.
        /// </summary>
        public sealed override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        /// <summary>
        /// Gets an enumerable of the tasks currently scheduled on this scheduler.
        /// </summary>
        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            var lockTaken = false;

            try
            {
                // TryEnter does not wait. If the lock is held, the scheduler reports that it
                // cannot list its tasks instead of blocking the caller.
                Monitor.TryEnter(_tasks, ref lockTaken);
                if (lockTaken)
                { return _tasks.ToArray(); }
                // Running on the debugger - totally ignore the lock instance,
                // because its incompatible with the debugger.
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) { Monitor.Exit(_tasks); }
            }
        }
        /// <summary>
        /// Queues a task to the scheduler.
        /// </summary>
        protected sealed override void QueueTask(Task task)
        {
            // Add the task to the list of tasks to be processed.  If there aren't enough
            // delegates currently queued or running to process tasks, schedule another.
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // A worker starts only when fewer than the limit are active. Otherwise an active
                // worker will take the task, because it checks the list under this same lock
                // before exiting.
                if (_delegatesQueuedOrRunning < _maxDegreeOfParallelism)
                {
                    _delegatesQueuedOrRunning++;
                    // The work item carries no execution context and only drains this scheduler's
                    // list.
                    ThreadPool.UnsafeQueueUserWorkItem(state =>
                    {
                        QueueUserWorkItem();
                    }, null);
                }
            }
        }

        /// <summary>
        /// Attempts to remove a previously scheduled task from the scheduler.
        /// </summary>
        protected sealed override bool TryDequeue(Task task)
        {
            // Returns false if a worker already removed the task to run it.
            lock (_tasks) { return _tasks.Remove(task); }
        }

        /// <summary>
        /// Determines whether the provided <see cref="T:System.Threading.Tasks.Task"/> can be executed synchronously in this call, and if it can, executes it.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // If this thread isn't already processing a task, we don't support inlining
            if (!_currentThreadIsProcessingItems)
            { return false; }

            // If the task was previously queued, remove it from the queue
            if (taskWasPreviouslyQueued)
            {
                // The result is ignored. If a worker already took the task, TryExecuteTask returns
                // false, because a task runs at most once.
                TryDequeue(task);
            }

            // Try to run the task. 
            return TryExecuteTask(task);
        }
        #endregion
        #region ThreadPool management 
        /// <summary>
        /// Queues the user work item.
        /// </summary>
        private void QueueUserWorkItem()
        {
            // Note that the current thread is now processing work items.
            // This is necessary to enable inlining of tasks into this thread.
            _currentThreadIsProcessingItems = true;
            // The finally resets the flag even when the loop exits through an exception, since the
            // pool thread is reused for other work.
            try
            {
                // Process all available items in the queue.
                while (true)
                {
                    Task task;
                    lock (_tasks)
                    {
                        // When there are no more items to be processed,
                        // note that we're done processing, and get out.
                        if (_tasks.Count == 0)
                        {
                            // Decrementing under the same lock as the check in QueueTask means a
                            // task added after this point starts a new worker, so none is left
                            // queued.
                            --_delegatesQueuedOrRunning;
                            break;
                        }
                        // Get the next item from the queue
                        task = _tasks.First.Value;
                        // The task is removed under the lock and run outside it, so QueueTask can
                        // keep adding tasks while it executes.
                        _tasks.RemoveFirst();
                    }

                    // Execute the task we pulled out of the queue
                    TryExecuteTask(task);
                }
            }
            // We're done processing items on the current thread
            finally
            { _currentThreadIsProcessingItems = false; }
        }
        #endregion
    }
}
