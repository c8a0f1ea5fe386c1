using System;
using System.Collections;
using TalviTo.NanoIO.Constants;


namespace TalviTo.NanoCore
{
    /// <summary>
    /// TalviTo parameter class.
    /// </summary>
    public class NanoParameter : ICloneable
    {
        /// <summary>
        /// Not set by the parameterless constructor, so it keeps the enum's zero value there.
        /// </summary>
        private ParameterType m_Type;

        /// <summary>Parameter section (for NIP files)</summary>
        private string m_Section;                       

        /// <summary>Parameter tag (for NIP files)</summary>
        private string m_Tag;                           

        /// <summary>Parameter name</summary>
        private string m_Name;                          

        /// <summary>Parameter value</summary>
        private string m_Value;                      

        /// <summary>Parameter default value</summary>
        private string m_ValueDef;                      

        /// <summary>Parameter minimum value</summary>
        private string m_ValueMin;                      

        /// <summary>Parameter maximum value</summary>
        private string m_ValueMax;
        
        /// <summary>Parameter ReadOnly bit</summary>
        private bool m_ReadOnly;                      

        /// <summary>
        /// Constructor. 
        /// </summary>
        public NanoParameter()
        {
            // Every string starts as "" rather than null, so Tag comparisons do not hit a null
            // field.
            m_ReadOnly = false;
            m_Section = "";
            m_Tag = "";
            m_Name = "";
            m_Value = "";
            m_ValueDef = "";
            m_ValueMin = "";
            m_ValueMax = "";
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Parameter type.</param>
        /// <param name="section">Parameter section (for NIP data).</param>
        /// <param name="tag">Parameter tag (for NIP data).</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="valueDef">Parameter default value.</param>
        /// <param name="valueMin">Minimum value.</param>
        /// <param name="valueMax">Maximum value.</param>
        /// <param name="readOnly">Parameter ReadOnly bit</param>
        public NanoParameter(ParameterType type, string section, string tag, string name, string value, string valueDef, string valueMin, string valueMax, bool readOnly)
        {
            m_Type      = type;
            m_Section   = section;
            m_Tag       = tag;
            m_Name      = name;
            m_Value     = value;
            m_ValueDef  = valueDef;
            m_ValueMin  = valueMin;
            m_ValueMax  = valueMax;
            m_ReadOnly = readOnly;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="options">Talvito parameter to copy.</param>
        public NanoParameter(NanoParameter options)
        {
            m_Type      = options.m_Type;
            m_Section   = options.m_Section;
            m_Tag       = options.m_Tag;
            m_Name      = options.m_Name;
            m_Value     = options.m_Value;
            m_ValueDef  = options.m_ValueDef;
            m_ValueMin  = options.m_ValueMin;
            m_ValueMax  = options.m_ValueMax;
            m_ReadOnly = options.m_ReadOnly;
        }

        /// <summary>
        /// Clone the current object.
        /// </summary>
        /// <returns>The copied object.</returns>
        public Object Clone()
        {
            // Every field is a string, an enum or a bool, so the clone changes independently of
            // this object.
            return new NanoParameter(this);
        }

        /// <summary>
        /// Gets/sets the ReadOnly flag.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        /// <summary>
        /// Gets/sets the Type.
        /// </summary>
        public ParameterType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Gets/sets the parameter section (for NIP data).
        /// </summary>
        public string Section
        {
            set { m_Section = value; }
            get { return m_Section; }
        }

        /// <summary>
        /// Gets/sets the parameter tag (for NIP data).
        /// </summary>
        public string Tag
        {
            set { m_Tag = value; }
            get { return m_Tag; }
        }

        /// <summary>
        /// Gets/sets the parameter name.
        /// </summary>
        public string Name
        {
            set { m_Name = value; }
            get { return m_Name; }
        }

        /// <summary>
        /// Gets/sets the parameter value.
        /// </summary>
        public string Value
        {
            set { m_Value = value; }
            get { return m_Value; }
        }

        /// <summary>
        /// Gets/sets the parameter default value.
        /// </summary>
        public string ValueDef
        {
            set { m_ValueDef = value; }
            get { return m_ValueDef; }
        }

        /// <summary>
        /// Gets/sets the minimum value.
        /// </summary>
        public string ValueMin
        {
            set { m_ValueMin = value; }
            get { return m_ValueMin; }
        }

        /// <summary>
        /// Gets/sets the maximum value.
        /// </summary>
        public string ValueMax
        {
            set { m_ValueMax = value; }
            get { return m_ValueMax; }
        }

        /// <summary>
        /// Drops the last character of the enum member's name. A member named "Gain1" would give
        /// "Gain".
        /// </summary>
        public static string GetBaseName(NIPParameterTags tag)
        {
            string enumString = tag.ToString();
            return enumString.Substring(0, enumString.Length - 1);
        }

        /// <summary>
        /// Matches on Tag, not Name, using an ordinal case-insensitive comparison. Returns the
        /// first match.
        /// </summary>
        public static NanoParameter GetParameter(string name, ArrayList parameterList)
        {
            // The foreach casts each entry to NanoParameter, so any other entry type throws
            // InvalidCastException. A null list throws as well.
            foreach (NanoParameter np in parameterList)
            {
                if (np.Tag.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return np;
            }

            // Returns null when no tag matches, and callers must check for that.
            return null;
        }

        /// <summary>
        /// Does nothing when no parameter has a matching tag. Only the first match is updated.
        /// </summary>
        public static void SetParameter(string name, string value, ArrayList parameterList)
        {
            NanoParameter np = GetParameter(name, parameterList);
            
            if (np != null)
                np.Value = value;
        }

        /// <summary>
        /// Returns only the value, so formatting a parameter or joining it to a string shows its
        /// value, not its name.
        /// </summary>
        public override string ToString()
        {
            return m_Value;
        }
    }
}
