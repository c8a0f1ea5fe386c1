/*
 * Builds Manifest objects either from an in-memory ScriptPackage, optionally signed with a private
 * key, or from a zipped package on disk or in a stream. Reading goes through Create(Stream). It
 * first deserializes the manifest.xml entry, which rebuilds the package and its script files. It
 * then matches every other entry by file name to one of those script files and stores its text as
 * that file's XAML. Encrypted entries are opened with the text of the embedded public key resource
 * as the password, the same text Manifest uses when it writes an encrypted zip, and zip format
 * errors yield null instead of an exception.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;
using System.Reflection;


namespace Gen3ScriptPackage.Factories
{
    public static class ManifestFactory
    {
        #region Public Methods
        public static Manifest CreateSigned(ScriptPackage Package, string PrivateKeyFile)
        {
            return new Manifest(Package, PrivateKeyFile);
        }

        public static Manifest CreateSigned(ScriptPackage Package, Stream PrivateKey)
        {
            return new Manifest(Package, PrivateKey);
        }

        public static Manifest Create(ScriptPackage Package)
        {
            return new Manifest(Package);
        }

        public static Manifest Create(string ManifestZipFile)
        {
            Manifest Man = null;
            try
            {
                // The file is only checked for a manifest.xml entry here; the whole archive is
                // then saved into memory, rewound and parsed by the stream overload, so null
                // covers both a missing manifest and a ZipException.
                using (ZipFile Zip = ZipFile.Read(ManifestZipFile))
                {
                    if (Zip["manifest.xml"] != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            Zip.Save(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            Man = Create(ms);
                        }
                    }
                }

                return Man;
            }
            catch (ZipException)
            {
                return null;
            }
        }

        public static Manifest Create(Stream ManifestZipStream)
        {
            Manifest Man = null;

            try
            {
                string PublicKey;
                // The resource text is read in full and used verbatim as the entry password; if
                // the resource is absent the StreamReader constructor throws on the null stream,
                // and that exception is not caught here.
                using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Gen3ScriptPackage.Keys.public_key.xml")))
                {
                    PublicKey = sr.ReadToEnd();
                }

                using (ZipFile Zip = ZipFile.Read(ManifestZipStream))
                {
                    ZipEntry ManifestEntry = Zip["manifest.xml"];
                    if (ManifestEntry != null)
                    {
                        // Set password if the zip is encrypted
                        if (ManifestEntry.Encryption != EncryptionAlgorithm.None)
                        {
                            ManifestEntry.Password = PublicKey;
                        }

                        using (MemoryStream ms = new MemoryStream())
                        {
                            ManifestEntry.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            XmlSerializer xs = new XmlSerializer(typeof(Manifest));
                            Man = (Manifest)xs.Deserialize(ms);
                        }
                    }
                    else
                    {
                        // Without a manifest there is nothing to attach the other entries to, so
                        // null is returned.
                        return Man;
                    }

                    foreach (ZipEntry entry in Zip.Where(zf => zf.FileName != "manifest.xml"))
                    {
                        // Set password if the zip is encrypted
                        if (entry.Encryption != EncryptionAlgorithm.None)
                        {
                            entry.Password = PublicKey;
                        }
                        // First throws InvalidOperationException when no script file in the
                        // deserialized manifest has this entry's name, and only ZipException is
                        // caught, so every non-manifest entry must be listed in the manifest.
                        ScriptFile CurSf = Man.ScriptPackage.ScriptFiles.First(sf => sf.FileName == entry.FileName);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            entry.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            // Script file contents are decoded as UTF-8.
                            using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                            {
                                CurSf.Xaml = sr.ReadToEnd();
                            }

                        }
                    }
                }

                return Man;
            }
            catch (ZipException)
            {
                return null;
            }
        }
        #endregion
    }
}
