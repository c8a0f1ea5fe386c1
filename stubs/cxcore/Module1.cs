// Stands in for the OpenCV 1.0 C API (cxcore/highgui) that the C++/CLI module "Module1" imported.
// Keeps the images and matrices it is asked to create; converts and scales images between depths
// (cvConvertScale) and takes their Laplacian (NanoWrapper.cvLaplace), which the focus scores use.
// Functions it does not provide set the error status CV_StsNotImplemented, which
// NanoCxCore.ThrowOnError turns into an exception.
using System;
using System.Runtime.InteropServices;

public unsafe static class Module1
{
    public const int CV_StsNotImplemented = -213;
    private static int s_ErrStatus;
    private static int s_ErrMode;

    public static void cvSetErrMode(int mode) { s_ErrMode = mode; }
    public static void cvSetErrStatus(int status) { s_ErrStatus = status; }
    public static int cvGetErrStatus() { return s_ErrStatus; }

    public static sbyte* cvErrorStr(int status)
    {
        string text = status == 0 ? "No Error" : status == CV_StsNotImplemented
            ? "The function/feature is not implemented (OpenCV stand-in)" : "Unknown error code " + status;
        return (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
    }

    public static _IplImage* cvCreateImageHeader(CvSize size, int depth, int channels)
    {
        _IplImage* image = (_IplImage*)Marshal.AllocHGlobal(sizeof(_IplImage)).ToPointer();
        *image = new _IplImage();
        image->nSize = sizeof(_IplImage);
        image->nChannels = channels;
        image->depth = depth;
        image->width = size.width;
        image->height = size.height;
        image->widthStep = (size.width * channels * ((depth & 0xff) / 8) + 3) & ~3;
        image->imageSize = image->widthStep * size.height;
        return image;
    }

    public static _IplImage* cvCreateImage(CvSize size, int depth, int channels)
    {
        _IplImage* image = cvCreateImageHeader(size, depth, channels);
        image->imageData = Marshal.AllocHGlobal(image->imageSize);
        cvSetZero(image);
        return image;
    }

    public static void cvReleaseImageHeader(_IplImage** image)
    {
        if (image == null || *image == null) return;
        Marshal.FreeHGlobal(new IntPtr(*image));
        *image = null;
    }

    public static void cvReleaseImage(_IplImage** image)
    {
        if (image == null || *image == null) return;
        Marshal.FreeHGlobal((*image)->imageData);
        cvReleaseImageHeader(image);
    }

    public static CvMat* cvCreateMatHeader(int rows, int cols, int type)
    {
        CvMat* mat = (CvMat*)Marshal.AllocHGlobal(sizeof(CvMat)).ToPointer();
        *mat = new CvMat();
        mat->type = type;
        mat->rows = rows;
        mat->cols = cols;
        return mat;
    }

    public static CvMat* cvCreateMat(int rows, int cols, int type)
    {
        CvMat* mat = cvCreateMatHeader(rows, cols, type);
        int elemSize = (type & 7) == 6 ? 8 : (type & 7) >= 4 ? 4 : (type & 7) >= 2 ? 2 : 1;
        mat->step = cols * elemSize * (((type >> 3) & 63) + 1);
        mat->dataPtr = Marshal.AllocHGlobal(mat->step * rows);
        mat->data = unchecked((int)mat->dataPtr.ToInt64());
        return mat;
    }

    public static void cvReleaseMat(CvMat** mat)
    {
        if (mat == null || *mat == null) return;
        if ((*mat)->dataPtr != IntPtr.Zero) Marshal.FreeHGlobal((*mat)->dataPtr);
        Marshal.FreeHGlobal(new IntPtr(*mat));
        *mat = null;
    }

    public static void cvSetZero(void* arr)
    {
        _IplImage* image = (_IplImage*)arr;
        byte* data = (byte*)image->imageData.ToPointer();
        for (int i = 0; i < image->imageSize; i++) data[i] = 0;
    }

    public static int cvGetOptimalDFTSize(int size0)
    {
        for (int n = Math.Max(size0, 1); ; n++)
        {
            int m = n;
            foreach (int f in new[] { 2, 3, 5 }) while (m % f == 0) m /= f;
            if (m == 1) return n;
        }
    }

    // dst = src * scale + shift, element by element, each in its own image's depth.
    public static void cvConvertScale(void* src, void* dst, double scale, double shift)
    {
        _IplImage* from = (_IplImage*)src;
        for (int y = 0; y < from->height; y++)
            for (int i = 0; i < from->width * from->nChannels; i++)
                SetPixel((_IplImage*)dst, y, i, GetPixel(from, y, i) * scale + shift);
    }

    // Element i of row y, in the depths the callers use: 8U, 16U, 32F and 32S.
    internal static double GetPixel(_IplImage* image, int y, int i)
    {
        byte* row = (byte*)image->imageData.ToPointer() + y * image->widthStep;
        switch (image->depth)
        {
            case 8: return row[i];
            case 16: return ((ushort*)row)[i];
            case 32: return ((float*)row)[i];
            default: return ((int*)row)[i];
        }
    }

    // Integer depths take the value rounded; 8U and 16U hold it to their range.
    internal static void SetPixel(_IplImage* image, int y, int i, double value)
    {
        byte* row = (byte*)image->imageData.ToPointer() + y * image->widthStep;
        switch (image->depth)
        {
            case 8: row[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(value))); break;
            case 16: ((ushort*)row)[i] = (ushort)Math.Max(0, Math.Min(65535, Math.Round(value))); break;
            case 32: ((float*)row)[i] = (float)value; break;
            default: ((int*)row)[i] = (int)Math.Round(value); break;
        }
    }

