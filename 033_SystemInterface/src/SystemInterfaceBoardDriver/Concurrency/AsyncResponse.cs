using System;
using System.Collections.Generic;
using nCounterHW.Shared.Types;

namespace SystemInterfaceBoardDriver.Concurrency
{
    /// <summary>
    /// Result of one board request: a state, a list of board error codes and any exception caught
    /// while running it. Assigning Errors also pushes the matching Copley devices to
    /// CopleyErrorsInterface, if one is set.
    /// </summary>
    public class AsyncResponse
    {
        private List<int> _errors;

        public enum State
        {
            Unknown,
            InProgress,
            Completed,
            Canceled,
            Error,
            // names the device libraries use for the states above; members given values of their own are never set by the driver
            Success = Completed,
            Succeeded = Completed,
            ExecutedSuccessfully = Completed,
            Failed = Error,
            FailedError = Error,
            ExecutionFailed = Error,
            Cancelled = Canceled,
            /// <summary>
            /// TimedOut starts a new range: BufferWasFull is 11, StaleResponse 12 and Waiting 13.
            /// None of these counts as completed or failed in HasCompleted and HasFailed.
            /// </summary>
            TimedOut = 10,
            BufferWasFull,
            StaleResponse,
            Waiting,
            // names the stage code (012) uses
            COMPLETE = Completed,
            TIMEOUT_ERROR = TimedOut,
            SYSTEM_INTERFACE_BOARD_ERROR = Error,
            NOT_STARTED = Unknown,
            RUNNING = InProgress,
            // names the system library (023) uses
            COMPLETED = Completed,
            SUCCESS = Completed,
            FAILED = Error,
            FAILURE = Error,
            InternalError = Error,
            INTERRUPTED = Canceled,
            UNINITIALIZED = Unknown,
            New = Unknown,
            STARTED = InProgress,
            Pending = InProgress,
            /// <summary>
            /// PENDING is Waiting (13) but Pending is InProgress (1). The two names differ only in
            /// case yet compare unequal.
            /// </summary>
            PENDING = Waiting,
            /// <summary>
            /// UNABLE_TO_SEND_COMMAND is 20 and HardwareError is 21. Like TimedOut, they make both
            /// HasCompleted and HasFailed false.
            /// </summary>
            UNABLE_TO_SEND_COMMAND = 20,
            HardwareError
        }

        public Guid Id { get; internal set; }
        public State CurrentState { get; set; }
        public Exception Exception { get; set; }
        /// <summary>
        /// This has to be set before Errors is assigned, because only the Errors setter forwards to
        /// it. AddErrors never forwards.
        /// </summary>
        public ICopleyErrorsInterface CopleyErrorsInterface { private get; set; }

