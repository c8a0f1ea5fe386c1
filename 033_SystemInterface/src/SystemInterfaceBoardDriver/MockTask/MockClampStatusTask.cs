/*
 * Simulates moving the clamp motor: the task keeps the requested direction and, when scheduled,
 * reports the matching limit position with no errors.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockClampStatusTask : AsyncTask<ClampStatusResponse>
    {
        #region Constructors

        public MockClampStatusTask(Action<ClampStatusResponse> callback,
                                 IDriver driver, bool up) : base(callback)
        {
            // MockSystemInterface.SetClampMotor passes its closed flag here, so closed=true ends
            // at UpperLimit and false at LowerLimit.
            Up = up;
        }
        #endregion

        #region Properties
        private bool Up { get; set; }
        #endregion
		
		#region Abstract Members

        /// <summary>
        /// Task method to update the clamp status response.
        /// </summary>
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            // LowerLimit is the default and is replaced only when Up is true; Errors is cleared
            // either way.
            Response.ClampStatus = ClampStatusResponse.ClampMotorStatus.LowerLimit;
            if (Up)
            {
                Response.ClampStatus = ClampStatusResponse.ClampMotorStatus.UpperLimit;
            }
            Response.Errors = null;
        }

        #endregion
    }
}
