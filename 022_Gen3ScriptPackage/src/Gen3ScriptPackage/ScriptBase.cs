/*
 * Common base for the package model. Each class gets change notification through PropertyChanged
 * and defines its own XML layout by overriding ReadXml and WriteXml, which XmlSerializer calls
 * through IXmlSerializable.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Gen3ScriptPackage
{
    public abstract class ScriptBase : INotifyPropertyChanged, IXmlSerializable
    {
        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { m_ErrorMessage = value; NotifyPropertyChanged("ErrorMessage"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>   
        /// Notifies the provided module that property has been changed
        /// </summary>  
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // Raises nothing when there are no subscribers; when the name argument is omitted the
            // compiler supplies the calling member's name.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IXmlSerializable Members
        public virtual XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The default reads nothing and does not advance the reader, so any subclass that is
        /// deserialized has to override it.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
        }

        public virtual void WriteXml(XmlWriter writer)
        {
        }
        #endregion
    }
}
