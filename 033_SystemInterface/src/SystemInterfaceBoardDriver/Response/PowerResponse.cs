/*
 * Async response holding one flag for whether a device's power is enabled.
 */
namespace SystemInterfaceBoardDriver.Response
{
    using SystemInterfaceBoardDriver.Concurrency;

    public class PowerResponse : AsyncResponse
    {
        public bool Enabled { get; set; }
    }
}
