using System;
using System.Threading;

namespace SystemInterfaceBoardDriver.Concurrency
{
    public sealed class AsyncToken
    {
        private readonly CancellationTokenSource _tokenSource;

        #region Constructors
        internal AsyncToken(Guid id, CancellationTokenSource tokenSource)
        {
            // Cancel() calls the source without a null check, so a null source is rejected here
            // rather than failing later at Cancel.
            if ( tokenSource == null ) { throw new ArgumentNullException("tokenSource"); }
            Id = id;
            _tokenSource = tokenSource;
        }
        #endregion

        #region Async related stuff
        /// <summary>
        /// Gets the id of the task stored inside this token
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// Cancels the task associated with this token.
        /// </summary>
        public void Cancel()
        {
            _tokenSource.Cancel();
        }
        #endregion
    }
}
