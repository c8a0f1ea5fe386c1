using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace TalviTo.IO
{
    /// <summary>
    /// Manages reading/writing of TalviTo barcode library files(.rlf). Version 3.0 files are read,
    /// version 4.0 files are written.
    /// </summary>
    public class NanoRLFFile : IDisposable
    {
        #region Variables
        private bool disposed = false;
        private NanoSSVReader m_in = null;
        private string m_Error = "";
        private string m_FileName = null;
        private string m_FilePath = null;
        private SortedList m_Classes = new SortedList();
        private string m_Version = "";
        private string m_Date = "";
        private Constants.NanoBackboneType m_Backbone = Constants.NanoBackboneType.DV1;
        private int m_NSpot = 6;
        private int m_NBasePair = 1100;
        private int m_ClassCount = 0;
        private ArrayList m_ColumnNames = new ArrayList();
        private SortedList m_CodeList = new SortedList();
        private int m_ColumnCount = 0;
        private int m_RecordCount = 0;
        #endregion
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NanoRLFFile()
        {
            InitializeDefaults();
        }
        /// <summary>
        /// Constructor with file path.
        /// </summary>
        /// <param name="filepath">Lirbary file path.</param>
        public NanoRLFFile(string filepath)
        {
            InitializeDefaults();
            ApplyFilePath(filepath);
        }
        /// <summary>
        /// Initializes object default values.
        /// </summary>
        private void InitializeDefaults()
        {
            m_Error = "";
            m_in = null;
            m_FilePath = null;
            m_FileName = null;
            m_Date = "";
            m_Version = "";
            m_Backbone = Constants.NanoBackboneType.DV1;
            // These defaults hold until a header is read. A 3.0 header must supply NSpot, Backbone
            // and NBasePair, so the defaults only reach a file when the library is built through
            // the setters.
            m_NSpot = 6;
            m_NBasePair = 1100;
            m_ClassCount = 0;
            m_ColumnCount = 0;
            m_RecordCount = 0;
            m_ColumnNames = new ArrayList();
            m_Classes = new SortedList();
            m_CodeList = new SortedList();
        }
        /// <summary>
        /// Verifies a valid file and sets the file name.
        /// </summary>
        /// <param name="filepath">File path.</param>
        private void ApplyFilePath(string filepath)
        {
            m_FilePath = filepath;
            // A null or empty path still replaces m_FilePath but leaves FileName as it was.
            // FileInfo throws on a malformed path, and the path constructor does not catch it.
            if (!String.IsNullOrEmpty(m_FilePath))
            {
                FileInfo fileInfo = new FileInfo(filepath);
                m_FileName = fileInfo.Name;
            }
        }
        #region IDispose Pattern Methods
        /// <summary>
        /// Dispose of any managed/unmanaged objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The lists are cleared in place, so a list a caller got through
                    // Classifications, ColumnNames or CodeList is emptied as well.
                    if (m_Classes != null) m_Classes.Clear();
                    if (m_ColumnNames != null) m_ColumnNames.Clear();
                    if (m_CodeList != null) m_CodeList.Clear();
                    // dispose of managed resources here
                    this.Close();
                }
            }
            // Set on every call, so a later Dispose does nothing until ReadHeader sets the flag
            // back.
            this.disposed = true;
        }
        /// <summary>
        /// Close any open connections.
        /// </summary>
        public void Close()
        {
            if (m_in != null) m_in.Close();
        }
        /// <summary>
        /// Dispose objects, close connections.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// Get or set the classification list.
        /// </summary>
        public SortedList Classifications
        {
            get { return m_Classes; }
            set { m_Classes = value; }
        }
        /// <summary>
        /// Get or set the column names list.
        /// </summary>
        public ArrayList ColumnNames
        {
            get { return m_ColumnNames; }
            set { m_ColumnNames = value; }
        }
        /// <summary>
        /// Get the last error.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }
        /// <summary>
        /// Get or set the library date.
        /// </summary>
        public string FileDate
        {
            get { return m_Date; }
            set { m_Date = value; }
        }
        /// <summary>
        /// Get or set the file name.
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
        /// <summary>
        /// Get or set the file path.
        /// </summary>
        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }
        /// <summary>
        /// Get or set the file version.
        /// </summary>
        public string FileVersion
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        /// <summary>
        /// Get or set the backbone type.
        /// </summary>
        public Constants.NanoBackboneType BackboneType
        {
            get { return m_Backbone; }
            set { m_Backbone = value; }
        }
        /// <summary>
        /// Get or set the NBasepair value.
        /// </summary>
        public int NBasePair
        {
            get { return m_NBasePair; }
            set { m_NBasePair = value; }
        }
        /// <summary>
        /// Get or set the NSpot value.
        /// </summary>
        public int NSpot
        {
            get { return m_NSpot; }
            set { m_NSpot = value; }
        }
        /// <summary>
        /// Get or set the classification count.
        /// </summary>
        public int ClassCount
        {
            get { return m_ClassCount; }
            set { m_ClassCount = value; }
        }
        /// <summary>
        /// Get or set the code list.
        /// </summary>
        public SortedList CodeList
        {
            get { return m_CodeList; }
            set { m_CodeList = value; }
        }
        /// <summary>
        /// Get or set the column count.
        /// </summary>
        public int ColumnCount
        {
            get { return m_ColumnCount; }
            set { m_ColumnCount = value; }
        }
        /// <summary>
        /// Get or set the code count.
        /// </summary>
        public int RecordCount
        {
            get { return m_RecordCount; }
            set { m_RecordCount = value; }
        }
        #region GetterMethods
        /// <summary>
        /// Returns code values from the code list.
        /// </summary>
        /// <returns>Codes.</returns>
        public SortedList GetCodes()
        {
            SortedList list = new SortedList();
            NanoCode code;

            // m_CodeList is iterated in key order. After a read the keys are the codes themselves,
            // so the result is ordered by code. If the list is set with keys that differ from the
            // codes, Add can throw on a repeated code.
            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.Code);
            }

            return list;
        }
        /// <summary>
        /// Returns code values from the code list unsorted.
        /// </summary>
        /// <returns>Codes.</returns>
        public ArrayList GetCodesUnsorted()
        {
            ArrayList list = new ArrayList();
            NanoCode code;

            // The ArrayList still follows m_CodeList key order, which after a read means sorted by
            // code, not file order. Lists from this getter and the other unsorted getters line up
            // index by index.
            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code);
            }

            return list;
        }
        /// <summary>
        /// Returns gene names from the code list, sorted by code.
        /// </summary>
        /// <returns>Gene names.</returns>
        public SortedList GetGeneNames()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.GeneName);
            }

            return list;
        }
        /// <summary>
        /// Returns gene names from the code list.
        /// </summary>
        /// <returns>Gene names.</returns>
        public ArrayList GetGeneNamesUnsorted()
        {
            ArrayList list = new ArrayList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.GeneName);
            }

            return list;
        }
        /// <summary>
        /// Returns accession values from the code list, sorted by code.
        /// </summary>
        /// <returns>Gene accessions.</returns>
        public SortedList GetAccessions()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.Accession);
            }

            return list;
        }
        /// <summary>
        /// Returns accession values from the code list.
        /// </summary>
        /// <returns>Gene accessions.</returns>
        public ArrayList GetAccessionsUnsorted()
        {
            ArrayList list = new ArrayList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Accession);
            }

            return list;
        }
        /// <summary>
        /// Returns code lengths from the code list, sorted by code.
        /// </summary>
        /// <returns>Code lengths.</returns>
        public SortedList GetCodeLengths()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                // After a read every length here equals NSpot.
                list.Add(code.Code, code.Code.Length);
            }

            return list;
        }
        /// <summary>
        /// Returns class key values from the code list, sorted by code.
        /// </summary>
        /// <returns>Class keys.</returns>
        public SortedList GetClassKeys()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                // Holds the class number from the code row. It is not checked against the class
                // list.
                list.Add(code.Code, code.ClassKey);
            }

            return list;
        }
        /// <summary>
        /// Returns class key values from the code list.
        /// </summary>
        /// <returns>Class keys.</returns>
        public ArrayList GetClassKeysUnsorted()
        {
            ArrayList list = new ArrayList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.ClassKey);
            }

            return list;
        }
        /// <summary>
        /// Returns target sequence values from the code list, sorted by code.
        /// </summary>
        /// <returns>Target sequences.</returns>
        public SortedList GetTargetSequence()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.TargetSequence);
            }

            return list;
        }
        /// <summary>
        /// Returns probe id values from the code list, sorted by code.
        /// </summary>
        /// <returns>Probe ids.</returns>
        public SortedList GetProbeID()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.ProbeID);
            }

            return list;
        }
        /// <summary>
        /// Returns species values from the code list, sorted by code.
        /// </summary>
        /// <returns>Species.</returns>
        public SortedList GetSpecies()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.Species);
            }

            return list;
        }
        /// <summary>
        /// Returns comments from the code list, sorted by code.
        /// </summary>
        /// <returns>Comments.</returns>
        public SortedList GetComments()
        {
            SortedList list = new SortedList();
            NanoCode code;

            foreach (string key in m_CodeList.Keys)
            {
                code = (NanoCode)m_CodeList[key];
                list.Add(code.Code, code.Comments);
            }

            return list;
        }
        #endregion
        /// <summary>
        /// Read the library from a stream. The header section is parsed, then the content sections.
        /// </summary>
        /// <param name="stream">Filestream.</param>
        /// <returns>True if success; False if error occurs.</returns>
        public bool Read(Stream stream)
        {
            // verify valid stream
            if (stream == null)
            {
                m_Error = "Invalid file stream.";
                return false;
            }

            // read header
            bool success = ReadHeader(stream);

            // read content
            if (success)
                return ReadContentSections();
            else
                Close();

            return success;
        }
        /// <summary>
        /// Read the library file. The file path must be specified first. The header section is parsed, then the content sections.
        /// </summary>
        /// <returns>True if success; False if error occurs.</returns>
        public bool Read()
        {
            // verify there's a file path
            if (String.IsNullOrEmpty(m_FilePath))
            {
                // Set FilePath or use the path constructor before calling this.
                m_Error = "Filepath cannot be empty";
                return false;
            }

            // verify the file exists
            FileInfo fileinfo = new FileInfo(m_FilePath);
            // Checked here so that a missing file gives a readable message rather than the
            // reader's exception text.
            if (!fileinfo.Exists)
            {
                m_Error = String.Format("File does not exist: {0}", m_FilePath);
                return false;
            }
            // read header
            bool success = ReadHeader();

            // read content
            if (success)
                return ReadContentSections();
            else
                Close();

            return success;
        }
        /// <summary>
        /// Converts to Library object.
        /// </summary>
        /// <returns>NanoReporterLibrary object.</returns>
        public NanoReporterLibrary ToLibrary()
        {
            // create new library object
            NanoReporterLibrary library = new NanoReporterLibrary();
            // Keys are cast to int and string, which holds for lists filled by the read methods.
            // Lists replaced through the setters must use the same key types.
            foreach (DictionaryEntry entry in m_Classes)
            {
                library.Classes.Add((int)entry.Key, (NanoCodeClass)entry.Value);
            }
            foreach (DictionaryEntry entry in m_CodeList)
            {
                library.Codes.Add((string)entry.Key, (NanoCode)entry.Value);
            }
            // apply header
            library.BackboneType = this.m_Backbone;
            library.Date = this.m_Date;
            library.NBasePair = this.m_NBasePair;
            library.NSpot = this.m_NSpot;

            return library;
        }
        /// <summary>
        /// Read the library file and return as Library object.
        /// The file path must be specified first.
        /// </summary>
        /// <returns>NanoReporterLirbary object.</returns>
        public NanoReporterLibrary ReadToLibrary()
        {
            // Returns null on any failure in reading; Error holds the reason.
            if (!Read())
                return null;

            return ToLibrary();
        }
        /// <summary>
        /// Read the HEADER section of the specified file stream.
        /// </summary>
        /// <param name="stream">File stream.</param>
        /// <returns>True if success; False if error has occurred.</returns>
        public bool ReadHeader(Stream stream)
        {
            try
            {
                // reset
                Dispose();
                this.disposed = false;

                // create reader
                m_in = new NanoSSVReader(stream, Constants.SSVBracketType.Square);

                // read the header section
                return ReadHeaderSection();
            }

            catch (Exception e)
            {
                m_Error = "ReadHeader_Stream: " + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads the HEADER section of the library file.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        public bool ReadHeader()
        {
            try
            {
                // reset
                Dispose();
                this.disposed = false;

                // create reader
                m_in = new NanoSSVReader(m_FilePath, Constants.SSVBracketType.Square);

                // read the header section
                return ReadHeaderSection();
            }

            catch (Exception e)
            {
                m_Error = "ReadHeader: " + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Export version 3.0 RLF files in SLF.
        /// </summary>
        /// <param name="inputFilepath">RLF input file path.</param>
        /// <returns>True if success; False if error has occurred.</returns>
        public bool ExportSLF(string inputFilepath)
        {
            bool success = true;

            try
            {
                // close any open streams
                Close();

                // read the rlf, put in this object's data members
                ApplyFilePath(inputFilepath);
                if (!Read()) return false;

                // close any open streams
                Close();

                // change the extension to csv
                string outputFilepath = inputFilepath.Remove(inputFilepath.Length - 4) + ".csv";
                // Write_4_0 writes to m_FilePath, which is now the output path. FileName changes
                // with it.
                ApplyFilePath(outputFilepath);
                if (!Write_4_0()) return false;
            }

            catch (Exception e)
            {
                m_Error = "Write_4_0 - " + e.Message;
                success = false;
            }

            finally
            {
                Close();
            }

            return success;
        }
        /// <summary>
        /// Read the content sections based on the version of this file.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ReadContentSections()
        {
            bool success = true;

            if (m_Version.Equals("3.0"))
            {
                success = ReadCodes_3_0();
            }
            else if (m_Version.Equals("4.0"))
            {
                success = ReadCodes_3_0();
            }
            else
            {
                m_Error = "Unsupported file version: " + m_Version;
                success = false;
            }


            return success;
        }
        /// <summary>
        /// Reads the HEADER section of an RLF file. Currently version 3.0 is supported.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ReadHeaderSection()
        {
            bool success = true;

            try
            {
                #region Verify valid file, parse header data pairs
                // verify valid stream
                if (m_in == null)
                {
                    m_Error = "Invalid file stream.";
                    return false;
                }
                
                // the header section must be the first section
                string section = m_in.MoveToNextSection();
                string tagCriteria = "Header";
                if (String.IsNullOrEmpty(section))
                {
                    m_Error = "No section tags found";
                    return false;
                }
                if (!section.Equals(tagCriteria))
                {
                    m_Error = String.Format("[{0}] should be the first section tag", tagCriteria);
                    return false;
                }

                // read each header line
                System.Collections.SortedList nameValuePairs = new System.Collections.SortedList();
                string line = null;
                while((line = m_in.ReadLine()) != null)
                {
                    // Lines for which ConvertINILineToEntry returns no key are ignored.
                    System.Collections.DictionaryEntry entry = NanoSSVReader.ConvertINILineToEntry(line);
                    if (entry.Key != null)
                    {
                        // remove ending comma (for some reason added by Access)
                        entry.Value = ((string)entry.Value).TrimEnd(new char[]{','});
                        // SortedList.Add throws on a repeated tag, so a header with two Version
                        // lines fails through the catch below. Keys are compared case-sensitively,
                        // so "version" does not satisfy the lookups that follow.
                        nameValuePairs.Add(entry.Key, entry.Value);
                    }
                }

                // ensure Version key exists and there is a value
                m_Version = (string)nameValuePairs["Version"];
                if (m_Version == null)
                {
                    m_Error = "File version not found";
                    return false;
                }
                #endregion
                #region Apply file version 3.0 header values
                // The version must match "3.0" exactly; "3" or "3.00" fail.
                if (m_Version.Equals("3.0"))
                {
                    success = ApplyBasicHeaderTags_3_0(nameValuePairs);
                    if (!success) return false;
                    success = ApplyClassHeaderTags_3_0(nameValuePairs);
                    if (!success) return false;
                }
                #endregion
                else
                {
                    m_Error = String.Format("Invalid file version {0}", m_Version);
                    return false;
                }
            }

            catch (Exception e)
            {
                m_Error = "ReadHeaderSection_3_0: " + e.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the CLASSIFICATIONS section of an RLF file. Currently version 4.0 is supported.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ReadClassifications_4_0()
        {
            int classColCount = 6;
            string classificationHdr = "Key,Name,Active,Date,Source,Preparer";
            try
            {
                #region Verify valid section tag, verify header names
                // the classifications section must be the second section
                string section = m_in.MoveToNextSection();
                string tagCriteria = "Classifications";
                if (String.IsNullOrEmpty(section))
                {
                    m_Error = "No second section tag found";
                    return false;
                }
                if (!section.Equals(tagCriteria))
                {
                    m_Error = String.Format("[{0}] should be the second section tag", tagCriteria);
                    return false;
                }

                string line = null;
                string[] columns = null;

                // read header names
                line = m_in.ReadLine();
                if (line == null)
                {
                    m_Error = String.Format("{0}: column headers not found", tagCriteria);
                    return false;
                }
                if (!line.StartsWith(classificationHdr))
                {
                    m_Error = String.Format("{0}: expected column headers = {1}", tagCriteria, classificationHdr);
                    return false;
                }
                #endregion

                // read class entry
                while ((line = m_in.ReadLine()) != null)
                {
                    // skip empty lines
                    columns = line.Split(new char[] { ',' });
                    if (columns.Length > 0 && String.IsNullOrEmpty(columns[0]))
                    {
                        string tempLine = line.Trim(new char[] { ',' }).Trim();
                        if (String.IsNullOrEmpty(tempLine))
                            continue;
                    }
                    // there should be at least 6 columns
                    if (columns.Length < classColCount)
                    {
                        m_Error = String.Format("{0}: {1} columns expected", tagCriteria, classColCount);
                        return false;
                    }

                    // make new NanoCodeClass from columns
                    NanoCodeClass codeclass = new NanoCodeClass();

                    try { codeclass.Key = Convert.ToInt32(columns[0]); }
                    catch (Exception) 
                    { 
                        m_Error = String.Format("Invalid Key value"); 
                        return false; 
                    }
                    codeclass.Name = columns[1];
                    try { codeclass.Active = Convert.ToInt32(columns[2]); }
                    catch (Exception) 
                    { 
                        m_Error = String.Format("Invalid Active value"); 
                        return false; 
                    }
                    codeclass.Date = columns[3];
                    codeclass.Source = columns[4];
                    codeclass.Preparer = columns[5];

                    // add new NanoCodeClass entry to list
                    m_Classes.Add(codeclass.Key, codeclass);
                }

                return IsClassListValid();
            }

            catch (Exception e)
            {
                m_Error = "ReadClassifications_4_0: " + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads the CONTENT section of an RLF file. Currently version 3.0 is supported.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ReadCodes_3_0()
        {
            NanoCode nc = null;
            string[] columns = null;
            try
            {
                #region Verify valid section tag, verify header names
                // the content section must be the second section
                string section = m_in.MoveToNextSection();
                if (String.IsNullOrEmpty(section))
                {
                    m_Error = "No second section tag found";
                    return false;
                }
                if (!section.Equals("Content"))
                {
                    m_Error = "[Content] should be the second section tag";
                    return false;
                }

                // read column count
                string line = m_in.ReadLine();
                DictionaryEntry colCountEntry = NanoSSVReader.ConvertINILineToEntry(line);
                // The first three lines after [Content] must be ColumnCount, RecordCount and
                // Columns, in that order. Any other key in one of these places fails the read; it
                // is not skipped.
                if (line != null && ((string)colCountEntry.Key).Equals("ColumnCount"))
                    try { m_ColumnCount = Convert.ToInt32((string)colCountEntry.Value); }
                    catch (Exception) { m_Error = String.Format("Invalid ColumnCount value {0}", colCountEntry.Value.ToString()); return false; }
                else
                { m_Error = "ColumnCount key not found"; return false; }

                // read record count
                line = m_in.ReadLine();
                colCountEntry = NanoSSVReader.ConvertINILineToEntry(line);
                if (line != null && ((string)colCountEntry.Key).Equals("RecordCount"))
                    try { m_RecordCount = Convert.ToInt32((string)colCountEntry.Value); }
                    catch (Exception) { m_Error = String.Format("Invalid RecordCount value {0}", colCountEntry.Value.ToString()); return false; }
                else
                { m_Error = "RecordCount key not found"; return false; }

                // read column header names
                line = m_in.ReadLine();
                colCountEntry = NanoSSVReader.ConvertINILineToEntry(line);
                if (line != null && ((string)colCountEntry.Key).Equals("Columns"))
                {
                    columns = ((string)colCountEntry.Value).Split(new char[] { ',' });
                    if (columns != null)
                    {
                        // The Columns list must have exactly ColumnCount names, e.g. ColumnCount=8
                        // with nine names fails. The record loop reads indexes 0 to 7, so with a
                        // ColumnCount below 8 every matching row throws, and Error gets only the
                        // exception message.
                        if (columns.Length == m_ColumnCount)
                            m_ColumnNames = new ArrayList(columns);
                        else
                        { m_Error = String.Format("Invalid number of columns - {0} of {1}.", columns.Length, m_ColumnCount); return false; }
                    }
                    else
                    { m_Error = "Unable to parse column names"; return false; }
                }
                else
                { m_Error = "Columns key not found"; return false; }
                #endregion

                // read column values
                bool exceptionInvalidCodeLength = true;
                // Both flags start true and are set false when the first problem of their kind is
                // found.
                bool exceptionDuplicateCode = true;
                string invalidCodeString = "";
                string duplicateCodeString = "";
                int count = 0;
                while ((line = m_in.ReadLine()) != null)
                {
                    colCountEntry = NanoSSVReader.ConvertINILineToEntry(line);
                    columns = ((string)colCountEntry.Value).Split(new char[] { ',' });
                    // Rows whose column count differs from ColumnCount are skipped without an
                    // error, but they still count against RecordCount in the check after the loop.
                    if (columns != null && columns.Length == m_ColumnCount)
                    {
                        #region Convert to Nanocode object
                        // parse columns into NanoCode object
                        nc = new NanoCode();
                        // Key counts only accepted codes, so they get keys 0, 1, 2 and so on in
                        // file order with no gaps. Write_4_0 sorts codes by this key to write them
                        // back in file order.
                        nc.Key = count;
                        // A non-numeric class key throws, and Error gets only the exception
                        // message.
                        nc.ClassKey = Convert.ToInt32(columns[0]);
                        nc.TargetSequence = columns[1];
                        nc.Code = columns[2];
                        nc.GeneName = columns[3];
                        nc.ProbeID = columns[4];
                        nc.Species = columns[5];
                        nc.Accession = columns[6];
                        nc.Comments = columns[7];
                        #endregion

                        #region Verify valid code and uniqueness
                        // log duplicate number exception
                        if (m_CodeList.ContainsKey(nc.Code))
                        {
                            exceptionDuplicateCode = false;
                            duplicateCodeString += String.Format("{0},", nc.Code);
                            continue;
                        }
                        // log invalid number exception
                        if (nc.Code.Length != m_NSpot)
                        {
                            exceptionInvalidCodeLength = false;
                            invalidCodeString += String.Format("{0},", nc.Code);
                            continue;
                        }

                        // add NanoCode object to code list
                        m_CodeList.Add(nc.Code, nc);
                        count += 1;
                        #endregion
                    }
                }
                // Duplicates are checked before wrong lengths, so when a file has both, only the
                // duplicate list reaches Error.
                if (!exceptionDuplicateCode)
                {
                    // Drops the comma added after the last code, e.g. "ABC123,XYZ789," becomes
                    // "ABC123,XYZ789".
                    duplicateCodeString = duplicateCodeString.Substring(0, duplicateCodeString.Length - 1);
                    m_Error = String.Format("Duplicate codes identified: {0}.", duplicateCodeString);
                    return false;
                }
                if (!exceptionInvalidCodeLength)
                {
                    invalidCodeString = invalidCodeString.Substring(0, invalidCodeString.Length - 1);
                    m_Error = String.Format("Codes with invalid lengths identified: {0}.", invalidCodeString);
                    return false;
                }
                // RecordCount must equal the number of accepted codes, e.g. RecordCount=10 with
                // one skipped row gives "9 of 10".
                if (m_RecordCount != count)
                { m_Error = String.Format("Invalid number of code records - {0} of {1}.", count, m_RecordCount); return false; }
            }

            catch (Exception e)
            {
                m_Error = e.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the CODES section of an RLF file. Currently version 4.0 is supported.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ReadCodes_4_0()
        {
            int codeColCount = 8;
            string codeHdrNames = "Classification,TargetSeq,BarCode,GeneName,ProbeID,Species,Accession,Comments";

            try
            {
                #region Verify valid section tag, verify header names
                // the codes section must be the third section
                string section = m_in.MoveToNextSection();
                string tagCriteria = "Codes";
                if (String.IsNullOrEmpty(section))
                {
                    m_Error = "No third section tag found";
                    return false;
                }
                if (!section.Equals(tagCriteria))
                {
                    m_Error = String.Format("[{0}] should be the third section tag", tagCriteria);
                    return false;
                }

                string line = null;
                string[] columns = null;
                int count = 0;

                // read header names
                line = m_in.ReadLine();
                if (line == null)
                {
                    m_Error = String.Format("{0}: column headers not found", tagCriteria);
                    return false;
                }
                if (!line.StartsWith(codeHdrNames))
                {
                    m_Error = String.Format("{0}: expected column headers = {1}", tagCriteria, codeHdrNames);
                    return false;
                }
                #endregion

                // read content
                while ((line = m_in.ReadLine()) != null)
                {
                    // parse content columns
                    columns = line.Split(new char[] { ',' });
                    // there should be at least 8 columns
                    if (columns.Length < codeColCount)
                    {
                        m_Error = String.Format("{0}: {1} columns expected", tagCriteria, codeColCount);
                        return false;
                    }

                    #region Convert to Nanocode object
                    NanoCode nc = new NanoCode();
                    nc.Key = count++;
                    // parse columns into NanoCode object
                    try { nc.ClassKey = Convert.ToInt32(columns[0]); }
                    catch (Exception) { m_Error = String.Format("Invalid Classification value"); return false; }
                    nc.TargetSequence = columns[1];
                    nc.Code = columns[2];
                    nc.GeneName = columns[3];
                    nc.ProbeID = columns[4];
                    nc.Species = columns[5];
                    nc.Accession = columns[6];
                    nc.Comments = columns[7];
                    #endregion

                    #region Verify valid code and uniqueness
                    // exit if invalid nanocode
                    if (!IsCodeValid(nc))
                        return false;

                    // add NanoCode object to code list
                    m_CodeList.Add(nc.Code, nc);
                    #endregion
                }
                // verify code count
                if (m_CodeList.Count < 1)
                {
                    m_Error = String.Format("No codes found");
                    return false;
                }
                return IsClassListValid();
            }

            catch (Exception e)
            {
                m_Error = "ReadClassifications_4_0: " + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Applies 3.0 HEADER section class values to data members.
        /// </summary>
        /// <param name="nameValuePairs">Name/value pair list</param>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ApplyClassHeaderTags_3_0(SortedList nameValuePairs)
        {
            string name = null;
            string value = null;
            string invalidHdrValueMsg = "Header keys {0} invalid or missing. Ensure case sensitivity is not an issue.";

            #region Apply ClassCount
            try
            {
                value = (string)nameValuePairs["ClassCount"];
                if (value == null) { m_Error = String.Format(invalidHdrValueMsg, "ClassCount"); return false; }
                m_ClassCount = Convert.ToInt32(value);
            }
            catch (Exception) { m_Error = String.Format("Invalid ClassCount value {0}", value); return false; }
            #endregion

            #region Apply Classes
            try
            {
                #region Apply values
                // set column order and name schema
                SortedList colMap = new SortedList(6);
                colMap.Add("Key", 0);
                colMap.Add("Name", 1);
                colMap.Add("Active", 2);
                colMap.Add("Date", 3);
                colMap.Add("Source", 4);
                colMap.Add("Preparer", 5);
                // Matches tags such as "ClassName2", with "Name" in group 1 and "2" in group 2.
                // "ClassCount" has no trailing digits and does not match.
                Regex classCounter = new Regex("^Class([^0-9]+)([0-9]+)$");
                Match m = null;

                // look through list, parse each entry with the criteria
                for (int i = 0; i < nameValuePairs.Count; i++)
                {
                    name = (string)nameValuePairs.GetKey(i);
                    value = (string)nameValuePairs.GetByIndex(i);

                    // test and parse name
                    m = classCounter.Match(name);
                    if (m.Success)
                    {
                        string colName = m.Groups[1].Value; // should be Key, Name, Active, Date, Source or Preparer
                        // A matching tag whose middle part is not one of the six names in colMap
                        // is ignored.
                        Object colIndex = colMap[colName]; // map to an index
                        // The class number comes from the tag name, not from the ClassKeyN value.
                        // IsClassListValid looks classes up by this number, while nc.Key takes
                        // whatever the Key tag holds. A digit string too large for an int throws
                        // and fails all class tags.
                        int classKey = Convert.ToInt32(m.Groups[2].Value); // class index

                        if (colIndex != null)
                        {
                            // corresponding NanoCodeClass object of the classification
                            NanoCodeClass nc = (NanoCodeClass)m_Classes[classKey];
                            if (nc == null)
                            {
                                // make a new classification object
                                nc = new NanoCodeClass();
                                // add new classification to hash
                                m_Classes.Add(classKey, nc);
                            }

                            // set value to the appropriate NanoCodeClass object
                            switch ((int)colIndex)
                            {
                                // A non-numeric Key or Active value throws, and the whole class
                                // header fails with the exception message.
                                case 0: nc.Key = Convert.ToInt32(value); break;
                                case 1: nc.Name = value; break;
                                case 2: nc.Active = Convert.ToInt32(value); break;
                                case 3: nc.Date = value; break;
                                case 4: nc.Source = value; break;
                                case 5: nc.Preparer = value; break;
                                default: break;
                            }
                        }
                    }
                }
                #endregion
                
                return IsClassListValid();
            }
            catch (Exception e) { m_Error = "ApplyClassHeaderTags_3_0: " + e.Message; return false; }
            #endregion
        }
        /// <summary>
        /// Applies 3.0 HEADER section values to data members.
        /// </summary>
        /// <param name="nameValuePairs">Name/value pair list</param>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool ApplyBasicHeaderTags_3_0(SortedList nameValuePairs)
        {
            string name = null;
            string value = null;
            string invalidHdrValueMsg = "Header keys {0} invalid or missing. Ensure case sensitivity is not an issue.";

            #region Apply Date
            try
            {
                // Each tag is required. A missing tag returns false at once, so later tags keep
                // their earlier values.
                name = "Date";
                value = (string)nameValuePairs[name];
                if (value == null)
                { m_Error = String.Format(invalidHdrValueMsg, name); return false; }
                m_Date = value;
            }
            catch (Exception) { m_Error = String.Format("Invalid {0} value {1}", name, value); return false; }
            #endregion
            #region Apply NSpot
            try
            {
                name = "NSpot";
                value = (string)nameValuePairs[name];
                if (value == null)
                { m_Error = String.Format(invalidHdrValueMsg, name); return false; }
                // A non-numeric or too-large value throws and is reported as "Invalid NSpot value
                // ...".
                m_NSpot = Convert.ToInt32(value);
            }
            catch (Exception) { m_Error = String.Format("Invalid {0} value {1}", name, value); return false; }
            #endregion
            #region Apply Backbone
            try
            {
                name = "Backbone";
                value = (string)nameValuePairs[name];
                if (value == null)
                { m_Error = String.Format(invalidHdrValueMsg, name); return false; }
                // Enum.Parse here is case-sensitive. It also accepts a numeric string, e.g. "0".
                m_Backbone = (Constants.NanoBackboneType)
                    Enum.Parse(typeof(Constants.NanoBackboneType), value);
            }
            catch (Exception) { m_Error = String.Format("Invalid {0} value {1}", name, value); return false; }
            #endregion
            #region Apply NBasePair
            try
            {
                name = "NBasePair";
                value = (string)nameValuePairs[name];
                if (value == null)
                { m_Error = String.Format(invalidHdrValueMsg, name); return false; }
                // Same rule as NSpot: a missing tag, non-numeric text or a value too large for an
                // int fails the header.
                m_NBasePair = Convert.ToInt32(value);
            }
            catch (Exception) { m_Error = String.Format("Invalid {0} value {1}", name, value); return false; }
            #endregion

            return true;
        }
        /// <summary>
        /// Verifies if object holds valid class values.
        /// </summary>
        /// <returns>True if success; False if error has occured.</returns>
        private bool IsClassListValid()
        {
            // Classes 0 to ClassCount-1 must all exist, e.g. ClassCount=3 needs classes 0, 1 and
            // 2. Classes numbered ClassCount or higher are kept but not checked. A ClassCount of 0
            // or less passes with no checks.
            for (int i = 0; i < m_ClassCount; i++)
            {
                NanoCodeClass nc = (NanoCodeClass)m_Classes[i];
                // return false if class is missing
                if (nc == null)
                {
                    m_Error = String.Format("Code classification key {0} is missing.", i);
                    return false;
                }
                // return false if there is invalid data
                if (nc.Active < 0 || nc.Active > 3)
                {
                    m_Error = String.Format("Code classification {0} content is invalid. Active value must between 0 and 3.", i);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Verify NanoCode object is valid code.
        /// </summary>
        /// <param name="code">NanoCode object.</param>
        /// <returns>true if valid; false if invalid.</returns>
        private bool IsCodeValid(NanoCode code)
        {
            if (code.Code == null)
            { m_Error = String.Format("No barcode specified for code Key={0}", code.Key); return false; }

            // log duplicate code error
            if (m_CodeList.ContainsKey(code.Code))
            { m_Error = String.Format("Duplicate code found: {0}", code.Code); return false; }

            if (code.Code.Length != m_NSpot)
            { m_Error = String.Format("Invalid length code found: {0}", code.Code); return false; }

            return true;
        }
        /// <summary>
        /// Write 4.0 RLF.
        /// </summary>
        /// <returns>True if success; False if error has occurred.</returns>
        private bool Write_4_0()
        {
            bool success = true;
            StreamWriter writer = null;
            try
            {
                #region Write library header
                // This StreamWriter constructor creates the file or overwrites an existing one.
                // The writer is closed in finally even when writing fails, which leaves the part
                // already written.
                writer = new StreamWriter(m_FilePath);
                writer.WriteLine("; Generated by NanoIO");
                writer.WriteLine("[Header]");
                writer.WriteLine("Version=4.0"); 
                writer.WriteLine(String.Format("Date={0}", m_Date));
                writer.WriteLine(String.Format("NSpot={0}", m_NSpot));
                // Backbone is written by its enum name, which is the form Enum.Parse in
                // ApplyBasicHeaderTags_3_0 accepts.
                writer.WriteLine(String.Format("Backbone={0}", m_Backbone));
                writer.WriteLine(String.Format("NBasePair={0}", m_NBasePair));
                writer.WriteLine();
                #endregion
                #region Write classifications
                writer.WriteLine("[Classifications]");
                writer.WriteLine("Key,Name,Active,Date,Source,Preparer");
                // Classes are written in m_Classes key order.
                for (int i = 0; i < m_Classes.Count; i++)
                {
                    NanoCodeClass codeclass = (NanoCodeClass)m_Classes.GetByIndex(i);
                    writer.WriteLine(String.Format("{0},{1},{2},{3},{4},{5}", 
                        codeclass.Key,
                        codeclass.Name,
                        codeclass.Active,
                        codeclass.Date,
                        codeclass.Source,
                        codeclass.Preparer));
                }
                writer.WriteLine();
                #endregion
                #region Write codes
                // sort the codes by key
                SortedList nccSortedByKey = new SortedList();
                for (int i = 0; i < m_CodeList.Count; i++)
                {
                    NanoCode nc = (NanoCode)m_CodeList.GetByIndex(i);
                    // SortedList.Add throws on a repeated Key, which ends the write with Error
                    // set. Codes read by ReadCodes_3_0 always have distinct keys.
                    nccSortedByKey.Add(nc.Key, nc);
                }
                writer.WriteLine("[Codes]");
                writer.WriteLine("Classification,TargetSeq,BarCode,GeneName,ProbeID,Species,Accession,Comments");
                for (int i = 0; i < nccSortedByKey.Count; i++)
                {
                    NanoCode nc = (NanoCode)nccSortedByKey.GetByIndex(i);
                    writer.WriteLine(String.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
                        nc.ClassKey,
                        nc.TargetSequence,
                        nc.Code,
                        nc.GeneName,
                        nc.ProbeID,
                        nc.Species,
                        nc.Accession,
                        nc.Comments));
                }
                #endregion
            }

            catch (Exception e)
            {
                m_Error = "Write_4_0 - " + e.Message;
                success = false;
            }

            finally
            {
                if (writer != null) writer.Close();
            }

            return success;
        }
    }
}
