// Stand-in for FTD2XX_NET (FTDI D2XX driver wrapper): only the members TalviTo calls.
// No FTDI device is attached to this machine: the bus reports none, and an open fails as the driver's would.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public string SerialNumber;
        }

        private readonly FT_DEVICE_INFO_NODE[] _devices = new FT_DEVICE_INFO_NODE[0];
        private bool _open;
        private byte _latency;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)_devices.Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            for (int i = 0; i < devicelist.Length && i < _devices.Length; i++)
                devicelist[i] = _devices[i];
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            foreach (var d in _devices)
                if (d.SerialNumber == serialnumber) { _open = true; return FT_STATUS.FT_OK; }
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS SetLatency(byte Latency)
        {
            if (!_open) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _latency = Latency;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetDevice()
        {
            return _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Purge(uint purgemask)
        {
            return _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (!_open) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = 0;
            return _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Close()
        {
            _open = false;
            return FT_STATUS.FT_OK;
        }
    }
}
