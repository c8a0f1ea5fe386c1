/*
 * Runs a card tilt check on FifoTaskScheduler.Instance and waits for it up to TASK_TIMEOUT
 * milliseconds. The work always returns false, and the constructor ignores its arguments.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.MockTask
{
	/// <summary>
	/// CommandAddress T - Card Sensor Status.
	/// </summary>
	/// <remarks>This task is synchronous.</remarks>
	internal class MockCardSensorTiltTask
	{
		private const int TASK_TIMEOUT = 5000;

		public MockCardSensorTiltTask( IDriver driver, bool resetSensor)
		{
		}

		public bool DoWork()
		{
			var cts = new CancellationTokenSource();
			CancellationToken cancelToken = cts.Token;

			Task<bool> task = Task<bool>.Factory.StartNew( DoWorkTask, cancelToken, TaskCreationOptions.LongRunning, FifoTaskScheduler.Instance );
            // The token source is local and nothing here cancels it, so only the timeout ends the
            // wait early, and it then throws.
            if (!task.Wait(TASK_TIMEOUT, cancelToken))
                throw new Exception("Timed out waiting for card tilt sensor task to complete.");
			return task.Result;
		}

		public bool DoWorkTask()
		{
			return false;
		}
	}
}
