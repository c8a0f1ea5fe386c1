/*
 * Simulates an LED temperature read; after progress and a cancellation check, the response gets
 * fixed values for each color.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockLEDTemperatureTask : AsyncTask<LEDTemperatureResponse>
    {
        #region Constructors

        public MockLEDTemperatureTask(Action<LEDTemperatureResponse> callback, IDriver driver) : base(callback)
        {
        }

        #endregion
        #region Public Methods
        #endregion
		
		#region Abstract Members

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            // Each completed run reports blue 30, green 29 and red 31 degrees Celsius; no input
            // changes these.
            Response.TemperatureCelsiusBlueLed = 30;                   
            Response.TemperatureCelsiusGreenLed = 29;
            Response.TemperatureCelsiusRedLed = 31;
        }

        #endregion

    }
}
