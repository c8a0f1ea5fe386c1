/*
 * Loads one lane of count data from a bracketed section file into a NanoLane, and writes it back
 * out through NanoRCCWriter. Reading goes from Read to ReadBase. ReadBase first peeks the Header
 * section to learn the format version. It then picks a per-version reader from that version and
 * from whether FilePath ends in .RCC; any other extension gets the MTX layout. Each per-version
 * reader calls section readers in file order, and every section reader moves the shared
 * NanoSSVReader to the next section tag, so the calls must match the order of sections in the
 * file. A failure returns false and leaves its text in Error, and the reader is closed when
 * ReadBase finishes.
 */
using TalviTo.nCounter.Pipeline;
namespace TalviTo.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using TalviTo.Utilities;

    /// <summary>
    /// Provides file path to access NanoRCC file attributes 
    /// </summary>
    /// <remarks>
    /// <para>
    /// When reading a file a few pieces of information may not be populated within the NanoLane object 
    /// until called by specifically reading only a portion of the file.
    /// </para>
    /// </remarks>
    public partial class NanoRCCFile : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool), so a second call does nothing more; the section reader is closed
        /// by ReadBase, not by disposal.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Section reader shared by every Read_* method. Each Read call creates a new one, and
        /// ReadBase's finally block closes it, so section readers must run inside ReadBase.
        /// </summary>
        private NanoSSVReader m_in;
        /// <summary>
        /// Raw entries of the Header section, captured by Read_HeaderSection_Peek. The later
        /// Read_HeaderSection_* methods check how many there are and take values by position
        /// instead of reading the section again.
        /// </summary>
        private ArrayList m_ReaderHeaderEntries;
        /// <summary>
        /// Read and Write set this on failure but do not clear it on success, so check the boolean
        /// result before looking at Error.
        /// </summary>
        private string m_Error;
        private string m_FilePath;
        /// <summary>
        /// Version text from the second field of the first Header entry, for example "1.7".
        /// ReadBase compares it by exact string equality, so text such as "1.70" or " 1.7" matches
        /// no reader and is rejected.
        /// </summary>
        private string m_Version;
        /// <summary>
        /// Filled from the second Header entry only by the 1_4 and 1_5 header readers; for older
        /// layouts it stays an empty string.
        /// </summary>
        private string m_SoftwareVersion;
        /// <summary>
        /// Filled only by the 1_5 header reader, which is used by RCC 2.0 and 2.1 and by MTX 2.0
        /// and 2.1.
        /// </summary>
        private string m_SystemType;
        /// <summary>
        /// Replaced by a new, empty NanoLane at the start of each read, then filled section by
        /// section; it is null until a read or an assignment to Lane.
        /// </summary>
        private NanoLane m_Lane;
        private ArrayList m_Messages;
        /// <summary>
        /// Value returned by FovCounted when the lane's FOV list is not populated; starts at 0.
        /// </summary>
        private int m_FovCounted;

        /// <summary>
        /// Initializes a new instance of the <see cref="NanoRCCFile"/> class.
        /// </summary>
        public NanoRCCFile(string filepath)
        {
            // The constructor only records the path and empty defaults; no file is opened until
            // Read is called.
            this.m_in = null;
            this.m_ReaderHeaderEntries = null;
            this.m_Error = "";

            this.m_Version = "";
            this.m_SoftwareVersion = "";
            this.m_SystemType = "";
            this.m_FilePath = filepath;
            this.m_Lane = null;
            // Messages starts as an empty list rather than null.
            this.m_Messages = new ArrayList();
            this.m_FovCounted = 0;
        }

        /// <summary>
        /// Method to Dispose on exit
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only marks the instance disposed; the section reader is closed by ReadBase rather
            // than here.
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Method to Dispose on exit
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #region Properties

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Error
        {
            get
            {
                return this.m_Error;
            }
        }

        /// <summary>
        /// Gets or sets the FilePath.
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.m_FilePath;
            }

            set
            {
                this.m_FilePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the version of the file.
        /// </summary>
        public string FileVersion
        {
            get
            {
                return this.m_Version;
            }

            set
            {
                this.m_Version = value;
            }
        }

        /// <summary>
        /// Gets or sets the software version
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return this.m_SoftwareVersion;
            }

            set
            {
                this.m_SoftwareVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the system name
        /// </summary>
        public string SystemType
        {
            get
            {
                return this.m_SystemType;
            }

            set
            {
                this.m_SystemType = value;
            }
        }

        /// <summary>
        /// Gets or sets the the NanoLane
        /// </summary>
        public NanoLane Lane
        {
            get
            {
                return this.m_Lane;
            }

            set
            {
                // Stores a clone, so later changes to the caller's lane do not reach this object,
                // and a null value makes value.Clone() throw NullReferenceException. The getter
                // returns the stored instance itself, so edits made through Lane do change it.
                this.m_Lane = (NanoLane)value.Clone();
            }
        }

        /// <summary>
        /// Gets or sets the Messages
        /// </summary>
        public ArrayList Messages
        {
            get
            {
                return this.m_Messages;
            }

            set
            {
                // Unlike Lane, the list reference is stored as given, so the caller and this
                // object share the same list.
                this.m_Messages = value;
            }
        }

        /// <summary>
        /// Gets or sets the FOV calculated
        /// </summary>
        /// <value> The FOV counted. </value>
        public int FovCounted
        {
            get
            {
                // When IsFovListPopulated reports true, the count comes from the lane's
                // DetermineFovCounted; otherwise the stored m_FovCounted is returned, which starts
                // at 0.
                if (IsFovListPopulated() == true)
                {
                    return this.m_Lane.DetermineFovCounted();
                }
                else
                {
                    return this.m_FovCounted;
                }
            }
        }
        #endregion

        #region Read lane data from file

        /// <summary>
        /// Method to read lane data
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool Read(System.IO.Stream stream)
        {
            // A null stream fails at once with a fixed message and leaves the lane and the reader
            // as they were.
            if (stream == null)
            {
                this.m_Error = "Invalid file stream.";
                return false;
            }
            try
            {
                // Each read builds a new reader over the stream and a new empty NanoLane, so data
                // from an earlier read is dropped; ReadBase closes the reader when it ends.
                this.m_in = new NanoSSVReader(stream, Constants.SSVBracketType.Angled);
                this.m_Lane = new NanoLane();

                // ReadBase still chooses the RCC or MTX layout from m_FilePath's extension.
                // FilePath must end in .RCC for RCC content even when the bytes come from a
                // stream. With a null FilePath the EndsWith call throws, and ReadBase reports that
                // exception's message.
                return this.ReadBase();
            }
            catch (System.Exception e)
            {
                this.m_Error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Read a file 
        /// </summary>
        /// <returns> True if file read completely. </returns>
        public bool Read()
        {
            // Null or empty paths are rejected before the file system is touched.
            if (String.IsNullOrEmpty(m_FilePath) == true)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Filepath cannot be empty"));
                return false;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(m_FilePath);

            // A missing file fails with a message that names only the file name, not the full
            // path.
            if (fi.Exists == false)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("File '{0}' does not exist.", fi.Name));
                return false;
            }

            try
            {
                // Same setup as the stream overload, but the reader opens the path itself;
                // exceptions from opening it are caught below and their message stored.
                this.m_in = new NanoSSVReader(m_FilePath, Constants.SSVBracketType.Angled);
                this.m_Lane = new NanoLane();

                return this.ReadBase();
            }
            catch (System.Exception e)
            {
                this.m_Error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Shared by both Read overloads once m_in and m_Lane exist. It peeks the header for the
        /// version, then dispatches on extension and version. The finally block closes m_in on
        /// every exit, including early returns and caught exceptions.
        /// </summary>
        private bool ReadBase()
        {
            bool success = true;

            try
            {
                // Must run first. It consumes the Header section and sets m_Version and
                // m_ReaderHeaderEntries, which the dispatch below and every Read_HeaderSection_*
                // check depend on.
                success = this.Read_HeaderSection_Peek();

                if (success == false)
                {
                    return false;
                }

                // Case-insensitive suffix test using the invariant culture. "lane.rcc" and
                // "LANE.RCC" both take the RCC branch, while "lane.mtx" or any other extension
                // falls to the MTX branch.
                bool isRCC_File = m_FilePath.EndsWith(".RCC", true, CultureInfo.InvariantCulture);

                if (isRCC_File == true)
                {
                    // Exact match on the header version. For example, a file ending in .RCC whose
                    // first Header entry carries 1.4 goes to Read_RCC_1_4. The RCC branch accepts
                    // 1.0 to 1.7, 2.0 and 2.1; 1.8 and 1.9 are listed only for MTX.
                    if (this.m_Version.Equals("1.0") == true)
                    {
                        return this.Read_RCC_1_0();
                    }

                    if (this.m_Version.Equals("1.1") == true)
                    {
                        return this.Read_RCC_1_1();
                    }

                    if (this.m_Version.Equals("1.2") == true)
                    {
                        return this.Read_RCC_1_2();
                    }

                    if (this.m_Version.Equals("1.3") == true)
                    {
                        return this.Read_RCC_1_3();
                    }

                    if (this.m_Version.Equals("1.4") == true)
                    {
                        return this.Read_RCC_1_4();
                    }

                    if (this.m_Version.Equals("1.5") == true)
                    {
                        return this.Read_RCC_1_5();
                    }

                    if (this.m_Version.Equals("1.6") == true)
                    {
                        return this.Read_RCC_1_6();
                    }

                    if (this.m_Version.Equals("1.7") == true)
                    {
                        return this.Read_RCC_1_7();
                    }

                    if (this.m_Version.Equals("2.0") == true)
                    {
                        return this.Read_RCC_2_0();
                    }

                    if (this.m_Version.Equals("2.1") == true)
                    {
                        // RCC 2.1 uses the longest reader, which adds a messages section and a
                        // per-FOV code summary after the code summary.
                        return this.Read_RCC_2_1_RCI();
                    }

                    // No version matched. Only the Header section has been consumed at this point,
                    // so the lane is still empty.
                    m_Error = string.Format("Invalid FileVersion: {0}", this.m_Version);
                    return false;
                }
                else
                {
                    // MTX branch: the same version texts plus 1.8 and 1.9. MTX readers go on past
                    // the lane section into FOV metrics, FOV classes and code classes, and from
                    // 1.5 on into lane metrics.
                    if (this.m_Version.Equals("1.0") == true)
                    {
                        return this.Read_MTX_1_0();
                    }

                    if (this.m_Version.Equals("1.1") == true)
                    {
                        return this.Read_MTX_1_1();
                    }

                    if (this.m_Version.Equals("1.2") == true)
                    {
                        return this.Read_MTX_1_2();
                    }

                    if (this.m_Version.Equals("1.3") == true)
                    {
                        return this.Read_MTX_1_3();
                    }

                    if (this.m_Version.Equals("1.4") == true)
                    {
                        return this.Read_MTX_1_4();
                    }

                    if (this.m_Version.Equals("1.5") == true)
                    {
                        return this.Read_MTX_1_5();
                    }

                    if (this.m_Version.Equals("1.6") == true)
                    {
                        return this.Read_MTX_1_6();
                    }

                    if (this.m_Version.Equals("1.7") == true)
                    {
                        return this.Read_MTX_1_7();
                    }

                    if (this.m_Version.Equals("1.8") == true)
                    {
                        return this.Read_MTX_1_8();
                    }

                    if (this.m_Version.Equals("1.9") == true)
                    {
                        return this.Read_MTX_1_9();
                    }

                    if (this.m_Version.Equals("2.0") == true)
                    {
                        return this.Read_MTX_2_0();
                    }

                    if (this.m_Version.Equals("2.1") == true)
                    {
                        return this.Read_MTX_2_1();
                    }

                    this.m_Error = string.Format("Invalid FileVersion: {0}", this.m_Version);
                    return false;
                }
            }
            catch (System.Exception e)
            {
                // Any exception that escapes the peek or the dispatch ends the read with that
                // exception's message. One source is a section reader that has no handler of its
                // own.
                m_Error = e.Message;
                return false;
            }
            finally
            {
                // Runs after every return above, so the reader is closed on success as well; a
                // later Read call creates a new reader.
                if (this.m_in != null)
                {
                    this.m_in.Close();
                }
            }
        }
        #endregion

        #region Write lane data to file

        /// <summary>
        /// Write the object to a file
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public bool Write(Constants.LaneFileType fileType)
        {
            // With no version given, MTX output is written as version 2.0 and any other file type
            // as 2.1.
            bool success = true;
            // The writer is given this instance itself, not a copy of its values.
            NanoRCCWriter fwriter = new NanoRCCWriter(this);

            if (fileType == Constants.LaneFileType.MTX)
            {
                success = fwriter.Write(fileType, "2.0");
            }
            else
            {
                success = fwriter.Write(fileType, "2.1");
            }

            if (success == false)
            {
                // Only a failed write copies the writer's error; a successful write leaves any
                // earlier Error text unchanged.
                this.m_Error = fwriter.Error;
            }

            return success;
        }

        /// <summary>
        /// Writes file to a file and file version 
        /// </summary>
        /// <param name="fileType">File type (RCC or MTX)</param>
        /// <param name="fileVersion">File versions 'v1_0...v2_1' for MTX, 'v1_0...v2_1' for RCC</param>
        /// <returns> True if write complete </returns>
        public bool Write(Constants.LaneFileType fileType, string fileVersion)
        {
            bool success = true;
            // The caller's version text is passed on unchanged for either file type; NanoRCCWriter
            // decides whether it is acceptable.
            NanoRCCWriter fwriter = new NanoRCCWriter(this);

            if (fileType == Constants.LaneFileType.MTX)
            {
                success = fwriter.Write(fileType, fileVersion);
            }
            else
            {
                success = fwriter.Write(fileType, fileVersion);
            }

            if (success == false)
            {
                this.m_Error = fwriter.Error;
            }

            return success;
        }
        #endregion

        #region Utility Method(s)

        /// <summary>
        /// Check that all 972 codes are recorded and add any missing codes as a new code class called 'Extended'
        /// </summary>
        /// <param name="lane">NanoLane object (Must have CodeList and CodeClassList populated first)</param>
        /// <returns></returns>
        public static bool AssertRecordingOfAll972(NanoLane lane)
        {
            // Returns false both for a null lane and when nothing had to be added, so false does
            // not by itself mean an error.
            if (lane == null)
            {
                return false;
            }

            // Only the count is checked: a lane holding exactly 972 codes returns at once without
            // comparing them with the reference list.
            if (lane.CodeList.Count == 972)
            {
                // there are 972 codes already recorded, so nothing to do!
                return false;
            }

            // Reference list of the 972 codes. Entries found in the lane are overwritten with
            // empty strings below, so the entries left non-empty are exactly the codes still
            // missing.
            List<string> Codes972 = NanoBarcodeList972.GetCodes();

            for (int i = 0; i < lane.CodeList.Count; i++)
			{
                NanoCode nc = (NanoCode)lane.CodeList.GetByIndex(i);

                // IndexOf returns the first matching entry; a lane code that is not in the
                // reference list returns -1 and is ignored.
                int foundIndex = Codes972.IndexOf(nc.Code);

                if (foundIndex > -1)
                {
                    Codes972[foundIndex] = "";
                }
            }

            //====================================================
            // GET THE CODE CLASS OR MAKE ONE IF NOT FOUND 
            //====================================================

            NanoCodeClass Extended = null;
            string Name = "Extended";

            // Looks for an existing class named Extended in any letter case. The loop does not
            // stop at a match, so if several classes qualify, the last one found is used.
            for (int i = 0; i < lane.CodeClassList.Count; i++)
            {
                NanoCodeClass nc = (NanoCodeClass)lane.CodeClassList.GetByIndex(i);

                if (nc.Name.Equals(Name, StringComparison.OrdinalIgnoreCase) == true)
                {
                    Extended = nc;
                }
            }

            // There is no Extended class yet, so one is created with key 972 and fixed attribute
            // values and added to the lane's class list under that key.
            if (Extended == null)
            {
                Extended = new NanoCodeClass();
                Extended.Active = 1;
                Extended.Date = "20150214";
                Extended.Key = 972;
                Extended.Name = Name;
                Extended.Preparer = "nCounter";
                Extended.Source = "NA";
                lane.CodeClassList.Add(Extended.Key, Extended);
            }

            //====================================================
            // ADD CODES THAT ARE STILL MISSING
            //====================================================

            // make a string sorted list for counts needed for NanoCode constructor
            SortedList Counts = new SortedList();

            // make sure all the counts are set to 0
            foreach (int item in Enum.GetValues(typeof(Constants.StringClass)))
            {
                // One zero entry for each Constants.StringClass value, keyed by the enum's integer
                // value; every new NanoCode starts from this template.
                Counts.Add(item, 0);
            }

            for (int i = 0; i < Codes972.Count; i++)
            {
                string s = Codes972[i];

                // Blank entries are codes already in the lane, so only the codes still missing
                // become new NanoCode objects.
                if (String.IsNullOrEmpty(s) == false)
                {
                    // Each code gets its own clone of the zeroed counts, so replacing a count
                    // value on one added code does not affect another code or the template.
                    NanoCode ne = new NanoCode((SortedList)Counts.Clone());

                    ne.Accession = "NA";
                    ne.ClassKey = Extended.Key;
                    ne.Code = s;
                    ne.Comments = Name;
                    ne.GeneName = "extended_code";
                    // Keys continue from the current list size, which is read before the Add
                    // below. For example, a lane with 800 codes, 780 of them in the reference
                    // list, gains 192 codes keyed 800 through 991.
                    ne.Key = lane.CodeList.Count;
                    ne.ProbeID = "NA";
                    ne.Species = "NA";
                    ne.TargetSequence = "NA";
                    lane.CodeList.Add(ne.Code, ne);
                }
            }

            // True means missing codes were added. The lane now holds every reference code, and
            // its count can exceed 972 if it already held codes outside the list.
            return true;
        }
        #endregion

        #region Private methods

        #region Read MTX
        //=======================================================
        // METHODS MTX 1
        //=======================================================
        private bool Read_MTX_1_0()
        {
            // MTX 1.0 is the only MTX layout that reads the Code Summary section. Its seven
            // sections must appear in this order, because each reader moves on to the next section
            // tag.
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 5
            success = this.Read_FovMetricsSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// MTX 1.1 moves the lane, FOV metrics and code class readers to their 1.1 forms, and goes
        /// straight from the lane section to FOV metrics.
        /// </summary>
        private bool Read_MTX_1_1()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_1();

            if (success == false)
            {
                return false;
            }

            ////Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_1();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_1();

            if (success == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// MTX 1.2 differs from 1.1 only in using lane section reader 1_2.
        /// </summary>
        private bool Read_MTX_1_2()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_2();

            if (success == false)
            {
                return false;
            }

            ////Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_1();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_1();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.3 keeps lane section 1_2 and switches FOV metrics to the 1_3 form.
        /// </summary>
        private bool Read_MTX_1_3()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_2();

            if (success == false)
            {
                return false;
            }

            ////Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_3();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_1();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.4 moves the lane, FOV metrics and code class readers to newer forms; the header
        /// check still uses the original RCCHeaderTags count.
        /// </summary>
        private bool Read_MTX_1_4()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_3();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.5 reads the same seven sections as 1.4 and then an eighth, lane metrics, which
        /// every later MTX version here also reads.
        /// </summary>
        private bool Read_MTX_1_5()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_3();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.6 is the first MTX version checked against the 1_4 header layout, which also fills
        /// SoftwareVersion.
        /// </summary>
        private bool Read_MTX_1_6()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_4();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.7 matches 1.6 apart from lane section reader 1_5.
        /// </summary>
        private bool Read_MTX_1_7()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_5();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.8 switches the sample section to the 1_1 form, which reads SystemAPF, and takes
        /// newer lane and FOV metrics readers.
        /// </summary>
        private bool Read_MTX_1_8()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_1();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_6();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 1.9 uses lane section 1_7 and FOV metrics 1_6, the forms that MTX 2.0 keeps.
        /// </summary>
        private bool Read_MTX_1_9()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_1();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_6();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }
        #region MTX 2
        /// <summary>
        /// MTX 2.0 adds the 1_5 header check, which also fills SystemType, and sample section 1_2,
        /// which reads AssayType.
        /// </summary>
        private bool Read_MTX_2_0()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_2();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_1_6();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// MTX 2.1 is the same as 2.0 apart from the 2_1 FOV metrics reader.
        /// </summary>
        private bool Read_MTX_2_1()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_2();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            // Section 4 - Skip - Code Summary has been depricated

            //Section 5
            success = this.Read_FovMetricsSection_2_1();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_FovClassesSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 7
            success = this.Read_CodeClassesSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 8
            success = this.Read_LaneMetricsSection_1_5();

            if (success == false)
            {
                return false;
            }

            return success;
        }
        #endregion
        #endregion

        #region Read RCC
        //=======================================================
        // METHODS RCC
        //=======================================================
        private bool Read_RCC_1_0()
        {
            // An RCC 1.0 file holds four sections, read in this order: header, sample attributes,
            // lane and code summary.
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_0();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.1 moves the lane and code summary readers to their 1.1 forms.
        /// </summary>
        private bool Read_RCC_1_1()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_1();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_1();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.2 differs from 1.1 only in lane section reader 1_2.
        /// </summary>
        private bool Read_RCC_1_2()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_2();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_1();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.3 uses lane section 1_3 and code summary 1_3.
        /// </summary>
        private bool Read_RCC_1_3()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_0();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_3();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_3();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.4 is the first RCC version checked against the 1_4 header layout, so
        /// SoftwareVersion is filled from here on. Code summary 1_4 stays in use through 2.1.
        /// </summary>
        private bool Read_RCC_1_4()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.5 differs from 1.4 only in lane section reader 1_5.
        /// </summary>
        private bool Read_RCC_1_5()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_0();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.6 reads SystemAPF through sample section 1_1 and reads the lane through 1_6.
        /// </summary>
        private bool Read_RCC_1_6()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_1();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_6();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 1.7 keeps the 1.6 sample reader and moves to lane section 1_7, which every later RCC
        /// version here also uses.
        /// </summary>
        private bool Read_RCC_1_7()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_1();

            if (success == false)
            {
                return false;
            }


            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }


        /// <summary>
        /// RCC 2.0 uses the 1_5 header layout, which adds SystemType, and sample section 1_2, which
        /// adds AssayType.
        /// </summary>
        private bool Read_RCC_2_0()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_2();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// RCC 2.1 reads the 2.0 sections and then two more, messages and a per-FOV code summary,
        /// both of which must follow the code summary in the file.
        /// </summary>
        private bool Read_RCC_2_1_RCI()
        {
            bool success = true;

            //Section 1
            success = this.Read_HeaderSection_RCC_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 2
            success = this.Read_SampleSection_1_2();

            if (success == false)
            {
                return false;
            }

            //Section 3
            success = this.Read_LaneSection_1_7();

            if (success == false)
            {
                return false;
            }

            //Section 4
            success = this.Read_CodeSummarySection_1_4();

            if (success == false)
            {
                return false;
            }

            //Section 5
            success = this.Read_Messages_1_5();

            if (success == false)
            {
                return false;
            }

            //Section 6
            success = this.Read_CodeSummaryPerFov_1_0();

            if (success == false)
            {
                return false;
            }

            return success;
        }
        #endregion

        #region Read Headers

        /// <summary>
        /// Consumes the first section, which must be Header, keeps its raw entries for the later
        /// header checks and takes the version from them. It runs before the version is known, so
        /// it checks only the tag and that at least one entry exists.
        /// </summary>
        private bool Read_HeaderSection_Peek()
        {
            string section = null;

            string expectedSectionTag = Constants.RCCSectionTags.Header.ToString();

            string[] s = null;

            try
            {
                //tag
                section = this.m_in.MoveToNextSection();

                // A null or empty tag means the reader found no section at all.
                if (string.IsNullOrEmpty(section) == true)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("No section tags found"));
                    return false;
                }

                // The tag comparison is exact and case-sensitive, so a file whose first section
                // has another name, or a differently cased Header, is rejected.
                if (section.Equals(expectedSectionTag) == false)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the first section tag", expectedSectionTag));
                    return false;
                }

                ArrayList al = this.m_in.ReadSection();
                Array kvp = Enum.GetNames(typeof(Constants.RCCHeaderTags));

                // An empty Header section cannot supply a version.
                if (al.Count < 1)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have at least 1 value", expectedSectionTag));
                    return false;
                }

                // save for later parsing
                this.m_ReaderHeaderEntries = al;

                // Format and version
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[0]);
                // The first Header entry is split into fields and its second field becomes the
                // version. An entry with fewer than two fields throws, and the catch below reports
                // it as a Header error.
                this.m_Version = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the stored Header entries against the names of RCCHeaderTags. It reads nothing
        /// again and sets no property, so SoftwareVersion and SystemType stay empty for versions
        /// that use this check. It has no try block, so an exception here reaches ReadBase's
        /// handler.
        /// </summary>
        private bool Read_HeaderSection_RCC_1_0()
        {
            string expectedSectionTag = "Header";
            // Header
            Array kvp = Enum.GetNames(typeof(Constants.RCCHeaderTags));

            // The count must match exactly: a header with one entry more or fewer than the enum
            // has names fails.
            if (m_ReaderHeaderEntries.Count != kvp.Length)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} value(s)", expectedSectionTag, kvp.Length));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same exact-count check, against RCCHeaderTags_1_4, after which the second stored Header
        /// entry supplies SoftwareVersion.
        /// </summary>
        private bool Read_HeaderSection_RCC_1_4()
        {
            string expectedSectionTag = Constants.RCCSectionTags.Header.ToString();
            string[] s = null;

            try
            {
                Array kvp = Enum.GetNames(typeof(Constants.RCCHeaderTags_1_4));

                if (m_ReaderHeaderEntries.Count != kvp.Length)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} value(s)", expectedSectionTag, kvp.Length));
                    return false;
                }

                // SoftwareVersion
                s = NanoSSVReader.ConvertCSVLineToArray((string)m_ReaderHeaderEntries[1]);
                // Field index 1 of entry index 1; the value's position, not its key text, decides
                // what is read.
                this.m_SoftwareVersion = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds SystemType from the third entry on top of the 1_4 behaviour, with the count checked
        /// against RCCHeaderTags_1_5.
        /// </summary>
        private bool Read_HeaderSection_RCC_1_5()
        {
            string expectedSectionTag = Constants.RCCSectionTags.Header.ToString();
            string[] s = null;

            try
            {
                Array kvp = Enum.GetNames(typeof(Constants.RCCHeaderTags_1_5));

                if (m_ReaderHeaderEntries.Count != kvp.Length)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} value(s)", expectedSectionTag, kvp.Length));
                    return false;
                }

                // SoftwareVersion
                s = NanoSSVReader.ConvertCSVLineToArray((string)m_ReaderHeaderEntries[1]);
                this.m_SoftwareVersion = s[1];

                // SystemType
                s = NanoSSVReader.ConvertCSVLineToArray((string)m_ReaderHeaderEntries[2]);
                // A stored entry without a second field throws inside the try and is reported as a
                // Header error.
                this.m_SystemType = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }
        #endregion

        #region Read Sections

        #region Sample sections
        /// <summary>
        /// Reads the section after Header, which must be Sample_Attributes, and copies its first
        /// five entries into the lane's Sample by position.
        /// </summary>
        private bool Read_SampleSection_1_0()
        {
            string section = null;

            string expectedSectionTag = Constants.RCCSectionTags.Sample_Attributes.ToString();

            string[] s = null;

            try
            {
                //tag
                section = this.m_in.MoveToNextSection();

                // Reaching the end of input here fails with the general "no section tags" message.
                if (string.IsNullOrEmpty(section) == true)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("No section tags found"));
                    return false;
                }

                // Sample_Attributes is expected directly after Header; any other tag, even one for
                // a valid later section, fails the read.
                if (section.Equals(expectedSectionTag) == false)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the second section tag", expectedSectionTag));
                    return false;
                }

                ArrayList al = this.m_in.ReadSection();
                Array kvp = Enum.GetNames(typeof(Constants.RCCSample_AttributesTags));

                // The entry count must equal the number of RCCSample_AttributesTags names exactly;
                // extra or missing attributes reject the file rather than being skipped.
                if (al.Count != kvp.Length)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} values", expectedSectionTag, kvp.Length));
                    return false;
                }

                // "ID="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[0]);
                // Each entry is split and field 1 is stored. The key in field 0 is not checked, so
                // a section in a different order would put values into the wrong properties
                // without any error.
                this.m_Lane.Sample.ID = s[1];

                // "Owner="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[1]);
                this.m_Lane.Sample.Owner = s[1];

                // "Comments="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[2]);
                this.m_Lane.Sample.Comments = s[1];

                // "Date="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[3]);
                this.m_Lane.Sample.Date = s[1];

                // "GeneRLF="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[4]);
                this.m_Lane.Sample.GeneRLF = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the 1_0 reader, but checked against RCCSample_AttributesTags_1_1 and reading a
        /// sixth entry into SystemAPF.
        /// </summary>
        private bool Read_SampleSection_1_1()
        {
            string section = null;

            string expectedSectionTag = Constants.RCCSectionTags.Sample_Attributes.ToString();

            string[] s = null;

            try
            {
                //tag
                section = this.m_in.MoveToNextSection();

                if (string.IsNullOrEmpty(section) == true)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("No section tags found"));
                    return false;
                }

                if (section.Equals(expectedSectionTag) == false)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the second section tag", expectedSectionTag));
                    return false;
                }

                ArrayList al = this.m_in.ReadSection();
                Array kvp = Enum.GetNames(typeof(Constants.RCCSample_AttributesTags_1_1));

                if (al.Count != kvp.Length)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} values", expectedSectionTag, kvp.Length));
                    return false;
                }

                // "ID="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[0]);
                this.m_Lane.Sample.ID = s[1];

                // "Owner="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[1]);
                this.m_Lane.Sample.Owner = s[1];

                // "Comments="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[2]);
                this.m_Lane.Sample.Comments = s[1];

                // "Date="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[3]);
                this.m_Lane.Sample.Date = s[1];

                // "GeneRLF="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[4]);
                this.m_Lane.Sample.GeneRLF = s[1];

                // "SystemAPF="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[5]);
                this.m_Lane.Sample.SystemAPF = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extends the 1_1 reader with a seventh entry, AssayType, and checks the count against
        /// RCCSample_AttributesTags_1_2.
        /// </summary>
        private bool Read_SampleSection_1_2()
        {
            string section = null;

            string expectedSectionTag = Constants.RCCSectionTags.Sample_Attributes.ToString();

            string[] s = null;

            try
            {
                //tag
                section = this.m_in.MoveToNextSection();

                if (string.IsNullOrEmpty(section) == true)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("No section tags found"));
                    return false;
                }

                if (section.Equals(expectedSectionTag) == false)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the second section tag", expectedSectionTag));
                    return false;
                }

                ArrayList al = this.m_in.ReadSection();
                Array kvp = Enum.GetNames(typeof(Constants.RCCSample_AttributesTags_1_2));

                if (al.Count != kvp.Length)
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section should have {1} values", expectedSectionTag, kvp.Length));
                    return false;
                }

                // "ID="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[0]);
                this.m_Lane.Sample.ID = s[1];

                // "Owner="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[1]);
                this.m_Lane.Sample.Owner = s[1];

                // "Comments="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[2]);
                this.m_Lane.Sample.Comments = s[1];

                // "Date="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[3]);
                this.m_Lane.Sample.Date = s[1];

                // "GeneRLF="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[4]);
                this.m_Lane.Sample.GeneRLF = s[1];

                // "SystemAPF="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[5]);
                this.m_Lane.Sample.SystemAPF = s[1];

                // "AssayType="
                s = NanoSSVReader.ConvertCSVLineToArray((string)al[6]);
                // An exception while splitting or assigning, such as an entry without a second
                // field, is caught. The Sample keeps the values already assigned from earlier
                // entries.
                this.m_Lane.Sample.AssayType = s[1];
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", expectedSectionTag, e.Message));
                return false;
            }

            return true;
        }
        #endregion
        #endregion

        #endregion
    }
}
