/*
 * Pairs a ScriptPackage with its signature and schema version and converts them to a zip package
 * or an XML stream. Signing happens once in a constructor, while IsValid checks that signature
 * against the package as it is at call time. The zip holds manifest.xml, produced by WriteXml with
 * the package nested inside it, followed by one entry per script file. By default the zip is
 * AES-256 encrypted with the embedded public key text as password. ReadXml stores the manifest's
 * schema version in the shared ScriptPackageSettings before the package itself is deserialized.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using Ionic.Zip;

namespace Gen3ScriptPackage
{
    public class Manifest : ScriptBase
    {
        #region Fields
        private bool m_EncryptZip;
        private string m_Signature;
        private string m_SchemaVersion;
        private ScriptPackage m_ScriptPackage;
        #endregion

        #region Constructors
        /// <summary>
        /// Every constructor chains here, so every manifest starts with encryption on and at the
        /// library's default schema version.
        /// </summary>
        internal Manifest() 
        { 
            m_EncryptZip = true;
            m_SchemaVersion = Helpers.DefaultSchemaVersion;
        }
        internal Manifest(ScriptPackage Package) : this()
        {
            m_ScriptPackage = Package;
        }
        /// <summary>
        /// The signature is computed from the package as it stands now; later edits to the package
        /// are not reflected in Signature.
        /// </summary>
        internal Manifest(ScriptPackage Package, string PrivateKeyFile) 
            : this(Package)
        {
            m_Signature = Helpers.GetPackageSignature(Package, PrivateKeyFile);
        }
        internal Manifest(ScriptPackage Package, Stream PrivateKey) 
            : this(Package)
        {
            m_Signature = Helpers.GetPackageSignature(Package, PrivateKey);
        }
        #endregion

        #region Properties
        public string Signature
        {
            get { return m_Signature; }
            internal set { m_Signature = value; NotifyPropertyChanged("Signature"); }
        }
        public ScriptPackage ScriptPackage
        {
            get { return m_ScriptPackage; }
            set { m_ScriptPackage = value; NotifyPropertyChanged("ScriptPackage"); }
        }
        public string SchemaVersion
        {
            get { return m_SchemaVersion; }
            internal set { m_SchemaVersion = value; NotifyPropertyChanged("SchemaVersion"); }
        }
        /// <summary>
        /// Only read by ToZipFileObject and never written into manifest.xml, so a manifest read
        /// back through the parameterless constructor reports true.
        /// </summary>
        public bool EncryptZip
        {
            get { return m_EncryptZip; }
            set { m_EncryptZip = value; }
        }
        #endregion

        #region Publc Methods
        /// <summary>Checks the package signature with provided public key file path</summary>
        /// <param name="PublicKeyFile">Full path to public key file</param>
        /// <returns>True if package files are complete and signature is valid</returns>
        public bool IsValid(string PublicKeyFile = "")
        {
            // Any script file with IsValid false makes the set incomplete; the signature is
            // checked either way, and true is returned only when both hold.
            bool CompleteFileSet = this.m_ScriptPackage.ScriptFiles.Count(sf => sf.IsValid == false) == 0;

            bool SignatureIsValid = false;
            // An empty path selects the public key embedded in the assembly.
            if (PublicKeyFile == "")
            {
                using (Stream RsaPublicKeyStream = GetType().Assembly.GetManifestResourceStream("Gen3ScriptPackage.Keys.public_key.xml"))
                {
                    SignatureIsValid = Helpers.VerifyPackageSignature(m_ScriptPackage, this.m_Signature, RsaPublicKeyStream);
                }
            }
            else
            {
                SignatureIsValid = Helpers.VerifyPackageSignature(m_ScriptPackage, this.m_Signature, PublicKeyFile);
            }

            if (CompleteFileSet)
            {
                return SignatureIsValid;
            }
            else
            {
                return false;
            }
        }
        /// <summary>Output manifest xml as a string</summary>
        /// <returns>String containing the xml of the manifest</returns>
        public string ToXmlString()
        {
            string UnencryptedManifest;
            // ToXml returns a fresh, rewound stream, which the reader disposes once it has been
            // read.
            using (StreamReader sr = new StreamReader(this.ToXml()))
            {
                UnencryptedManifest = sr.ReadToEnd();
            }
            return UnencryptedManifest;
        }
        /// <summary>Creates a stream of the manifest XML</summary>
        /// <returns>Stream of manifest XML data</returns>
        public Stream ToXml()
        {
            MemoryStream ms = new MemoryStream();
            // Serializing this type runs the WriteXml override below.
            XmlSerializer xs = new XmlSerializer(this.GetType());
            xs.Serialize(ms, this);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        /// <summary>Creates and saves an encrypted package to a given file path</summary>
        /// <param name="ZipPackagePath">File path of the generated package</param>
        public void ToZipFile(string ZipPackagePath)
        {
            using (ZipFile Zip = this.ToZipFileObject())
            {
                Zip.Save(ZipPackagePath);
            }
        }
        /// <summary>Creates a stream of the encrypted package</summary>
        /// <returns>Stream of the encrypted package</returns>
        public MemoryStream ToZipStream()
        {
            // The zip is written into memory and rewound so the caller can read it from the start;
            // the caller owns the returned stream.
            MemoryStream ms = new MemoryStream();
            using (ZipFile Zip = this.ToZipFileObject())
            {
                Zip.Save(ms);
            }
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Callers dispose the returned ZipFile. Encryption and password are set before any entry
        /// is added, so the manifest and every script file entry use them. Script entries are named
        /// by FileName, the same key ManifestFactory uses to match them back.
        /// </summary>
        private ZipFile ToZipFileObject()
        {
            ZipFile Zip = new ZipFile();
            if (this.m_EncryptZip)
            {
                Zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                using (StreamReader sr = new StreamReader(GetType().Assembly.GetManifestResourceStream("Gen3ScriptPackage.Keys.public_key.xml")))
                {
                    Zip.Password = sr.ReadToEnd();
                }
            }
            else
            {
                Zip.Encryption = EncryptionAlgorithm.None;
            }

            // Add manifest to beginning of zip file
            Zip.AddEntry("manifest.xml", this.ToXml());

            // Add the script files into the package
            foreach (Gen3ScriptPackage.ScriptFile SF in this.ScriptPackage.ScriptFiles)
            {
                // Entry streams are read when the zip is saved, not at this point.
                Zip.AddEntry(SF.FileName, SF.GetXamlStream());
            }

            return Zip;
        }

        #endregion

        #region IXmlSerializable Members
        /// <summary>
        /// The manifest element carries Signature and SchemaVersion as attributes and the
        /// ScriptPackage as its single child, whose own WriteXml supplies that child's content.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Signature", this.m_Signature);
            writer.WriteAttributeString("SchemaVersion", this.m_SchemaVersion);
            
            // Write package xml to manifest
            XmlSerializer Serializer = new XmlSerializer(typeof(ScriptPackage));
            Serializer.Serialize(writer, this.m_ScriptPackage);
        }
 
        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            this.m_Signature = reader.GetAttribute("Signature");
            this.m_SchemaVersion = reader.GetAttribute("SchemaVersion");
            // new Version throws when the attribute is missing or malformed, so a manifest without
            // a SchemaVersion attribute cannot be read.
            ScriptPackageSettings.Instance.CurrentSchemaVersion = new Version(this.m_SchemaVersion);
            // Steps off the manifest start tag so the package serializer starts on the nested
            // ScriptPackage element.
            reader.Read(); // Move to next element

            // Read package xml in manifest
            XmlSerializer Serializer = new XmlSerializer(typeof(ScriptPackage));
            m_ScriptPackage = (ScriptPackage)Serializer.Deserialize(reader);
        }
        #endregion
    }
}
