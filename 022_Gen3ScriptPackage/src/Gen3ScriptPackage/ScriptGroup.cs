/*
 * Builds a group of scripts from one parent xaml file and the child workflows it invokes, and
 * reads and writes that group as XML. The file-based constructor starts from fixed defaults, lets
 * the first MetaData element in the parent's xaml override some of them, then adds a Script for
 * the parent and one for each child that GetChildScriptFiles returns, registering itself as each
 * child's parent group. WriteXml and ReadXml both branch on
 * ScriptPackageSettings.Instance.CurrentSchemaVersion, so which optional parts are expected
 * depends on the version in effect at each call. The owning package is held only through a weak
 * reference set by SetParentPackage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Gen3ScriptPackage
{
    /// <summary>
    /// Represents a group of scripts and their relations.
    /// </summary>
    public class ScriptGroup : ScriptBase
    {
        #region Member Declarations
        int m_ScriptGroupId;
        string m_Name;
        string m_DisplayName;
        string m_Description;
        bool m_Active;
        string m_Privilege;
        DateTime m_CreatedDate;
        DateTime m_UpdatedDate;
        string m_ScriptType;
        List<string> m_AssayTypes;
        Dictionary<string,float> m_BottleVolumes;
        /// <summary>
        /// Weak reference to the owning package; ParentScriptPackageId reports 0 both when this was
        /// never set and when the target is no longer alive.
        /// </summary>
        WeakReference<ScriptPackage> m_ParentPackage;
        ObservableCollection<Script> m_Scripts;
        string m_Version;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates the three collections so ReadXml and the file-based constructor can add to them
        /// directly; every other field keeps its type default (null strings, DateTime.MinValue)
        /// until set.
        /// </summary>
        internal ScriptGroup()
        {
            m_Scripts = new ObservableCollection<Script>();
            m_AssayTypes = new List<string>();
            m_BottleVolumes = new Dictionary<string,float>();
        }

        /// <summary>
        /// The values set here hold unless the MetaData element overrides them. Name always stays
        /// the file name without extension, while DisplayName starts as that name and is replaced
        /// only by a MetaData Name attribute; Privilege has no MetaData override.
        /// </summary>
        internal ScriptGroup(ScriptFile ParentScriptFile) : this()
        {
            m_Name = ParentScriptFile.Name;
            m_DisplayName = ParentScriptFile.Name;
            m_Description = "";
            m_Active = true;
            m_Privilege = "Service Scripts";
            m_CreatedDate = ParentScriptFile.CreatedDate;
            m_UpdatedDate = ParentScriptFile.UpdatedDate;
            m_ScriptType = "General";
            m_Version = "1.0";

            // Only FileNotFoundException is caught, for example from a child workflow file that
            // does not exist; it is rethrown with the parent's file name added, and any other
            // parse or IO error passes through unchanged.
            try
            {
                //Load document from text; obtain a reference to the script element.
                XDocument xdoc = XDocument.Parse(ParentScriptFile.Xaml);

                XNamespace general = "clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities";
                // Only the first MetaData element is read; if there is none, all defaults above
                // stay as they are.
                XElement metaDataElement = xdoc.Descendants(general + "MetaData").FirstOrDefault();
                if (metaDataElement != null)
                {
                    XAttribute activeAtt = metaDataElement.Attribute("Active");
                    if (activeAtt != null)
                    {
                        // Boolean.TryParse writes false on failure, so an Active attribute that is
                        // present but not a valid bool turns the default true into false.
                        Boolean.TryParse(activeAtt.Value, out m_Active);
                    }

                    XAttribute scriptTypeAttt = metaDataElement.Attribute("ScriptType");
                    if (scriptTypeAttt != null)
                    {
                        m_ScriptType = scriptTypeAttt.Value;
                    }

                    XAttribute descriptionAtt = metaDataElement.Attribute("Description");
                    if (descriptionAtt != null)
                    {
                        m_Description = descriptionAtt.Value;
                    }

                    XAttribute nameAtt = metaDataElement.Attribute("Name");
                    if (nameAtt != null)
                    {
                        m_DisplayName = nameAtt.Value;
                    }

                    XAttribute versionAtt = metaDataElement.Attribute("ScriptVersion");
                    Version tempVersion;
                    // Version.TryParse needs at least major and minor, so "2" fails and leaves
                    // "1.0", while "2.3.4" parses and ToString(2) keeps only "2.3".
                    if(versionAtt != null && System.Version.TryParse(versionAtt.Value, out tempVersion))
                    {
                        m_Version = tempVersion.ToString(2);
                    }

                    // Find bottle info and add to bottle dictionary
                    for (int i = 0; i <= 3; i++)
                    {
                        // Checks Bottle0 through Bottle3. A bottle is recorded only when both its
                        // Name and VolUsed attributes exist, for example Bottle2Name="A" with
                        // Bottle2VolUsed="1.5" adds the entry A → 1.5.
                        XAttribute bottleName = metaDataElement.Attribute("Bottle" + i + "Name");

                        if(bottleName != null)
                        {
                            XAttribute bottleVol = metaDataElement.Attribute("Bottle" + i + "VolUsed");
                            
                            if(bottleVol != null)
                            {
                                float bottleVolUsed = 0;
                                // A volume that does not parse is stored as 0; Dictionary.Add
                                // throws ArgumentException if two bottles carry the same name.
                                float.TryParse(bottleVol.Value, out bottleVolUsed);
                                m_BottleVolumes.Add(bottleName.Value, bottleVolUsed);
                            }
                        }
                    }
                }

                // Add this script to the package
                m_Scripts.Add(new Script(ParentScriptFile));

                // Search ParentScriptFile's xaml for sub scripts
                foreach (ScriptFile scriptFile in ParentScriptFile.GetChildScriptFiles())
                {
                    // The parent's Script is already first in m_Scripts; children follow in the
                    // depth-first order GetChildScriptFiles found them. Each child records this
                    // group through a weak reference, which is what ScriptFile.ScriptGroupIds
                    // reads back.
                    scriptFile.AddScriptGroupParent(this);
                    m_Scripts.Add(new Script(scriptFile));
                }
            }
            catch (FileNotFoundException err)
            {
                // The original exception is kept as the inner exception.
                throw new FileNotFoundException("File not found when loading parent xaml: " + ParentScriptFile.FileName + "(" + err.Message + ")", err);
            }
        }

        #endregion

        #region Properties
        public int ScriptGroupId
        {
            get { return m_ScriptGroupId; }
            set
            {
                m_ScriptGroupId = value; NotifyPropertyChanged("ScriptGroupId");
            }
        }

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value; NotifyPropertyChanged("Name");
            }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set
            {
                m_DisplayName = value; NotifyPropertyChanged("DisplayName");
            }
        }

        public string Description
        {
            get { return m_Description; }
            set
            {
                m_Description = value; NotifyPropertyChanged("Description");
            }
        }

        public string Version
        {
            get
            {
                return m_Version;
            }
            set
            {
                m_Version = value; NotifyPropertyChanged("Version");
            }
        }

        public bool Active
        {
            get { return m_Active; }
            set
            {
                m_Active = value; NotifyPropertyChanged("Active");
            }
        }

        public string Privilege
        {
            get { return m_Privilege; }
            set
            {
                m_Privilege = value; NotifyPropertyChanged("Privilege");
            }
        }

        public DateTime CreatedDate
        {
            get { return m_CreatedDate; }
            set
            {
                m_CreatedDate = value; NotifyPropertyChanged("CreatedDate");
            }
        }

        public DateTime UpdatedDate
        {
            get { return m_UpdatedDate; }
            set
            {
                m_UpdatedDate = value; NotifyPropertyChanged("UpdatedDate");
            }
        }


        public string ScriptType
        {
            get { return m_ScriptType; }
            set
            {
                m_ScriptType = value; NotifyPropertyChanged("ScriptType");
            }
        }

        /// <summary>
        /// Returns the live list, so callers can add assay types directly; no change notification
        /// is raised for that.
        /// </summary>
        public List<string> AssayTypes
        {
            get
            {
                return m_AssayTypes;
            }
        }

        /// <summary>
        /// Gets the list of bottles and their volumes.
        /// </summary>
        public Dictionary<string,float> BottleVolumes
        {
            // Returns the live dictionary, which WriteXml reads as-is.
            get
            {
                return m_BottleVolumes;
            }
        }

        public ObservableCollection<Script> Scripts
        {
            get { return m_Scripts; }
            // Only the library can swap the whole collection; outside code works on the existing
            // collection instead.
            internal set { m_Scripts = value; NotifyPropertyChanged("Scripts"); }
        }

        /// <summary>
        /// Gets the ParentScriptPackageId if there is one present; 0 if not
        /// </summary>
        public int ParentScriptPackageId
        {
            get
            {
                ScriptPackage tempPackage;
                int tempId = 0;
                // Using a weak reference may cause problems if the weakreference runs dry after the main script
                // has been created.
                if(m_ParentPackage != null && m_ParentPackage.TryGetTarget(out tempPackage))
                {
                    tempId = tempPackage.ScriptPackageId;
                }

                return tempId;
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// links any script instances with a matching script file in the given
        /// script file collection.
        /// </summary>
        internal void LinkFiles(Collection<ScriptFile> ScriptFiles)
        {
            // Every script, in order, receives the whole file collection plus this group; how a
            // match is chosen is up to Script.LinkFile.
            foreach (Script script in m_Scripts)
            {
                script.LinkFile(ScriptFiles, this);
            }
        }

        /// <summary>
        /// Sets the parent package of this script group. This is a weakreference,
        /// so if the object isn't referenced anywhere, the parent won't be accessible.
        /// </summary>
        /// <param name="ParentPackage"></param>
        internal void SetParentPackage(ScriptPackage ParentPackage)
        {
            // A new weak reference replaces any earlier one, so only the last package set is
            // reported.
            m_ParentPackage = new WeakReference<ScriptPackage>(ParentPackage);
        }
        #endregion

        #region XML

        /// <summary>
        /// All attributes are written before any child element, as XmlWriter requires.
        /// ScriptGroupId is written even when 0, unlike ScriptFile.WriteXml, and both dates use a
        /// fixed invariant format with no time-zone marker.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ScriptGroupId", m_ScriptGroupId.ToString());
            writer.WriteAttributeString("Name", m_Name);
            writer.WriteAttributeString("Description", m_Description);
            writer.WriteAttributeString("Version", m_Version);
            writer.WriteAttributeString("Active", m_Active.ToString());
            writer.WriteAttributeString("Privilege", m_Privilege);
            writer.WriteAttributeString("CreatedDate", m_CreatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("UpdatedDate", m_UpdatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ScriptType", m_ScriptType);

            // The schema version gates each optional part: DisplayName from 1.0.1, AssayTypes from
            // 1.1.0, BottleVolumes from 1.2.0. At 1.1.0, for example, AssayTypes is written but
            // BottleVolumes is not. An empty collection is left out entirely, and ReadXml handles
            // that by checking the element name.
            Version w = ScriptPackageSettings.Instance.CurrentSchemaVersion;

            if (w >= new Version("1.0.1"))
            {
                writer.WriteAttributeString("DisplayName", m_DisplayName);
            }
            
            if (w >= new Version("1.1.0"))
            {
                if (m_AssayTypes.Count > 0)
                {
                    // Write start element
                    writer.WriteStartElement("AssayTypes");
                    writer.WriteAttributeString("Count", m_AssayTypes.Count.ToString());

                    foreach (string str in m_AssayTypes)
                    {
                        writer.WriteElementString("AssayType", str);
                    }

                    // End the element
                    writer.WriteEndElement();
                }
            }

            if (w >= new Version("1.2.0"))
            {
                if (m_BottleVolumes.Count > 0)
                {
                    writer.WriteStartElement("BottleVolumes");
                    writer.WriteAttributeString("Count", m_BottleVolumes.Count.ToString());

                    foreach (KeyValuePair<string, float> kvp in m_BottleVolumes)
                    {
                        writer.WriteStartElement("Bottle");
                        writer.WriteAttributeString("Name", kvp.Key);
                        // The volume is formatted with the current culture, the same culture
                        // float.TryParse in ReadXml uses to read it back.
                        writer.WriteAttributeString("Volume", kvp.Value.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }

            // Write start element
            writer.WriteStartElement("Scripts");
            // ReadXml loops by this count rather than looking for the end tag, so it must equal
            // the number of Script elements written below.
            writer.WriteAttributeString("Count", m_Scripts.Count.ToString());

            // Write each script contained in the package
            XmlSerializer xsCross = new XmlSerializer(typeof(Script));
            foreach (Script s in m_Scripts)
            {
                // Each Script is written as its own child element of Scripts by its own
                // serializer.
                xsCross.Serialize(writer, s);
            }

            // End the element
            writer.WriteEndElement();
        }

        /// <summary>
        /// Attributes are read first while the reader sits on the group element, then the child
        /// elements are walked in the order WriteXml emits them: AssayTypes, BottleVolumes,
        /// Scripts. Dates are parsed with DateTimeStyles.None, so their Kind is unspecified. If
        /// both the exact and the fallback parse fail, a date stays DateTime.MinValue.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            Int32.TryParse(reader.GetAttribute("ScriptGroupId"), out m_ScriptGroupId);
            m_Name = reader.GetAttribute("Name");
            m_Description = reader.GetAttribute("Description");
            m_Version = reader.GetAttribute("Version");
            Boolean.TryParse(reader.GetAttribute("Active"), out m_Active);
            m_Privilege = reader.GetAttribute("Privilege");
            if (!DateTime.TryParseExact(reader.GetAttribute("CreatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_CreatedDate))
                DateTime.TryParse(reader.GetAttribute("CreatedDate"), out m_CreatedDate);
            if (!DateTime.TryParseExact(reader.GetAttribute("UpdatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_UpdatedDate))
                DateTime.TryParse(reader.GetAttribute("UpdatedDate"), out m_UpdatedDate);
            m_ScriptType = reader.GetAttribute("ScriptType");
            bool wasEmpty;

            // The same settings singleton as in WriteXml decides which optional parts are expected
            // here.
            Version v = ScriptPackageSettings.Instance.CurrentSchemaVersion;

            if (v >= new Version("1.0.1"))
            {
                // From 1.0.1 on, a missing DisplayName attribute leaves null rather than falling
                // back to Name.
                m_DisplayName = reader.GetAttribute("DisplayName");
            }
            else
            {
                // Legacy display name assignment (Use file name if one isn't provided)
                m_DisplayName = m_Name;
            }

            string indivAssayType;
            // Get legacy assaytype; if present, add to the list
            if(v < new Version("1.1.0"))
            {
                // Before 1.1.0, assay type came as a single attribute; a missing or empty value
                // adds nothing.
                indivAssayType = reader.GetAttribute("AssayType");
                if (!String.IsNullOrEmpty(indivAssayType))
                {
                    m_AssayTypes.Add(indivAssayType);
                }
            }


            // Move to the next element block
            reader.Read();

            // Read in assaytypes
            if (v >= new Version("1.1.0") && reader.Name == "AssayTypes")
            {
                // The preceding Read moved off the group's start tag to its first child, so
                // reader.Name decides the branch; when AssayTypes was omitted this block is
                // skipped and the reader is left where the next check expects it.
                int numAssayTypes;
                Int32.TryParse(reader.GetAttribute("Count"), out numAssayTypes);
                reader.Read();
                for (int i = 0; i < numAssayTypes; i++)
                {
                    // An empty AssayType element is consumed but adds nothing, yet it still counts
                    // toward Count; a non-empty one has its text read and its end tag consumed.
                    wasEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement();
                    if (!wasEmpty)
                    {
                        m_AssayTypes.Add(reader.ReadContentAsString());
                        reader.ReadEndElement();
                    }
                }
                // Consumes the closing AssayTypes tag so the reader lands on the next sibling.
                reader.ReadEndElement();
            }

            // Read in bottle vlues dict
            if(v >= new Version("1.2.0") && reader.Name == "BottleVolumes")
            {
                // Each Bottle is written as an empty element, so a single Read both passes it and
                // moves to the next. The loop trusts Count: Count="2" reads exactly two Bottle
                // elements before ReadEndElement consumes the closing tag.
                int numBottles;
                Int32.TryParse(reader.GetAttribute("Count"), out numBottles);
                
                // Advance to first bottle element
                reader.Read();

                string bottleName;
                float tempVal;

                for (int j = 0; j < numBottles; j++)
                {
                    // Get element values before the reader moves on
                    bottleName = reader.GetAttribute("Name");
                    tempVal = 0;
                    float.TryParse(reader.GetAttribute("Volume"), out tempVal);

                    // A duplicate bottle name makes Add throw.
                    m_BottleVolumes.Add(bottleName,tempVal);
                    // Read the element / advance to the next one
                    reader.Read();
                }

                // Read end element so we have the right position for future readers
                reader.ReadEndElement();
            }

            // The reader is now on the Scripts start element, so Count comes from Scripts.
            int numScripts;
            Int32.TryParse(reader.GetAttribute("Count"), out numScripts);

            // Loop through each script contained in the release
            for (int i = 0; i < numScripts; i++)
            {
                // Read advances onto each Script element before Deserialize consumes it.
                reader.Read();
                XmlSerializer xsCross = new XmlSerializer(typeof(Script));
                m_Scripts.Add((Script)xsCross.Deserialize(reader));
            }

        }
        #endregion

    }
}
