/*
 * Describes how to build a package: its name, version, privilege, assays, script type and the XAML
 * paths of its master scripts. ScriptPackageFactory builds packages from it,
 * ScriptPackageSpecificationFactory loads it from a .pkgspec file, and ToFile writes it back with
 * paths made relative to the output folder. Its XML is a flat list of elements, with Assays and
 * ScriptGroupXamlPaths wrapping string items. Reading also accepts bare Assay elements and treats
 * a file without SchemaVersion as 1.0.0, while writing always records 1.1.0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace Gen3ScriptPackage
{
    public class ScriptPackageSpecification : ScriptBase
    {
        #region Private Fields
        /// <summary>
        /// Initial capacity of the buffer handed to the native relative-path call, the classic
        /// Windows path length limit.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// This is always the version WriteXml emits, whatever SchemaVersion holds.
        /// </summary>
        private Version m_DefaultSchemaVersion = new Version(1, 1, 0);
        private Version m_CurrentSchemaVersion;
        private string m_Name;
        private string m_Version;
        private string m_Privilege;
        private List<string> m_Assays;
        private string m_ScriptType;
        private ObservableCollection<string> m_ScriptGroupXamlPaths;    // This is required for serialization
        #endregion

        #region Constructors
        /// <summary>
        /// ReadXml adds to these collections, so they must exist before it runs; the privilege
        /// stays "Service Scripts" unless the file or a constructor sets another.
        /// </summary>
        public ScriptPackageSpecification()
        {
            this.m_CurrentSchemaVersion = this.m_DefaultSchemaVersion;
            this.m_Privilege = "Service Scripts";

            // Double check that collections are initialized in the XML deserialization
            this.m_ScriptGroupXamlPaths = new ObservableCollection<string>();
            this.m_Assays = new List<string>();
        }
        public ScriptPackageSpecification(string Name, string Version) : this()
        {
            this.m_Name = Name;
            this.m_Version = Version;
        }
        public ScriptPackageSpecification(string Name, string Version, string Privilege) : this(Name, Version)
        {
            m_Privilege = Privilege;
        }
        public ScriptPackageSpecification(string Name, string Version, string Privilege, string[] Assays, string ScriptType) : this(Name, Version, Privilege)
        {
            m_ScriptType = ScriptType;
            // The assay array is copied into a new list, so later changes to the array are not
            // seen; a null array makes the List constructor throw ArgumentNullException.
            m_Assays = new List<string>(Assays);
        }
        #endregion

        #region Public Properties
        public Version SchemaVersion
        {
            get { return m_CurrentSchemaVersion; }
            set { m_CurrentSchemaVersion = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        public string Privilege
        {
            get { return m_Privilege; }
            set { m_Privilege = value; }
        }
        /// <summary>
        /// No setter: the list is only replaced by the full constructor and filled in place by
        /// ReadXml.
        /// </summary>
        public List<string> Assays
        {
            get { return m_Assays; }
        }
        public string ScriptType
        {
            get { return m_ScriptType; }
            set { m_ScriptType = value; }
        }
        public ObservableCollection<string> ScriptGroupXamlPaths
        {
            get { return m_ScriptGroupXamlPaths; }
            set { m_ScriptGroupXamlPaths = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>Saves this Script Package Specification to the provided pkgspec file</summary>
        /// <param name="OutputFolderPath">Path where the package specification will be saved</param>
        public void ToFile(string OutputFolderPath)
        {
            // Determine relative paths and resave collection
            string CurrentPkgspecPath = Path.Combine(OutputFolderPath, this.m_Name + ".pkgspec");
            // Each path is made relative to the output folder, so folder C:\Out with path
            // C:\Out\Groups\Main.xaml gives .\Groups\Main.xaml; when the call produces nothing, as
            // for a path on another drive, the original path is kept.
            ObservableCollection<string> RelativePaths = new ObservableCollection<string>();
            foreach (string path in this.m_ScriptGroupXamlPaths)
            {
                StringBuilder sb = new StringBuilder(MAX_PATH);
                NativeMethods.PathRelativePathTo(sb, OutputFolderPath, FileAttributes.Directory, path, FileAttributes.Normal);
                if (sb.Length != 0)
                {
                    RelativePaths.Add(sb.ToString());
                }
                else
                {
                    RelativePaths.Add(path);
                }
            }

            // The relative paths replace this object's own collection, so after ToFile the
            // in-memory paths are the relative ones, not the originals.
            this.m_ScriptGroupXamlPaths = RelativePaths;

            // Now serialize it
            XmlSerializer Serializer = new XmlSerializer(typeof(ScriptPackageSpecification));
            // Writes the Name value plus .pkgspec into the output folder as indented UTF-8,
            // replacing any existing file of that name.
            using (XmlTextWriter tw = new XmlTextWriter(CurrentPkgspecPath, Encoding.UTF8))
            {
                tw.Formatting = Formatting.Indented;
                Serializer.Serialize(tw, this);
                tw.Flush();
                tw.Close();
            }
        }
        #endregion

        #region IXmlSerializable Members
        public override void ReadXml(XmlReader reader)
        {
            // Files without a SchemaVersion element are treated as version 1.0.0
            this.m_CurrentSchemaVersion = new Version(1, 0, 0);

            // Scans every node to the end of the reader and matches elements by name at any depth,
            // so it expects the specification to be the whole document, as CreateFromPkgspec
            // supplies.
            while (reader.Read())
            {
                switch (reader.Name)
                {
                    case "SchemaVersion":
                        // new Version throws on text that is not a valid version string.
                        this.m_CurrentSchemaVersion = new Version(reader.ReadElementContentAsString());
                        break;
                    case "Name":
                        this.m_Name = reader.ReadElementContentAsString();
                        break;
                    case "Version":
                        this.m_Version = reader.ReadElementContentAsString();
                        break;
                    case "Privilege":
                        this.m_Privilege = reader.ReadElementContentAsString();
                        break;
                    case "ScriptType":
                        this.m_ScriptType = reader.ReadElementContentAsString();
                        break;
                    // Bare Assay elements are accepted as well as the Assays wrapper.
                    case "Assay":
                        this.m_Assays.Add(reader.ReadElementContentAsString());
                        break;
                    case "Assays":
                        // Items are the string children; whitespace is skipped and the first other
                        // node, normally the closing Assays tag, ends the list.
                        bool ReadingItems = true;
                        while (ReadingItems)
                        {
                            reader.Read();
                            if (reader.Name == "string")
                            {
                                this.m_Assays.Add(reader.ReadElementContentAsString());
                            }
                            else if (reader.NodeType != XmlNodeType.Whitespace)
                            {
                                ReadingItems = false;
                            }
                        }

                        break;
                    case "ScriptGroupXamlPaths":
                        // ReadingItems is the variable declared in the Assays case, reused here
                        // because switch sections share one scope.
                        ReadingItems = true;
                        while (ReadingItems)
                        {
                            reader.Read();
                            if (reader.Name == "string")
                            {
                                this.m_ScriptGroupXamlPaths.Add(reader.ReadElementContentAsString());
                            }
                            else if (reader.NodeType != XmlNodeType.Whitespace)
                            {
                                ReadingItems = false;
                            }
                        }

                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Writes the fixed default, so a file read as 1.0.0 is saved as 1.1.0.
            writer.WriteElementString("SchemaVersion", this.m_DefaultSchemaVersion.ToString());
            writer.WriteElementString("Name", m_Name);
            writer.WriteElementString("Version", m_Version);
            writer.WriteElementString("Privilege", m_Privilege);
            writer.WriteElementString("ScriptType", m_ScriptType);
            // Empty lists are left out entirely, and ReadXml then keeps the constructor's empty
            // collections.
            if (this.m_Assays.Count > 0)
            {
                writer.WriteStartElement("Assays");
                foreach (string Item in this.m_Assays)
                {
                    writer.WriteElementString("string", Item);
                }
                writer.WriteEndElement();
            }
            if (this.m_ScriptGroupXamlPaths.Count > 0)
            {
                writer.WriteStartElement("ScriptGroupXamlPaths");
                foreach (string Item in m_ScriptGroupXamlPaths)
                {
                    writer.WriteElementString("string", Item);
                }
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
