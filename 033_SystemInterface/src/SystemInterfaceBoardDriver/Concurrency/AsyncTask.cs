using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using nCounterHW.Shared.Types;

namespace SystemInterfaceBoardDriver.Concurrency
{
    /// <summary>
    /// An asynchronous task allows a higher-level application to delegate time-intensive tasks
    /// (such as moving stages) off the main application thread (UI thread, etc), and as such prevents
    /// the application from freezing. An asynchronous task is constructed by defining a class that
    /// derives from AsyncTask. For example:
    /// 
    ///    public class HomeCamelotTask : AsyncTask&lt;AsyncResponse&gt;
    ///    {
    ///            ...task specific code...
    ///    }
    ///    
    /// The implementation of an asynchronous task should leverage the existing driver implementations
    /// when possible. For example, the implementation HomeCamelotTask should rely on the Driver class
    /// to send the home stages command and process the return byte stream.
    /// </summary>
    public abstract class AsyncTask<TResponse> where TResponse : AsyncResponse
    {
        #region Fields

        private readonly ILog _logger;

        #endregion Fields

        #region Constructors

        protected AsyncTask( Action<TResponse> callback )
        {
            // Every task logs through this one named logger, whatever the derived type, so all
            // task traffic lands in the same log.
            _logger = LogManager.GetLogger( "SystemInterfaceTask" );
            LogCommunication = true;
            Callback = callback;
            // TResponse must have a public parameterless constructor. Response exists from
            // construction onward, so derived constructors can fill in fields before Start.
            Response = Activator.CreateInstance<TResponse>();
            // A fresh Id per task instance; Start hands it back in the AsyncToken so callers can
            // match callbacks to the task they started.
            Response.Id = Guid.NewGuid();
        }

        #endregion Constructors

        #region Properties

        public TResponse Response { get; private set; }

        public TaskScheduler TaskScheduler { get; set; }

        protected CancellationToken CancelToken { get; private set; }

        protected ILog EngineeringLog
        {
            get
            {
                return _logger;
            }
        }

        /// <summary>
        /// If true (the default), command and response data is recorded via _logger to the interface driver log.
        /// </summary>
        internal bool LogCommunication { get; set; }

        private static TaskContinuationOptions TaskOptions
        {
            get
            {
                // ExecuteSynchronously runs the chosen continuation inline on the thread that
                // finished DoWork instead of queueing it, so the final callback follows DoWork
                // directly.
                return TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.ExecuteSynchronously;
            }
        }

        private Action<TResponse> Callback { get; set; }

        #endregion Properties

        #region Methods

        public AsyncToken Start()
        {
            var cts = new CancellationTokenSource();
            // Stored before the Task is built so DoWork sees the same token the Task holds. An
            // OperationCanceledException thrown for this token ends the task as Canceled, not
            // Faulted. If cancellation comes before the task starts, DoWork never runs.
            CancelToken = cts.Token;
            // LongRunning hints the default scheduler to give DoWork a dedicated thread rather
            // than a pool thread.
            var mainTask = new Task( DoWork, CancelToken, TaskCreationOptions.LongRunning );
            AttachContinuationTasks( mainTask );

            // With no scheduler set, Start() uses TaskScheduler.Current.
            if ( TaskScheduler != null )
            {
                mainTask.Start( TaskScheduler );
            }
            else
            {
                mainTask.Start();
            }

            // Only the token keeps the CancellationTokenSource; the task never cancels itself, so
            // losing the token removes the only way to cancel.
            return new AsyncToken( Response.Id, cts );
        }

        public TResponse StartAndWait()
        {
            Start();
            // Blocks the caller, polling about once per millisecond, until a continuation has
            // moved Response into a state HasCompleted accepts.
            while ( !Response.HasCompleted )
            {
                Thread.Sleep( 1 );
            }
            return Response;
        }

        public TResponse StartAndWait( TaskScheduler scheduler, bool bThrowIfEx )
        {
            // The scheduler stays set on this task and is used by later Start calls as well.
            TaskScheduler = scheduler;
            StartAndWait();

            // When false, a failure is left in Response.Exception and the caller must check it.
            if ( bThrowIfEx)
                Response.ThrowIfException();

            return Response;
        }

        /// <summary>
        /// The alternative to running an asynchronous task . . . not an async task!
        /// </summary>
        /// <returns></returns>
        /// <remarks>In this calibration app we have both command line and GUI options
        /// for dealing with the synchronous application control flow and asynchronous
        /// hardware driver communications. In this app we only need to start async
        /// communications from the GUI when the communication control flow must be
        /// able to check for and handle the async firmware "edge" events.</remarks>
        public TResponse RunSync()
        {
            try
            {
                // Runs on the calling thread with no continuations, so no callback is raised and
                // no OnTask hooks run. Unless Start ran earlier, CancelToken is the default token
                // and can never be canceled.
                DoWork();
                Response.CurrentState = AsyncResponse.State.Completed;
            }
            catch ( Exception ex )
            {
                // Every exception, cancellation included, is captured and reported as Error;
                // nothing is rethrown.
                Response.Exception = ex;
                Response.CurrentState = AsyncResponse.State.Error;
            }

            return Response;
        }

