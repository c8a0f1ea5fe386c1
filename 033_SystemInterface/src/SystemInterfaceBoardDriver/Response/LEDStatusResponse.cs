using System;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class LEDStatusResponse : AsyncResponse
    {
        public LEDStatusResponse()
        {
            RedOn = false;
            GreenOn = false;
            BlueOn = false;
            // Null means no error list, not an empty one.
            Errors = null;
        }

        public bool RedOn { get; set; }
        public bool GreenOn { get; set; }
        public bool BlueOn { get; set; }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            Func<bool, string> isOn = bOn => bOn ? "On" : "Off";
            // Listed blue, green, red, the reverse of the property order, e.g. "Blue=Off,
            // Green=On, Red=Off".
            return string.Format("Blue={0}, Green={1}, Red={2}", isOn(BlueOn), isOn(GreenOn), isOn(RedOn));
        }
    }
}
