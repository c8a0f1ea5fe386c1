// Stand-in for FlyCapture2Managed (Point Grey FlyCapture2 .NET API): only the members TalviTo calls.
// One camera on the bus; it keeps the registers, properties, trigger mode and format written to it and
// answers from them. A software trigger completes at once; a retrieved buffer holds the configured format's bytes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
    public enum PixelFormat { PIXEL_FORMAT_MONO16, PixelFormatMono16 = PIXEL_FORMAT_MONO16 }

    public enum Mode { MODE_0 = 0, MODE_1 = 1, MODE_5 = 5 }

    public enum PropertyType { BRIGHTNESS, AUTO_EXPOSURE, SHARPNESS, GAMMA, SHUTTER, GAIN, TRIGGER_DELAY, FRAME_RATE, TEMPERATURE }

    public class ManagedPGRGuid { }

    public class FC2Exception : Exception
    {
        public FC2Exception(string message, int causeType) : base(message) { CauseType = causeType; }
        public int CauseType { get; private set; }
    }

    public class CameraProperty
    {
        public PropertyType type;
        public bool onOff;
        public bool autoManualMode;
        public bool absControl;
        public float absValue;
        public bool onePush;
        public uint valueA;
    }

    public class CameraInfo
    {
        public string sensorResolution;
    }

    public class FC2Config
    {
        public int grabTimeout;
    }

    public class TriggerMode
    {
        public bool onOff;
        public uint mode;
        public uint parameter;
        public uint source;
    }

    public class Format7ImageSettings
    {
        public Mode mode;
        public uint offsetX;
        public uint offsetY;
        public uint width;
        public uint height;
        public PixelFormat pixelFormat;
    }

    public unsafe partial class ManagedImage : IDisposable
    {
        private IntPtr _buffer;
        private uint _capacity;

        public ManagedImage(uint rows, uint cols, PixelFormat format)
        {
            Allocate(rows * cols * (format == PixelFormat.PIXEL_FORMAT_MONO16 ? 2u : 1u));
        }

        public byte* data { get { return (byte*)_buffer.ToPointer(); } }
        public uint receivedDataSize { get; private set; }

        internal void Receive(uint size)
        {
            if (size > _capacity) Allocate(size);
            receivedDataSize = size;
        }

        private void Allocate(uint size)
        {
            if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
            _buffer = Marshal.AllocHGlobal((int)Math.Max(size, 1u));
            _capacity = size;
            for (uint i = 0; i < size; i++) ((byte*)_buffer)[i] = 0;
        }

        public void Dispose()
        {
            if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }
    }

    public class ManagedBusManager : IDisposable
    {
        private readonly ManagedPGRGuid _camera = new ManagedPGRGuid();

        public void RescanBus() { }
        public uint GetNumOfCameras() { return 1; }
        public ManagedPGRGuid GetCameraFromIndex(uint index) { return _camera; }
        public void Dispose() { }
    }

    public class ManagedCamera : IDisposable
    {
        private const uint SoftwareTriggerRegister = 0x62C;
        private const uint TriggerInquiryRegister = 0x530;
        private const uint SoftwareTriggerPresent = 0x10000;

        private readonly Dictionary<uint, uint> _registers = new Dictionary<uint, uint> { { TriggerInquiryRegister, SoftwareTriggerPresent } };
        private readonly Dictionary<PropertyType, CameraProperty> _properties = new Dictionary<PropertyType, CameraProperty>();
        private ManagedPGRGuid _guid;
        private FC2Config _config = new FC2Config();
        private TriggerMode _triggerMode = new TriggerMode();
        private Format7ImageSettings _format7 = new Format7ImageSettings { width = 1392, height = 1040, pixelFormat = PixelFormat.PIXEL_FORMAT_MONO16 };
        private bool _capturing;

        public void Connect(ManagedPGRGuid guid) { _guid = guid; }
        public bool IsConnected() { return _guid != null; }
        public void Disconnect() { _guid = null; }
        public void Dispose() { _guid = null; }

        public uint ReadRegister(uint address)
        {
            uint value;
            return _registers.TryGetValue(address, out value) ? value : 0u;
        }

        public void WriteRegister(uint address, uint value)
        {
            // writing the software trigger fires it; the register reads ready again at once
            _registers[address] = address == SoftwareTriggerRegister ? 0u : value;
        }

        public void RestoreFromMemoryChannel(uint channel) { }

        public CameraProperty GetProperty(PropertyType type)
        {
            CameraProperty p;
            if (!_properties.TryGetValue(type, out p)) p = new CameraProperty { type = type };
            return new CameraProperty { type = type, onOff = p.onOff, autoManualMode = p.autoManualMode, absControl = p.absControl, absValue = p.absValue, onePush = p.onePush, valueA = p.valueA };
        }

        public void SetProperty(CameraProperty property) { _properties[property.type] = property; }

        public CameraInfo GetCameraInfo() { return new CameraInfo { sensorResolution = "1392x1040" }; }

        public FC2Config GetConfiguration() { return new FC2Config { grabTimeout = _config.grabTimeout }; }
        public void SetConfiguration(FC2Config config) { _config = config; }

        public TriggerMode GetTriggerMode() { return new TriggerMode { onOff = _triggerMode.onOff, mode = _triggerMode.mode, parameter = _triggerMode.parameter, source = _triggerMode.source }; }
        public void SetTriggerMode(TriggerMode mode) { _triggerMode = mode; }

        public void SetFormat7Configuration(Format7ImageSettings settings, float packetSize) { _format7 = settings; }

        public void StartCapture() { _capturing = true; }
        public void StopCapture() { _capturing = false; }

        public void RetrieveBuffer(ManagedImage image)
        {
            if (!_capturing) throw new InvalidOperationException("Camera is not capturing.");
            uint bytesPerPixel = _format7.pixelFormat == PixelFormat.PIXEL_FORMAT_MONO16 ? 2u : 1u;
            image.Receive(_format7.width * _format7.height * bytesPerPixel);
        }
    }
}
