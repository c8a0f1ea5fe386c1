/*
 * Reads the system sensor status word with the SS command and stores it as an integer on the
 * response. Unlike the module temperature read, any board error code makes the task fail.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// Checks system sensor status. Sensors that verify:
    /// 1) Reagent drawer sensor
    /// 2) Tilt sensors 
    /// 2) Life of the Tilt sensors
    /// </summary>
    internal class SystemSensorStatusTask : AsyncTask<SystemSensorStatusResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(SystemSensorStatusTask));

        #endregion
        #region Constructors

        public SystemSensorStatusTask(Action<SystemSensorStatusResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;
        }
        #endregion

        #region Properties

        private IDriver Driver { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.SS)
            {
                Parameters = null,
                TaskName = "GetCardSensorTilt",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // The drawer-inversion setting is only logged here; the raw value is stored unchanged,
            // so any inversion is applied by SystemSensorStatusResponse.
            _logger.Debug("InvertDrawerPositionSensor Flag = " +
                          Properties.Settings.Default.InvertDrawerPositionSensor);

            Response.SystemSensorsStatus = Convert.ToInt32(response.Parameters[0]);
        }

        protected override void HandleErrorCodes()
        {
            // Any error code at all fails this read, after an error is logged.
            if (Response.HasErrors)
            {
                _logger.Error("Failed to check system sensor status.");
                Response.ThrowIfHasErrors();
            }
        }

        #endregion
    }
}
