/*
 * Loads a package specification from a .pkgspec file by XML deserialization, which runs
 * ScriptPackageSpecification.ReadXml.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Gen3ScriptPackage.Factories
{
    public static class ScriptPackageSpecificationFactory
    {
        public static ScriptPackageSpecification CreateFromPkgspec(string PkgspecFilePath)
        {
            ScriptPackageSpecification ScriptPackageSpec = null;
            // A missing path throws FileNotFoundException carrying the path instead of returning
            // null; malformed XML is left to throw from the serializer.
            if (File.Exists(PkgspecFilePath))
            {
                using (XmlReader Reader = XmlReader.Create(PkgspecFilePath))
                {
                    XmlSerializer Serializer = new XmlSerializer(typeof(ScriptPackageSpecification));
                    ScriptPackageSpec = (ScriptPackageSpecification)Serializer.Deserialize(Reader);
                }
            }
            else
            {
                throw new FileNotFoundException("File not found.", PkgspecFilePath);
            }

            return ScriptPackageSpec;
        }
    }
}
