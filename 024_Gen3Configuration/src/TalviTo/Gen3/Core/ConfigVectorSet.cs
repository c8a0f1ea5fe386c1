/*
 * Defines single XPath-to-value edits and the per-file set that applies them to an XML file in the
 * system data folder. UpdateSystemFile loads the file and resolves each vector as an attribute or
 * an element. It saves only after every vector has been found, so a missing path leaves the file
 * on disk unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using TalviTo.Gen3.Extensions;

namespace TalviTo.Gen3.Core
{
    public class ConfigVector
    {
        /// <summary>
        /// These are public fields, and XmlSerializer writes them as child elements.
        /// </summary>
        public string XPath;
        public string Value;

        public ConfigVector()
        {
        }
        public ConfigVector(string path, string value)
        {
            XPath = path;
            Value = value;
        }
    }
    public class ConfigVectorSet
    {
        [System.Xml.Serialization.XmlIgnore()]
        public string Error { get; private set; }
        public string FileName { get; set; }
        public List<ConfigVector> Vectors { get; set; }

        public ConfigVectorSet()
        {
            Vectors = new List<ConfigVector>();
        }
        public ConfigVectorSet(string filename)
        {
            FileName = filename;
            Vectors = new List<ConfigVector>();
        }
        public bool UpdateSystemFile(string systemData)
        {
            try
            {
                // The folder and file name are joined with a backslash: folder "D:\Data" and file
                // "Gen3.xml" give "D:\Data\Gen3.xml".
                var path = systemData + "\\" + FileName;
                XDocument doc = XDocument.Load(path, LoadOptions.PreserveWhitespace);

                foreach (var vec in Vectors)
                {
                    bool didUpd = false;

                    // Any '@' in the path triggers an attribute lookup first; if that finds
                    // nothing, the element lookup below still runs.
                    if (vec.XPath.Contains("@"))
                    // Attribute (has @ in the path)
                    {
                        XAttribute att = doc.XPathSelectAttribute(vec.XPath);
                        if (att != null)
                        {
                            didUpd = true;
                            // Only the first node the path selects is updated; any other matches
                            // are left as they are.
                            if (att.Value != vec.Value)
                            {
                                att.Value = vec.Value;
                            }
                        }
                    }
                    if (!didUpd)
                    // Element 
                    {
                        XElement elem = doc.XPathSelectElement(vec.XPath);
                        if (elem != null)
                        {
                            didUpd = true;
                            if (elem.Value != vec.Value)
                            {
                                elem.Value = vec.Value;
                            }
                        }
                    }

                    // Returning here skips doc.Save, so the earlier vectors in this set are not
                    // written either.
                    if (!didUpd)
                    // neither an Element or Attribute
                    {
                        Error = "Failed to find element on system: " + vec.XPath;
                        return false;
                    }
                }
                // Together with PreserveWhitespace on load, DisableFormatting keeps the file's
                // original layout instead of reindenting it.
                doc.Save(path, SaveOptions.DisableFormatting);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
           return true;
        }
    }
}
