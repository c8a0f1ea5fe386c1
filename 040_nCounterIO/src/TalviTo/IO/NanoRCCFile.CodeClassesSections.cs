using TalviTo.IO.Constants;
using System;
using System.IO;
using System.Collections;
using TalviTo.Utilities;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Tar;
using System.Reflection;
using System.Globalization;
using ICSharpCode.SharpZipLib;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace TalviTo.IO
{
    public partial class NanoRCCFile : IDisposable
    {

        //********************************************** FOV_METRICS  **********************************************//

        #region read section FOV_METRICS
        //*************************************************************************************************
        // READ FROM RCC342 for version 2.1
        //*************************************************************************************************
        /// <summary>
        /// Read the Fov_Metrics SSV section from the current line of the 
        /// <see cref="TalviTo.IO.NanoRCCFile.m_in"/> stream relative
        /// to the current FileVersion.
        /// </summary>
        /// <returns>True if successful, False if an error occurred
        /// making the 
        /// <see cref="TalviTo.IO.NanoRCCFile.Error"/>
        /// message available.
        /// </returns>
        private bool Read_FovMetricsSection_2_1()
        {
            // *************************
            // move to the Fov_Metrics section

            string sec_tag = null;
            // Reads the 2.1 Fov_Metrics section. Columns are matched by header name, not by
            // position, so the file may reorder or omit any column except the FOV ID.
            string tag_name = MTXSectionTags.Fov_Metrics.ToString();
            String[] fields = null;
            try
            {
                // The section must be the very next one in the stream. Any other tag fails the
                // read.
                sec_tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sec_tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                if (!sec_tag.Equals(tag_name))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", tag_name));
                    return false;
                }
                else
                {
                    //*****
                    //read the [Fov_Metrics} section


                    ArrayList sec_lines = m_in.ReadSection();
                    // Zero lines fails. A header line with no data rows passes and adds no FOVs.
                    if (sec_lines.Count == 0)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", tag_name));
                        return false;
                    }

                    string[] column_headers =
                        DetermineMetricsPerFovHeaderNames_2_1();
                    DetermineMetricsPerFovHeaderString(column_headers);
                    // The header row is split on plain commas. Data rows go through
                    // ConvertCSVLineToArray instead.
                    string line = (string)sec_lines[0];

                    int columns_count = column_headers.Length;
                    string[] fov_metrics_column_names =
                        line.Split(new char[] { ',' });
                    // idx_xref maps each expected column position to its position in the file, or
                    // -1 when the file lacks it. For example, expected ID,X,Y and file header
                    // "Y,ID" give xref 1,-1,0.
                    int[] idx_xref = new int[columns_count];
                    SortedList metrics_index_map = new SortedList();
                    int index;
                    for (index = 0; index < columns_count; index++)
                    {
                        // A name repeated in the expected list would throw on Add here. The outer
                        // catch then fails the section.
                        metrics_index_map.Add(column_headers[index], index);
                        idx_xref[index] = -1;
                    }
                    // File columns with unknown names are ignored. If the file repeats a known
                    // name, the later column wins.
                    for (index = 0; index < fov_metrics_column_names.Length; index++)
                    {
                        object o = metrics_index_map[fov_metrics_column_names[index]];
                        if (o != null)
                        {
                            idx_xref[(int)o] = index;
                        }
                    }
                    for (int i = 1; i < sec_lines.Count; ++i)
                    {
                        string lin = (string)sec_lines[i];
                        fields = NanoSSVReader.ConvertCSVLineToArray(lin);
                        NanoFovMetrix fm = new NanoFovMetrix();
                        try
                        {
                            //parse the track string
                            int xref = -1;
                            // field_count walks the expected columns in the order
                            // DetermineMetricsPerFovHeaderNames_2_1 returns them. The if-blocks
                            // below consume 90 entries in that exact order. Inserting or
                            // reordering a name there without the matching block here shifts every
                            // later field. Fewer than 90 names throws an index error, which fails
                            // the row.
                            int field_count = 0;
                            // The ID is the only required column. Every other missing column
                            // leaves the NanoFovMetrix default in place.
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ID = Convert.ToInt32(fields[xref]);
                            }
                            else
                            {
                                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", i));
                                return false;
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // InvariantCulture makes "." the decimal separator whatever the
                                // machine locale is, so "1.5" reads as 1.5 even where the comma is
                                // the decimal mark.
                                fm.Coords.X = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.Coords.Y = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.Coords.Z = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FocusQuality = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // DetermineFovCounted and DetermineValidsCounted count only FOVs
                                // whose class parsed here is above zero.
                                fm.FovClass = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.Registered = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // This is the per-FOV figure that DetermineValidsCounted sums.
                                fm.ValidCount = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialCount = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialLocalizationPopAvg = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialPreLocalizationPopAvg = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterLengthPopAvg = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterLengthPopStd = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // Both times are kept as the raw field text, with no date parsing.
                                fm.AcquiredTime = fields[xref];
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ProcessedTime = fields[xref];
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // Casting an int to an enum does not check it, so any integer is
                                // accepted, including ones with no named value.
                                fm.FocusAction = (NanoFocusAction)Convert.ToInt32(fields[xref]);
                            }

                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // Each per-channel metric takes four consecutive expected columns,
                                // filling array indices 0 to 3.
                                fm.AIMObserved[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.AIMObserved[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.AIMObserved[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.AIMObserved[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityAvg[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityAvg[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityAvg[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityAvg[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityStd[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityStd[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityStd[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialIntensityStd[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityAvg[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityAvg[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityAvg[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityAvg[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityStd[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityStd[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityStd[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ReporterIntensityStd[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundLaplacianStd[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundLaplacianStd[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundLaplacianStd[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundLaplacianStd[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityAvg[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityAvg[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityAvg[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityAvg[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityStd[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityStd[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityStd[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.BackgroundIntensityStd[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialX[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialX[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialX[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialX[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialY[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialY[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialY[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.PixelShiftInitialY[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                // Spot counts are integers. Text such as "12.0" throws a
                                // FormatException and fails the row.
                                fm.SpotCounts[0] = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.SpotCounts[1] = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.SpotCounts[2] = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.SpotCounts[3] = Convert.ToInt32(fields[xref]);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialEPMS[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialEPMS[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialEPMS[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.FiducialEPMS[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm1[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm1[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm1[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm1[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm2[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm2[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm2[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm2[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm3[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm3[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm3[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm3[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm4[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm4[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm4[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm4[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm5[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm5[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm5[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm5[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm6[0] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm6[1] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm6[2] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                            if ((xref = idx_xref[field_count++]) > -1) //convert string to int .. position index
                            {
                                fm.ChTForm6[3] = Convert.ToSingle(fields[xref], CultureInfo.InvariantCulture);
                            }
                        }
                        //catch all exceptions and store last error message
                        catch (Exception exp)
                        {
                            // One bad field aborts the whole section. Rows added before it stay in
                            // FovList. A row shorter than the header also ends up here through an
                            // index error.
                            this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}", i, exp.Message));
                            return false;
                        }
                        // FOVs are keyed by ID. A repeated ID throws on Add outside the inner try,
                        // so the outer message carries no line number.
                        m_Lane.FovList.Add(fm.ID, fm.Clone());
                    }
                }
            }
            //catch all exceptions and store last error message
            catch (Exception exp)
            {
                // This catches failures outside row parsing, such as a bad header or a duplicate
                // FOV ID.
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", tag_name, exp.Message));
                return false;
            }
            return true;
        }

        #endregion

        //********************************************** CODECLASSES  **********************************************//

        #region read section CODECLASSES
        //*************************************************************************************************
        // READ FROM RCC11 for version 1.0
        //*************************************************************************************************
        /// <summary>
        /// Read the Code_Classes SSV section from the current line of the 
        /// <see cref="TalviTo.IO.NanoRCCFile.m_in"/> stream relative
        /// to the current FileVersion (1.0).
        /// </summary>
        /// <returns>True if successful, False if an error occurred
        /// making the 
        /// <see cref="TalviTo.IO.NanoRCCFile.Error"/>
        /// message available.
        /// </returns>
        private bool Read_CodeClassesSection_1_0()
        {
            // *************************
            // move to the Code_Classes section

            string sec_tag = null;
            // Version 1.0 layout: column 0 is the code, column 1 is the gene name, and every later
            // column is a numeric class key with one count per row.
            string tag_name = MTXSectionTags.Code_Classes.ToString();
            String[] fields = null;
            NanoCodeClass nm_cc = null;
            try
            {
                sec_tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sec_tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                if (!sec_tag.Equals(tag_name))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the seventh section tag", tag_name));
                    return false;
                }
                else
                {
                    //*****
                    //read the [Code_Classes} section

                    ArrayList sec_lines = m_in.ReadSection();
                    if (sec_lines.Count == 0)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", tag_name));
                        return false;
                    }
                    // All codes share one code class with key 1. Add throws if key 1 is already in
                    // CodeClassList, which fails the section.
                    nm_cc = new NanoCodeClass();
                    nm_cc.Active = 1;
                    nm_cc.Date = "NA";
                    nm_cc.Key = 1;
                    nm_cc.Name = "CodeClassesSection";
                    nm_cc.Preparer = "NanoIO RCC Reader";
                    m_Lane.CodeClassList.Add(nm_cc.Key, nm_cc);

                    // One zero count for each StringClass value, sorted by value. A column's count
                    // is stored at the position its key holds in this list.
                    SortedList codeclass_key_cross_reference = new SortedList();
                    int index;
                    foreach (int eval in Enum.GetValues(typeof(StringClass)))
                    {
                        codeclass_key_cross_reference.Add(eval, 0);
                    }
                    int valid_index = 0;
                    int[] class_count_index = null;
                    try
                    {
                        //parse the first row, to get the column header names
                        fields = NanoSSVReader.ConvertCSVLineToArray((string)sec_lines[0]);
                        class_count_index = new int[fields.Length];
                        // Columns 0 and 1 are not class keys, so their slots are never read. A
                        // header that is not a number throws and fails the section.
                        for (index = 2; index < fields.Length; index++)
                        {
                            int key = Convert.ToInt32(fields[index]);
                            // A key that is not a StringClass value gives -1, and that column is
                            // skipped in every row.
                            int list_index = codeclass_key_cross_reference.IndexOfKey(key);
                            class_count_index[index] = list_index;

                            //remember the index of the validcount for processing
                            if (key == 1)
                            {
                                valid_index = index;
                            }
                        }
                    }
                    //catch all exceptions and store last error message
                    catch (Exception exp)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error parsing [{0}] column headers - {1}", tag_name, exp.Message));
                        return false;
                    }
                    for (int i = 1; i < sec_lines.Count; ++i)
                    {
                        string lin = (string)sec_lines[i];
                        fields = NanoSSVReader.ConvertCSVLineToArray(lin);
                        // A code seen on an earlier row is reused, so repeated rows overwrite its
                        // counts instead of adding a second entry.
                        NanoCode nm_dt = (NanoCode)m_Lane.CodeList[fields[0]];
                        SortedList cc_list;
                        if (nm_dt == null)
                        {
                            // Cloning is enough to give each code independent counts, because the
                            // values are boxed ints replaced by SetByIndex, never changed in
                            // place.
                            cc_list = (SortedList)codeclass_key_cross_reference.Clone();
                            NanoCode nm_dt2 = new NanoCode(cc_list);
                            nm_dt2.Key = 1;
                            nm_dt2.Code = fields[0];
                            nm_dt2.GeneName = fields[1];
                            // The code is added before its counts parse. A failing row leaves it
                            // in CodeList with partial counts.
                            m_Lane.CodeList.Add(nm_dt2.Code, nm_dt2);
                            nm_dt = nm_dt2;
                        }
                        try
                        {
                            // A data row wider than the header throws an index error here and
                            // fails the section with its line number.
                            for (index = 2; index < fields.Length; index++)
                            {
                                int count = Convert.ToInt32(fields[index]);
                                int cc_index = class_count_index[index];
                                if (cc_index > -1)
                                {
                                    nm_dt.ClassCountList.SetByIndex(cc_index, count);
                                    if (index == valid_index)
                                    {
                                        nm_dt.ValidCount = count;
                                    }
                                }
                            }
                        }
                        //catch all exceptions and store last error message
                        catch (Exception exp)
                        {
                            this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section line #{1} - {2}", tag_name, i, exp.Message));
                            return false;
                        }
                    }
                }
            }
            //catch all exceptions and store last error message
            catch (Exception exp)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", tag_name, exp.Message));
                return false;
            }
            return true;
        }

        //*************************************************************************************************
        // READ FROM MTX12 for version 1.1
        //*************************************************************************************************
        /// <summary>
        /// Read the Code_Classes SSV section from the current line of the 
        /// <see cref="TalviTo.IO.NanoRCCFile.m_in"/> stream relative
        /// to the current FileVersion (1.1).
        /// </summary>
        /// <returns>True if successful, False if an error occurred
        /// making the 
        /// <see cref="TalviTo.IO.NanoRCCFile.Error"/>
        /// message available.
        /// </returns>
        private bool Read_CodeClassesSection_1_1()
        {
            // *************************
            // move to the Code_Classes section

            string sec_tag = null;
            // Version 1.1 layout: code, gene name, accession, valid count, then class key columns
            // from index 4.
            string tag_name = MTXSectionTags.Code_Classes.ToString();
            String[] fields = null;
            NanoCodeClass nm_cc = null;
            try
            {
                sec_tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sec_tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                if (!sec_tag.Equals(tag_name))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the seventh section tag", tag_name));
                    return false;
                }
                else
                {
                    //*****
                    //read the [Code_Classes} section


                    ArrayList sec_lines = m_in.ReadSection();
                    if (sec_lines.Count == 0)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", tag_name));
                        return false;
                    }
                    nm_cc = new NanoCodeClass();
                    nm_cc.Active = 1;
                    nm_cc.Date = "NA";
                    // This version registers its single code class under key 0, not key 1 as in
                    // 1.0.
                    nm_cc.Key = 0;
                    nm_cc.Name = "CodeClassesSection";
                    nm_cc.Preparer = "NanoIO RCC Reader";
                    m_Lane.CodeClassList.Add(nm_cc.Key, nm_cc);

                    SortedList codeclass_key_cross_reference = new SortedList();
                    int index;
                    foreach (int eval in Enum.GetValues(typeof(StringClass)))
                    {
                        codeclass_key_cross_reference.Add(eval, 0);
                    }
                    int[] class_count_index = null;
                    try
                    {
                        //parse the first row, to get the column header names
                        fields = NanoSSVReader.ConvertCSVLineToArray((string)sec_lines[0]);
                        class_count_index = new int[fields.Length];
                        for (index = 4; index < fields.Length; index++)
                        {
                            int key = Convert.ToInt32(fields[index]);
                            int list_index = codeclass_key_cross_reference.IndexOfKey(key);
                            class_count_index[index] = list_index;
                        }
                    }
                    //catch all exceptions and store last error message
                    catch (Exception exp)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error parsing [{0}] column headers - {1}", tag_name, exp.Message));
                        return false;
                    }
                    for (var i = 1; i < sec_lines.Count; ++i)
                    {
                        string lin = (string)sec_lines[i];
                        fields = NanoSSVReader.ConvertCSVLineToArray(lin);
                        // Every row creates a new code, with no lookup. A repeated code throws at
                        // the Add below, outside the inner try.
                        NanoCode nm_dt = new NanoCode((SortedList)codeclass_key_cross_reference.Clone());
                        nm_dt.Key = 0;
                        nm_dt.Code = fields[0];
                        nm_dt.GeneName = fields[1];
                        nm_dt.Accession = fields[2];
                        try
                        {
                            // ValidCount comes from its own column here, not from the key 1 class
                            // column.
                            nm_dt.ValidCount = Convert.ToInt32(fields[3]);
                            for (index = 4; index < fields.Length; index++)
                            {
                                int count = Convert.ToInt32(fields[index]);
                                int cc_index = class_count_index[index];
                                if (cc_index > -1)
                                {
                                    nm_dt.ClassCountList.SetByIndex(cc_index, count);
                                }
                            }
                        }
                        //catch all exceptions and store last error message
                        catch (Exception exp)
                        {
                            this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section line #{1} - {2}", tag_name, i, exp.Message));
                            return false;
                        }
                        // This is added only after all counts parse, so a failing row is never
                        // stored.
                        m_Lane.CodeList.Add(nm_dt.Code, nm_dt);
                    }
                }
            }
            //catch all exceptions and store last error message
            catch (Exception exp)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", tag_name, exp.Message));
                return false;
            }
            return true;
        }

        //*************************************************************************************************
        // READ FROM MTX14 for version 1.4-1.7
        //*************************************************************************************************
        /// <summary>
        /// Read the Code_Classes SSV section from the current line of the 
        /// <see cref="TalviTo.IO.NanoRCCFile.m_in"/> stream relative
        /// to the current FileVersion (1.4).
        /// </summary>
        /// <returns>True if successful, False if an error occurred
        /// making the 
        /// <see cref="TalviTo.IO.NanoRCCFile.Error"/>
        /// message available.
        /// </returns>
        private bool Read_CodeClassesSection_1_4()
        {
            // move to the Code_Classes section

            string sec_tag = null;
            // Version 1.4 to 1.7 layout: class name, code, gene name, accession, valid count, then
            // class key columns from index 5.
            string tag_name = MTXSectionTags.Code_Classes.ToString();
            String[] fields = null;
            try
            {
                sec_tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(sec_tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
                    return false;
                }
                if (!sec_tag.Equals(tag_name))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the seventh section tag", tag_name));
                    return false;
                }
                else
                {
                    //*****
                    //read the [Code_Classes} section

                    ArrayList sec_lines = m_in.ReadSection();
                    if (sec_lines.Count == 0)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", tag_name));
                        return false;
                    }

                    SortedList codeclass_key_cross_reference = new SortedList();
                    int index;
                    foreach (int eval in Enum.GetValues(typeof(StringClass)))
                    {
                        codeclass_key_cross_reference.Add(eval, 0);
                    }
                    int[] class_count_index = null;
                    try
                    {
                        //parse the first row, to get the column header names
                        fields = NanoSSVReader.ConvertCSVLineToArray((string)sec_lines[0]);
                        class_count_index = new int[fields.Length];
                        for (index = 5; index < fields.Length; index++)
                        {
                            int key = Convert.ToInt32(fields[index]);
                            int list_index = codeclass_key_cross_reference.IndexOfKey(key);
                            class_count_index[index] = list_index;
                        }
                    }
                    //catch all exceptions and store last error message
                    catch (Exception exp)
                    {
                        this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error parsing [{0}] column headers - {1}", tag_name, exp.Message));
                        return false;
                    }
                    for (var i = 1; i < sec_lines.Count; ++i)
                    {
                        string lin = (string)sec_lines[i];
                        fields = NanoSSVReader.ConvertCSVLineToArray(lin);

                        NanoCodeClass nm_cc = null;
                        // Linear search by exact, case-sensitive name, with no break. If two
                        // classes share a name, the last one wins.
                        for (int nm_index = 0; nm_index < m_Lane.CodeClassList.Count; nm_index++)
                        {
                            NanoCodeClass nm = (NanoCodeClass)m_Lane.CodeClassList.GetByIndex(nm_index);
                            if (nm.Name.Equals(fields[0]))
                            {
                                nm_cc = nm;
                            }
                        }
                        if (nm_cc == null)
                        {
                            nm_cc = new NanoCodeClass();
                            nm_cc.Active = 3;
                            nm_cc.Date = "NA";
                            // The new key equals the current count, for example keys {0,1} give 2.
                            // It stays unique only while the existing keys are exactly 0 to
                            // Count-1. Otherwise Add throws and the section fails.
                            nm_cc.Key = m_Lane.CodeClassList.Count;
                            nm_cc.Name = fields[0];
                            nm_cc.Preparer = "NanoIO MTX Reader";
                            m_Lane.CodeClassList.Add(nm_cc.Key, nm_cc);
                        }

                        NanoCode nm_dt = new NanoCode((SortedList)codeclass_key_cross_reference.Clone());
                        nm_dt.ClassKey = nm_cc.Key;
                        // The code's key is its insertion position, so the third code stored gets
                        // key 2.
                        nm_dt.Key = this.m_Lane.CodeList.Count;
                        nm_dt.Code = fields[1];
                        nm_dt.GeneName = fields[2];
                        nm_dt.Accession = fields[3];
                        try
                        {
                            nm_dt.ValidCount = Convert.ToInt32(fields[4]);
                            for (index = 5; index < fields.Length; index++)
                            {
                                int count = Convert.ToInt32(fields[index]);
                                int cc_index = class_count_index[index];
                                if (cc_index > -1)
                                {
                                    nm_dt.ClassCountList.SetByIndex(cc_index, count);
                                }
                            }
                        }
                        //catch all exceptions and store last error message
                        catch (Exception exp)
                        {
                            this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section line #{1} - {2}", tag_name, i, exp.Message));
                            return false;
                        }
                        // A repeated code throws here and is caught by the outer handler, without
                        // a line number.
                        m_Lane.CodeList.Add(nm_dt.Code, nm_dt);
                    }
                }
            }
            //catch all exceptions and store last error message
            catch (Exception exp)
            {
                this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", tag_name, exp.Message));
                return false;
            }
            return true;
        }

        #endregion

        //********************************************** OTHER  **********************************************//

        /// <summary>
        /// Checks to see if the FovList is populated.
        /// Useful for deciding if a lazy read is need when
        /// calling GetFOVList(bool space).
        /// </summary>
        /// <returns>true/false</returns>
        private bool IsFovListPopulated()
        {
            // An empty list counts as unpopulated, so a Fov_Metrics section with only a header
            // line looks unread.
            if ((m_Lane != null) &&
                (m_Lane.FovList != null) &&
                (m_Lane.FovList.Count > 0))
            {
                return true;
            }
            return false;
        }


        //**********************************************  **********************************************//
        #region DetermineMetricsPerFovHeaderNames
        /// <summary>
        /// Determine the Fov_Metrics section header names based on a specified file version.
        /// </summary>
        /// <param name="fileVersion">File version to carry out evaluation against.</param>
        /// <returns>Header name array</returns>
        public static String[] DetermineMetricsPerFovHeaderNames(String fileVersion)
        {
            // Versions are matched as exact strings, so " 2.1" or "2.10" throw. Several versions
            // share a layout: 1.1 and 1.2, 1.4 to 1.7, and 1.9 and 2.0.
            if (fileVersion == "1.0")
            {
                return DetermineMetricsPerFovHeaderNames_1_0();
            }
            else if (fileVersion == "1.1") // inserted reporter length pop/std
            {
                return DetermineMetricsPerFovHeaderNames_1_1();
            }
            else if (fileVersion == "1.2") // No change from 1.1
            {
                return DetermineMetricsPerFovHeaderNames_1_1();
            }
            else if (fileVersion == "1.3")
            {
                return DetermineMetricsPerFovHeaderNames_1_3();
            }
            else if (fileVersion == "1.4") // Added analysis version
            {
                return DetermineMetricsPerFovHeaderNames_1_4();
            }
            else if (fileVersion == "1.5") // Added GEOMETRIC_MEAN and NORMALIZATION_FACTOR
            {
                return DetermineMetricsPerFovHeaderNames_1_4();
            }
            else if (fileVersion == "1.6") // increased BINNING to FOV_VERIFICATION_MODE
            { 
                return DetermineMetricsPerFovHeaderNames_1_4(); 
            }
            else if (fileVersion == "1.7") // IMAGING_OVERSCAN_ROW_COUNT and IMAGING_ROW_OVERLAP are relocated to new sheet
            {
                return DetermineMetricsPerFovHeaderNames_1_4();
            }
            else if (fileVersion == "1.8") // remove FOV_VERIFICATION_MODE to XGEN/TGEN header as summary value
            {
                return DetermineMetricsPerFovHeaderNames_1_5();
            }
            else if (fileVersion == "1.9") //remove REQTHRES from header as summary value and from the Fov_Metrics columns
            {
                return DetermineMetricsPerFovHeaderNames_1_6();
            }
            else if (fileVersion == "2.0") // demonstration capable
            {
                return DetermineMetricsPerFovHeaderNames_1_6();
            }
            else if (fileVersion == "2.1") // version for 342/352/342spot specific
            {
                return DetermineMetricsPerFovHeaderNames_2_1();
            }
            else
            {
                throw new ArgumentException("Invalid FileVersion - " + fileVersion);
            }
        }

        /// <summary>
        /// Determine the Fov_Metrics section header names for File version 1.0.
        /// </summary>
        /// <returns>Header name array</returns>
        public static String[] DetermineMetricsPerFovHeaderNames_1_0()
        {
            // Enum.GetNames orders names by underlying value, so changing enum values reorders the
            // expected columns.
            string[] col_names_1 = Enum.GetNames(typeof(MTXFov_MetricsTags));
            string[] col_names_2 = Enum.GetNames(typeof(MTXFov_PerChannelMetricsTags));
            string[] col_names_3 = Enum.GetNames(typeof(ChannelCode));
            // Scalar columns plus one column per per-channel tag and channel. For example, 5
            // scalars and 3 tags over 4 channels give 5 + 3×4 = 17.
            int total_cols = col_names_1.Length + col_names_2.Length * col_names_3.Length;
            ArrayList al = new ArrayList(total_cols + 1);
            int idx;
            for (idx = 0; idx < col_names_1.Length; idx++)
            {
                al.Add(col_names_1[idx]);
            }
            // Tag-major order: tag P with channels C1 and C2 yields PC1 then PC2 before the next
            // tag starts.
            for (idx = 0; idx < col_names_2.Length; idx++)
            {
                String s1 = col_names_2[idx];
                for (int idx2 = 0; idx2 < col_names_3.Length; idx2++)
                {
                    al.Add(s1 + col_names_3[idx2]);
                }
            }
            string[] col_names_all = new string[total_cols];
            for (int idx3 = 0; idx3 < col_names_all.Length; idx3++)
            {
                col_names_all[idx3] = (string)al[idx3];
            }
            return col_names_all;
        }
        /// <summary>
        /// Determine the Fov_Metrics section header names for File version 1.1.
        /// </summary>
        /// <returns>Header name array</returns>
        public static String[] DetermineMetricsPerFovHeaderNames_1_1()
        {
            // Versions 1.1 and 1.2 build their names from the 1.1 tag enums through the shared
            // generic builder.
            return DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_1), typeof(MTXFov_PerChannelMetricsTags_1_1));
        }

        #endregion

    }
}
