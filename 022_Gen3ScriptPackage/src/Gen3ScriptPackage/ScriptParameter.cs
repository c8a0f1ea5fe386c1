/*
 * Holds a name, a default value and its type for one script parameter, raising a change
 * notification from each setter and reading and writing itself as XML attributes. WriteXml stores
 * the type by its full name and the value as text. ReadXml resolves the name with Type.GetType and
 * converts the text back with Convert.ChangeType, so a parameter reads back only when both can
 * handle its type.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Gen3ScriptPackage
{
    /// <summary>
    /// Represents a parameter in a script file.
    /// </summary>
    public class ScriptParameter : ScriptBase
    {
        #region Member Declarations
        string m_Name;
        object m_DefaultValue;
        Type m_Type;
        #endregion

        #region Constructors

        internal ScriptParameter()
        {

        }

        /// <summary>
        /// Creats an instance of the ScriptParameter from the given name, default value, and type
        /// </summary>
        internal ScriptParameter(string Name, object DefaultValue, Type Type) : this()
        {
            m_Name = Name;
            m_DefaultValue = DefaultValue;
            m_Type = Type;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value; NotifyPropertyChanged("Name");
            }
        }
        public object DefaultValue
        {
            get { return m_DefaultValue; }
            set
            {
                m_DefaultValue = value; NotifyPropertyChanged("DefaultValue");
            }
        }
        public Type Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value; NotifyPropertyChanged("Type");
            }
        }
        #endregion

        #region XML

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", m_Name);
            // Type.ToString gives the full name, for example "System.Boolean", which Type.GetType
            // in ReadXml can resolve for core types.
            writer.WriteAttributeString("Type", m_Type.ToString());
            writer.WriteAttributeString("DefaultValue", m_DefaultValue.ToString());
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            m_Name = reader.GetAttribute("Name");
            m_Type = Type.GetType(reader.GetAttribute("Type"));
            // For Type="System.Int32" and DefaultValue="5", this yields a boxed int 5.
            m_DefaultValue = Convert.ChangeType(reader.GetAttribute("DefaultValue"), m_Type);
            // IsEmptyElement is captured before ReadStartElement moves the reader; for a non-empty
            // element the end tag is consumed too, leaving the reader after this parameter.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
                reader.ReadEndElement();
        }
        #endregion
    }
}
