/*
 * A Script is one member of a ScriptGroup that refers to a ScriptFile by name. In XML it is only a
 * Name attribute, so after ReadXml the object holds just that name. LinkFile must then be called
 * with the package's script files to resolve the name to a ScriptFile object and record the group
 * as that file's parent.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Gen3ScriptPackage
{
    public class Script : ScriptBase
    {
        #region Fields
        private ScriptFile m_ScriptFile;
        /// <summary>
        /// Holds the name between ReadXml and LinkFile; Name returns this stored value rather than
        /// the linked file's current name.
        /// </summary>
        private string m_ScriptFileName; // This is required for serialization
        #endregion

        #region Constructors
        internal Script() { }

        internal Script(ScriptFile ScriptFile)
        {
            this.m_ScriptFile = ScriptFile;
            this.m_ScriptFileName = ScriptFile.Name;
        }
        #endregion

        #region Properties
        public ScriptFile ScriptFile
        {
            get { return m_ScriptFile; }
            internal set { m_ScriptFile = value; NotifyPropertyChanged("ScriptFile"); }
        }

        public string Name
        {
            get { return this.m_ScriptFileName; }
            internal set { this.m_ScriptFileName = value; NotifyPropertyChanged("Name"); }
        }
        #endregion

        #region Internal Methods
        /// <summary>Links teh script to its parent ScriptFile</summary>
        /// <param name="ScriptFiles">The collection of all the Script Files in the package</param>
        internal void LinkFile(Collection<ScriptFile> ScriptFiles, ScriptGroup ParentGroup)
        {
            if (m_ScriptFileName != null)
            {
                // First throws InvalidOperationException when no file has this name, so every
                // script's file must be in the package's collection; a null name leaves the script
                // unlinked.
                m_ScriptFile = ScriptFiles.First(sf => sf.Name == this.m_ScriptFileName);
                m_ScriptFile.AddScriptGroupParent(ParentGroup);
            }
        }
        #endregion        

        #region Script Serializable Methods
        public override void WriteXml(XmlWriter writer)
        {
            // Nothing is written while no file is linked, so a script read from XML but never
            // linked serializes without a Name attribute.
            if (m_ScriptFile != null)
                writer.WriteAttributeString("Name", m_ScriptFile.Name);
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            m_ScriptFileName = reader.GetAttribute("Name");
        }
        #endregion
    }
}
