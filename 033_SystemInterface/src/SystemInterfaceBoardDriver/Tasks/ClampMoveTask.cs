/*
 * Moves the clamp up or down and waits until the board reports the matching limit. DoWork raises
 * progress and honours cancellation, then runs three steps in order: it reads the starting state
 * through GetClampStatusTask, starts the move through ActivateClampMotionTask, and polls the
 * status about once a second. Polling stops at the target limit, at an Invalid or Error state, or
 * after a 12 second limit. Both inner tasks run synchronously on the same driver, and the last
 * status read is left in Response.ClampStatus.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ClampMoveTask : AsyncTask<ClampStatusResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ClampMoveTask));

        public ClampMoveTask(Action<ClampStatusResponse> callback, IDriver driver, bool down)
            : base(callback)
        {
            Driver = driver;
            Down = down;
        }

        private IDriver Driver { get; set; }
        private bool Down { get; set; }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            CheckStartingState();
            StartMovement();
            WatchMovement();
        }

        /// <summary>
        /// Runs a nested status query. The listed clamp error codes are checked before HasFailed,
        /// so when both apply their more specific message is the one thrown.
        /// </summary>
        private ClampStatusResponse.ClampMotorStatus GetClampStatus()
        {
            var task = new GetClampStatusTask(x => { }, Driver);

            var response = task.RunSync();
            if (response.HasErrors)
            {
                HandleClampErrors(response.Errors);
            }

            if (response.HasFailed)
            {
                throw new Exception("Failed to query clamp state.");
            }

            return response.ClampStatus;
        }

        /// <summary>
        /// A clamp already moving in either direction ends the task before any move command is
        /// sent. A clamp resting at either limit, or reporting the Invalid or Error flag state, is
        /// only logged, and the move still starts.
        /// </summary>
        private void CheckStartingState()
        {
            var currentState = GetClampStatus();
            switch (currentState)
            {
                case ClampStatusResponse.ClampMotorStatus.LowerLimit:
                    _logger.Debug("Clamp initial state: Engaged");
                    break;
                case ClampStatusResponse.ClampMotorStatus.UpperLimit:
                    _logger.Debug("Clamp initial state: Disengaged");
                    break;
                case ClampStatusResponse.ClampMotorStatus.MovingDown:
                    throw new Exception("Clamp Error - Unexpectedly moving Down.");
                case ClampStatusResponse.ClampMotorStatus.MovingUp:
                    throw new Exception("Clamp Error - Unexpectedly moving Up.");
                case ClampStatusResponse.ClampMotorStatus.Invalid:
                    _logger.Debug("Clamp initial state: Both Limit Flags low.");
                    break;
                case ClampStatusResponse.ClampMotorStatus.Error:
                    _logger.Debug("Clamp initial state: Both Limit Flags high.");
                    break;
                default:
                    throw new Exception("Invalid ClampMotorStatus: " + currentState);
            }
        }

        private void StartMovement()
        {
            var moveType = ClampMotionRequest.Up;
            if (Down)
            {
                moveType = ClampMotionRequest.Down;
            }

            var task = new ActivateClampMotionTask(x => { }, Driver, moveType);
            var response = task.RunSync();
            if (response.HasErrors)
            {
                HandleClampErrors(response.Errors);
            }

            if (response.HasFailed)
            {
                throw new Exception("Failed to query clamp state.");
            }
        }

        private void WatchMovement()
        {
            // The stopwatch starts before the 50 ms pause, so that pause counts toward the 12
            // second limit.
            var timer = Stopwatch.StartNew();

            // Allow 50ms for the driver to actually respond to the command.
            Thread.Sleep(50);

            bool done = false;
            while (!done)
            {
                CancelToken.ThrowIfCancellationRequested();
                Response.ClampStatus = GetClampStatus();

                // Down true waits for LowerLimit and false waits for UpperLimit. Reporting the
                // opposite limit does not end the loop, so polling goes on until the timeout.
                // Invalid and Error end the task here, although at the start they were only
                // logged.
                switch (Response.ClampStatus)
                {
                    case ClampStatusResponse.ClampMotorStatus.LowerLimit:
                        done = Down;
                        break;
                    case ClampStatusResponse.ClampMotorStatus.UpperLimit:
                        done = !Down;
                        break;
                    case ClampStatusResponse.ClampMotorStatus.Invalid:
                        throw new Exception("Clamp Error: Timeout waiting for completion");
                    case ClampStatusResponse.ClampMotorStatus.Error:
                        throw new Exception("Clamp Error: Move failed.");
                    case ClampStatusResponse.ClampMotorStatus.MovingUp:
                    case ClampStatusResponse.ClampMotorStatus.MovingDown:
                        break;
                    default:
                        throw new Exception("Unmapped ClampMotorStatus: " + Response.ClampStatus);
                }

                // The limit is checked after every status read, including a read that has just
                // reported the target limit. With 1000 ms sleeps, roughly a dozen reads fit before
                // a clamp that is still moving throws.
                if (timer.ElapsedMilliseconds > 12 * 1000)
                {
                    throw new Exception("Clamp Error: Timeout waiting for completion");
                }

                if (!done)
                {
                    RaiseAsyncProgressCallback();
                    Thread.Sleep(1000);
                }
            }

            _logger.DebugFormat("Clamp move complete. Time = {0} ms", timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// In ErrorCode, 45, 31, 46 and 47 are NoI2CcommToCardManifold, PowerFailureHmxCard,
        /// ClampUpTimeOut and ClampDownTimeOut. Any one of them puts the whole list into the
        /// message, for example "Clamp Error(s) occurred: 5,46". A null list, or one holding other
        /// codes, falls through to the caller's HasFailed check.
        /// </summary>
        private void HandleClampErrors(List<int> errors)
        {
            if (errors != null)
            {
                if (errors.Contains(45) || errors.Contains(31) || errors.Contains(46) || errors.Contains(47))
                {
                    string error = "Clamp Error(s) occurred: " + string.Join(",", errors.ToArray());
                    throw new Exception(error);
                }
            }
        }
    }
}
