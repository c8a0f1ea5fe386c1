// Stand-in for FlyCapture2Managed (Point Grey FlyCapture2 .NET API): the ManagedImage calls the API test harness (016)
// makes to save an acquired buffer: the image wraps the caller's data with the dimensions set and saves it as a 16-bit TIFF.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FlyCapture2Managed
{
    public enum BayerTileFormat { None }

    public enum ImageFileFormat { Tiff }

    public unsafe partial class ManagedImage
    {
        private uint _rows;
        private uint _cols;
        private uint _stride;
        private byte* _data;
        private uint _dataSize;

        public ManagedImage() { }

        public void SetDimensions(uint rows, uint cols, uint stride, PixelFormat pixelFormat, BayerTileFormat bayerFormat)
        {
            _rows = rows;
            _cols = cols;
            _stride = stride;
        }

        public void SetData(byte* data, uint dataSize)
        {
            _data = data;
            _dataSize = dataSize;
        }

        public void Save(string fileName, ImageFileFormat format)
        {
            var pixels = new byte[_dataSize];
            Marshal.Copy((IntPtr)_data, pixels, 0, (int)_dataSize);
            var encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create((int)_cols, (int)_rows, 96, 96, PixelFormats.Gray16, null, pixels, (int)_stride)));
            using (var file = File.Create(fileName))
            {
                encoder.Save(file);
            }
        }

        public void ReleaseBuffer()
        {
            _data = null;
            _dataSize = 0;
        }
    }
}
