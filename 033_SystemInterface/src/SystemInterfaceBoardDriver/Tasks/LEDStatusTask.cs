/*
 * Holds three LED tasks, each handing the driver to DoTypicalWork and supplying its own command
 * and parser. LEDStatusTask sends LA with no parameters and turns the one-value reply into a
 * colour flag. ActivateLEDTask sends LA with a colour code and expects it echoed.
 * LEDTemperatureTask sends LT and decodes three per-colour temperatures in tenths of a degree.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// This task returns the color of LED that is on.
    /// </summary>
    internal class LEDStatusTask : AsyncTask<LEDStatusResponse>
    {
        #region Constants

        /// <summary>
        /// Reply codes for the colour that is lit; they are compared as strings, not parsed as
        /// numbers.
        /// </summary>
        private const string BlueResponse = "4";
        private const string RedResponse = "1";
        private const string GreenResponse = "2";

        #endregion

        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(LEDStatusTask));

        #endregion

        #region Constructors

        public LEDStatusTask(Action<LEDStatusResponse> callback, IDriver driver)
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
            return new SIBCommand(SIBCommandType.LA)
            {
                Parameters = null,
                TaskName = "GetLEDStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            string ledOnColor = response.Parameters[0];

            // At most one flag is set. An unlisted code, including an off state, sets none, so all
            // three flags keep the response's defaults.
            switch (ledOnColor)
            {
                case BlueResponse:
                    Response.BlueOn = true;
                    break;

                case RedResponse:
                    Response.RedOn = true;
                    break;

                case GreenResponse:
                    Response.GreenOn = true;
                    break;
            }
        }

        #endregion
    }

    /// <summary>
    /// This task turns on the selected LED and turns off any other LED.
    /// </summary>
    internal class ActivateLEDTask : AsyncTask<AsyncResponse> 
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(ActivateLEDTask));

        #endregion
        #region Constructors

        /// <summary>
        /// Color is sent as its integer enum value, so the LED_COLOR numbering must match the
        /// board's codes.
        /// </summary>
        public ActivateLEDTask(Action<AsyncResponse> callback, IDriver driver, LED_COLOR color) : base(callback)
        {
            Color = color;
            Driver = driver;
        }
        #endregion

        #region Properties

        private IDriver Driver { get; set; }
    
        private LED_COLOR Color { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            // Same LA command as the status query; the single colour parameter makes it a set, and
            // VerifyEchoedParamters checks that the board echoes the same value.
            return new SIBCommand(SIBCommandType.LA)
            {
                Parameters = new[] {((int) Color).ToString()},
                TaskName = "ActivateLED",
                ExpectedResponseParameterCount =1,
                VerifyEchoedParamters = true,
            };
        }

        /// <summary>
        /// Nothing to decode; success depends on the echoed value and the error handling.
        /// </summary>
        protected override void DecodeResponse(SIBResponse response)
        {
        }
        #endregion

    }

    internal class LEDTemperatureTask : AsyncTask<LEDTemperatureResponse>
    {
        #region Constants

        /// <summary>
        /// Used only to build the parse-failure message, because the command itself is chosen
        /// through SIBCommandType.LT.
        /// </summary>
        private const string LEDTemperatureCommand = "LT";

        #endregion

        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(LEDTemperatureTask));

        #endregion

        #region Constructors

        public LEDTemperatureTask(Action<LEDTemperatureResponse> callback, IDriver driver)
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
            return new SIBCommand(SIBCommandType.LT)
            {
                Parameters = null,
                TaskName = "GetLEDTemperature",
                ExpectedResponseParameterCount = 3,
                VerifyEchoedParamters = false
            };
        }

        /// <summary>
        /// Parses a reading given in tenths of a degree, for example "253" gives 25.3 °C. A value
        /// that fails double.TryParse is reported through LogAndThrowException with the colour and
        /// raw text.
        /// </summary>
        private double DecodeTemperature(string sValue, string sColor)
        {
            double dValue;
            if (!double.TryParse(sValue, out dValue))
            {
                var valErr = "Invalid " + sColor + " LED temperature. Command: " + LEDTemperatureCommand +
                             " Temperature value: " + sValue;
                LogAndThrowException(valErr);
            }

            return dValue / 10.0;
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            var parms = response.Parameters;

            // The board returns the values in the order red, green, blue, matching
            // ExpectedResponseParameterCount of 3.
            Response.TemperatureCelsiusRedLed = DecodeTemperature(parms[0], "Red");
            Response.TemperatureCelsiusGreenLed = DecodeTemperature(parms[1], "Green");
            Response.TemperatureCelsiusBlueLed = DecodeTemperature(parms[2], "Blue");
        }

        #endregion
    }
}
