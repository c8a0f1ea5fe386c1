/*
 * Provides a blocking sensor status read. DoWork queues DoWorkTask on the FifoTaskScheduler
 * instance, waits up to five seconds, and returns the task's fixed bit pattern.
 */
using System;
using System.Threading.Tasks;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockSystemSensorStatusTask
    {
        #region Constructors
        public MockSystemSensorStatusTask(IDriver driver)
        {
        }
        #endregion

        #region DoWork Method
        private const int TASK_TIMEOUT = 5000; //5s


        public int DoWork()
        {
            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            var resultTask = Task<int>.Factory.StartNew(DoWorkTask, token, TaskCreationOptions.LongRunning, FifoTaskScheduler.Instance);
            // A false return from Wait means the five-second limit passed, and the caller gets an
            // exception instead of a value.
            if (!resultTask.Wait(MockSystemSensorStatusTask.TASK_TIMEOUT, token))
            {
                throw new Exception("Timed out waiting for system sensor task to complete.");
            }
            return resultTask.Result;
        }

        public int DoWorkTask()
        {
            // 0x7 sets all three SystemSensorStatusMask bits: 0x1, 0x2 and 0x4.
            return 0x7;
        }
        #endregion
    }
}