        /// <summary>
        /// Derived task implementations should override the DoWork method.
        /// </summary>
        /// <remarks>
        /// The following code example demonstrates how an asynchronous task like HomeCamelotTask can use
        /// the driver object to home stages and process the return byte stream.
        ///
        ///    public class HomeCamelotTask : AsyncTask&lt;AsyncResponse&gt;
        ///    {
        ///        public HomeCamelotTask( Action&lt;AsyncResponse&gt; callback )
        ///            : base( callback )
        ///        {
        ///        }
        ///
        ///        protected override void DoWork()
        ///        {
        ///            var driver = new Driver();
        ///            SIBResponse response = driver.Send( new SIBMessage( SIBCommand.HomeStages ), true );
        ///            ...process return bytes...
        ///         }
        ///         
        /// protected virtual void OnTaskCanceled()
        /// {
        /// }
        /// 
        /// protected virtual void OnTaskCompleted()
        /// {
        /// }
        /// 
        /// protected virtual void OnTaskError()
        /// {
        /// }
        /// 
        /// Do any task cleanup here.
        ///
        ///    }
        ///    
        /// Or you can use the base methods to execute some type of "typical" work.
        ///    
        ///         protected override void DoWork()
        ///         {
        ///             try
        ///             {
        ///                 RaiseAsyncProgressCallback();
        ///                 CancelToken.ThrowIfCancellationRequested();
        ///                 
        ///                 // Encode a command . . . derived class should implement.
        ///                 SIBCommand cmd = EncodeCommand();
        ///                 SIBResponse response = Driver.Send( cmd, LogCommunication );
        ///                 
        ///                 // Validate the response.
        ///                 VerifyTransaction( cmd, response );
        ///                 
        ///                 // Decode the response . . . derived class should implement.
        ///                 DecodeResponse( response );
        ///             }
        ///             catch ( Exception )
        ///             {
        ///                 throw;
        ///             }
        ///         }
        ///         
        /// </remarks>
        protected abstract void DoWork();

        /// <summary>
        /// Nominally, users of the AsyncTask only need to create a task, start it, and
        /// interface in some way to the IO thread callbacks (i.e. on progress, on complete, etc).
        /// As a result, a private mediator method RaiseAsyncProgress is defined to standardize
        /// access to the users Callback event delegate.
        /// </summary>
        protected void AttachContinuationTasks( Task mainTask )
        {
            // The main task ends in exactly one status, so exactly one of these three
            // continuations runs and the other two are canceled.
            mainTask.ContinueWith( t => OnTaskCanceled( t ), TaskContinuationOptions.OnlyOnCanceled | TaskOptions );
            mainTask.ContinueWith( t => OnTaskError( t ), TaskContinuationOptions.OnlyOnFaulted | TaskOptions );
            mainTask.ContinueWith( t => OnTaskCompleted( t ), TaskContinuationOptions.OnlyOnRanToCompletion | TaskOptions );
        }

        protected virtual void OnTaskCanceled()
        { }

        protected virtual void OnTaskCompleted()
        { }

        protected virtual void OnTaskError( Exception exception )
        { }

        protected void RaiseAsyncProgressCallback()
        {
            RaiseAsyncCallback( AsyncResponse.State.InProgress );
        }

        private void RaiseAsyncCallback( AsyncResponse.State asyncState )
        {
            // The state is set before the callback so the callback sees the new state.
            Response.CurrentState = asyncState;
            if ( Callback != null )
            {
                Callback( Response );
            }
        }

        /// <summary>
        /// Called when a user initiated task is canceled.
        /// </summary>
        /// <param name="mainTask"></param>
        private void OnTaskCanceled( Task mainTask )
        {
            // A canceled task carries no exception, so one is created to keep Response.Exception
            // non-null for canceled tasks.
            Response.Exception = new OperationCanceledException();
            OnTaskCanceled();
            RaiseAsyncCallback( AsyncResponse.State.Canceled );
        }

        /// <summary>
        /// Called when the user initiated task has completed.
        /// </summary>
        /// <param name="mainTask"></param>
        private void OnTaskCompleted( Task mainTask )
        {
            OnTaskCompleted();
            RaiseAsyncCallback( AsyncResponse.State.Completed );
        }

        /// <summary>
        /// Called when when the user initiated task has faulted.
        /// </summary>
        /// <param name="mainTask"></param>
        private void OnTaskError( Task mainTask )
        {
            if ( mainTask.Exception != null )
            {
                // Unwraps the AggregateException to its first inner exception; if several were
                // thrown, only that first one is kept.
                Response.Exception = mainTask.Exception.InnerException ?? mainTask.Exception;
                _logger.Error( "Error occurred while executing the task.", Response.Exception );
            }
            // The hook runs before the callback, so overrides can adjust Response before the
            // caller sees the Error state.
            OnTaskError( Response.Exception );
            RaiseAsyncCallback( AsyncResponse.State.Error );
        }

