using System;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Class representing FOV image indices.
    /// </summary>
    public class NanoImageIndex
    {
        /// <summary>
        /// Image index X value.
        /// </summary>
        private int m_X;

        /// <summary>
        /// Image index Y value.
        /// </summary>
        private int m_Y;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">Image index X value.</param>
        /// <param name="y">Image index Y value.</param>
        public NanoImageIndex(int x, int y)
        {
            // Mutable reference type: holders of the same instance see each other's changes. Use
            // the copy constructor for an independent copy.
            m_X = x;
            m_Y = y;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="index">Image index to copy.</param>
        public NanoImageIndex(NanoImageIndex index)
        {
            m_X = index.m_X;
            m_Y = index.m_Y;
        }

        /// <summary>
        /// Gets/sets image index X value.
        /// </summary>
        public int X
        {
            get { return m_X; }
            set { m_X = value; }
        }

        /// <summary>
        /// Gets/sets image index Y value.
        /// </summary>
        public int Y
        {
            get { return m_Y; }
            set { m_Y = value; }
        }
    }

    /// <summary>
    /// Class representing an image reference.
    /// </summary>
    public class NanoImageRef
    {
        /// <summary>
        /// Image height in pixels.
        /// </summary>
        private int m_Height;

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        private int m_Width;

        /// <summary>
        /// Image bits per pixel.
        /// </summary>
        private int m_BitsPerPixel;

        /// <summary>
        /// Pointer to image data.
        /// </summary>
        private IntPtr m_DataPtr;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="h">Height in pixels.</param>
        /// <param name="w">Width in pixels.</param>
        public NanoImageRef(int h, int w)
        {
            // Takes height before width. DataPtr stays IntPtr.Zero until set, and BitsPerPixel
            // stays 0.
            m_Height = h;
            m_Width = w;
            m_BitsPerPixel = 0;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="h">Height in pixels.</param>
        /// <param name="w">Width in pixels.</param>
        /// <param name="dataPtr">Pointer to image data.</param>
        public NanoImageRef(int h, int w, IntPtr dataPtr)
        {
            // BitsPerPixel starts at 0 and must be assigned separately.
            m_Height = h;
            m_Width = w;
            m_DataPtr = dataPtr;
            m_BitsPerPixel = 0;
        }

        /// <summary>
        /// Image height in pixels.
        /// </summary>
        public int Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        /// <summary>
        /// Image bits per pixel.
        /// </summary>
        public int BitsPerPixel
        {
            get { return m_BitsPerPixel; }
            set { m_BitsPerPixel = value; }
        }

        /// <summary>
        /// Pointer to image data.
        /// </summary>
        public IntPtr DataPtr
        {
            get { return m_DataPtr; }
            set { m_DataPtr = value; }
        }
    }

    /// <summary>
    /// Class respresenting an image size.
    /// </summary>
    public class NanoImageSize
    {
        /// <summary>
        /// Image height in pixels.
        /// </summary>
        private int m_H;

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        private int m_W;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="h">Height in pixels.</param>
        /// <param name="w">Width in pixels.</param>
        public NanoImageSize(int h, int w)
        {
            // Takes height before width, unlike the X/Y order of NanoImageIndex.
            m_H = h;
            m_W = w;
        }

        /// <summary>
        /// Gets/sets height in pixels.
        /// </summary>
        public int Height
        {
            get { return m_H; }
            set { m_H = value; }
        }

        /// <summary>
        /// Gets/sets width in pixels.
        /// </summary>
        public int Width
        {
            get { return m_W; }
            set { m_W = value; }
        }
    }

    /// <summary>
    /// Class representing camera channel parameters.
    /// </summary>
    public class NanoChannelParams
    {
        // Emission filter.
        public NANO_EMISSION_FILTER EmissionFilter;

        // Excitation filter.
        public NANO_EXCITATION_FILTER ExcitationFilter;

        // Exposure time in milliseconds.
        public int ExposureTimeMS;

        // LED color.
        public NANO_LED_COLOR LEDColor;

        // LED intensity.
        public int LEDIntensity;

        // Vertical (z) offset correction.
        public double ZOffset;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NanoChannelParams()
        {
            // Defaults are blue emission, green excitation, blue LED at intensity 255, zero
            // exposure and zero Z offset.
            EmissionFilter = NANO_EMISSION_FILTER.Blue;
            ExcitationFilter = NANO_EXCITATION_FILTER.Green;
            ExposureTimeMS = 0;
            LEDColor = NANO_LED_COLOR.Blue;
            LEDIntensity = 255;
            ZOffset = 0.0;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="cParams">Camera channel parameters to copy.</param>
        public NanoChannelParams(NanoChannelParams cParams)
        {
            // Copy is the single place listing fields; a new field must be added there or copies
            // will drop it.
            Copy(cParams);
        }

        /// <summary>
        /// Protected so derived parameter classes can reuse the field copy.
        /// </summary>
        protected void Copy(NanoChannelParams cParams)
        {
            EmissionFilter      = cParams.EmissionFilter;
            ExcitationFilter    = cParams.ExcitationFilter;
            ExposureTimeMS      = cParams.ExposureTimeMS;
            LEDColor            = cParams.LEDColor;
            LEDIntensity        = cParams.LEDIntensity;
            ZOffset             = cParams.ZOffset;
        }

        /// <summary>
        /// Convert from IO channel color to LED color.
        /// </summary>
        /// <param name="color">IO channel color.</param>
        /// <returns>LED color</returns>
        public static NANO_LED_COLOR ToLED(TalviTo.IO.Constants.ChannelColor color)
        {
            // Every channel color other than Blue and Red, including Green and Yellow, maps to
            // GreenYellow.
            if (color == TalviTo.IO.Constants.ChannelColor.Blue)
            {
                return NANO_LED_COLOR.Blue;
            }
            else if (color == TalviTo.IO.Constants.ChannelColor.Red)
            {
                return NANO_LED_COLOR.Red;
            }

            return NANO_LED_COLOR.GreenYellow;
        }

        /// <summary>
        /// Convert from LED color string to LED color.
        /// </summary>
        /// <param name="color">Color string.</param>
        /// <returns>LED color</returns>
        public static NANO_LED_COLOR ToLED(String color)
        {
            // Upper-cased despite its name, so matching ignores case. A null argument throws
            // before any comparison.
            string lowerColor = color.ToUpper();

            if (lowerColor == "BLUE")
            {
                return NANO_LED_COLOR.Blue;
            }
            else if (lowerColor == "RED")
            {
                return NANO_LED_COLOR.Red;
            }
            else if (lowerColor == "GREENYELLOW")
            {
                // Only the single word "GREENYELLOW" matches; "GREEN", "YELLOW" and "WHITE" throw.
                return NANO_LED_COLOR.GreenYellow;
            }
            else
            {
                throw new ArgumentException("Invalid color");
            }
        }

        /// <summary>
        /// Convert from IO channel color to EX color.
        /// </summary>
        /// <param name="color">IO channel color.</param>
        /// <returns>EX color</returns>
        public static NANO_EXCITATION_FILTER ToEX(TalviTo.IO.Constants.ChannelColor color)
        {
            // Blue as well as Yellow selects the Yellow excitation filter; all other colors, Red
            // included, select Green.
            if (color == TalviTo.IO.Constants.ChannelColor.Blue ||
                color == TalviTo.IO.Constants.ChannelColor.Yellow)
            {
                return NANO_EXCITATION_FILTER.Yellow;
            }

            return NANO_EXCITATION_FILTER.Green;
        }

        /// <summary>
        /// Convert from EX color string to EX color.
        /// </summary>
        /// <param name="color">Color string.</param>
        /// <returns>EX color</returns>
        public static NANO_EXCITATION_FILTER ToEX(String color)
        {
            string lowerColor = color.ToUpper();

            if (lowerColor == "YELLOW")
            {
                return NANO_EXCITATION_FILTER.Yellow;
            }
            else if (lowerColor == "GREEN")
            {
                return NANO_EXCITATION_FILTER.Green;
            }
            else
            {
                throw new ArgumentException("Invalid color");
            }
        }

        /// <summary>
        /// Convert from IO channel color to EM color.
        /// </summary>
        /// <param name="color">IO channel color.</param>
        /// <returns>EM color</returns>
        public static NANO_EMISSION_FILTER ToEM(TalviTo.IO.Constants.ChannelColor color)
        {
            // Any color not matched above, not only Red, falls through to the Red filter.
            if (color == TalviTo.IO.Constants.ChannelColor.Blue)
            {
                return NANO_EMISSION_FILTER.Blue;
            }
            else if (color == TalviTo.IO.Constants.ChannelColor.Green)
            {
                return NANO_EMISSION_FILTER.Green;
            }
            else if (color == TalviTo.IO.Constants.ChannelColor.Yellow)
            {
                return NANO_EMISSION_FILTER.Yellow;
            }

            return NANO_EMISSION_FILTER.Red;
        }

        /// <summary>
        /// Convert from EM color string to EM color.
        /// </summary>
        /// <param name="color">Color string.</param>
        /// <returns>EM color</returns>
        public static NANO_EMISSION_FILTER ToEM(String color)
        {
            // Clear and ND can be reached only through this string form; the ChannelColor overload
            // never returns them.
            string lowerColor = color.ToUpper();

            if (lowerColor == "BLUE")
            {
                return NANO_EMISSION_FILTER.Blue;
            }
            else if (lowerColor == "GREEN")
            {
                return NANO_EMISSION_FILTER.Green;
            }
            else if (lowerColor == "YELLOW")
            {
                return NANO_EMISSION_FILTER.Yellow;
            }
            else if (lowerColor == "RED")
            {
                return NANO_EMISSION_FILTER.Red;
            }
            else if (lowerColor == "CLEAR")
            {
                return NANO_EMISSION_FILTER.Clear;
            }
            else if (lowerColor == "ND")
            {
                return NANO_EMISSION_FILTER.ND;
            }
            else
            {
                throw new ArgumentException("Invalid color");
            }
        }
    }
}