        /// <summary>
        /// Responsed errors.
        /// 1. Driver crash
        /// 2. App crash 
        ///           So we don't care about the warnings
        /// 3. Soft errors
        /// 
        /// Persistant errors, leave them for further debug.
        /// 
        /// For soft errors, show a dialog immediately, and clear all, if no persistant errors exists. Continue
        /// polling meanwhile.
        /// 
        /// For fatal errors, show dialog and ask to reboot the app.
        /// 
        /// "Some error happened, attempting to recover from last error."
        /// </summary>
        public List<int> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                // The caller's list is kept, not copied, so AddErrors later adds into that same
                // list object.
                _errors = value;
                // A full new device list is built on every assignment. Assigning null or an empty
                // list therefore sends an empty list and clears the Copley errors on the
                // interface.
                var copleyErrorsList = new List<COPLEY_DEVICE>();
                if ( _errors != null )
                {
                    // Codes outside the eight Copley disable codes are skipped. A code that
                    // appears twice adds its device twice.
                    foreach ( var error in _errors )
                    {
                        switch ( error )
                        {
                            case (int)SystemInterfaceErrors.ErrorCode.Copley1DisableStageXAxis:
                                copleyErrorsList.Add( COPLEY_DEVICE.STAGE_X );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley2DisableStageYAxis:
                                copleyErrorsList.Add( COPLEY_DEVICE.STAGE_Y );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley3DisableMagnet1Axis:
                                copleyErrorsList.Add( COPLEY_DEVICE.MAGNET_1 );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley4DisableMagnet2Axis:
                                copleyErrorsList.Add( COPLEY_DEVICE.MAGNET_2 );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley5DisableBufferPump:
                                copleyErrorsList.Add( COPLEY_DEVICE.BUFFER_PUMP );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley6DisableImmobilizePump:
                                copleyErrorsList.Add( COPLEY_DEVICE.IMMOBILIZE );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley7DisableFilterWheel:
                                copleyErrorsList.Add( COPLEY_DEVICE.FILTER_WHEEL );
                                break;
                            case (int)SystemInterfaceErrors.ErrorCode.Copley8DisablePolychroicSwitcher:
                                copleyErrorsList.Add( COPLEY_DEVICE.DICHROIC );
                                break;
                            default:
                                break;
                        }
                    }
                }
                if ( CopleyErrorsInterface != null )
                {
                    CopleyErrorsInterface.SetCopleyErrors( copleyErrorsList );
                }
            }
        }

        public bool HasErrors
        {
            get
            {
                // A null list and an empty list both count as no errors.
                return _errors != null && _errors.Count > 0;
            }
        }

        public bool HasCompleted
        {
            get
            {
                // Only the three end states, or their aliases, count as completed. Waiting,
                // TimedOut, HardwareError and the other states with values of their own return
                // false.
                switch ( CurrentState )
                {
                    case State.Completed:
                    case State.Canceled:
                    case State.Error:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool HasFailed
        {
            get
            {
                switch ( CurrentState )
                {
                    // Canceled counts as a failure, not only Error.
                    case State.Canceled:
                    case State.Error:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public void AddErrors( List<int> errorsInput )
        {
            // The list is created only when there is input, so AddErrors(null) leaves Errors null
            // and HasErrors false.
            if ( errorsInput != null && _errors == null )
                _errors = new List<int>();

            if ( errorsInput == null )
                return;

            foreach ( var err in errorsInput )
            {
                // Codes already present are skipped, including repeats within errorsInput, so each
                // code is held once. Each Contains check scans the whole list.
                if ( !_errors.Contains( err ) )
                { _errors.Add( err ); }
            }
        }

        public string GetErrorMessage()
        {
            // Error codes take priority over the state. A failed state with no codes gives the
            // generic text, and anything else gives an empty string.
            if ( HasErrors )
                return SystemInterfaceErrors.GetErrorMessage( _errors );
            if ( HasFailed )
                return "Task did not complete successfully.";
            return string.Empty;
        }

        public void ThrowIfHasErrors()
        {
            if (HasErrors)
            {
                var msg = SystemInterfaceErrors.GetErrorMessage( Errors );
                // The result code comes from the first error code only, while the message covers
                // all of them. HasErrors guarantees there is a first code.
                RESULT exCode = SystemInterfaceErrors.GetRESULT(Errors[0]);
                throw new nCounterHWException(exCode, msg);
            }
        }

        public void ThrowIfException()
        {
            if ( Exception != null )
            {
				// This throws the exception chosen by GetKeyException, which may be an inner
				// exception rather than the stored one.
				throw GetKeyException(Exception);
            }
        }

		/// <summary>
		/// Search a potentially nested insatnce of exceptions for a specific exception type that we are hoping for
		/// so that its message can be displayed in an error dialog. Default behavior is to return the original
		/// exception.
		/// </summary>
		/// <param name="ex">Potentially nested exception.</param>
		/// <returns></returns>
		/// <remarks>
		/// Nested exceptions are visable while debugging w/ the watch window, at least the Exception and InnerException
		/// footer properties. We're noey not sure why there appears to be two (orthogonal) exceptions asside from the
		/// difference in the exception message, but apparently this occurs when we catch an exception thrown on a
		/// Task's internall thread by calling the Task's Wait method? In other words we need to look for the specific
		/// nCounterHWException (our common/base exception) in the inner most exception to recover the message. The first
		/// scenario requiring special handling occurs when we throw a port connection exception essentially at application
		/// start up. This exception occurs on the mali application thread and causes application deadlock and invokes a
		/// crash dialog.
		/// </remarks>
		private static Exception GetKeyException(Exception ex)
			{
            // An nCounterHWException is returned as it is, with its own message.
            if (ex is nCounterHWException)
				return ex;

            if (ex is AggregateException)
            {
                var exAgg = ex as AggregateException;
                if ( exAgg.InnerExceptions != null )
                {
                    // Only the direct inner exceptions are searched, and the first
                    // nCounterHWException wins. An AggregateException nested inside another one is
                    // not opened.
                    foreach (var causeEx in exAgg.InnerExceptions)
                        if (causeEx is nCounterHWException)
                        {
                            return causeEx;
                        }
                }
                    
                // If no nCounterHWException is found, the first inner exception is used when it
                // has a message. Otherwise the aggregate itself is returned.
                if ( exAgg.InnerException != null && !string.IsNullOrEmpty(exAgg.InnerException.Message))
                    {
                        return exAgg.InnerException;
                    }
                }

            return ex;
		}

        /// <summary>
        /// Subclasses override this to describe their payload in the log. The base class has none.
        /// </summary>
        public virtual string GetDataOverview()
        {
            return "Data=Undefined";
        }

        public string GetStateOverview()
        {
            // One line for logs. The state shown may be an alias name, as explained at the State
            // enum.
            return string.Format( "CurrentState={0}, HasErrors={1}, HasException={2}",
                CurrentState, HasErrors, Exception != null );
        }
    }
}
