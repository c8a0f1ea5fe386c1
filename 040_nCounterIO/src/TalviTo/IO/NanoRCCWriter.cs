/*
 * Writes one lane of count data out as a text file of tag-wrapped, comma-separated sections: an
 * RCC file, or an MTX file for any other requested type. Write derives the output path, locks the
 * lane, opens m_out and hands the version string to Write_RCC or Write_MTX. Those dispatch on the
 * exact version string to a per-version composer. Each composer checks the lane content it needs
 * and then calls section writers in a fixed order, stopping at the first that returns false. Every
 * section writer builds its lines in an ArrayList and passes them to AppendSection, which writes
 * to the shared m_out; failures are reported through m_Error and a false return.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;
using TalviTo.Utilities;
using TalviTo.IO.Constants;

namespace TalviTo.IO
{
    /// <summary>
    /// Holds no data of its own beyond the stream and error text. Everything written is read from
    /// the NanoRCCFile given to the constructor and from its lane, at the moment Write runs.
    /// </summary>
    internal class NanoRCCWriter
    {
        /// <summary>
        /// Source of the output path, software version, system type, FovCounted and messages. Its
        /// Lane property supplies all sample, code and FOV data.
        /// </summary>
        private NanoRCCFile m_FileObj = null;
        /// <summary>
        /// Open only while Write runs. Write creates it after the path is known, every section
        /// writer appends to it, and Close in Write's finally block shuts it.
        /// </summary>
        private StreamWriter m_out = null;
        /// <summary>
        /// Text of the most recent failure, set by whichever check or section writer failed. It is
        /// only ever assigned, so it keeps the last message until a later failure replaces it.
        /// </summary>
        private string m_Error = null;

        /// <summary>
        /// Only stores the file object; no file is opened and nothing is checked until Write is
        /// called.
        /// </summary>
        internal NanoRCCWriter(NanoRCCFile fileObj)
        {
            m_FileObj = fileObj;
            m_out = null;
        }

        /// <summary>
        /// Meaningful after Write returns false. It holds the message from the step that failed, or
        /// from a later close failure.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Reads m_FileObj.Lane on every access instead of caching it, so every section sees the
        /// lane object the file object holds at the time of the call.
        /// </summary>
        private NanoLane m_Lane
        {
            get
            {
                return m_FileObj.Lane;
            }
        }

        /// <summary>
        /// Returns true only if the path and version checks pass, the file opens, and the version
        /// composer returns true; any exception is turned into false with m_Error set. The lane
        /// stays locked from just before the file is created until the finally block, so the whole
        /// file is written from one locked lane.
        /// </summary>
        public bool Write(LaneFileType fileType, string fileVersion)
        {
            // Starts true and is overwritten by the composer's result, or set to false by the
            // catch.
            bool retval = true;
            // Records whether Lock succeeded, so finally calls UnLock only after a successful
            // Lock. This covers the early returns and an exception thrown by Lock itself.
            bool locked = false;
            try
            {
                // These two early returns happen before the lock and before any file is touched.
                // Close in finally still runs, but m_out is null at that point in a fresh writer.
                if (string.IsNullOrEmpty(fileVersion))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("FileVersion cannot be empty"));
                    return false;
                }

                if (string.IsNullOrEmpty(m_FileObj.FilePath))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Filepath cannot be empty"));
                    return false;
                }

                // Taken before the path is built and held until finally. Lane data therefore stays
                // locked for the whole time the file is being written.
                m_FileObj.Lane.Lock();
                locked = true;

                // Drops the last four characters of FilePath, whatever they are, and appends the
                // new extension. For example, "D:\\runs\\lane3.RCI" gives "D:\\runs\\lane3", then
                // "D:\\runs\\lane3.RCC". A path shorter than four characters makes Substring
                // throw, which the catch turns into m_Error.
                string path = m_FileObj.FilePath.Substring(0, m_FileObj.FilePath.Length - ".RCI".Length);
                // Only LaneFileType.RCC selects the RCC branch; every other enum value writes an
                // MTX file.
                if (fileType == LaneFileType.RCC)
                {
                    path += ".RCC";
                    // FileMode.Create truncates or creates the file before the version string is
                    // checked. An unsupported version therefore still leaves an empty file at this
                    // path.
                    m_out = new StreamWriter(new FileStream(path, FileMode.Create));// no BOM
                    retval = Write_RCC(fileVersion);
                }
                else
                {
                    path += ".MTX";
                    m_out = new StreamWriter(new FileStream(path, FileMode.Create));// no BOM
                    {
                        retval = Write_MTX(fileVersion);
                    }
                }
                // Runs whether the composer returned true or false. When a composer stops part
                // way, the sections already written stay in the file after Close.
                m_out.Flush();
            }
            catch (Exception e)
            {
                // Catches failures from opening the file, from Substring, and from lane locking.
                // Section writers catch their own exceptions and return false, so those rarely
                // arrive here.
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Ex - {0}", e.Message));
                retval = false;
            }
            finally
            {
                // UnLock comes before Close, so the lane is released even if closing the stream
                // later fails.
                if (locked)
                {
                    m_FileObj.Lane.UnLock();
                }
                // Always runs, including after the early returns. Close checks m_out for null, so
                // it is harmless when nothing was opened.
                Close();
            }

            return retval;
        }

        /// <summary>
        /// Writes one block: an opening tag line "&lt;Tag&gt;", each entry on its own line, a
        /// closing tag line "&lt;/Tag&gt;", then one empty line. For example, tag Header with entry
        /// "FileVersion,1.1" yields four lines, the last one blank. Its result is always true;
        /// failure is signalled only by the rethrown exception, which every caller catches.
        /// </summary>
        private bool AppendSection(string SectionTag, ArrayList Entries)
        {
            try
            {
                m_out.WriteLine("<" + SectionTag + ">");
                // Each entry is cast to string as it is enumerated, so a non-string item in the
                // list throws InvalidCastException. An empty list still writes the two tag lines
                // and the blank line.
                foreach (string a in Entries)
                {
                    m_out.WriteLine(a);
                }
                m_out.WriteLine("</" + SectionTag + ">");
                // The blank line after each closing tag separates consecutive sections in the
                // file.
                m_out.WriteLine();
            }
            catch (Exception e)
            {
                // Sets m_Error and then rethrows, so the calling section writer's catch replaces
                // this message with its own text, which includes the same exception message.
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Called only from Write's finally block. A failure while closing is recorded in m_Error
        /// but does not change Write's return value.
        /// </summary>
        private void Close()
        {
            try
            {
                if (m_out != null)
                {
                    m_out.Close();
                }
            }
            catch (Exception x)
            {
                m_Error = "Failed to close file handle: " + x.Message;
            }
        }

        /// <summary>
        /// True when the code's class exists in CodeClassList with any positive Active value.
        /// Active 1, 2, 3 and any larger value all count, while 0, negatives and an unknown
        /// ClassKey do not. Only the inline 1.0 writers use this test; later sections use
        /// IsCodeForRCC or IsCodeForMTX.
        /// </summary>
        private bool IsCodeActive(NanoCode code)
        {
            // A lookup that finds nothing gives null here, and null is treated as inactive rather
            // than as an error.
            NanoCodeClass cc = (NanoCodeClass)m_Lane.CodeClassList[code.ClassKey];
            if (cc != null)
            {
                if (cc.Active > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects codes for RCC sections. Only Active values 2 and 3 pass, so a class with Active
        /// 1 is left out of RCC output. A missing class also returns false.
        /// </summary>
        private bool IsCodeForRCC(NanoCode code)
        {
            NanoCodeClass cc;
            if ((cc = (NanoCodeClass)m_Lane.CodeClassList[code.ClassKey]) != null)
            {
                if (cc.Active == 2 || cc.Active == 3)    //RCC or RCC+MTX
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counterpart for MTX sections: Active values 1 and 3 pass. A class with Active 3
        /// therefore appears in both the RCC and the MTX output.
        /// </summary>
        private bool IsCodeForMTX(NanoCode code)
        {
            NanoCodeClass cc;
            if ((cc = (NanoCodeClass)m_Lane.CodeClassList[code.ClassKey]) != null)
            {
                if (cc.Active == 1 || cc.Active == 3)    //MTX or RCC+MTX
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires everything the RCC check requires, plus a FovList, because every MTX composer
        /// writes FOV sections that enumerate m_Lane.FovList.Values. Only a null FovList fails
        /// here; an empty one passes and gives sections with only a header row.
        /// </summary>
        private bool IsMtxContentValid_1_0()
        {
            if (!IsRccContentValid_1_0())
            {
                return false;
            }
            if (m_Lane.FovList == null)
            {
                m_Error = "Invalid file contents: no fov metrics information";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a LaneMetrics check on top of the 1.0 check. MTX versions from 1.5 on use it
        /// because they call Write_LaneMetricsSection_1_5, which reads m_Lane.LaneMetrics fields
        /// directly.
        /// </summary>
        private bool IsMtxContentValid_1_5()
        {
            if (!IsMtxContentValid_1_0())
            {
                return false;
            }
            if (m_Lane.LaneMetrics == null)
            {
                m_Error = "Invalid file contents: no lane metrics information";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Base check shared by every composer except the RCC 1.0 writer, which repeats the same
        /// two tests inline. The checks run in order, and the first missing piece sets m_Error and
        /// stops.
        /// </summary>
        private bool IsRccContentValid_1_0()
        {
            if (m_Lane == null)
            {
                m_Error = "Invalid file contents: no lane information";
                return false;
            }
            if (m_Lane.Sample == null)
            {
                m_Error = "Invalid file contents: no sample information";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The match is exact string equality: "1.0" is accepted but "1.00" or " 1.0" falls through
        /// to the error. Supported MTX versions run from 1.0 to 1.9 in steps of 0.1, plus 2.0 and
        /// 2.1.
        /// </summary>
        private bool Write_MTX(string fileVersion)
        {
            switch (fileVersion)
            {
                case "1.0":
                    return Write_MTX_1_0();
                case "1.1":
                    return Write_MTX_1_1();
                case "1.2":
                    return Write_MTX_1_2();
                case "1.3":
                    return Write_MTX_1_3();
                case "1.4":
                    return Write_MTX_1_4();
                case "1.5":
                    return Write_MTX_1_5();
                case "1.6":
                    return Write_MTX_1_6();
                case "1.7":
                    return Write_MTX_1_7();
                case "1.8":
                    return Write_MTX_1_8();
                case "1.9":
                    return Write_MTX_1_9();
                case "2.0":
                    return Write_MTX_2_0();
                case "2.1":
                    return Write_MTX_2_1();
            }
            // Reached only for an unknown version. The file opened in Write already exists and is
            // left empty.
            m_Error = string.Format("Writer not defined for MTX file version {0}", fileVersion);
            return false;
        }

        /// <summary>
        /// Same exact-string dispatch as the MTX one, but RCC has no 1.8 or 1.9 entries; those
        /// strings reach the error below. Version 2.1 maps to the composer that also writes per-FOV
        /// counts.
        /// </summary>
        private bool Write_RCC(string fileVersion)
        {
            switch (fileVersion)
            {
                case "1.0":
                    return Write_RCC_1_0();
                case "1.1":
                    return Write_RCC_1_1();
                case "1.2":
                    return Write_RCC_1_2();
                case "1.3":
                    return Write_RCC_1_3();
                case "1.4":
                    return Write_RCC_1_4();
                case "1.5":
                    return Write_RCC_1_5();
                case "1.6":
                    return Write_RCC_1_6();
                case "1.7":
                    return Write_RCC_1_7();
                case "2.0":
                    return Write_RCC_2_0();
                case "2.1":
                    return Write_RCC_2_1_RCI();
            }
            // The error text names the rejected string so a caller can see the exact value that
            // did not match.
            m_Error = string.Format("Writer not defined for RCC file version {0}", fileVersion);
            return false;
        }

        /// <summary>
        /// Builds every MTX 1.0 section inline, without the shared section writers: Header,
        /// Sample_Attributes, Lane_Attributes, Code_Summary, Fov_Metrics, Fov_Classes and
        /// Code_Classes. A single ArrayList is reused and cleared after each AppendSection. Any
        /// exception from AppendSection or from formatting is caught once at the bottom, so
        /// sections already written remain in the file.
        /// </summary>
        private bool Write_MTX_1_0()
        {
            ArrayList a = new ArrayList();

            if (!IsMtxContentValid_1_0())
            {
                return false;
            }

            try
            {
                // The version written into the header is the literal "1.0" rather than the
                // caller's string, which the dispatcher has already matched to the same value.
                a.Add(string.Format("{0},1.0", RCCHeaderTags.FileVersion));
                AppendSection(RCCSectionTags.Header.ToString(), a);
                a.Clear();

                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.ID, m_Lane.Sample.ID));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Owner, m_Lane.Sample.Owner));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Comments, m_Lane.Sample.Comments));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Date, m_Lane.Sample.Date));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.GeneRLF, m_Lane.Sample.GeneRLF));
                AppendSection(RCCSectionTags.Sample_Attributes.ToString(), a);
                a.Clear();

                a.Add(string.Format("{0},{1}", RCCLane_AttributesTags.ID, m_Lane.ID));
                a.Add(string.Format("{0},{1}", RCCLane_AttributesTags.FovCount, m_Lane.FovCount));
                // QualityScore alone uses InvariantCulture, so a score like 0.75 is written as
                // "0.75" even where the current culture uses a comma as decimal separator. Without
                // that, the separator would clash with the comma field delimiter.
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1}", RCCLane_AttributesTags.QualityScore, m_Lane.QualityScore));
                AppendSection(RCCSectionTags.Lane_Attributes.ToString(), a);
                a.Clear();

                string line = "{0},{1},{2},{3}";
                line = string.Format(line,
                    RCCCode_SummaryTags.Code.ToString(),
                    RCCCode_SummaryTags.GeneName.ToString(),
                    RCCCode_SummaryTags.QualityScore.ToString(),
                    RCCCode_SummaryTags.Count.ToString());
                a.Add(line);
                // The code summary here uses IsCodeActive, so codes whose class has any positive
                // Active value are listed, not only RCC-flagged ones.
                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    if (IsCodeActive(code))
                    {
                        line = string.Format("{0}", code.Code);
                        line += string.Format(",{0}", code.GeneName);
                        line += string.Format(CultureInfo.InvariantCulture, ",{0}", code.QualityScore);
                        line += string.Format(",{0}", code.ValidCount);
                        a.Add(line);
                    }
                }
                AppendSection(RCCSectionTags.Code_Summary.ToString(), a);
                a.Clear();

                // Fov_Metrics
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_0();
                // Header names and per-FOV rows both come from the 1.0 helpers on NanoRCCFile, so
                // the header and the rows follow the same version's layout.
                line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);
                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_0(fov));
                }
                AppendSection(MTXSectionTags.Fov_Metrics.ToString(), a);
                a.Clear();

                // Fov_Classes
                line = string.Format("{0},", MTXFov_ClassesTags.ID.ToString());
                // Class columns follow the order Enum.GetValues returns. The later
                // Write_FovClassesSection and Write_CodeClassesSection writers sort the values
                // descending instead.
                foreach (int cls in Enum.GetValues(typeof(StringClass)))
                {
                    line += string.Format("{0},", cls);
                }
                line = line.Substring(0, line.Length - 1);  // trim last comma
                a.Add(line);
                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    line = string.Format("{0},", fov.ID);
                    foreach (int cls in Enum.GetValues(typeof(StringClass)))
                    {
                        // Each FOV is expected to hold a count under every StringClass value. If
                        // the lookup yields null, the unboxing cast throws and the whole MTX 1.0
                        // write fails.
                        int cntByClass = (int)fov.ClassCountList[cls];
                        line += string.Format("{0},", cntByClass);
                    }
                    line = line.Substring(0, line.Length - 1);  // trim last comma
                    a.Add(line);
                }
                AppendSection(MTXSectionTags.Fov_Classes.ToString(), a);
                a.Clear();

                // Code_Classes
                line = string.Format("{0},{1},", MTXCode_ClassesTags.Code.ToString(), MTXCode_ClassesTags.GeneName.ToString());
                foreach (int cls in Enum.GetValues(typeof(StringClass)))
                {
                    line += string.Format("{0},", cls);
                }
                line = line.Substring(0, line.Length - 1);  // trim last comma
                a.Add(line);
                // Unlike the code summary above, this loop applies no Active filter: every code in
                // CodeList gets a row.
                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    line = string.Format("{0},{1},", code.Code, code.GeneName);
                    foreach (int cls in Enum.GetValues(typeof(StringClass)))
                    {
                        int cntByClass = (int)code.ClassCountList[cls];
                        line += string.Format("{0},", cntByClass);
                    }
                    line = line.Substring(0, line.Length - 1);  // trim last comma
                    a.Add(line);
                }
                AppendSection(MTXSectionTags.Code_Classes.ToString(), a);
                a.Clear();
            }
            catch (Exception e)
            {
                // The single catch for the whole inline write. The message records the failure,
                // and Write then flushes whatever lines were already written.
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX file - {0}", e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// First MTX composer built from the shared section writers. It writes Header, Sample,
        /// basic Lane (ID and FovCount), Fov_Metrics 1.1, Fov_Classes and Code_Classes 1.1. Each
        /// writer returns false after setting m_Error, and the chain stops at the first false.
        /// </summary>
        private bool Write_MTX_1_1()
        {
            bool retval = true;

            // Needs lane, sample and FovList; lane metrics are not required until 1.5.
            if (!IsMtxContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.1");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_1();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_1();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Same as 1.1 except that the lane section gains ScannerID through Write_LaneSection_1_2.
        /// </summary>
        private bool Write_MTX_1_2()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.2");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_2();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_1();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_1();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Same as 1.2 except that FOV metrics switch to the 1.3 header and row layout.
        /// </summary>
        private bool Write_MTX_1_3()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.3");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_2();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_3();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_1();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Moves to the 1.3 lane section, which adds FovCounted, to FOV metrics 1.4, and to the
        /// grouped Code_Classes 1.4 layout that leads each row with the class name.
        /// </summary>
        private bool Write_MTX_1_4()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.4");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_3();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_4();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// First MTX version to require LaneMetrics and to append a Lane_Metrics section after
        /// Code_Classes. The other sections match 1.4.
        /// </summary>
        private bool Write_MTX_1_5()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection("1.5");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_3();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_4();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Header gains SoftwareVersion through the RCC 1.4 header writer, and the lane section
        /// adds StagePosition. Everything else matches 1.5.
        /// </summary>
        private bool Write_MTX_1_6()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_4("1.6");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_4();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_4();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Only the lane section changes from 1.6: the 1.5 lane writer adds BindingDensity.
        /// </summary>
        private bool Write_MTX_1_7()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_4("1.7");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_5();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_4();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The sample section adds SystemAPF, the lane section adds CartridgeID, and FOV metrics
        /// move to the 1.5 layout.
        /// </summary>
        private bool Write_MTX_1_8()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_4("1.8");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_1();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_6();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_5();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The lane section adds CartridgeBarcode and FOV metrics move to the 1.6 layout; the other
        /// sections match 1.8.
        /// </summary>
        private bool Write_MTX_1_9()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_4("1.9");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_1();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_6();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The header adds SystemType and the sample section adds AssayType. The lane, FOV, class
        /// and lane-metrics sections match 1.9.
        /// </summary>
        private bool Write_MTX_2_0()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_5("2.0");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_2();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_1_6();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Identical to 2.0 except that FOV metrics use the 2.1 layout.
        /// </summary>
        private bool Write_MTX_2_1()
        {
            bool retval = true;

            if (!IsMtxContentValid_1_5()) { return false; }

            retval = Write_HeaderSection_RCC_1_5("2.1");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_2();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_FovMetricsSection_2_1();
            if (!retval) { return false; }
            retval = Write_FovClassesSection();
            if (!retval) { return false; }
            retval = Write_CodeClassesSection_1_4();
            if (!retval) { return false; }
            retval = Write_LaneMetricsSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Writes RCC 1.0 inline with four sections: Header, Sample_Attributes, Lane_Attributes
        /// including QualityScore, and Code_Summary. It repeats the lane and sample null checks
        /// itself with its own wording instead of calling IsRccContentValid_1_0.
        /// </summary>
        private bool Write_RCC_1_0()
        {
            ArrayList a = new ArrayList();

            if (m_Lane == null)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write RCC file - no lane information"));
                return false;
            }
            if (m_Lane.Sample == null)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write RCC file - no sample information"));
                return false;
            }

            try
            {
                a.Add(string.Format("{0},1.0", RCCHeaderTags.FileVersion.ToString()));
                AppendSection(RCCSectionTags.Header.ToString(), a);
                a.Clear();

                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.ID.ToString(), m_Lane.Sample.ID));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Owner.ToString(), m_Lane.Sample.Owner));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Comments.ToString(), m_Lane.Sample.Comments));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.Date.ToString(), m_Lane.Sample.Date));
                a.Add(string.Format("{0},{1}", RCCSample_AttributesTags.GeneRLF.ToString(), m_Lane.Sample.GeneRLF));
                AppendSection(RCCSectionTags.Sample_Attributes.ToString(), a);
                a.Clear();

                a.Add(string.Format("{0},{1}", RCCLane_AttributesTags.ID.ToString(), m_Lane.ID));
                a.Add(string.Format("{0},{1}", RCCLane_AttributesTags.FovCount.ToString(), m_Lane.FovCount));
                // QualityScore is formatted with InvariantCulture so the decimal point cannot be a
                // comma that would split the field.
                a.Add(string.Format("{0},{1}", RCCLane_AttributesTags.QualityScore.ToString(), m_Lane.QualityScore.ToString(CultureInfo.InvariantCulture)));
                AppendSection(RCCSectionTags.Lane_Attributes.ToString(), a);
                a.Clear();

                string line = "{0},{1},{2},{3}";
                line = string.Format(line,
                    RCCCode_SummaryTags.Code.ToString(),
                    RCCCode_SummaryTags.GeneName.ToString(),
                    RCCCode_SummaryTags.QualityScore.ToString(),
                    RCCCode_SummaryTags.Count.ToString());
                a.Add(line);
                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    // Code selection uses IsCodeActive, so a class flagged for MTX only (Active 1)
                    // still appears in this RCC 1.0 summary.
                    if (IsCodeActive(code))
                    {
                        line = string.Format("{0}", code.Code);
                        line += string.Format(",{0}", code.GeneName);
                        line += string.Format(",{0}", code.QualityScore.ToString(CultureInfo.InvariantCulture));
                        line += string.Format(",{0}", code.ValidCount.ToString());
                        a.Add(line);
                    }
                }
                AppendSection(RCCSectionTags.Code_Summary.ToString(), a);
                a.Clear();
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write RCC file - {0}", e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes Header, Sample, basic Lane and the 1.1 code summary, which lists Accession where
        /// 1.0 listed QualityScore. The chain stops at the first writer that returns false.
        /// </summary>
        private bool Write_RCC_1_1()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.1");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_1();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Differs from 1.1 only in the lane section, which adds ScannerID.
        /// </summary>
        private bool Write_RCC_1_2()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0()) { return false; }

            retval = Write_HeaderSection("1.2");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_2();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_1();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The lane section adds FovCounted, and the code summary switches to the grouped 1.3
        /// layout with a leading CodeClass column.
        /// </summary>
        private bool Write_RCC_1_3()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection("1.3");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_3();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_3();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Header gains SoftwareVersion, the lane section adds StagePosition, and the code summary
        /// drops the Code column in the 1.4 layout.
        /// </summary>
        private bool Write_RCC_1_4()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_4("1.4");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_4();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The lane section adds BindingDensity, and a Messages section is appended after the code
        /// summary.
        /// </summary>
        private bool Write_RCC_1_5()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_4("1.5");
            if (!retval) { return false; }
            retval = Write_SampleSection();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_5();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }
            retval = Write_MessagesSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The sample section adds SystemAPF and the lane section adds CartridgeID.
        /// </summary>
        private bool Write_RCC_1_6()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_4("1.6");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_1();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_6();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }
            retval = Write_MessagesSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The lane section adds CartridgeBarcode; the remaining sections match 1.6.
        /// </summary>
        private bool Write_RCC_1_7()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_4("1.7");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_1();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }
            retval = Write_MessagesSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// The header adds SystemType and the sample section adds AssayType.
        /// </summary>
        private bool Write_RCC_2_0()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_5("2.0");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_2();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }
            retval = Write_MessagesSection_1_5();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Writes the RCC 2.0 sections and then one more, Code_Summary_Per_Fov, as the final
        /// section.
        /// </summary>
        private bool Write_RCC_2_1_RCI()
        {
            bool retval = true;

            if (!IsRccContentValid_1_0())
            {
                return false;
            }

            retval = Write_HeaderSection_RCC_1_5("2.1");
            if (!retval) { return false; }
            retval = Write_SampleSection_1_2();
            if (!retval) { return false; }
            retval = Write_LaneSection_1_7();
            if (!retval) { return false; }
            retval = Write_CodeSummarySection_1_4();
            if (!retval) { return false; }
            retval = Write_MessagesSection_1_5();
            if (!retval) { return false; }
            // Written last, after Messages, so all earlier sections are already in the file if
            // this one fails.
            retval = Write_CodeSummaryPerFov_1_0();
            if (!retval) { return false; }

            return true;
        }

        /// <summary>
        /// Writes one row per RCC-selected code with a per-FOV count column for each key. Rows are
        /// grouped by class key, as in the code summary writers. The header's FOV columns are taken
        /// from the first code in CodeList, so rows line up with the header only when every code's
        /// ValidCountsPerFov has the same keys in the same order.
        /// </summary>
        private bool Write_CodeSummaryPerFov_1_0()
        {
            string sectionName = "Code_Summary_Per_Fov";
            ArrayList a = new ArrayList();
            try
            {
                // Insert code into lookup by class
                SortedList objs = new SortedList();
                // Builds a two-level SortedList: class key to a SortedList of that class's codes
                // keyed by Code. Rows therefore come out in ascending class key, then ascending
                // code within each class. For example, codes B in class 2, A in class 1 and C in
                // class 2 come out as A, then B, C.
                for (int i = 0; i < m_Lane.CodeList.Count; i++)
                {
                    NanoCode obj = (NanoCode)m_Lane.CodeList.GetByIndex(i);
                    int iObj = objs.IndexOfKey(obj.ClassKey);

                    // we have a new lookup
                    SortedList cachedObjs = null;
                    if (iObj < 0)
                    {
                        cachedObjs = new SortedList();
                        objs.Add(obj.ClassKey, cachedObjs);
                    }
                    else
                    {
                        cachedObjs = (SortedList)objs.GetByIndex(iObj);
                    }
                    // SortedList.Add throws on a duplicate key, so two codes with the same Code in
                    // one class make this section fail. The catch below reports it.
                    cachedObjs.Add(obj.Code, obj);
                }

                string line;
                line = string.Format("{0},{1},{2}",
                    RCCCode_SummaryTags_1_4.CodeClass.ToString(),
                    RCCCode_SummaryTags_1_4.Name.ToString(),
                    RCCCode_SummaryTags_1_4.Accession.ToString());
                // With an empty CodeList, or when the first code has no per-FOV counts, the header
                // has only the three fixed columns.
                if (m_Lane.CodeList.Count > 0)
                {
                    NanoCode code1 = (NanoCode)m_Lane.CodeList.GetByIndex(0);
                    if (code1.ValidCountsPerFov != null)
                    {
                        for (int i = 0; i < code1.ValidCountsPerFov.Count; i++)
                        {
                            line = line + "," + code1.ValidCountsPerFov.Keys[i];
                        }
                    }
                }
                a.Add(line);

                // The class object is looked up by the same key that IsCodeForRCC uses. A code
                // that passes that test therefore always has a non-null codeClass when its Name is
                // read.
                for (int i = 0; i < objs.Count; i++)
                {
                    SortedList filteredCodes = (SortedList)objs.GetByIndex(i);
                    int codeClassKey = (int)objs.GetKey(i);
                    NanoCodeClass codeClass = (NanoCodeClass)m_Lane.CodeClassList[codeClassKey];
                    for (int j = 0; j < filteredCodes.Count; j++)
                    {
                        NanoCode code = (NanoCode)filteredCodes.GetByIndex(j);
                        // Codes without per-FOV counts are skipped entirely rather than written
                        // with empty columns.
                        if (IsCodeForRCC(code) && code.ValidCountsPerFov != null)
                        {
                            line = codeClass.Name + "," + code.GeneName + "," + code.Accession;
                            for (int k = 0; k < code.ValidCountsPerFov.Count; k++)
                            {
                                // Values are taken by position in key order, so column k of a row
                                // corresponds to the k-th key of this code's own list, not of the
                                // header's list.
                                line = line + "," + code.ValidCountsPerFov.Values[k];
                            }
                            a.Add(line);
                        }
                    }
                    // Clears only the temporary grouping lists; the NanoCode objects in
                    // m_Lane.CodeList are not affected.
                    filteredCodes.Clear();
                }
                objs.Clear();

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one MTX row per MTX-selected code, in CodeList order, with Code, GeneName,
        /// Accession and ValidCount followed by one count per StringClass value. The class columns
        /// come from the enum's integer values sorted descending.
        /// </summary>
        private bool Write_CodeClassesSection_1_1()
        {
            string sectionName = MTXSectionTags.Code_Classes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                // Copies the enum values into an int array so they can be sorted by numeric value.
                // If the values were 0, 1 and 2, the header would end in ",2,1,0" and each row
                // would list that class's counts in the same order.
                Array arr = Enum.GetValues(typeof(StringClass));
                int n = arr.Length;
                int[] integers = new int[n];
                for (int i = 0; i < n; i++)
                {
                    integers[i] = (int)arr.GetValue(i);
                }
                Array.Sort(integers);
                Array.Reverse(integers); // add in reverse order

                string line = MTXCode_ClassesTags_1_1.Code.ToString()
                    + "," + MTXCode_ClassesTags_1_1.GeneName.ToString()
                    + "," + MTXCode_ClassesTags_1_1.Accession.ToString()
                    + "," + MTXCode_ClassesTags_1_1.Count.ToString();
                foreach (int cls in integers)
                {
                    line = line + "," + cls.ToString();
                }
                a.Add(line);

                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    // Only codes whose class has Active 1 or 3 are listed; a code whose ClassKey
                    // is not in CodeClassList is skipped.
                    if (IsCodeForMTX(code))
                    {
                        line = code.Code
                            + "," + code.GeneName
                            + "," + code.Accession
                            + "," + code.ValidCount.ToString();
                        foreach (int cls in integers)
                        {
                            // A code lacking a count for any class value makes the unboxing cast
                            // fail when the lookup yields null, and the whole section then returns
                            // false.
                            int cntByClass = (int)code.ClassCountList[cls];
                            line = line + "," + cntByClass.ToString();
                        }
                        a.Add(line);
                    }
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Groups MTX-selected codes by class key as the per-FOV writer does, then writes the class
        /// name, Code, GeneName, Accession, ValidCount and the descending class counts. For a class
        /// named X with code C1, gene G, accession A, ValidCount 12, and counts 5 and 7 for class
        /// values 1 and 0, the row is "X,C1,G,A,12,5,7".
        /// </summary>
        private bool Write_CodeClassesSection_1_4()
        {
            string sectionName = MTXSectionTags.Code_Classes.ToString();
            StringBuilder sb = new StringBuilder(128);
            ArrayList a = new ArrayList();
            try
            {
                // Insert code into lookup by class
                SortedList objs = new SortedList();
                // Same grouping as the other grouped writers, so a duplicate Code within one class
                // throws on Add and fails the section.
                for (int i = 0; i < m_Lane.CodeList.Count; i++)
                {
                    NanoCode obj = (NanoCode)m_Lane.CodeList.GetByIndex(i);
                    int iObj = objs.IndexOfKey(obj.ClassKey);

                    // we have a new lookup
                    SortedList cachedObjs = null;
                    if (iObj < 0)
                    {
                        cachedObjs = new SortedList();
                        objs.Add(obj.ClassKey, cachedObjs);
                    }
                    else
                    {
                        cachedObjs = (SortedList)objs.GetByIndex(iObj);
                    }
                    cachedObjs.Add(obj.Code, obj);
                }

                Array arr = Enum.GetValues(typeof(StringClass));
                int n = arr.Length;
                int[] integers = new int[n];
                for (int i = 0; i < n; i++)
                {
                    integers[i] = (int)arr.GetValue(i);
                }
                Array.Sort(integers);
                Array.Reverse(integers); // add in reverse order

                string line = MTXCode_ClassesTags_1_4.CodeClass.ToString()
                    + "," + MTXCode_ClassesTags_1_4.Code.ToString()
                    + "," + MTXCode_ClassesTags_1_4.Name.ToString()
                    + "," + MTXCode_ClassesTags_1_4.Accession.ToString()
                    + "," + MTXCode_ClassesTags_1_4.Count.ToString();
                foreach (int cls in integers)
                {
                    line = line + "," + cls.ToString();
                }
                a.Add(line);

                for (int i = 0; i < objs.Count; i++)
                {
                    SortedList filteredCodes = (SortedList)objs.GetByIndex(i);
                    int codeClassKey = (int)objs.GetKey(i);
                    NanoCodeClass codeClass = (NanoCodeClass)m_Lane.CodeClassList[codeClassKey];
                    for (int j = 0; j < filteredCodes.Count; j++)
                    {
                        NanoCode code = (NanoCode)filteredCodes.GetByIndex(j);
                        if (IsCodeForMTX(code))
                        {
                            // The single StringBuilder is reused across rows; setting Length to 0
                            // empties it before each new row is built.
                            sb.Length = 0;
                            sb.Append(codeClass.Name + ",");
                            sb.Append(code.Code + ",");
                            sb.Append(code.GeneName + ",");
                            sb.Append(code.Accession + ",");
                            // ValidCount carries no trailing comma because each class count below
                            // is appended with a leading comma instead.
                            sb.Append(code.ValidCount);
                            foreach (int cls in integers)
                            {
                                int cntByClass = (int)code.ClassCountList[cls];
                                sb.Append("," + cntByClass);
                            }
                            a.Add(sb.ToString());
                        }
                    }
                    filteredCodes.Clear();
                }
                objs.Clear();

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flat, ungrouped code summary in CodeList order, listing Code, GeneName, QualityScore and
        /// ValidCount for RCC-selected codes. QualityScore is written with InvariantCulture so its
        /// decimal point cannot be a comma.
        /// </summary>
        private bool Write_CodeSummarySection()
        {
            string sectionName = RCCSectionTags.Code_Summary.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string line = RCCCode_SummaryTags.Code.ToString()
                    + "," + RCCCode_SummaryTags.GeneName.ToString()
                    + "," + RCCCode_SummaryTags.QualityScore.ToString()
                    + "," + RCCCode_SummaryTags.Count.ToString();
                a.Add(line);
                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    if (IsCodeForRCC(code))
                    {
                        line = code.Code
                            + "," + code.GeneName
                            + "," + code.QualityScore.ToString(CultureInfo.InvariantCulture)
                            + "," + code.ValidCount.ToString();
                        a.Add(line);
                    }
                }
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flat order and RCC filter as the plain summary, but Accession replaces QualityScore
        /// in the third column.
        /// </summary>
        private bool Write_CodeSummarySection_1_1()
        {
            string sectionName = RCCSectionTags.Code_Summary.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string line = RCCCode_SummaryTags_1_1.Code.ToString()
                    + "," + RCCCode_SummaryTags_1_1.GeneName.ToString()
                    + "," + RCCCode_SummaryTags_1_1.Accession.ToString()
                    + "," + RCCCode_SummaryTags_1_1.Count.ToString();
                a.Add(line);
                foreach (NanoCode code in m_Lane.CodeList.Values)
                {
                    if (IsCodeForRCC(code))
                    {
                        line = code.Code
                            + "," + code.GeneName
                            + "," + code.Accession
                            + "," + code.ValidCount.ToString();
                        a.Add(line);
                    }
                }
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grouped summary: rows are ordered by class key and then Code, each led by the class
        /// name. A code whose ClassKey is missing from CodeClassList fails IsCodeForRCC and is not
        /// written, so codeClass.Name is read only for classes that exist.
        /// </summary>
        private bool Write_CodeSummarySection_1_3()
        {
            string sectionName = RCCSectionTags.Code_Summary.ToString();
            ArrayList a = new ArrayList();
            try
            {
                // Insert code into lookup by class
                SortedList objs = new SortedList();
                for (int i = 0; i < m_Lane.CodeList.Count; i++)
                {
                    NanoCode obj = (NanoCode)m_Lane.CodeList.GetByIndex(i);
                    int iObj = objs.IndexOfKey(obj.ClassKey);

                    // we have a new lookup
                    SortedList cachedObjs = null;
                    if (iObj < 0)
                    {
                        cachedObjs = new SortedList();
                        objs.Add(obj.ClassKey, cachedObjs);
                    }
                    else
                    {
                        cachedObjs = (SortedList)objs.GetByIndex(iObj);
                    }
                    cachedObjs.Add(obj.Code, obj);
                }

                string line = RCCCode_SummaryTags_1_3.CodeClass.ToString()
                    + "," + RCCCode_SummaryTags_1_3.Code.ToString()
                    + "," + RCCCode_SummaryTags_1_3.Name.ToString()
                    + "," + RCCCode_SummaryTags_1_3.Accession.ToString()
                    + "," + RCCCode_SummaryTags_1_3.Count.ToString();
                a.Add(line);

                for (int i = 0; i < objs.Count; i++)
                {
                    SortedList filteredCodes = (SortedList)objs.GetByIndex(i);
                    int codeClassKey = (int)objs.GetKey(i);
                    NanoCodeClass codeClass = (NanoCodeClass)m_Lane.CodeClassList[codeClassKey];
                    for (int j = 0; j < filteredCodes.Count; j++)
                    {
                        NanoCode code = (NanoCode)filteredCodes.GetByIndex(j);
                        if (IsCodeForRCC(code))
                        {
                            line = codeClass.Name
                                + "," + code.Code
                                + "," + code.GeneName
                                + "," + code.Accession
                                + "," + code.ValidCount.ToString();
                            a.Add(line);
                        }
                    }
                    filteredCodes.Clear();
                }
                objs.Clear();

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same grouping and filter as the 1.3 summary, but without the Code column: each row is
        /// class name, GeneName, Accession and ValidCount.
        /// </summary>
        private bool Write_CodeSummarySection_1_4()
        {
            string sectionName = RCCSectionTags.Code_Summary.ToString();
            ArrayList a = new ArrayList();
            try
            {
                // Insert code into lookup by class
                SortedList objs = new SortedList();
                for (int i = 0; i < m_Lane.CodeList.Count; i++)
                {
                    NanoCode obj = (NanoCode)m_Lane.CodeList.GetByIndex(i);
                    int iObj = objs.IndexOfKey(obj.ClassKey);

                    // we have a new lookup
                    SortedList cachedObjs = null;
                    if (iObj < 0)
                    {
                        cachedObjs = new SortedList();
                        objs.Add(obj.ClassKey, cachedObjs);
                    }
                    else
                    {
                        cachedObjs = (SortedList)objs.GetByIndex(iObj);
                    }
                    cachedObjs.Add(obj.Code, obj);
                }

                string line = RCCCode_SummaryTags_1_4.CodeClass.ToString()
                    + "," + RCCCode_SummaryTags_1_4.Name.ToString()
                    + "," + RCCCode_SummaryTags_1_4.Accession.ToString()
                    + "," + RCCCode_SummaryTags_1_4.Count.ToString();
                a.Add(line);

                for (int i = 0; i < objs.Count; i++)
                {
                    SortedList filteredCodes = (SortedList)objs.GetByIndex(i);
                    int codeClassKey = (int)objs.GetKey(i);
                    NanoCodeClass codeClass = (NanoCodeClass)m_Lane.CodeClassList[codeClassKey];
                    for (int j = 0; j < filteredCodes.Count; j++)
                    {
                        NanoCode code = (NanoCode)filteredCodes.GetByIndex(j);
                        if (IsCodeForRCC(code))
                        {
                            line = codeClass.Name
                                + "," + code.GeneName
                                + "," + code.Accession
                                + "," + code.ValidCount.ToString();
                            a.Add(line);
                        }
                    }
                    filteredCodes.Clear();
                }
                objs.Clear();

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// One row per FOV in FovList order: the FOV ID followed by that FOV's count for each
        /// StringClass value, largest value first. Every MTX composer after 1.0 calls it, so its
        /// column order is shared by all of those versions.
        /// </summary>
        private bool Write_FovClassesSection()
        {
            string sectionName = MTXSectionTags.Fov_Classes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                Array arr = Enum.GetValues(typeof(StringClass));
                int n = arr.Length;
                int[] integers = new int[n];
                for (int i = 0; i < n; i++)
                {
                    integers[i] = (int)arr.GetValue(i);
                }
                Array.Sort(integers);
                Array.Reverse(integers); // add in reverse order

                string line = MTXFov_ClassesTags.ID.ToString();
                foreach (int cls in integers)
                {
                    line = line + "," + cls.ToString();
                }
                a.Add(line);

                // Relies on FovList being non-null, which the MTX content checks guarantee before
                // any composer gets here. A FOV without a count for some class value makes the
                // unboxing cast fail and the section return false.
                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    line = fov.ID.ToString();
                    foreach (int cls in integers)
                    {
                        int cntByClass = (int)fov.ClassCountList[cls];
                        line = line + "," + cntByClass.ToString();
                    }
                    a.Add(line);
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fov_Metrics for MTX 1.1 and 1.2. Both the header names and each FOV's row come from the
        /// NanoRCCFile 1.1 helpers, so header and rows use the same version's layout.
        /// </summary>
        private bool Write_FovMetricsSection_1_1()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_1();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_1(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same shape as the 1.1 writer, using the 1.3 header and row helpers; only MTX 1.3 calls
        /// it.
        /// </summary>
        private bool Write_FovMetricsSection_1_3()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_3();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_3(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the 1.4 helpers and serves MTX 1.4 to 1.7, so a change to those helpers affects all
        /// four file versions.
        /// </summary>
        private bool Write_FovMetricsSection_1_4()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_4();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_4(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the 1.5 helpers; only MTX 1.8 calls it.
        /// </summary>
        private bool Write_FovMetricsSection_1_5()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_5();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_5(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the 1.6 helpers and is shared by MTX 1.9 and 2.0.
        /// </summary>
        private bool Write_FovMetricsSection_1_6()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_1_6();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_1_6(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the 2.1 helpers; only MTX 2.1 calls it.
        /// </summary>
        private bool Write_FovMetricsSection_2_1()
        {
            string sectionName = MTXSectionTags.Fov_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                string[] fovHeaderNames = NanoRCCFile.DetermineMetricsPerFovHeaderNames_2_1();
                string line = NanoRCCFile.DetermineMetricsPerFovHeaderString(fovHeaderNames);
                a.Add(line);

                foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
                {
                    a.Add(NanoRCCFile.DetermineMetricsPerFovString_2_1(fov));
                }

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write MTX [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Header with a single FileVersion line, used by RCC and MTX 1.1 to 1.5. Composers always
        /// pass a literal here, so the empty check only guards direct callers.
        /// </summary>
        private bool Write_HeaderSection(string fileVersion)
        {
            string sectionName = RCCSectionTags.Header.ToString();
            ArrayList a = new ArrayList();

            if (string.IsNullOrEmpty(fileVersion))
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "NullOrEmpty file version specified");
                return false;
            }

            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCHeaderTags.FileVersion.ToString(),
                    fileVersion));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a SoftwareVersion line taken from the file object after FileVersion. It is used by
        /// RCC 1.4 to 1.7 and MTX 1.6 to 1.9, and a null SoftwareVersion is written as an empty
        /// value.
        /// </summary>
        private bool Write_HeaderSection_RCC_1_4(string fileVersion)
        {
            string sectionName = RCCSectionTags.Header.ToString();
			ArrayList a = new ArrayList();

			if (string.IsNullOrEmpty(fileVersion))
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "NullOrEmpty file version specified");
                return false;
            }

			try
            {
                a.Add(string.Format("{0},{1}",
                    RCCHeaderTags_1_4.FileVersion.ToString(),
                    fileVersion));
                a.Add(string.Format("{0},{1}",
                    RCCHeaderTags_1_4.SoftwareVersion.ToString(),
                    m_FileObj.SoftwareVersion));
				AppendSection(sectionName, a);
			}
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
				return false;
			}

			return true;
        }

        /// <summary>
        /// Writes FileVersion, SoftwareVersion and SystemType in that order; used by RCC and MTX
        /// 2.0 and 2.1.
        /// </summary>
        private bool Write_HeaderSection_RCC_1_5(string fileVersion)
        {
            string sectionName = RCCSectionTags.Header.ToString();
            ArrayList a = new ArrayList();

            if (string.IsNullOrEmpty(fileVersion))
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "NullOrEmpty file version specified");
                return false;
            }

            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCHeaderTags_1_5.FileVersion.ToString(),
                    fileVersion));
                a.Add(string.Format("{0},{1}",
                    RCCHeaderTags_1_5.SoftwareVersion.ToString(),
                    m_FileObj.SoftwareVersion));
				a.Add(string.Format("{0},{1}",
					RCCHeaderTags_1_5.SystemType.ToString(),
					m_FileObj.SystemType));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lane section with only ID and FovCount. Its error text is built directly with
        /// string.Format, without NanoFormat or the method info.
        /// </summary>
        private bool Write_LaneSection()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            try
            {
                ArrayList a = new ArrayList();
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags.ID,
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags.FovCount,
                    m_Lane.FovCount));

                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to write [{0}] section: {1}", sectionName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds ScannerID after FovCount; used by RCC and MTX 1.2 and by MTX 1.1's successors until
        /// 1.3.
        /// </summary>
        private bool Write_LaneSection_1_2()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_2.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_2.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_2.ScannerID.ToString(),
                    m_Lane.ScannerID));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts FovCounted between FovCount and ScannerID. FovCounted is read from the file
        /// object, not from the lane like the other fields.
        /// </summary>
        private bool Write_LaneSection_1_3()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_3.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_3.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_3.FovCounted.ToString(),
                    m_FileObj.FovCounted));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_3.ScannerID.ToString(),
                    m_Lane.ScannerID));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends StagePosition to the 1.3 fields.
        /// </summary>
        private bool Write_LaneSection_1_4()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_4.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_4.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_4.FovCounted.ToString(),
                    m_FileObj.FovCounted));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_4.ScannerID.ToString(),
                    m_Lane.ScannerID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_4.StagePosition.ToString(),
                    m_Lane.StagePosition));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends BindingDensity to the 1.4 fields.
        /// </summary>
        private bool Write_LaneSection_1_5()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_5.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_5.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_5.FovCounted.ToString(),
                    m_FileObj.FovCounted));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_5.ScannerID.ToString(),
                    m_Lane.ScannerID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_5.StagePosition.ToString(),
                    m_Lane.StagePosition));
                // Written with InvariantCulture and two fixed decimals, so 0.456 becomes "0.46"
                // and 1 becomes "1.00", always with a point as separator.
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.00}",
                    RCCLane_AttributesTags_1_5.BindingDensity.ToString(),
                    m_Lane.BindingDensity));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends CartridgeID to the 1.5 lane fields.
        /// </summary>
        private bool Write_LaneSection_1_6()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.FovCounted.ToString(),
                    m_FileObj.FovCounted));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.ScannerID.ToString(),
                    m_Lane.ScannerID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.StagePosition.ToString(),
                    m_Lane.StagePosition));
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.00}",
                    RCCLane_AttributesTags_1_6.BindingDensity.ToString(),
                    m_Lane.BindingDensity));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_6.CartridgeID.ToString(),
                    m_Lane.CartridgeID));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends CartridgeBarcode to the 1.6 fields; used by RCC 1.7, 2.0 and 2.1 and by MTX 1.9
        /// to 2.1.
        /// </summary>
        private bool Write_LaneSection_1_7()
        {
            string sectionName = RCCSectionTags.Lane_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.ID.ToString(),
                    m_Lane.ID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.FovCount.ToString(),
                    m_Lane.FovCount));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.FovCounted.ToString(),
                    m_FileObj.FovCounted));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.ScannerID.ToString(),
                    m_Lane.ScannerID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.StagePosition.ToString(),
                    m_Lane.StagePosition));
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.00}",
                    RCCLane_AttributesTags_1_7.BindingDensity.ToString(),
                    m_Lane.BindingDensity));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.CartridgeID.ToString(),
                    m_Lane.CartridgeID));
                a.Add(string.Format("{0},{1}",
                    RCCLane_AttributesTags_1_7.CartridgeBarcode.ToString(),
                    m_Lane.CartridgeBarcode));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Two lines of lane-level rates. It reads m_Lane.LaneMetrics without its own null check,
        /// relying on IsMtxContentValid_1_5 having been run by the composer.
        /// </summary>
        private bool Write_LaneMetricsSection_1_5()
        {
            string sectionName = MTXSectionTags.Lane_Metrics.ToString();
            ArrayList a = new ArrayList();
            try
            {
                // The "0.####" format keeps up to four decimals and drops trailing zeros. For
                // example, 0.123456 gives "0.1235", 2.5 gives "2.5", and 0.00001 gives "0".
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.####}",
                    MTXLane_MetricsTags_1_5.InvRateObs.ToString(),
                    m_Lane.LaneMetrics.InverseRateObs));
                a.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.####}",
                    MTXLane_MetricsTags_1_5.InvRateApp.ToString(),
                    m_Lane.LaneMetrics.InverseRateApplied));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes each message as its own line prefixed with ";". With a null Messages list the
        /// section is still written, holding just the opening and closing tags.
        /// </summary>
        private bool Write_MessagesSection_1_5()
        {
            string sectionName = "Messages";
            ArrayList a = new ArrayList();
            try
            {
                if (m_FileObj.Messages != null)
                {
                    foreach (string msg in m_FileObj.Messages)
                    {
                        // The message text is written as is after the prefix, so a message
                        // containing a line break spreads over several lines of the file.
                        a.Add(";" + msg);
                    }
                }
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the five basic sample fields. Like Write_LaneSection, it sets m_Error with plain
        /// string.Format rather than through NanoFormat.
        /// </summary>
        private bool Write_SampleSection()
        {
            string sectionName = RCCSectionTags.Sample_Attributes.ToString();
            try
            {
                ArrayList a = new ArrayList();
                a.Add(string.Format("{0},{1}",
                                    RCCSample_AttributesTags.ID,
                                    m_Lane.Sample.ID));
                a.Add(string.Format("{0},{1}",
                                    RCCSample_AttributesTags.Owner,
                                    m_Lane.Sample.Owner));
                a.Add(string.Format("{0},{1}",
                                    RCCSample_AttributesTags.Comments,
                                    m_Lane.Sample.Comments));
                a.Add(string.Format("{0},{1}",
                                    RCCSample_AttributesTags.Date,
                                    m_Lane.Sample.Date));
                a.Add(string.Format("{0},{1}",
                                    RCCSample_AttributesTags.GeneRLF,
                                    m_Lane.Sample.GeneRLF));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to write [{0}] section: {1}", sectionName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds SystemAPF after GeneRLF; used by RCC 1.6 and 1.7 and by MTX 1.8 and 1.9.
        /// </summary>
        private bool Write_SampleSection_1_1()
        {
            string sectionName = RCCSectionTags.Sample_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_1.ID.ToString(),
                    m_Lane.Sample.ID));
                a.Add(string.Format("{0},{1}",
                     RCCSample_AttributesTags_1_1.Owner.ToString(),
                     m_Lane.Sample.Owner));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_1.Comments.ToString(),
                    m_Lane.Sample.Comments));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_1.Date.ToString(),
                    m_Lane.Sample.Date));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_1.GeneRLF.ToString(),
                    m_Lane.Sample.GeneRLF));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_1.SystemAPF.ToString(),
                    m_Lane.Sample.SystemAPF));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds AssayType after SystemAPF; used by every 2.0 and 2.1 composer for both file types.
        /// </summary>
        private bool Write_SampleSection_1_2()
        {
            string sectionName = RCCSectionTags.Sample_Attributes.ToString();
            ArrayList a = new ArrayList();
            try
            {
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.ID.ToString(),
                    m_Lane.Sample.ID));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.Owner.ToString(),
                    m_Lane.Sample.Owner));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.Comments.ToString(),
                    m_Lane.Sample.Comments));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.Date.ToString(),
                    m_Lane.Sample.Date));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.GeneRLF.ToString(),
                    m_Lane.Sample.GeneRLF));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.SystemAPF.ToString(),
                    m_Lane.Sample.SystemAPF));
                a.Add(string.Format("{0},{1}",
                    RCCSample_AttributesTags_1_2.AssayType.ToString(),
                    m_Lane.Sample.AssayType));
                AppendSection(sectionName, a);
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Failed to write [{0}] section - {1}", sectionName, e.Message));
                return false;
            }

            return true;
        }
    }
}