    public static void cvDFT(void* src, void* dst, int flags, int nonzeroRows) { s_ErrStatus = CV_StsNotImplemented; }
    public static double cvInvert(void* src, void* dst, int method) { s_ErrStatus = CV_StsNotImplemented; return 0.0; }
    public static int cvSaveImage(sbyte* filename, void* image) { s_ErrStatus = CV_StsNotImplemented; return 0; }
}

public struct CvSize
{
    public int width;
    public int height;
    public CvSize(int width, int height) { this.width = width; this.height = height; }
}

// Laid out at the offsets the callers read (OpenCV 1.0, 32-bit); imageData is pointer-sized.
[StructLayout(LayoutKind.Explicit, Size = 96)]
public struct _IplImage
{
    [FieldOffset(0)] public int nSize;
    [FieldOffset(8)] public int nChannels;
    [FieldOffset(16)] public int depth;
    [FieldOffset(40)] public int width;
    [FieldOffset(44)] public int height;
    [FieldOffset(64)] public int imageSize;
    [FieldOffset(68)] public IntPtr imageData;
    [FieldOffset(80)] public int widthStep;
}

// data at offset 12 as the callers read it; dataPtr keeps the full pointer of the stand-in's buffer.
[StructLayout(LayoutKind.Explicit, Size = 40)]
public struct CvMat
{
    [FieldOffset(0)] public int type;
    [FieldOffset(4)] public int step;
    [FieldOffset(12)] public int data;
    [FieldOffset(16)] public int rows;
    [FieldOffset(20)] public int cols;
    [FieldOffset(24)] public IntPtr dataPtr;
}

// Stands in for the C++ NanoWrapper over the OpenCV 1.0 cv library (cv100.dll); only cvLaplace is provided here.
public unsafe static class NanoWrapper
{
    // Laplacian of a one-channel image: second difference along x plus along y. Aperture 1 takes
    // [1 -2 1] unsmoothed; a larger odd aperture widens it (with [1 1]) to its size and smooths
    // across with the binomial row of that size. Pixels beyond the border repeat the edge.
    public static void cvLaplace(void* src, void* dst, int apertureSize)
    {
        _IplImage* from = (_IplImage*)src;
        double[] diff = { 1, -2, 1 }, smooth = { 1 };
        for (int k = 3; k < apertureSize; k++) diff = Widen(diff);
        for (int k = 1; k < apertureSize; k++) smooth = Widen(smooth);
        int n = diff.Length, r = n / 2, pad = (n - smooth.Length) / 2;
        double[,] kernel = new double[n, n];
        for (int j = 0; j < n; j++)
            for (int i = 0; i < n; i++)
                kernel[j, i] = diff[i] * (j >= pad && j < n - pad ? smooth[j - pad] : 0)
                    + diff[j] * (i >= pad && i < n - pad ? smooth[i - pad] : 0);
        for (int y = 0; y < from->height; y++)
            for (int x = 0; x < from->width; x++)
            {
                double sum = 0;
                for (int j = 0; j < n; j++)
                    for (int i = 0; i < n; i++)
                        sum += kernel[j, i] * Module1.GetPixel(from, Math.Max(0, Math.Min(from->height - 1, y + j - r)),
                            Math.Max(0, Math.Min(from->width - 1, x + i - r)));
                Module1.SetPixel((_IplImage*)dst, y, x, sum);
            }
    }

    private static double[] Widen(double[] row)
    {
        double[] wide = new double[row.Length + 1];
        for (int i = 0; i < row.Length; i++) { wide[i] += row[i]; wide[i + 1] += row[i]; }
        return wide;
    }

    public static void cvSmooth(void* src, void* dst, int smoothtype, int param1, int param2, double param3) { Module1.cvSetErrStatus(Module1.CV_StsNotImplemented); }
    public static void cvSub(void* src1, void* src2, void* dst, int mask) { Module1.cvSetErrStatus(Module1.CV_StsNotImplemented); }
    public static void cvWarpAffine(void* src, void* dst, void* mapMatrix, int flags, CvScalar fillval) { Module1.cvSetErrStatus(Module1.CV_StsNotImplemented); }
}

public unsafe struct CvScalar
{
    public fixed double val[4];
}
