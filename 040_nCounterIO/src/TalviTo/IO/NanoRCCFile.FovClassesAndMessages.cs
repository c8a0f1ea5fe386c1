/*
 * Reads three kinds of sections for NanoRCCFile: the Messages section and the Fov_Metrics and
 * Fov_Classes sections. Each reader takes the next section from the shared reader m_in, checks
 * that its tag matches exactly, and loads all of its lines. It then parses them into the file's
 * state. On any failure it stores a description in m_Error and returns false. The two Fov_Metrics
 * readers handle two column layouts; each builds one NanoFovMetrix per row and adds it to
 * m_Lane.FovList keyed by FOV ID. The Fov_Classes reader looks those FOVs up by ID to fill their
 * class counts, so a metrics reader must run before it, and every reader must be called in the
 * file's section order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using TalviTo.IO.Constants;
using TalviTo.Utilities;

namespace TalviTo.IO
{
    /// <summary>
    /// A RCC file is used by the nCounter software to retrieve the counts of the quantified target molecules (miRNA or mRNA)
    /// </summary>
    public partial class NanoRCCFile : IDisposable
    {
        #region RCC section readers

        /// <summary>
        /// Takes the next section, which must carry the Messages tag, and appends each of its lines
        /// to m_Messages with the leading semicolons removed. It returns true on success. On
        /// failure it sets m_Error and returns false, and any lines already appended stay in
        /// m_Messages. An empty section is accepted here and adds nothing, unlike the Fov readers
        /// below.
        /// </summary>
        private bool Read_Messages_1_5()
        {
            string sSectionTag = null;
            // The tag is the enum member's name, so the check below is an exact, case-sensitive
            // match against the text that MoveToNextSection returns.
            string sTargetTag = RCCSectionTags.Messages.ToString();

            try
            {
                // MoveToNextSection moves the shared reader forward. A null or empty result means
                // no further section was found. Because the reader only advances, calling this
                // method out of section order makes the tag check fail.
                sSectionTag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sSectionTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");
                    return (false);
                }
                if (!sSectionTag.Equals(sTargetTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", sTargetTag));
                    return (false);
                }

                // ReadSection yields the section's lines as strings, which are cast back to string
                // below.
                ArrayList dataList = m_in.ReadSection();
                for (int lineCount = 0; lineCount < dataList.Count; lineCount++)
                {
                    string line = (string)dataList[lineCount];
                    // TrimStart removes every leading ';', not only one, so ";;note" becomes
                    // "note". A semicolon inside the text is kept.
                    m_Messages.Add(line.TrimStart(';'));
                }
            }
            catch (Exception e)
            {
                // Exceptions from the reader or the loop all end here. Callers see only the false
                // return and the message text in m_Error.
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}",
                    sTargetTag, e.Message));
                return (false);
            }

            return (true);
        }

        #region Fov_Classes

        /// <summary>
        /// Reads the Fov_Classes section. Its first line is a header whose cells after the first
        /// are StringClass values. Each later line holds a FOV ID followed by one count per header
        /// column. The counts are written into the ClassCountList of a NanoFovMetrix already
        /// present in m_Lane.FovList, so this depends on a Fov_Metrics reader having filled that
        /// list earlier. It returns false with m_Error set on the first bad tag, header or line.
        /// </summary>
        private bool Read_FovClassesSection_1_0()
        {
            string sSectionTag = null;
            // The tag comes from MTXSectionTags, not RCCSectionTags as in the Messages reader.
            string sTargetTag = MTXSectionTags.Fov_Classes.ToString();
            string[] values = null;

            try
            {
                sSectionTag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sSectionTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");
                    return (false);
                }
                if (!sSectionTag.Equals(sTargetTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] should be the sixth section tag", sTargetTag));
                    return (false);
                }

                ArrayList dataList = m_in.ReadSection();
                // A section with no lines at all is rejected, because the header line is required
                // to build the column mapping.
                if (dataList.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] section has no data", sTargetTag));
                    return (false);
                }

                // The keys are the StringClass enum values, which SortedList keeps in ascending
                // order. Only their positions are used later, through IndexOfKey, so the zero
                // stored as each value never matters.
                SortedList sl_StringClass = new SortedList();
                foreach (int value in Enum.GetValues(typeof(StringClass)))
                {
                    // SortedList.Add throws on a repeated key, so an enum with two names sharing
                    // one value would fail here and be reported by the outer handler.
                    sl_StringClass.Add(value, 0);
                }

                int[] mapping = null;
                try
                {
                    // Only the header line is parsed at this point. A header cell that is not an
                    // integer makes Convert.ToInt32 throw, and the error is reported as a
                    // column-header parse failure.
                    values = NanoSSVReader.ConvertCSVLineToArray((string)dataList[0]);

                    // The mapping has one slot per header cell. Slot 0 belongs to the ID column
                    // and is never read, because both loops start at 1.
                    mapping = new int[values.Length];
                    for (int i = 1; i < values.Length; i++)
                    {
                        int thisValue = Convert.ToInt32(values[i]);    // Given a StringClass value
                        // Locate the independent index that valid StringClass value represents
                        //		eg. { -500, 1000, 4000 }
                        //		-> { -500 = 0, 1000 = 1, 4000 = 2 }
                        int index = sl_StringClass.IndexOfKey(thisValue);
                        // IndexOfKey returns -1 for a value that is not one of the enum values, so
                        // such a column is skipped later rather than rejected. For example, with
                        // sorted keys {-500, 1000, 4000}, a header of "FOV,4000,7" gives the
                        // mapping {0, 2, -1}.
                        mapping[i] = index;
                    }
                }
                catch (Exception e)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error parsing [{0}] column headers - {1}", sTargetTag, e.Message));
                    return (false);
                }

                // the rest of the section is FOV data
                for (int lineCount = 1; lineCount < dataList.Count; lineCount++)
                {
                    // This parse sits outside the per-line try, so an exception from it reaches
                    // the outer handler, and the message then carries no line number.
                    values = NanoSSVReader.ConvertCSVLineToArray((string)dataList[lineCount]);
                    try
                    {
                        // The first cell must be an integer FOV ID. It is used as the key into
                        // m_Lane.FovList, which the Fov_Metrics readers fill.
                        int fovID = Convert.ToInt32(values[0]);
                        NanoFovMetrix thisFov = (NanoFovMetrix)m_Lane.FovList[fovID];
                        // A null result means no FOV with this ID was stored beforehand, and the
                        // whole section fails. lineCount here is 1 for the first data line after
                        // the header.
                        if (thisFov == null)
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] section line #{1} - FOV#{2} not previously defined",
                                sTargetTag, lineCount, fovID));
                            return (false);
                        }
                        // ClassCountList belongs to the stored FOV object itself, so writing into
                        // it updates m_Lane.FovList directly and nothing needs to be stored back.
                        SortedList classes = thisFov.ClassCountList;

                        // Cells are matched to classes by their position in the header. A line
                        // with more cells than the header makes mapping[i] throw and fails with
                        // its line number. A line with fewer cells leaves the remaining counts as
                        // they were.
                        for (int i = 1; i < values.Length; i++)
                        {
                            // Counts are converted with Convert.ToInt32, which rejects decimals
                            // such as "3.0" and fails the line. Continuing the example, with
                            // mapping {0, 2, -1} the line "12,35,4" sets position 2 of FOV 12's
                            // list to 35 and drops the 4.
                            int count = Convert.ToInt32(values[i]);
                            int index = mapping[i];
                            if (index > -1)
                            {
                                // SetByIndex writes by position, not by key. ClassCountList must
                                // therefore hold the same StringClass keys in the same sorted
                                // order as sl_StringClass for each count to land on its class. A
                                // position past the end of the list throws and fails the line.
                                classes.SetByIndex(index, count);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A bad line stops the whole section with false. Counts written on earlier
                        // lines stay in their FOVs.
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] section line #{1} - {2}",
                            sTargetTag, lineCount, e.Message));
                        return (false);
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}",
                    sTargetTag, e.Message));
                return (false);
            }

            return (true);
        }

        #endregion

        #region Fov_Metrics

        /// <summary>
        /// Reads a Fov_Metrics section in the 1.0 column layout. It creates one NanoFovMetrix per
        /// data line and adds a clone of it to m_Lane.FovList keyed by its ID. Columns are matched
        /// by header name rather than position, so the file may order them freely and may add extra
        /// columns, which are ignored. Expected columns that are missing leave their fields as the
        /// NanoFovMetrix constructor set them. Only the ID column is required.
        /// </summary>
        private bool Read_FovMetricsSection_1_0()
        {
            string sSectionTag = null;
            string sTargetTag = MTXSectionTags.Fov_Metrics.ToString();
            string[] vals = null;

            try
            {
                sSectionTag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sSectionTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");
                    return (false);
                }
                if (!sSectionTag.Equals(sTargetTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", sTargetTag));
                    return (false);
                }

                // A section holding only the header line passes this check and adds no FOVs.
                ArrayList dataList = m_in.ReadSection();   // load up everything into memory
                if (dataList.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] section has no data", sTargetTag));
                    return (false);
                }


                // headers lists the expected column names. The position of each name in this array
                // is the index that the blocks below read, one block per position, in order.
                string[] headers = DetermineMetricsPerFovHeaderNames_1_0();
                string headerString = DetermineMetricsPerFovHeaderString(headers);

                string headerLine = (string)dataList[0];
                int totalColumns = headers.Length;
                // The header is split with String.Split on plain commas, while data lines go
                // through ConvertCSVLineToArray. Header names are compared exactly as split,
                // including any surrounding spaces and case.
                string[] stripHeaders = headerLine.Split(new char[] { ',' });
                // mapping is indexed by expected-column position and holds the file's column
                // number for that name, or -1 when the file lacks it.
                int[] mapping = new int[totalColumns];
                SortedList sl_HeaderOrder = new SortedList();
                for (int i = 0; i < totalColumns; i++)
                {
                    // SortedList.Add throws if headers contains a name twice, and the section then
                    // fails in the outer handler.
                    sl_HeaderOrder.Add(headers[i], i);  // ID, Class, Registered,...
                    mapping[i] = -1;
                }

                // map columns to independent indices
                for (int i = 0; i < stripHeaders.Length; i++)
                {
                    // The SortedList indexer returns null for a name it does not hold, so unknown
                    // file columns are skipped. If the file repeats a name, the later column wins.
                    // For example, if headers begins with "A" and "B" and the file header is
                    // "B,X,A", then mapping[0] = 2 and mapping[1] = 0.
                    object o = sl_HeaderOrder[stripHeaders[i]];
                    if (o != null)
                    {
                        mapping[(int)o] = i;  // "ID"->0, "Class"->1, etc..
                    }
                }

                // Start reading in the data, assume that NO comment markers are part of it.
                for (int lineCount = 1; lineCount < dataList.Count; lineCount++)
                {
                    string dataLine = (string)dataList[lineCount];
                    // Parse errors on this line are raised outside the per-line try and are
                    // reported by the outer handler without a line number.
                    vals = NanoSSVReader.ConvertCSVLineToArray(dataLine);
                    // A new object is created for each line, and it is added only after every
                    // field parses. A failing line therefore never puts a half-filled FOV into
                    // FovList.
                    NanoFovMetrix thisFov = new NanoFovMetrix();
                    try
                    {
                        int ndx = -1;

                        // ctr walks the mapping in expected-column order, and every block advances
                        // it whether or not the column exists, so block N always reads mapping[N].
                        // The blocks must stay in the same order as
                        // DetermineMetricsPerFovHeaderNames_1_0 returns the names. Moving or
                        // inserting one block shifts every later field onto the wrong column. If
                        // headers has fewer entries than there are blocks, mapping[ctr++] throws
                        // and the line fails.
                        int ctr = 0;
                        // ID is the only required column. The mapping is the same for every line,
                        // so a missing ID column fails on the first data line.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ID = Convert.ToInt32(vals[ndx]);
                        }
                        else
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", lineCount));
                            return (false);
                        }

                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // The integer fields use Convert.ToInt32 on the current culture and
                            // reject decimal text such as "1.0", which fails the line.
                            thisFov.FovClass = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.Registered = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialCount = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // Single values are parsed with InvariantCulture, so "0.75" reads as
                            // 0.75 whatever the machine's locale.
                            thisFov.FocusQuality = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialLocalizationPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialPreLocalizationPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // The three coordinates are filled one by one, so a file that has only
                            // some of them leaves the others at their defaults.
                            thisFov.Coords.X = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.Coords.Y = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.Coords.Z = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // The indexed metrics take four slots, 0 to 3, and each value is
                            // stored boxed as object. Code reading them back must unbox to float,
                            // since unboxing to double throws InvalidCastException.
                            thisFov.BackgroundLaplacianStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // Each four-slot group maps to four consecutive expected-column
                            // positions, so every slot needs its own header name in the expected
                            // list.
                            thisFov.BackgroundIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // In this layout the AIMObserved group comes after the background
                            // groups. The 1.1 reader places it earlier, and its block order
                            // differs in the same way as its header list.
                            thisFov.AIMObserved[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // A missing slot column leaves that slot holding whatever the new
                            // NanoFovMetrix put there.
                            thisFov.FiducialIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // The reporter intensity groups come last in this layout. The
                            // ReporterLength fields are never set by this version.
                            thisFov.ReporterIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any conversion error on a line, or an out-of-range vals index when the
                        // line has fewer cells than the header, stops the section with the line
                        // number.
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}",
                            lineCount, e.Message));
                        return (false);
                    }
                    // A clone is stored, keyed by the parsed ID. This Add lies outside the
                    // per-line try, so any exception it raises reaches the outer handler without
                    // the line number. FOVs added from earlier lines stay in FovList after a later
                    // line fails.
                    m_Lane.FovList.Add(thisFov.ID, thisFov.Clone());
                }
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}",
                    sTargetTag, e.Message));
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Reads a Fov_Metrics section in the 1.1 column layout, using
        /// DetermineMetricsPerFovHeaderNames_1_1 for the expected names. The matching, error
        /// handling and storage work the same way as in the 1.0 reader. The block order differs,
        /// and this version also fills ReporterLengthPopAvg and ReporterLengthPopStd. The
        /// Fov_Classes reader relies on the FOVs this adds.
        /// </summary>
        private bool Read_FovMetricsSection_1_1()
        {
            string sSectionTag = null;
            string sTargetTag = MTXSectionTags.Fov_Metrics.ToString();
            string[] vals = null;

            try
            {
                sSectionTag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sSectionTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");
                    return (false);
                }
                if (!sSectionTag.Equals(sTargetTag))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", sTargetTag));
                    return (false);
                }

                ArrayList dataList = m_in.ReadSection();   // load up everything into memory
                if (dataList.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[{0}] section has no data", sTargetTag));
                    return (false);
                }

                // The block order below must follow the order of names in this list. It is not the
                // 1.0 order.
                string[] headers = DetermineMetricsPerFovHeaderNames_1_1();
                string headerString = DetermineMetricsPerFovHeaderString(headers);

                string headerLine = (string)dataList[0];
                int totalColumns = headers.Length;
                string[] stripHeaders = headerLine.Split(new char[] { ',' });
                int[] mapping = new int[totalColumns];
                SortedList sl_HeaderOrder = new SortedList();
                for (int i = 0; i < totalColumns; i++)
                {
                    sl_HeaderOrder.Add(headers[i], i);
                    // Every expected column starts as absent, so a file that lacks one simply
                    // skips its block.
                    mapping[i] = -1;    // assume these don't exist by default
                }

                // map columns to independent indices
                for (int i = 0; i < stripHeaders.Length; i++)
                {
                    // Names are matched exactly, so a header cell differing only in case or
                    // spacing counts as unknown and its column is ignored.
                    object o = sl_HeaderOrder[stripHeaders[i]];
                    if (o != null)
                    {
                        mapping[(int)o] = i;
                    }
                }

                // Start reading in the data, assume that NO comment markers are part of it.
                for (int lineCount = 1; lineCount < dataList.Count; lineCount++)
                {
                    string dataLine = (string)dataList[lineCount];
                    vals = NanoSSVReader.ConvertCSVLineToArray(dataLine);
                    NanoFovMetrix thisFov = new NanoFovMetrix();
                    try
                    {
                        int ndx = -1;
                        int ctr = 0;
                        // As in 1.0, a missing ID column fails the first data line, and no FOVs
                        // are added from this section.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ID = Convert.ToInt32(vals[ndx]);
                        }
                        else
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", lineCount));
                            return (false);
                        }
                        // In this layout the coordinates follow the ID directly, so they take
                        // expected positions 1 to 3.
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.Coords.X = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        } 
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.Coords.Y = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.Coords.Z = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FocusQuality = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }

                        // FovClass, Registered and FiducialCount are integers parsed on the
                        // current culture. Any decimal text fails the line.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FovClass = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.Registered = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialCount = Convert.ToInt32(vals[ndx]);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialLocalizationPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialPreLocalizationPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            // Only this version fills the two reporter length fields.
                            thisFov.ReporterLengthPopAvg = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterLengthPopStd = Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        // The four-slot groups start here, in this order: AIMObserved,
                        // FiducialIntensityAvg, FiducialIntensityStd, ReporterIntensityAvg,
                        // ReporterIntensityStd, BackgroundLaplacianStd, BackgroundIntensityAvg,
                        // BackgroundIntensityStd, PixelShiftInitialX and PixelShiftInitialY.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.AIMObserved[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.FiducialIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.FiducialIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.FiducialIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)   
                        {
                            thisFov.FiducialIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)  
                        {
                            thisFov.FiducialIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.ReporterIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        // The background groups sit after the reporter groups in this layout,
                        // which is the reverse of their place in the 1.0 reader.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundLaplacianStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityAvg[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.BackgroundIntensityStd[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        // The pixel shift groups are consumed last. The expected header list has
                        // to end with their eight names for the mapping to line up.
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialX[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[0] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[1] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[2] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                        if ((ndx = mapping[ctr++]) > -1)
                        {
                            thisFov.PixelShiftInitialY[3] = (object)Convert.ToSingle(vals[ndx], CultureInfo.InvariantCulture);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing line ends the section. FOVs added from earlier lines remain in
                        // m_Lane.FovList.
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}",
                            lineCount, e.Message));
                        return (false);
                    }
                    // As in 1.0, the clone is keyed by ID, and an exception from this Add is
                    // reported by the outer handler without a line number.
                    m_Lane.FovList.Add(thisFov.ID, thisFov.Clone());
                }
            }
            catch (Exception e)
            {
                // Errors from the reader, the header mapping or the per-line parsing outside the
                // inner try all end here with the section tag in the message.
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", sTargetTag, e.Message));
                return (false);
            }

            return (true);
        }

        #endregion

        #endregion
    }
}
