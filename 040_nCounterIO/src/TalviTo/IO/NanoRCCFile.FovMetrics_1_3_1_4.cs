/*
 * Reads the Fov_Metrics section through the shared reader m_in and turns each data row into a
 * NanoFovMetrix, stored in m_Lane.FovList under its ID. There are two variants, for layouts 1.3
 * and 1.4. They differ in the header-name list they request and in the 1.4 variant reading one
 * extra ValidCount field after Registered. Each variant checks the next section tag, maps expected
 * header names to file column positions, then parses the data rows in a fixed field order. A
 * failure sets m_Error and returns false instead of throwing, and any rows stored before it stay
 * in the list.
 */
using System;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using System.Globalization;

using TalviTo.Utilities;

namespace TalviTo.IO
{
    public partial class NanoRCCFile : IDisposable
    {
        #region ~ Lane
        //Lane Section read methods
        //---------------------------------------------------------------------

        private bool Read_FovMetricsSection_1_3()
        {
            // The method returns true once every data row has been parsed and stored. A section
            // holding only its header row also succeeds, with no FOVs added. The empty-section
            // message uses sectionToRead, while the tag comparison uses the enum name held in
            // sectionTag_s.
            const string              sectionToRead   = "Fov_Metrics";
            const Constants.MTXSectionTags sectionTag = Constants.MTXSectionTags.Fov_Metrics;

            string sectionTitle = null;
            string[] values = null;
            // Row 0 of the section is the header and data rows start at index 1. Error messages
            // report the lineArray index, so the first data row, lineArray[1], is reported as line
            // #1.
            const int FOVMETRICSSECTION = 1;
            const int HEADERLINE = 0;

            // The enum member's name is the exact text the section title must equal.
            string sectionTag_s = sectionTag.ToString();

            // This outer catch reports any exception the per-row catch does not handle, such as a
            // duplicate expected header name or a failure while adding to FovList. It names the
            // section tag but no row number.
            try
            {
                #region ~ Check Section Tag of current Section
                // This advances the shared reader, so the method must be called when the reader
                // sits just before the Fov_Metrics section: whatever tag comes next is the one
                // checked. A null or empty title means no further section tag was found.
                sectionTitle = m_in.MoveToNextSection();

                if (string.IsNullOrEmpty(sectionTitle))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                else if (!sectionTitle.Equals(sectionTag_s))
                {
                    // string.Equals(string) compares ordinally and case-sensitively, so any other
                    // title, including one differing only in case, fails the read.
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", sectionTag_s));
                    return false;
                }
                #endregion

                // These are the lines of the section just entered. Index 0 is taken as the header,
                // so an empty list leaves nothing to map and fails immediately.
                ArrayList lineArray = m_in.ReadSection();

                if (lineArray.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", sectionToRead));
                    return false;
                }

                // The order of the returned names fixes the order of the field reads below: the
                // k-th assignment reads the column mapped from headerNames[k]. The assignments in
                // this method need at least 58 names, otherwise indexList runs out and the row
                // fails with an index error.
                string[] headerNames = DetermineMetricsPerFovHeaderNames_1_3();
                DetermineMetricsPerFovHeaderString(headerNames);

                // The header is split on plain commas, unlike data rows, which go through
                // ConvertCSVLineToArray. Header names therefore must not be quoted or contain
                // commas, and must match the expected names exactly, including case and
                // surrounding spaces.
                string line = (string)lineArray[HEADERLINE];
                int NumNames = headerNames.Length;

                //Create index list for headers
                values = line.Split(',');
                // indexList[k] holds the file column of headerNames[k], or -1 when that name does
                // not appear in the file's header.
                int[] indexList = new int[NumNames];
                // Maps each expected name to its position in headerNames. SortedList.Add throws on
                // a duplicate key, which the outer catch turns into a section error.
                SortedList indexMap = new SortedList();
                for (int i = 0; i < NumNames; i++)
                {
                    indexMap.Add(headerNames[i], i);
                    indexList[i] = -1;  // Assume we can't find each column
                }

                //Create mapping between name and values pos
                for (int i = 0; i < values.Length; i++)
                {
                    // The non-generic SortedList indexer returns null for an unknown key, so extra
                    // file columns are ignored. If a name appears twice in the header, the later
                    // column wins. Example: with expected names ID, X, Y and a file header "ID,X",
                    // indexList becomes {0, 1, -1}.
                    object o = indexMap[values[i]];
                    if (o != null)
                        indexList[(int)o] = i;
                }

                string[] strValue;
                // Each remaining line becomes one FOV; the loop stops at the first row that fails.
                for (int i = FOVMETRICSSECTION; i < lineArray.Count; i++)
                {
                    line = (string)lineArray[i];
                    // Data rows are split by the CSV helper. Their column positions must line up
                    // with the plain comma split of the header for the mapped indexes to point at
                    // the right cells.
                    strValue = NanoSSVReader.ConvertCSVLineToArray(line);

                    // A fresh object is created per row. Any field whose column is missing from
                    // the file keeps whatever value NanoFovMetrix gives it by default.
                    NanoFovMetrix fov = new NanoFovMetrix();

                    // Conversion and index errors for this row are caught here and reported with
                    // the row index.
                    try
                    {
                        int value = (-1);
                        // valCount walks indexList in step with the assignments. Each test both
                        // fetches the column and advances valCount, so removing or reordering a
                        // line shifts every later field onto the wrong header name.
                        int valCount = 0;
                        // ID is the only required column, because it becomes the key in FovList.
                        // If it is missing from the header, the first data row fails and so does
                        // the whole read.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ID = Convert.ToInt32(strValue[value]);
                        else
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", i));
                            return false;
                        }
                        // Coordinates and focus quality are parsed with the invariant culture, so
                        // a dot is the decimal separator whatever the machine's locale.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.X = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.Y = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.Z = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FocusQuality = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        // Integer fields use Convert.ToInt32(string), which parses with the
                        // current culture and rejects values such as 3.0 with a FormatException.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FovClass = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Registered = Convert.ToInt32(strValue[value]);
                        // FiducialCount comes directly after Registered in this layout; the 1.4
                        // reader places ValidCount between them.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialCount = Convert.ToInt32(strValue[value]);
                        // These population averages and deviations are single floats, read in the
                        // same invariant culture as the coordinates.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialLocalizationPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialPreLocalizationPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterLengthPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterLengthPopStd = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        // From here on each metric takes four consecutive names, filling indexes 0
                        // to 3 of its array. Each of these arrays must therefore hold at least
                        // four elements.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        // Spot counts are the last four lookups. Fourteen scalar fields plus
                        // eleven groups of four make 58 lookups in total.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[0] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[1] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[2] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[3] = Convert.ToInt32(strValue[value]);
                    }
                    catch (Exception ex)
                    {
                        // An empty cell, a non-numeric value, a row shorter than a mapped column
                        // index, or a header-name list shorter than 58 all end here. FOVs from
                        // earlier rows remain in FovList.
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}", i, ex.Message));
                        return false;
                    }
                    // A clone of the parsed object is stored under its ID. This call sits outside
                    // the per-row catch, so any exception it throws reaches the outer catch
                    // without the row number.
                    m_Lane.FovList.Add(fov.ID, fov.Clone());
                }
            }
            catch (Exception ex)
            {
                // This message covers failures of the tag check, section read, header mapping or
                // FovList insertion.
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", sectionTag_s, ex.Message));
                return false;
            }
            // Reached only after every data row has been parsed and stored.
            return true;
        }

        /// <summary>
        /// Same flow as the 1.3 reader, but it requests the 1.4 header names and reads ValidCount
        /// between Registered and FiducialCount. Its assignments therefore need 59 header names,
        /// and every field after Registered sits one slot further along in indexList.
        /// </summary>
        private bool Read_FovMetricsSection_1_4()
        {
            // sectionToRead only feeds the empty-section message; the tag check uses sectionTag_s.
            const string              sectionToRead   = "Fov_Metrics";
            const Constants.MTXSectionTags sectionTag = Constants.MTXSectionTags.Fov_Metrics;

            string sectionTitle = null;
            string[] values = null;
            // Data rows start after the header at index 0, and row numbers in errors count from
            // that header.
            const int FOVMETRICSSECTION = 1;
            const int HEADERLINE = 0;

            string sectionTag_s = sectionTag.ToString();

            try
            {
                #region ~ Check Section Tag of current Section

                // Same positioning rule as the 1.3 reader: the next section the reader finds must
                // be Fov_Metrics, or the read fails.
                sectionTitle = m_in.MoveToNextSection();

                if (string.IsNullOrEmpty(sectionTitle))
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                else if (!sectionTitle.Equals(sectionTag_s))
                {
                    // Any other title, compared ordinally and case-sensitively, aborts with the
                    // same message the 1.3 reader uses.
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", sectionTag_s));
                    return false;
                }
                #endregion

                // An empty list means there is not even a header row to map.
                ArrayList lineArray = m_in.ReadSection();

                if (lineArray.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", sectionToRead));
                    return false;
                }

                //Determine header names
                string[] headerNames = DetermineMetricsPerFovHeaderNames_1_4();
                DetermineMetricsPerFovHeaderString(headerNames);

                // The header row is split below on plain commas, so its names must match the
                // expected names exactly.
                string line = (string)lineArray[HEADERLINE];
                int NumNames = headerNames.Length;

                //Create index list for headers
                values = line.Split(',');
                // Sized to the 1.4 name list; each entry starts at -1 to mark an expected column
                // the file lacks.
                int[] indexList = new int[NumNames];
                SortedList indexMap = new SortedList();
                for (int i = 0; i < NumNames; i++)
                {
                    // A duplicate expected name would make SortedList.Add throw here and end in
                    // the outer catch.
                    indexMap.Add(headerNames[i], i);
                    indexList[i] = -1;  // Assume we can't find each column
                }

                //Create mapping between name and values pos
                for (int i = 0; i < values.Length; i++)
                {
                    // File columns that are not expected names yield null and are skipped; a
                    // repeated name keeps its last column.
                    object o = indexMap[values[i]];
                    if (o != null)
                        indexList[(int)o] = i;
                }

                string[] strValue;
                // Rows after the header; with only a header present, no FOV is added and the
                // method returns true.
                for (int i = FOVMETRICSSECTION; i < lineArray.Count; i++)
                {
                    line = (string)lineArray[i];
                    // Cells come from the CSV helper and are indexed with the column positions
                    // taken from the comma-split header.
                    strValue = NanoSSVReader.ConvertCSVLineToArray(line);

                    NanoFovMetrix fov = new NanoFovMetrix();

                    try
                    {
                        // One running index over indexList drives every lookup below, so field
                        // order must mirror the 1.4 header-name order.
                        int value = (-1);
                        int valCount = 0;
                        // Without an ID column every row fails, so the read stops at the first
                        // data row.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ID = Convert.ToInt32(strValue[value]);
                        else
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", i));
                            return false;
                        }
                        // Float fields use the invariant culture, as in the 1.3 reader.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.X = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.Y = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Coords.Z = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FocusQuality = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FovClass = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.Registered = Convert.ToInt32(strValue[value]);
                        // ValidCount is the extra 1.4 field. Its place here must match the place
                        // of its name in the list from DetermineMetricsPerFovHeaderNames_1_4, or
                        // it and every later field read the wrong column.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ValidCount = Convert.ToInt32(strValue[value]);
                        // From FiducialCount on, each lookup uses an indexList slot one higher
                        // than the matching line of the 1.3 reader.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialCount = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialLocalizationPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialPreLocalizationPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterLengthPopAvg = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterLengthPopStd = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        // The four-element per-index arrays follow in the same order as the 1.3
                        // reader.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.AIMObserved[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.FiducialIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.ReporterIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundLaplacianStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityAvg[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.BackgroundIntensityStd[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialX[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[0] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[1] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[2] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.PixelShiftInitialY[3] = Convert.ToSingle(strValue[value], CultureInfo.InvariantCulture);
                        // These are the last four lookups. Fifteen scalar fields plus 44 array
                        // entries make 59 in total.
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[0] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[1] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[2] = Convert.ToInt32(strValue[value]);
                        if ((value = indexList[valCount++]) > (-1))
                            fov.SpotCounts[3] = Convert.ToInt32(strValue[value]);
                    }
                    catch (Exception ex)
                    {
                        // Any conversion or index error in this row stops the whole read; rows
                        // stored earlier stay in FovList.
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}", i, ex.Message));
                        return false;
                    }
                    // A clone is stored under its ID. A failure in this call is reported by the
                    // outer catch without the row number.
                    m_Lane.FovList.Add(fov.ID, fov.Clone());
                }
            }
            catch (Exception ex)
            {
                // Failures at section level report the tag rather than a row.
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", sectionTag_s, ex.Message));
                return false;
            }
            // Reached only after every data row has been parsed and stored.
            return true;
        }
        #endregion
    }
}
