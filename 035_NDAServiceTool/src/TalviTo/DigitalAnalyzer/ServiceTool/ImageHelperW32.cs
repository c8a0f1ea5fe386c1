using System;
using System.Runtime.InteropServices;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // GDI device-independent-bitmap calls ImagePanel draws 8-bit images with when it paints through Win32.
    public static class ImageHelperW32
    {
        /// <summary>
        /// Raster operation for StretchDIBits that copies the source pixels straight onto the
        /// destination.
        /// </summary>
        public const uint SRCCOPY = 0x00CC0020;

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER
        {
            public int Size;
            public int Width;
            public int Height;
            public short Planes;
            public short BitsPerPx;
            public int Compression;
            public int BytesPerImage;
            public int XPelsPerMeter;
            public int YPelsPerMeter;
            public int ColorsUsed;
            public int ColorsImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFO
        {
            public BITMAPINFOHEADER Header;
            /// <summary>
            /// 256 entries cover every index an 8-bit bitmap can hold, and the array is marshalled
            /// inline after the header.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public int[] Colors;
        }

        // An 8-bit, bottom-up, uncompressed header with a grey palette.
        public static BITMAPINFO GetDefaultBMI()
        {
            BITMAPINFO bmi = new BITMAPINFO();
            // GDI reads this size to tell which header layout follows, so it must be the
            // marshalled size of BITMAPINFOHEADER.
            bmi.Header.Size = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            bmi.Header.Planes = 1;
            bmi.Header.BitsPerPx = 8;
            bmi.Colors = new int[256];
            for (int i = 0; i < 256; i++)
            {
                // Puts the same level in the blue, green and red bytes, so index i shows as grey
                // level i; for example, 128 gives 0x808080.
                bmi.Colors[i] = (i << 16) | (i << 8) | i;
            }
            return bmi;
        }

        [DllImport("gdi32.dll")]
        public static extern int SetDIBitsToDevice(IntPtr hdc, int xDest, int yDest, int width, int height, int xSrc, int ySrc,
            int startScan, int scanLines, IntPtr bits, IntPtr bmi, uint colorUse);

        [DllImport("gdi32.dll")]
        public static extern int StretchDIBits(IntPtr hdc, int xDest, int yDest, int destWidth, int destHeight, int xSrc, int ySrc,
            int srcWidth, int srcHeight, IntPtr bits, IntPtr bmi, uint usage, uint rop);
    }
}