        /// <summary>
        /// Fixed order: progress callback, cancel check, encode, send, verify, decode, error
        /// handling. Cancellation is checked once, before sending; once the command is sent, the
        /// rest always runs.
        /// </summary>
        protected void DoTypicalWork( IDriver driver )
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            // Encode a command . . . derived class should implement.
            SIBCommand cmd = EncodeCommand();
            SIBResponse response = driver.Send( cmd, LogCommunication );

            // Validate the response.
            VerifyTransaction( cmd, response );

            // Decode the response . . . derived class should implement.
            DecodeResponse( response );

            // Any errors resulting from the communication will stop task work and cause a callback.
            HandleErrorCodes();
        }

        /// <summary>
        /// The base version throws, so any task that uses DoTypicalWork must override this.
        /// </summary>
        protected virtual SIBCommand EncodeCommand()
        {
            throw new NotImplementedException( "Dervied class has not yet implemented 'EncodeCommand'." );
        }

        /// <summary>
        /// The base version throws; tasks using DoTypicalWork must override it even when there is
        /// nothing to decode.
        /// </summary>
        protected virtual void DecodeResponse( SIBResponse response )
        {
            throw new NotImplementedException( "Dervied class has not yet implemented 'DecodeResponse'." );
        }

        /// <summary>
        /// Handle return errors due to a completed communication.
        /// </summary>
        /// <remarks>
        /// For certain tasks, some (if not all) system driver communication errors might
        /// warrant things like task and software state resets or maybe even software
        /// termination. By default an AsyncTask does not handle any return errors. Tasks
        /// that need to handle errors should override this method and do the appropriate
        /// work.
        /// </remarks>
        protected virtual void HandleErrorCodes()
        { }

        /// <summary>
        /// Response.Errors is copied before the count and echo checks, so error codes stay in
        /// Response even when those checks throw.
        /// </summary>
        private void VerifyTransaction( SIBCommand command, SIBResponse response )
        {
            // A null response is an exception.
            if ( response == null )
            {
                throw new Exception( string.Format( "{0} command recieved no response.", command.CommandType ) );
            }

            // Maintain the response in the task response immediately.
            Response.Errors = response.Errors;

            // Error codes are logged but do not fail the task here; HandleErrorCodes decides what
            // to do with them.
            if ( Response.HasErrors )
                _logger.Error( SystemInterfaceErrors.GetErrorMessage( response.Errors ) );

            // Not requiring callers to implement this test, instead SIBCommand must be well defined
            // by whoever instantiates the command. It is first used with GET_POWER_SUPPLY_STATUS and
            // I have not verified these things (like power supply won't tell us the actual state it
            // transitioned to), are really true. Just generally, we are reluctant to implement this
            // test because it would punish FW when probably it is the SW implemenation that is not
            // coomanded to a expected state when an error occurs.

            // Verify the response parameter count.
            AssertResponseCount( response.Parameters, command.ExpectedResponseParameterCount, command.TaskName, command.CommandType.ToString() );

            // Most commands require the FW to echo the commanded state, so verify it.
            if ( command.VerifyEchoedParamters && !response.AreParametersEqualTo( command.Parameters ) )
            {
                // Reached only when the command asks for an echo check and the returned parameters
                // differ from the sent ones.
                throw new nCounterHWException( command.DefaultFailureRESULT, string.Format( "Response did not confirm transition to commanded state." ) );
            }
        }

        /// <summary>
        /// Returns only on an exact count match; null, empty, too few and too many all log and
        /// throw. Example: expCount 1 with three values gives "too many data values: N=3". With
        /// expCount 0, an empty array passes.
        /// </summary>
        protected void AssertResponseCount( string[] readResponse, int expCount, string taskName, string commandType )
        {
            string sMessage = null;
            if ( readResponse == null )
            {
                sMessage = string.Format( "{0} command recieved no response.", commandType );
            }
            else
            {
                var count = readResponse.Length;
                if ( count == expCount )
                    return;

                if ( count == 0 )
                {
                    sMessage = string.Format( "{0} command recieved no data values.", commandType );
                }
                else if ( count < expCount )
                {
                    sMessage = string.Format( "{0} command recieved too few data values: N={1}.", commandType, count );
                }
                else
                {
                    sMessage = string.Format( "{0} command recieved too many data values: N={1}.", commandType, count );
                }
            }
            LogAndThrowException( sMessage );
        }

        /// <summary>
        /// Logged before the throw so the message is recorded even if a caller swallows the
        /// exception.
        /// </summary>
        protected void LogAndThrowException( string sMessage )
        {
            _logger.Error( sMessage );
            throw new Exception( sMessage );
        }

        #endregion Methods
    }
}
