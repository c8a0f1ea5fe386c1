/*
 * Holds one configuration key's name, type, committed value and pending edited value, with a dirty
 * flag that decides which of the two values counts as current. Edits go into ValueNew and set
 * Dirty; Rollback drops the edit and pushes the committed value back into the attached property
 * info.
 */
using System;

using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoConfigKeyItem : ICloneable
    {
        /// <summary>
        /// Name, Value and ValueNew start null, and the type defaults to Number.
        /// </summary>
        public NanoConfigKeyItem()
        {
            m_Type = NanoConfigKeyTypes.Number;
            m_Dirty = false;
        }
        public NanoConfigKeyItem(string sName)
        {
            m_Name = sName;
            m_Type = NanoConfigKeyTypes.Number;
            m_Dirty = false;
        }
        /// <summary>
        /// Copies name, type, both flags, both values and the PropInfo reference; Level and
        /// ConfigFile keep their defaults (0 and null) in the copy.
        /// </summary>
        public NanoConfigKeyItem(NanoConfigKeyItem info)
        {
            this.m_Name = info.m_Name;
            this.m_Type = info.m_Type;
            this.m_Dirty = info.m_Dirty;
            this.m_Hidden = info.m_Hidden;
            this.m_Value = info.m_Value;
            this.m_ValueNew = info.m_ValueNew;
            this.m_PropInfo = info.m_PropInfo;
        }
        /// <summary>
        /// Goes through the copy constructor, so the same fields are carried over.
        /// </summary>
        public object Clone()
        {
            return new NanoConfigKeyItem(this);
        }
        public bool Dirty
        {
            get { return m_Dirty; }
            set { m_Dirty = value; }
        }
        public bool Hidden
        {
            get { return m_Hidden; }
            set { m_Hidden = value; }
        }
        public NanoConfigKeyTypes Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        public string ValueNew
        {
            get { return m_ValueNew; }
            set { m_ValueNew = value; }
        }
        public int Level
        {
            get { return m_Level; }
            set { m_Level = value; }
        }
        /// <summary>
        /// Returns ValueNew only while Dirty is set, so a clean item never shows the cleared
        /// ValueNew. For example, with Value "5", ValueNew "7" and Dirty true it returns "7"; after
        /// Rollback it returns "5".
        /// </summary>
        public string ValueNewest
        {
            get 
            { 
                if (!m_Dirty) // avoid null pointers in config window...
                {
                    return m_Value;
                }
                return m_ValueNew; 
            }
        }
        public ConfigPropertyInfo PropInfo
        {
            get { return m_PropInfo; }
            set { m_PropInfo = value; }
        }
        public NanoWorkflowConfigFile ConfigFile
        {
            get { return m_ConfigFile; }
            set { m_ConfigFile = value; }
        }

        /// <summary>
        /// Discards the pending edit: clears Dirty, empties ValueNew and sends the committed Value
        /// back to PropInfo. PropInfo must be set first, or the last call throws a
        /// NullReferenceException.
        /// </summary>
        public void Rollback()
        {
            m_Dirty = false;
            m_ValueNew = "";
            m_PropInfo.UpdatePropertyValue(m_Value);
        }

        private bool m_Dirty;
        private bool m_Hidden;
        private NanoConfigKeyTypes m_Type; // type is datatype (int, double, etc) else general
        private string m_Name;
        private string m_Value;
        private string m_ValueNew;
        private int m_Level;
        private ConfigPropertyInfo m_PropInfo;
        private NanoWorkflowConfigFile m_ConfigFile;
    }
}
