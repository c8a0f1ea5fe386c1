namespace SystemInterfaceBoardDriver.Concurrency
{
    /// <summary>
    /// Represents a First-In-First-Out scheduler for async tasks.
    /// </summary>
    public sealed class FifoTaskScheduler : LimitedConcurrencyLevelTaskScheduler
    {
        /// <summary>
        /// With one worker at a time, queued tasks run strictly one after another in the order they
        /// were queued.
        /// </summary>
        private const int MaxDegreeOfParallelism = 1;

        private static readonly FifoTaskScheduler _instance;
        /// <summary>
        /// Initializes the <see cref="FifoTaskScheduler" /> class.
        /// </summary>
        static FifoTaskScheduler()
        {
            // Built once by the static constructor, so every caller shares the same single queue.
            _instance = new FifoTaskScheduler();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="FifoTaskScheduler"/> class from being created.
        /// </summary>
        private FifoTaskScheduler() : base(MaxDegreeOfParallelism) {}

        /// <summary>
        /// Gets the instance of this singleton class
        /// </summary>
        /// <value>
        /// The task scheduler instance.
        /// </value>
        public static FifoTaskScheduler Instance { get { return _instance; } }
    }
}
