/*
 * A named, versioned package that holds its script files and the script groups that use them, with
 * change notification on each property. In XML the scalar values are attributes, followed by a
 * ScriptFiles element and then a ScriptGroups element, each with a Count attribute. ReadXml relies
 * on that order: files are read first so each group can link its scripts to them by name and be
 * given this package as its parent.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.IO;
using System.Globalization;

namespace Gen3ScriptPackage
{
    public class ScriptPackage : ScriptBase
    {
        #region Fields
        private int m_ScriptPackageId;
        private string m_Name;
        private string m_Version;
        private DateTime m_CreatedDate;
        private DateTime m_UpdatedDate;
        private ObservableCollection<ScriptGroup> m_ScriptGroups;
        private ObservableCollection<ScriptFile> m_ScriptFiles;
        #endregion

        #region Constructors
        internal ScriptPackage() 
        {
            m_ScriptGroups = new ObservableCollection<ScriptGroup>();
            m_ScriptFiles = new ObservableCollection<ScriptFile>();
        }
        /// <summary>
        /// A new package's updated date starts equal to its created date.
        /// </summary>
        internal ScriptPackage(string Name, string Version, DateTime CreatedDate) : this()
        {
            this.m_Name = Name;
            this.m_Version = Version;
            this.m_CreatedDate = CreatedDate;
            this.m_UpdatedDate = CreatedDate;
        }
        #endregion

        #region Properties
        public int ScriptPackageId
        {
            get { return m_ScriptPackageId; }
            set { m_ScriptPackageId = value; NotifyPropertyChanged("ScriptPackageId"); }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; NotifyPropertyChanged("Name"); }
        }
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; NotifyPropertyChanged("Version"); }
        }
        public DateTime CreatedDate
        {
            get { return m_CreatedDate; }
            set
            {
                m_CreatedDate = value;
                // Setting the created date also resets the updated date through its property, so
                // both change events are raised.
                this.UpdatedDate = value;
                NotifyPropertyChanged("CreatedDate");
            }
        }
        public DateTime UpdatedDate
        {
            get { return m_UpdatedDate; }
            set { m_UpdatedDate = value; NotifyPropertyChanged("UpdatedDate"); }
        }
        public ObservableCollection<ScriptGroup> ScriptGroups
        {
            get { return m_ScriptGroups; }
            internal set { m_ScriptGroups = value; NotifyPropertyChanged("ScriptGroups"); }
        }
        public ObservableCollection<ScriptFile> ScriptFiles
        {
            get { return m_ScriptFiles; }
            internal set { m_ScriptFiles = value; NotifyPropertyChanged("ScriptFiles"); }
        }
        #endregion

        #region Internal Methods
        /// <summary>   
        /// Outputs a stream containing the ScriptPackage XML
        /// </summary>  
        internal Stream ToXml()
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(this.GetType());
            xs.Serialize(ms, this);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        #endregion

        #region Serializable Methods
        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            // A missing or non-numeric id leaves zero, which matches WriteXml omitting the
            // attribute when the id is zero.
            int.TryParse(reader.GetAttribute("ScriptPackageId"), out m_ScriptPackageId);
            this.m_Name = reader.GetAttribute("Name");
            this.m_Version = reader.GetAttribute("Version");
            // Dates are first parsed with the invariant month-day-year pattern that WriteXml uses;
            // otherwise the current culture's parsing is tried, and if that also fails the field
            // becomes DateTime.MinValue.
            if (!DateTime.TryParseExact(reader.GetAttribute("CreatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_CreatedDate))
                DateTime.TryParse(reader.GetAttribute("CreatedDate"), out m_CreatedDate);
            if (!DateTime.TryParseExact(reader.GetAttribute("UpdatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_UpdatedDate))
                DateTime.TryParse(reader.GetAttribute("UpdatedDate"), out m_UpdatedDate);
            
            // Moves from the package start tag to the ScriptFiles element, whose Count decides how
            // many ScriptFile elements are deserialized; a missing Count reads as zero and skips
            // them all.
            reader.Read();
            // Parse all ScriptFiles
            XmlSerializer xs;
            int ScriptFileCount = 0;
            int.TryParse(reader.GetAttribute("Count"), out ScriptFileCount);
            for (int i = 0; i < ScriptFileCount; i++)
            {
                reader.Read();

                xs = new XmlSerializer(typeof(ScriptFile));
                this.m_ScriptFiles.Add((ScriptFile)xs.Deserialize(reader));
            }
            // After the last file the reader steps on and, when files were read, also consumes the
            // closing ScriptFiles tag; an empty ScriptFiles element has no closing tag, so this
            // single Read already reaches ScriptGroups.
            reader.Read();
            if (ScriptFileCount > 0)
            {
                reader.ReadEndElement();
            }

            // Parse all ScriptGroups
            int ScriptGroupCount = 0;
            int.TryParse(reader.GetAttribute("Count"), out ScriptGroupCount);
            for (int i = 0; i < ScriptGroupCount; i++)
            {
                reader.Read();

                // If the step lands on something other than a start tag, such as the end of the
                // previous group, that node is consumed before the next ScriptGroup is read.
                if (!reader.IsStartElement())
                {
                    reader.ReadEndElement();
                    reader.Read();
                }

                xs = new XmlSerializer(typeof(ScriptGroup));
                ScriptGroup SG = (ScriptGroup)xs.Deserialize(reader);
                // Linking needs the full file list, which is why ScriptFiles precedes ScriptGroups
                // in the XML.
                SG.LinkFiles(this.m_ScriptFiles);
                SG.SetParentPackage(this);

                this.m_ScriptGroups.Add(SG);
            }
        }

        /// <summary>
        /// The Count attributes must match the children written, because ReadXml loops on them
        /// rather than on the elements present: Count="2" makes it deserialize exactly two
        /// ScriptFile elements.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            if (this.m_ScriptPackageId != 0)
            {
                writer.WriteAttributeString("ScriptPackageId", this.m_ScriptPackageId.ToString());
            }
            writer.WriteAttributeString("Name", this.m_Name);
            writer.WriteAttributeString("Version", this.m_Version);
            // Dates use the fixed invariant pattern that ReadXml tries first, so they read back
            // the same under any culture.
            writer.WriteAttributeString("CreatedDate", m_CreatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("UpdatedDate", m_UpdatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));

            // Write script file elements
            writer.WriteStartElement("ScriptFiles");
            writer.WriteAttributeString("Count", this.m_ScriptFiles.Count.ToString());
            XmlSerializer xs = new XmlSerializer(typeof(ScriptFile));
            foreach (ScriptFile SF in this.m_ScriptFiles)
            {
                xs.Serialize(writer, SF);
            }
            writer.WriteEndElement();

            // Write script group elements
            writer.WriteStartElement("ScriptGroups");
            writer.WriteAttributeString("Count", this.m_ScriptGroups.Count.ToString());
            xs = new XmlSerializer(typeof(ScriptGroup));
            foreach (ScriptGroup SG in this.m_ScriptGroups)
            {
                xs.Serialize(writer, SG);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
