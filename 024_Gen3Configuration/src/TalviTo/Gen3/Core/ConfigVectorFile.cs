/*
 * Holds a batch of XML edits, grouped by target file, that can be saved as plain or AES-encrypted
 * XML and later applied to an instrument's configuration files. Reading tries the encrypted form
 * first and falls back to plain XML. Writing serializes the whole object to a string and can
 * encrypt it before it reaches disk. Both directions use the static IOKey and IOIV, so these are
 * shared by every instance and must be set before any encrypted read or write. Applying the batch
 * hands each ConfigVectorSet the system data folder, in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using TalviTo.Utilities;

namespace TalviTo.Gen3.Core
{
    public class ConfigVectorFile
    {
        /// <summary>
        /// Static and shared by all instances; the public setter has no matching public getter, so
        /// only this class can read the key back.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public static byte[] IOKey { private get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public static byte[] IOIV { private get; set; }

        /// <summary>
        /// Holds the message of the last failure from ReadCSV, Write or UpdateSystemFiles; the
        /// static readers throw instead and do not set it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Error { get; private set; }

        # region Encryption Support Methods

        /// <summary>
        /// Returns null when both attempts fail. Every exception is swallowed, so callers learn
        /// only that the file could not be used. A plain XML file still loads, because any
        /// exception in the encrypted path, whether from reading, decrypting or deserializing,
        /// leads to the second attempt.
        /// </summary>
        public static ConfigVectorFile ReadFile(string sfileNameOfVector)
        {
            ConfigVectorFile cvFile = null;
            // first try to read as encrypted only
            try
            {
                cvFile = ReadEncryptedFile(sfileNameOfVector);
            }
            catch (Exception)
            {
            }
            if (cvFile == null)
            {
                // Then read contents as XML
                try
                {
                    cvFile = ReadXML(sfileNameOfVector);
                }
                catch (Exception)
                {
                }
            }
            return cvFile;
        }
        public static ConfigVectorFile ReadXML(string sfileNameOfVector)
        {
            ConfigVectorFile cp;
            using (FileStream rdr = new FileStream(sfileNameOfVector, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var ser = new XmlSerializer(typeof(ConfigVectorFile));
                cp = (ConfigVectorFile)ser.Deserialize(rdr); 
            }
            return cp;
        }
        /// <summary>
        /// Reads the whole file as text and passes it on for decryption; any read error is replaced
        /// with a generic exception, so the original message is lost.
        /// </summary>
        public static ConfigVectorFile ReadEncryptedFile(string sfileNameOfVector)
        {
            string encryptedString;
            try
            {
                using (FileStream rdr = new FileStream(sfileNameOfVector, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(rdr))
                    {
                        encryptedString = sr.ReadToEnd();
                        sr.Close();
                    }
                    rdr.Close();
                }
            }
            catch (Exception)
            {
                throw (new Exception("Failed to read file contents."));
            }
            return ReadEncryptedString(encryptedString);
        }
        /// <summary>
        /// Each stage rethrows with its own message, so a direct caller can tell a decryption
        /// failure from a malformed XML payload.
        /// </summary>
        public static ConfigVectorFile ReadEncryptedString(string encryptedString)
        {
            string sConfig;
            try
            {
                sConfig = NanoCryptograph.DecryptAES(encryptedString, IOKey, IOIV);
            }
            catch (Exception)
            {
                throw (new Exception("Failed to unencrypt file contents."));
            }
            ConfigVectorFile cp;
            try
            {
                using (StringReader rdr = new StringReader(sConfig))
                {
                    var ser = new XmlSerializer(typeof(ConfigVectorFile));
                    cp = (ConfigVectorFile)ser.Deserialize(rdr);
                }
            }
            catch (Exception)
            {
                throw (new Exception("Failed to reconstruct configuration update from file contents."));
            }
            return cp;
        }

        #endregion Encryption Support Methods

        #region The 'meat' 

        public string Version { get; set; }
        public string InstrumentID { get; set; }
        public List<ConfigVectorSet> Sets { get; set; }

        /// <summary>
        /// XmlSerializer runs this before filling the object, so an XML file that lacks Version or
        /// InstrumentID keeps these defaults, and Sets starts as an empty list.
        /// </summary>
        public ConfigVectorFile()
        {
            Version = "1.0";
            InstrumentID = "yymmPdddd";
            Sets = new List<ConfigVectorSet>();
        }
        /// <summary>
        /// Linear search that returns the first set whose FileName equals sFilename exactly,
        /// including case; returns null when none matches.
        /// </summary>
        private ConfigVectorSet GetVectorSet(string sFilename)
        {
            foreach (var needle in Sets)
            {
                if (sFilename.Equals(needle.FileName))
                {
                    return (needle);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the text between the first and second '=': "Version=1.0" gives "1.0" and "A=B=C"
        /// gives "B". A line with no '=' throws IndexOutOfRangeException and a null line throws
        /// NullReferenceException; ReadCSV's catch turns both into false.
        /// </summary>
        private string ParseEqualsLine(string sLine)
        {
            char[] delim = { '=' };
            string[] tokens = sLine.Split(delim);
            return (tokens[1]);
        }
        /// <summary>
        /// Expects a first line whose value after '=' is 1.0, a second line with the instrument ID
        /// after '=', then rows of file,xpath,value. Rows naming the same file join one set, so
        /// "a.xml,X/Y,1" followed by "a.xml,X/Z,2" gives one set with two vectors; any text after a
        /// third comma is dropped. A different version returns false without setting Error, after
        /// Sets has already been emptied.
        /// </summary>
        private bool ReadCSV(string sfileNameOfVector)
        {
            Sets.Clear();
            try
            {
                // read the file
                using (StreamReader rdr = new StreamReader(sfileNameOfVector))
                {
                    string line;
                    string val = ParseEqualsLine(rdr.ReadLine());
                    if (!val.Equals("1.0"))
                    {
                        return (false);
                    }
                    Version = val;
                    InstrumentID = ParseEqualsLine(rdr.ReadLine());
                    Sets.Clear();

                    while (((line = rdr.ReadLine()) != null))
                    {
                        string[] tokens = line.Split(',');
                        string sfileName = tokens[0];
                        ConfigVectorSet ss = GetVectorSet(sfileName);
                        if (ss == null)
                        {
                            ss = new ConfigVectorSet(sfileName);
                            Sets.Add(ss);
                        }
                        ss.Vectors.Add(new ConfigVector(tokens[1], tokens[2]));
                    }
                    rdr.Close();
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Defaults to encrypted output, which needs IOKey and IOIV to be set.
        /// </summary>
        public bool Write(string sfileNameOfVector)
        {
            return (Write(sfileNameOfVector, true));
        }

        /// <summary>
        /// Builds the complete XML in memory first so the encryption step sees the whole document;
        /// the target file is then overwritten, not appended. Any exception is caught, stored in
        /// Error and reported as false.
        /// </summary>
        public bool Write(string sfileNameOfVector, bool bEncrypt)
        {
            try
            {
                // get the xml as a string
                StringBuilder sbuilder = new StringBuilder();
                using (StringWriter wtr = new StringWriter(sbuilder))
                {
                    var ser = new XmlSerializer(typeof(ConfigVectorFile));
                    ser.Serialize(wtr, this);
                    wtr.Flush();
                    wtr.Close();
                }
                string outString = sbuilder.ToString();

                // encrypt
                if (bEncrypt)
                {
                    outString = NanoCryptograph.EncryptAES(outString, IOKey, IOIV);
                }

                // write contents to file
                using (StreamWriter th = new StreamWriter(sfileNameOfVector, false))
                {
                    th.Write(outString);
                    th.Flush();
                    th.Close();
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Applies the sets in list order and stops at the first failure. Files already updated by
        /// earlier sets stay changed, and Error names the failing file followed by that set's own
        /// Error.
        /// </summary>
        public bool UpdateSystemFiles(string systemData)
        {
            foreach (var file in Sets)
            {
                if (!file.UpdateSystemFile(systemData))
                {
                    Error = string.Format("Failed to update {0}: {1}", file.FileName, file.Error);
                    return false;
                }
            }
            return true;
        }
        #endregion The 'meat' 
    }
}
