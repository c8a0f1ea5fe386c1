/*
 * Holds the metadata of a scan image as an ordered ArrayList of NanoParameter entries, plus four
 * free-standing strings. Typed properties such as X, Magnification and ChannelDyeID each map to a
 * ScanInputTags member. Their getters find an entry by the enum member's name and convert its
 * string Value, throwing when the entry is missing. Their setters format the value as text and
 * call Set, which updates an existing entry or appends a new one at the end of the list. Dispose
 * clears the list.
 */
using System;
using TalviTo.IO.Constants;
using System.Collections;
using System.Globalization;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoIO.Utilities;


namespace TalviTo.NanoCore
{
    /// <summary>
    /// A read-write access class to the metadata stored in TalviTo's .ntb and .ntt files.
    /// </summary>    
    public class NanoImageMetaData : IDisposable
    {
        public NanoImageMetaData()
        {
            // The list starts empty, so every typed getter throws until a matching entry is added
            // or the list is replaced.
            m_NanoParameters = new ArrayList();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The list is cleared only when disposing is true; a call with false does nothing.
            if (disposing) 
                
            {
                Dispose_();
                
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose_()
        {
            // Clear empties the same list object that NanoParameters hands out, so callers still
            // holding that reference see it empty too.
            m_NanoParameters.Clear();
            
            if (m_NanoParameters is IDisposable)
                ((IDisposable)m_NanoParameters).Dispose();
        }


        public ArrayList NanoParameters
        {
            get
            {
                // The getter returns the stored list itself, not a copy, and the setter replaces
                // it, so the order of the caller's list becomes the stored order.
                return m_NanoParameters;
            }
            set
            {
                m_NanoParameters = value;
            }
        }

        public string DateTime
        {
            get { return m_DateTime; }
            set { m_DateTime = value; }
        }

        public string Software
        {
            get { return m_Software; }
            set { m_Software = value; }
        }

        public string Comments
        {
            get { return m_Comments; }
            set { m_Comments = value; }
        }

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        // Convenience accessors to the standard metadata values stored in a .ntb

        public double X
        {
            get
            {
                // Parsing with InvariantCulture reads "1.5" as 1.5 whatever the machine's locale
                // is.
                return Convert.ToDouble(Find(ScanInputTags.X).Value, CultureInfo.InvariantCulture);
            }
            set
            {
                // "0.###" keeps at most three decimals and drops trailing zeros, for example
                // 12.34567 becomes "12.346" and 5.0 becomes "5".
                string format = "0.###";

                Set(ScanInputTags.X, value.ToString(format, CultureInfo.InvariantCulture), ParameterType.Float);
            }
        }

        public double Y
        {
            get
            {
                return Convert.ToDouble(Find(ScanInputTags.Y).Value, CultureInfo.InvariantCulture);
            }

            set
            {
                string format = "0.###";

                Set(ScanInputTags.Y, value.ToString(format, CultureInfo.InvariantCulture), ParameterType.Float);
            }
        }

        public double Z
        {
            get
            {
                return Convert.ToDouble(Find(ScanInputTags.Z).Value, CultureInfo.InvariantCulture);
            }
            set
            {
                string format = "0.###";

                Set(ScanInputTags.Z, value.ToString(format, CultureInfo.InvariantCulture), ParameterType.Float);
            }
        }

        public NanoFocusAction FocusAction
        {
            get
            {
                // The integer is parsed with the current culture and then cast, so any stored
                // integer becomes a NanoFocusAction value, named or not.
                return (NanoFocusAction)(Convert.ToInt32(Find(ScanInputTags.FocusAction).Value));
            }
            set
            {

                // The enum is stored as the text of its underlying integer, which the getter
                // parses back.
                Set(ScanInputTags.FocusAction, ((int)value).ToString(), ParameterType.Int);

            }
        }


        /// <summary>
        /// The exposure time set in the digital camera.
        /// </summary>        
        public int ChannelExposureTime
        {
            get
            {
                return Convert.ToInt32(Find(ScanInputTags.ChannelExposureTime).Value);
            }
            set
            {
                Set(ScanInputTags.ChannelExposureTime, value.ToString(), ParameterType.Int);

            }
        }

        public int Orientation
        {
            get
            {
                return Convert.ToInt32(Find(ScanInputTags.Orientation).Value);
            }
            set
            {

                Set(ScanInputTags.Orientation, value.ToString(), ParameterType.Int);

            }
        }

        /// <summary>
        /// The magnification setting.
        /// </summary>
        public int Magnification
        {
            get
            {
                return Convert.ToInt32(Find(ScanInputTags.Magnification).Value);
            }

            set
            {
                Set(ScanInputTags.Magnification, value.ToString(), ParameterType.Int);
            }
        }


        public double PixelSize
        {
            get
            {
                return Convert.ToDouble(Find(ScanInputTags.PixelSize).Value, CultureInfo.InvariantCulture);
            }

            set
            {
                // "0.##" keeps at most two decimals, for example 1.234 becomes "1.23" and 2.5
                // stays "2.5".
                string format = "0.##";

                Set(ScanInputTags.PixelSize, value.ToString(format, CultureInfo.InvariantCulture), ParameterType.Float);
            }
        }

        public string ChannelDyeID
        {
            get
            {
                // The raw stored string is returned without conversion, but a missing entry still
                // throws through Find.
                return Find(ScanInputTags.ChannelDyeID).Value;
            }

            set
            {
                Set(ScanInputTags.ChannelDyeID, value, ParameterType.String);

            }
        }



        // Support methods
        private NanoParameter Find(ScanInputTags scanTag)
        {
            NanoParameter p;

            // The enum member's name is used as the parameter name, for example ScanInputTags.X
            // looks up "X".
            string strTemp = scanTag.ToString();
            p = NanoParameter.GetParameter(strTemp, m_NanoParameters);

            if (p == null)
            {
                throw new Exception("Parameter not found: " + strTemp);
            }

            return p;
        }

        private NanoParameter Find(string sName)
        {
            // Unlike the tag overload, this overload returns null for a missing name instead of
            // throwing.
            return NanoParameter.GetParameter(sName, m_NanoParameters);
        }

        private void Set(ScanInputTags scanTag, string sValue, ParameterType type)
        {
            NanoParameter p;
            string strTemp;
            string strSpace;

            strTemp = scanTag.ToString();
            p = NanoParameter.GetParameter(strTemp, m_NanoParameters);

            if (p == null)
            {
                strSpace = "";
                // The tag name goes in both the third and fourth constructor positions, and empty
                // strings fill the other text arguments.
                p = new NanoParameter(type, strSpace, strTemp, strTemp, sValue, strSpace, strSpace, strSpace, false);
                // New entries are appended, so a tag set for the first time sits after all
                // existing entries in the list order.
                m_NanoParameters.Add(p);
            }
            else
            {
                // Only Value changes here; the entry keeps its existing type, so the type argument
                // matters only when a new entry is created.
                p.Value = sValue;
            }
        }

        private void Set(ScanInputTags scanTag, double dValue, string sFormat)
        {
            // This overload formats like the double property setters but takes the format string
            // as an argument.
            Set(scanTag, dValue.ToString(sFormat, CultureInfo.InvariantCulture), ParameterType.Float);
        }


        private void Set(ScanInputTags scanTag, int iValue)
        {
            Set(scanTag, iValue.ToString(), ParameterType.Int);
        }


        // Order of the Nano[Parameters] is significant to the TalviTo software
        // They should match up with the order of what is in the .ntb file

        private ArrayList m_NanoParameters;

        /// <summary>
        /// These four strings are plain holders and are not stored in the parameter list.
        /// </summary>
        private string m_Software;
        private string m_DateTime;
        private string m_Comments;
        private string m_FileName;
    }


}
