using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalviTo.Updater.Core.Types
{
    /// <summary>
    /// File of an update: its path (in the zip, cab or on the server) and its SHA-256 hash.
    /// </summary>
    public class UpdaterFile
    {
        public string FilePath { get; set; }
        public string Sha256Hash { get; set; }
    }

    /// <summary>
    /// Common data of the items a patch definition lists.
    /// </summary>
    public abstract class UpdaterItem : IUpdaterItem
    {
        public string Description { get; set; }
        public UpdaterFile File { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime PublishedDateTime { get; set; }
        public string TargetVersion { get; set; }
        public string Url { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Makes a shallow copy, except that File is duplicated so that changes to the clone's file
        /// leave the original untouched.
        /// </summary>
        public IUpdaterItem Clone()
        {
            var item = (UpdaterItem)MemberwiseClone();
            if (File != null)
                item.File = new UpdaterFile { FilePath = File.FilePath, Sha256Hash = File.Sha256Hash };
            return item;
        }
    }

    /// <summary>
    /// A full Windows Installer package (.msi).
    /// </summary>
    public class MsiInstaller : UpdaterItem
    {
    }

    /// <summary>
    /// An operating system update (.msu), installed with wusa.
    /// </summary>
    public class MsuPatch : UpdaterItem
    {
        public MsuPatch()
        {
        }

        /// <summary>
        /// Reads an MsuPatch element of an OS patch list.
        /// </summary>
        public MsuPatch(XElement e)
        {
            Name = (string)e.Element("Name");
            Description = (string)e.Element("Description");
            Version = (string)e.Element("Version");
            // A missing Id becomes Guid.Empty, and malformed Id text throws FormatException.
            Id = (Guid?)e.Element("Id") ?? Guid.Empty;
            var file = e.Element("File");
            // File is always set, with null fields when the File element or its children are
            // missing.
            File = new UpdaterFile { FilePath = (string)file?.Element("FilePath"), Sha256Hash = (string)file?.Element("Sha256Hash") };
        }
    }

    /// <summary>
    /// A Windows Installer patch (.msp) with its patch applicability XML (MsiExtractPatchXMLData).
    /// </summary>
    public class MspPatch : UpdaterItem
    {
        public string XmlPatchDefinition { get; set; }

        /// <summary>
        /// Returns null when the PatchGUID attribute is missing or is not a GUID. Malformed XML
        /// throws.
        /// </summary>
        public static Guid? GetPatchIdFromXmlDef(string xmlPatchDefinition)
        {
            Guid id;
            var root = XElement.Parse(xmlPatchDefinition);
            return Guid.TryParse((string)root.Attribute("PatchGUID"), out id) ? id : (Guid?)null;
        }

        public MsiPatchTarget GetTargetFromXmlDef()
        {
            // Takes the first TargetVersion element in document order, in any namespace. It throws
            // InvalidOperationException when there is none.
            var version = XElement.Parse(XmlPatchDefinition).Descendants().First(d => d.Name.LocalName == "TargetVersion");
            var target = new MsiPatchTarget { TargetVersion = version.Value.Trim() };
            MsiPatchTarget.ComparisonFilters filter;
            // Parsing is case-sensitive, and a missing or unknown attribute keeps the default.
            if (Enum.TryParse((string)version.Attribute("ComparisonFilter"), out filter))
                target.ComparisonFilter = filter;
            MsiPatchTarget.ComparisonTypes type;
            if (Enum.TryParse((string)version.Attribute("ComparisonType"), out type))
                target.ComparisonType = type;
            return target;
        }
    }

    /// <summary>
    /// Target version of a patch and how the installed version is compared with it.
    /// </summary>
    public class MsiPatchTarget
    {
        public enum ComparisonFilters
        {
            MajorMinor,
            MajorMinorUpdate
        }

        public enum ComparisonTypes
        {
            GreaterThanOrEqual,
            Equal
        }

        public string TargetVersion { get; set; }
        public ComparisonFilters ComparisonFilter { get; set; }
        public ComparisonTypes ComparisonType { get; set; }
    }

    /// <summary>
    /// Items are the same patch when their ids are.
    /// </summary>
    public class MsiPatchIdComparer : IEqualityComparer<IUpdaterItem>
    {
        public bool Equals(IUpdaterItem x, IUpdaterItem y)
        {
            // Two nulls count as equal, but null and an item whose Id is Guid.Empty do not.
            // GetHashCode throws on a null item.
            return x?.Id == y?.Id;
        }

        public int GetHashCode(IUpdaterItem obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    /// <summary>
    /// The update manifest: the items of an update and its note.
    /// </summary>
    [XmlRoot("PatchDefinition")]
    public class PatchDefinition : List<IUpdaterItem>, IXmlSerializable
    {
        public string Note { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reading the subtree and then calling Read moves the reader past this element, so the
            // surrounding XmlSerializer resumes after it.
            var root = XElement.Load(reader.ReadSubtree());
            reader.Read();
            Note = (string)root.Attribute("Note");
            // Items keep their document order, and elements with unknown names are ignored.
            foreach (var e in root.Elements())
            {
                if (e.Name.LocalName == "MsuPatch")
                    Add(new MsuPatch(e));
                else if (e.Name.LocalName == "MspPatch")
                    Add((MspPatch)new XmlSerializer(typeof(MspPatch)).Deserialize(e.CreateReader()));
                else if (e.Name.LocalName == "MsiInstaller")
                    Add((MsiInstaller)new XmlSerializer(typeof(MsiInstaller)).Deserialize(e.CreateReader()));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The writer is already inside the root element, so this attribute must be written
            // before any child item.
            if (Note != null)
                writer.WriteAttributeString("Note", Note);
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix keeps xsi and xsd namespace declarations off every item
            // element.
            ns.Add(string.Empty, string.Empty);
            foreach (var item in this)
                new XmlSerializer(item.GetType()).Serialize(writer, item, ns);
        }
    }
}
