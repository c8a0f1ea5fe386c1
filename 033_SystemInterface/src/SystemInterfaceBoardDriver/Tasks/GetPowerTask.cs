/*
 * Reads which modules have power by sending a parameterless PM command through the driver and
 * turning the single integer it returns into an on/off map per device. The integer is a bitmask,
 * and each device other than ALL_SYSTEM_DEVICES is tested against its own mask from PowerMasks.
 * Error responses are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class GetPowerTask : AsyncTask<GetPowerResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(GetPowerTask));

        #endregion

        #region Constructors

        public GetPowerTask(System.Action<GetPowerResponse> callback, IDriver driver)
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
            // DecodeResponse writes into this dictionary, so a new one is set before DoTypicalWork
            // runs.
            Response.Enabled = new Dictionary<DEVICES, bool>();

            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.PM)
            {
                Parameters = null,
                TaskName = "GetPowerStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        private static bool Decode(int encodedValue, DEVICES device)
        {
            var mask = PowerMasks.GetMask(device);
            // Any overlapping bit counts as on; for example, a value of 6 with a mask of 4 gives 6
            // & 4 = 4, so the result is true.
            return (0 != (encodedValue & mask));
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            var enabled = Response.Enabled;

            string sValue = response.Parameters[0];
            int encodedValue;
            if (!int.TryParse(sValue, out encodedValue))
            {
                LogAndThrowException("Invalid PowerTask response. Value: " + sValue);
            }

            foreach (var val in Enum.GetValues(typeof(DEVICES)))
            {
                var device = (DEVICES)val;
                // The combined entry is left out of the map.
                if (device != DEVICES.ALL_SYSTEM_DEVICES)
                {
                    enabled[device] = Decode(encodedValue, device);   // alias names give a value more than once
                }
            }
        }

        protected override void HandleErrorCodes()
        {
            if (Response.HasErrors)
            {
                // This only logs; no exception is raised here.
                _logger.Error("Failed to read module power status.");
            }
        }
        #endregion
    }
}
