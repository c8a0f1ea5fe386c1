using TalviTo.DigitalAnalyzer.SC2;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    //
    //  Simple panel to display the 16-bit data as grayscale and provide some information
    //  overlay.
    //
    public class ImagePanel : Panel
    {
        /// <summary>
        /// Chooses which pixel format SetRawBitmap allocates and which contrast routine fills it.
        /// </summary>
        private bool m_32bpp = true;            // 32-bits per pixel (24 for result display, 32 for speed)
        private bool m_ShowImages;              // Display area should show images
        private bool m_W32;                     // SetDIBitsToDevice() or GDI
        private int m_ZoomFactor;              // 1=100%,2=200% >1=% larger 0=100% -1=50% <-1=% smaller   
        private Bitmap m_Bitmap;                 // Bitmap allows Paint() to get called asynchronously

        private string m_Error;                 // Current error state (usually about files)
        
        //  Windows Bitmap parameters
        private ImageHelperW32.BITMAPINFO m_Bmi;
        private ImageRange16 m_Range;

        private IntPtr m_DibPtr;
        private bool m_RawBitmap;

        public ImagePanel()
        {
            m_ShowImages = true;                // Show images by default
            m_Range = new ImageRange16();

            if (m_W32)
            {
                // Unmanaged copy of the BITMAPINFO handed to GDI, sized for the header plus the
                // 256-entry palette.
                m_DibPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ImageHelperW32.BITMAPINFO)));
                m_Bmi = ImageHelperW32.GetDefaultBMI();
            }

            //  A bitmap is needed to initialize some parameter before starting.
            SetRawBitmap(1, 1);
            // Runs after SetRawBitmap, so its fixed 512x512 size replaces the 1x1 size that
            // AssertCorrectDisplaySize just set.
            AdjustComponent();
        }

        public double ClipPctHigh
        {
            get { return m_Range.ClipPctHigh; }
            set { m_Range.ClipPctHigh = value; }
        }

        public double ClipPctLow
        {
            get { return m_Range.ClipPctLow; }
            set { m_Range.ClipPctLow = value; }
        }

        public bool ShowImages
        {
            get { return m_ShowImages; }
            set { m_ShowImages = value; }
        }

        public int ZoomFactor { get { return m_ZoomFactor; } }

        private void AdjustComponent()
        {
            SuspendLayout();
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Transparent;
            DoubleBuffered = true;
            ResizeRedraw = true;

            Size = new Size(512, 512);
            Visible = true;
            ResumeLayout(false);
        }

        //  Change display size to the requested bitmap size
        //
        private void AssertCorrectDisplaySize()
        {
            // The panel size is the bitmap size times the zoom scale, truncated to whole pixels.
            Size sizeAssert = GetZoomSize();

            if ((Width != sizeAssert.Width) || (Height != sizeAssert.Height))
            {
                Width = sizeAssert.Width;
                Height = sizeAssert.Height;
            }
        }

        //  Find the largest child width that is currently on the panel
        //
        private Size GetChildSize()
        {
            // Starts at 8x8 and compares widths only, so the result carries the widest child's
            // height, not the tallest one's.
            Size sizeMin = new Size(8, 8);
            Size sizeResult;

            foreach (Control ctl in Controls)
            {
                if (ctl.Width > sizeMin.Width)
                {
                    sizeMin = ctl.Size;
                }
            }
            sizeResult = sizeMin;
            return sizeResult;
        }

        //  Generate a 256-element palette of Grayscale values for an 8-bpp bitmap
        //
        private ColorPalette GetGrayScale(Bitmap bmp)
        {
            // The Palette getter returns a copy, so callers must assign the result back to the
            // bitmap, as SetRawBitmap does.
            ColorPalette palette = bmp.Palette;
            // An 8bpp indexed bitmap has 256 entries, so idx stays within the 0-255 range that
            // FromArgb accepts.
            int maxIndex = palette.Entries.Length;

            for (int idx = 0; idx < maxIndex; idx++)
            {
                ref Color value = ref palette.Entries[idx];
                value = Color.FromArgb(idx, idx, idx);
            }
            return palette;
        }

        //  Translate ZoomFactor to a display conversion constant
        //    intX = ddisplayWidth * ZoomScale
        //    intY = ddisplayHeight * ZoomScale 
        //
        private float GetZoomScale()
        {
            // Negative factors shrink the image: -1 gives 1/2, -2 gives 1/3 and -3 gives 1/4.
            if (m_ZoomFactor < 0)
            {
                return (-1f / (m_ZoomFactor - 1f));
            }
            // Zero and positive factors enlarge it: 0 gives 1x, 1 gives 2x and 6 gives 7x.
            return (m_ZoomFactor + 1f);
        }

        //  Determine what size display area we should be using based on the current ZoomFactor
        //    applied to the current bitmap size.
        //
        private Size GetZoomSize()
        {
            float fSize = GetZoomScale();
            // The cast truncates, so a 3-pixel-wide bitmap at factor -1 becomes 1 pixel wide.
            return new Size((int)(m_Bitmap.Width * fSize), (int)(m_Bitmap.Height * fSize));
        }

        private Rectangle GetZoomRect()
        {
            return new Rectangle(new Point(0, 0), GetZoomSize());
        }

        public static BitmapData LockBits(Bitmap bitmap)
        {
            try
            {
                Rectangle rectBounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

                // The lock uses the bitmap's own format, so Scan0 holds 4 bytes per pixel for
                // 32bpp and 1 byte per pixel for 8bpp.
                return bitmap.LockBits(rectBounds, ImageLockMode.ReadWrite,
                    bitmap.PixelFormat);
            }
            catch (Exception)
            { }

            // Any failure gives null instead of an exception, so callers must check the result
            // before using Scan0.
            return null;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            //  MouseButtons and MouseDouble only work on the ImagePanel, not the children. Hook in directly to
            //    MouseDown on child controls.
            e.Control.MouseDown += new MouseEventHandler(OnMouseDown);

            base.OnControlAdded(e);
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // The location in e comes from the child, so it is relative to that child rather than
            // to the panel.
            OnMouseDown(e);
        }

        //  Show the current display bitmap
        //
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // With images hidden, only the background is painted.
                if (!m_ShowImages)
                {
                    base.OnPaint(e);
                    return;
                }

                //  Depending on Windows version and bitmap parameters, pick the fastest method
                if (!m_W32 || m_32bpp)
                {
                    //  GDI+
                    e.Graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;

                    //  Less accurate resizing because we are already filtered in test pattern
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                    if (m_ZoomFactor == 0)
                    {
                        Rectangle rectBmp = new Rectangle(new Point(0, 0), m_Bitmap.Size);
                        Rectangle rectCrop = new Rectangle(e.ClipRectangle.Location, e.ClipRectangle.Size);
                        rectCrop.Intersect(rectBmp);
                        // At zoom 0, only the invalidated area that overlaps the bitmap is
                        // redrawn, at the same position.
                        e.Graphics.DrawImage(m_Bitmap, rectCrop.X, rectCrop.Y, rectCrop, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        // The whole bitmap is scaled into the zoom rectangle; NearestNeighbor
                        // keeps each source pixel a sharp block.
                        e.Graphics.DrawImage(m_Bitmap, GetZoomRect());
                    }
                }
                else
                {
                    OnPaintW32(e);
                }
            }
            catch (Exception ex)
            {
                // Paint failures are stored in m_Error and not rethrown, so the panel keeps
                // whatever was last drawn.
                m_Error = ex.Message;
            }
        }

        //  Show the current display bitmap using a feature in Windows XP and later to let
        //  the GPU do the heavy lifting. Not avail in Win2000
        //
        private void OnPaintW32(PaintEventArgs e)
        {
            BitmapData data = null;

            //  Update BitmapInfo structure for this Bitmap
            m_Bmi.Header.BitsPerPx = 8;
            // Width times height, one byte per pixel; for example, 512x512 gives 262144.
            m_Bmi.Header.BytesPerImage = m_Bitmap.Height * m_Bitmap.Width;
            // A positive height tells GDI that the rows are stored bottom-up.
            m_Bmi.Header.Height = m_Bitmap.Height;
            m_Bmi.Header.Width = m_Bitmap.Width;

            // The struct holds only value data and an inline array, so nothing earlier at m_DibPtr
            // needs freeing first.
            Marshal.StructureToPtr(m_Bmi, m_DibPtr, false);

            try
            {
                data = LockBits(m_Bitmap);

                //  Caption and Graphic
                IntPtr hdc = e.Graphics.GetHdc();

                //  GetDIBits
                if (m_ZoomFactor == 0)
                {
                    // The final 0 is DIB_RGB_COLORS: the palette holds RGB values, not palette
                    // indices.
                    ImageHelperW32.SetDIBitsToDevice(hdc, 0, 0, m_Bitmap.Width, m_Bitmap.Height, 0, 0, 0, m_Bitmap.Height, data.Scan0, m_DibPtr, 0);
                }
                else
                {
                    Size sizeZoom = GetZoomSize();
                    ImageHelperW32.StretchDIBits(hdc, 0, 0, sizeZoom.Width, sizeZoom.Height, 0, 0, m_Bitmap.Width, m_Bitmap.Height, data.Scan0, m_DibPtr, 0, ImageHelperW32.SRCCOPY);
                }

                // The HDC must be released before the Graphics object is used again.
                e.Graphics.ReleaseHdc(hdc);
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
            }
            finally
            {
                if (data != null)
                {
                    // Unlocking in finally means a failed GDI call cannot leave the bitmap locked,
                    // which would make the next LockBits return null.
                    m_Bitmap.UnlockBits(data);
                }
            }
        }

        private bool OnScanImageChanged(NanoImageRef image)
        {
            try
            {
                //  If we are not changing the image, don't try to update what is shown
                if (!m_ShowImages)
                    return true;

                if (image == null)
                    return false;

                // Reallocate when the size changes, or when the current bitmap was loaded from a
                // results file rather than created for scan data.
                if ((image.Height != m_Bitmap.Height) ||
                    (image.Width != m_Bitmap.Width) ||
                    !m_RawBitmap)
                {
                    //  Remove Bitmap for reallocation
                    MethodInvoker realloc = () =>
                    {
                        m_Bitmap.Dispose();
                        // SetRawBitmap takes height first, then width.
                        SetRawBitmap(image.Height, image.Width);
                    };
                    // Invoke is synchronous, so the new bitmap exists before StretchContrast locks
                    // and writes into it.
                    if (InvokeRequired)
                    {
                        Invoke(realloc);
                    }
                    else
                    {
                        realloc();
                    }
                }

                //  Grab all the information we need out of the interop and stretch the
                //    contrast of the bitmap. Since the contrast changes used in these
                //    RawImages are automatic, we keep the Bitmap around until the image
                //    changes (see above).
                if (StretchContrast(image))
                {
                    //  Force screen to update.
                    if (InvokeRequired)
                    {
                        // BeginInvoke only queues the repaint and does not wait for it.
                        BeginInvoke(new MethodInvoker(Invalidate));
                    }
                    else
                    {
                        Invalidate();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
            }

            // False is returned for a null image, a failed conversion or a caught exception.
            return false;
        }

        public void OnScanImageChanged(object sender, ScanImageChangedEventArgs args)
        {
            OnScanImageChanged(args.Image);
        }

        public void OnScanImageProcessed(object sender, ScanImageProcessedEventArgs args)
        {
            if (args == null)
                return;

            try
            {
                string strFileName = string.Format("{0}\\{1}", args.ResultsPath, args.ResultsFileName);
                if (!File.Exists(strFileName))
                {
                    m_Error = "Picture file does not exist";
                    return;
                }

                // The old bitmap is kept until its replacement is assigned, so m_Bitmap never
                // refers to a disposed bitmap.
                Bitmap bmpOld = m_Bitmap;

                using (Bitmap bmpOriginal = new Bitmap(strFileName))
                {
                    //  This makes the Bitmap for rendering
                    m_Bitmap = new Bitmap(bmpOriginal);
                    AssertCorrectDisplaySize();
                }

                if (bmpOld != null)
                {
                    bmpOld.Dispose();
                }

                // Marking the bitmap as not raw forces the next scan image to reallocate a bitmap
                // in the raw format.
                m_RawBitmap = false;

                //  Force repaint to occur
                BeginInvoke(new MethodInvoker(Invalidate));
            }
            catch (Exception ex)
            {
                m_Error = "Failed to update picture from file: " + ex.Message;
            }
        }

        //  Prepare for incoming scan image
        //
        private void SetRawBitmap(int h, int w)
        {
            if (m_32bpp)
            {
                // Format32bppRgb uses 4 bytes per pixel and ignores the top byte.
                m_Bitmap = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            }
            else
            {
                m_Bitmap = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
                // The palette copy must be assigned back, or the bitmap keeps its default colours.
                m_Bitmap.Palette = GetGrayScale(m_Bitmap);
            }
            AssertCorrectDisplaySize();
            m_RawBitmap = true;
        }

        //  Obtain a new min-max from the specfic image
        //
        private bool StretchContrast(NanoImageRef image)
        {
            BitmapData data = null;

            try
            {
                IntPtr ptrSrc = IntPtr.Zero;

                // Read as width times height 16-bit values, with no row padding.
                ptrSrc = image.DataPtr;
                data = LockBits(m_Bitmap);

                // If the lock fails, nothing is converted and the caller does not invalidate.
                if (data == null)
                    return false;

                if (m_32bpp)
                {
                    StretchContrast16(ptrSrc, data.Scan0);
                }
                else
                {
                    StretchContrast16gs(ptrSrc, data.Scan0);
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
            }
            finally
            {
                if (data != null)
                {
                    m_Bitmap.UnlockBits(data);
                }
            }
            // This is reached even after a caught exception, so true does not guarantee the pixels
            // were written.
            return true;
        }

        //  Simple copy of 32-bit values without meaningful contrast
        //
        private unsafe void StretchContrast32(IntPtr src, IntPtr dst)
        {
            int pxLength = m_Bitmap.Height * m_Bitmap.Width;
            int* thisSrc32 = (int*)src.ToPointer();
            int* thisDst32 = (int*)dst.ToPointer();

            for (int idx = 0; idx < pxLength; idx++)
            {
                *thisDst32++ = *thisSrc32++;
            }
        }

        //  Use basic algorithm to linearly convert 16 bits to 32-bit BRGs (dumb physics)
        //    Magic phrase: Make Window Size == 10 if Window < 10
        //
        private unsafe void StretchContrast16(IntPtr src, IntPtr dst)
        {
            // Min and Max come from the histogram after clipping ClipPctLow and ClipPctHigh of the
            // pixels.
            m_Range.GetRangeClipped (src, m_Bitmap.Height * m_Bitmap.Width);

            int whereMin = m_Range.Min;
            int whereMax = m_Range.Max;
            int windowSize = whereMax - whereMin;

            // A window of at least 10 avoids division by zero when Min equals Max and limits the
            // gain on flat images.
            if (windowSize < 10)
                windowSize = 10;

            int pxLength = m_Bitmap.Height * m_Bitmap.Width;
            ushort* thisSrc16 = (ushort*)src.ToPointer();
            int* thisDst32 = (int*)dst.ToPointer();

            for (int idx = 0; idx < pxLength; idx++)
            {
                //  Contrast stretch limiting
                int value32 = (*thisSrc16++ - whereMin) * 255 / windowSize;
                // Values below Min come out negative and clamp to 0; values above Max clamp to
                // 255.
                value32 = (value32 > 0) ? value32 : 0;
                value32 = (value32 < 255) ? value32 : 255;

                *thisDst32++ = value32 | (value32 << 8) | (value32 << 16);
            }
        }

        //  Use basic algorithm to linearly convert 16 bits to 32-bit BRGs (dumb physics)
        //    Magic phrase: Make Window Size == 10 if Window < 10
        //
        private unsafe void StretchContrast16gs(IntPtr src, IntPtr dst)
        {
            m_Range.GetRangeClipped(src, m_Bitmap.Height * m_Bitmap.Width);

            int whereMin = m_Range.Min;
            int whereMax = m_Range.Max;
            int windowSize = whereMax - whereMin;

            if (windowSize < 10)
                windowSize = 10;

            int pxLength = m_Bitmap.Height * m_Bitmap.Width;    // Total pixels to convert
            ushort* thisSrc16 = (ushort*)src.ToPointer();
            byte* thisDstgs8 = (byte*)dst.ToPointer();

            for (int idx = 0; idx < pxLength; idx++)
            {
                //  Contrast stretch, no limiting correction because maximum value stays under 255
                *thisDstgs8++ = (byte)((*thisSrc16++ - whereMin) * 255 / windowSize);
            }
        }

        public void UpdateZoomFactor(MouseEventArgs e)
        {
            // Left zooms in and right zooms out; other buttons are ignored.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    ZoomTo(ZoomFactor + 1);
                    break;

                case MouseButtons.Right:
                    ZoomTo(ZoomFactor - 1);
                    break;
            }
        }

        private bool ZoomTo(int factor)
        {
            // Factors outside -3..6 (1/4x to 7x) are refused and leave the zoom unchanged.
            if ((factor < -3) || (factor > 6))
            {
                return false;
            }

            m_ZoomFactor = factor;
            Size sizeReq = GetZoomSize();

            // The panel is resized only when the zoomed width exceeds the widest child; otherwise
            // it keeps its current size.
            if (sizeReq.Width > GetChildSize().Width)
            {
                Size = sizeReq;
            }
            return true;
        }
    }
}
