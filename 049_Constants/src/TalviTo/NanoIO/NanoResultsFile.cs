/*
 * Reads and writes a text results file for one field of view: a header of key=value tags between
 * two lines that start with a double quote, with the second of those lines listing the columns,
 * followed by one comma-separated row per spot. Read opens the file, collects the header tags into
 * a sorted list, fills m_Header with a header reader chosen by file version, then groups the spot
 * rows by reporter into m_FOV. Write rebuilds the same layout from m_Header and m_FOV. ExportFovTo
 * folds the loaded FOV into per-FOV and per-code metrics held by a lane. The private steps report
 * failure by returning false and leaving a message in m_Error.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using TalviTo.IO;
using TalviTo.NanoCore;
using TalviTo.Utilities;

namespace TalviTo.NanoIO
{
    /// <summary>
    /// Holds one results file's path, header, column names and FOV. Disposing it also disposes the
    /// header and FOV it holds at that time, including any passed in through SetHeader or SetFOV.
    /// </summary>
    public class NanoResultsFile : IDisposable
    {
        #region Class Members

        /// <summary>
        /// Last error or status message. ReadData_1_1 writes a prefix here even when it succeeds,
        /// so a non-empty value doesn't by itself mean failure; the bool results are what signal
        /// success.
        /// </summary>
        private string m_Error = "";
        /// <summary>
        /// Opened by Read and shared by ItemizeHeaderTags and the ReadData methods: the data
        /// readers continue from the line after the column definitions, where header itemizing
        /// stopped. Read's finally block closes it.
        /// </summary>
        private StreamReader m_Reader = null;
        /// <summary>
        /// Created by Write and used by WriteHeader and then WriteData; it is closed at the end of
        /// Write, so those two methods only work while Write is running.
        /// </summary>
        private StreamWriter m_out;

        /// <summary>
        /// Column names taken from the header's column line. Entries are only ever added, so a
        /// second Read or SetColumns call appends to the existing list.
        /// </summary>
        private ArrayList m_ColumnNames = new ArrayList();
        /// <summary>
        /// Tag name to raw value, filled by ItemizeHeaderTags. It is null until that runs, and
        /// FindHeaderTagValue depends on it.
        /// </summary>
        private SortedList m_ItemizedHeaderTags = null;

        private String m_FileName;
        private String m_FilePath;
        private NanoResultsHeader m_Header;
        /// <summary>
        /// Target of the spot rows when reading, and the source for WriteData and ExportFovTo.
        /// </summary>
        private NanoFOV m_FOV;

        #endregion

        #region Constructors, destructors and Dispose

        /// <summary>
        /// Only records the path; nothing is opened here. The file name is taken from FileInfo only
        /// for a non-empty path and stays null otherwise. A fresh header and FOV are created so
        /// their getters return objects before any Read.
        /// </summary>
        public NanoResultsFile(string FilePath)
        {
            m_FilePath = FilePath;
            if (!string.IsNullOrEmpty(FilePath))
            {
                FileInfo fi = new FileInfo(FilePath);
                m_FileName = fi.Name;
            }

            m_Header = new NanoResultsHeader();
            m_FOV = new NanoFOV();
        }

        /// <summary>
        /// Clears the column names, then disposes the header and FOV. Because the setters replace
        /// those references, objects supplied from outside are disposed along with this file.
        /// </summary>
        private void Cleanup()
        {
            if (m_ColumnNames != null)
            {
                m_ColumnNames.Clear();
                IDisposable disposable = m_ColumnNames as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

            if (m_Header != null) { m_Header.Dispose(); }
            if (m_FOV != null) { m_FOV.Dispose(); }
        }

        #endregion

        #region public interface and helpers

        public string GetError()
        {
            return m_Error;
        }

        public void SetError(string value)
        {
            m_Error = value;
        }

        public string GetFileName()
        {
            return m_FileName;
        }

        public void SetFileName(string value)
        {
            m_FileName = value;
        }

        public string GetFilePath()
        {
            return m_FilePath;
        }

        public void SetFilePath(string value)
        {
            m_FilePath = value;
        }

        public NanoResultsHeader GetHeader()
        {
            return m_Header;
        }

        public void SetHeader(NanoResultsHeader value)
        {
            m_Header = value;
        }

        public ArrayList GetColumns()
        {
            return m_ColumnNames;
        }

        /// <summary>
        /// Appends to the current list and does not replace it. If the field was nulled, a new list
        /// is created first.
        /// </summary>
        public void SetColumns(ArrayList values)
        {
            if (m_ColumnNames == null)
                m_ColumnNames = new ArrayList();

            m_ColumnNames.AddRange(values);
        }

        public NanoFOV GetFOV()
        {
            return m_FOV;
        }

        /// <summary>
        /// Null FOVs and FOVs with no channels are ignored, and the previous FOV is kept.
        /// </summary>
        public void SetFOV(NanoFOV value)
        {
            if (value != null && value.GetChannelCount() > 0)
                m_FOV = value;
        }

        /// <summary>
        /// Truncates or creates the file at m_FilePath. Data rows are written only if the header
        /// succeeded, and the writer is closed either way. WriteHeader and WriteData catch their
        /// own exceptions, but an exception from opening the file is not caught here and propagates
        /// to the caller.
        /// </summary>
        public bool Write()
        {
            m_out = new StreamWriter(m_FilePath, false);
            bool ret = WriteHeader();

            if (ret) 
                ret = WriteData();

            m_out.Close();
            (m_out as IDisposable).Dispose();

            return ret;
        }

        /// <summary>
        /// Runs ReadHeader and, unless only the header is requested, the data reader that matches
        /// the header's file version. Any exception in this method, including failure to open the
        /// file, is reported as a FileVersion parsing failure.
        /// </summary>
        public bool Read(bool bHeaderOnly)
        {
            bool ret = true;

            try
            {
                m_Reader = new StreamReader(m_FilePath);

                if (!ReadHeader())
                    return false;

                if (bHeaderOnly)
                    return true;

                // The version string is parsed as a float, so "1.3" gives 1.3f and takes the first
                // branch. "1.0" picks ReadData. Values below 1.0 or strictly between 1.0 and 1.1,
                // such as "1.05", are rejected as unknown.
                float version = Convert.ToSingle(m_Header.GetFileVersion());

                if (version > 1.1f)
                {
                    ret = ReadData_1_1();
                }
                else if (version == 1.1f)
                {
                    ret = ReadData_1_1();
                }
                else if (version == 1.0f)
                {
                    ret = ReadData();
                }
                else
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                      "Unknown file format");
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                  string.Concat("Parsing of FileVersion failed - ", ex.Message));
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns above, so the reader is always
                // closed once it was opened.
                if (m_Reader != null)
                    m_Reader.Close();
            }

            return ret;
        }

        /// <summary>
        /// Looks up or creates the lane's metrics entry for this FOV's ID, copies quality outputs
        /// from the header, then walks every reporter and spot to count spots per channel, collect
        /// intensity statistics for fiducials (class -2) and for reporters of class above zero,
        /// measure reporter lengths and update class and valid counts on the FOV and on the lane's
        /// code entry. Returns false with m_Error set if the existing entry is null, if there are
        /// no reporters, or if any exception occurs.
        /// </summary>
        public bool ExportFovTo(NanoLane lane)
        {
            // not allocated here - do not dispose of them - owned by the lane
            NanoFovMetrix fov;
            NanoParameter p; 

            // locals
            int i; 

            // local objects
            try
            {
                // Channel slots 0 to 3 are B, G, Y and R in that order. The same order is used by
                // colors, by the switch below and by the per-channel arrays on fov.
                const int iChannels = 4;
                IncStat stats_deltaX = new IncStat();
                int[] spot_counts = new int[iChannels];
                IncStat[] fiduc_iStat = new IncStat[iChannels];
                IncStat[] reporter_iStat = new IncStat[iChannels];

                for (i = 0; i < iChannels; ++i)
                {
                    spot_counts[i] = 0;
                    fiduc_iStat[i] = new IncStat();
                    reporter_iStat[i] = new IncStat();
                }

                ArrayList colors = new ArrayList();
                colors.Add("B"); colors.Add("G"); colors.Add("Y"); colors.Add("R");

                int id = m_FOV.GetID();
                fov = null;
                // An existing entry is reused, so values not reset below, such as ClassCountList,
                // add to what the entry already holds. A key that is present but mapped to null
                // stops the export.
                if (lane.FovList.ContainsKey(id))
                {
                    fov = (NanoFovMetrix)lane.FovList[id];
                    if (fov == null)
                    {
                        m_Error = string.Format("No fov metrics to tabulate");
                        return false;
                    }
                }
                else
                {
                    fov = new NanoFovMetrix();
                    lane.FovList.Add(id, fov);
                }

                // transfer essential fov properties
                fov.Coords.X = 0.0d;
                fov.Coords.Y = 0.0d;
                fov.Coords.Z = 0.0d;
                fov.FiducialCount = 0;
                fov.ID = id;
                fov.ValidCount = 0;

                #region transfer fov quality metric properties

                // Each quality output is copied only if the header holds it, so a missing output
                // leaves fov's previous or default value.
                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FovClass.ToString());
                if (p != null) { fov.FovClass = Convert.ToInt32(p.Value); }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.registered.ToString());
                // Must come after FovClass is read: an unregistered FOV overrides that class with
                // -1.
                if (p != null)
                {
                    fov.Registered = Convert.ToBoolean(p.Value) ? 1 : 0;
                    if (fov.Registered < 1)
                        fov.FovClass = -1;
                }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FocusQuality.ToString());
                if (p != null) { fov.FocusQuality = Convert.ToSingle(p.Value); }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FiducialLocalizationPopAvg.ToString());
                if (p != null) { fov.FiducialLocalizationPopAvg = Convert.ToSingle(p.Value); }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FiducialNIRPctAvgDevPopAvg.ToString());
                if (p != null) { fov.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(p.Value); }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FiducialNIRPctStdDevPopAvg.ToString());
                if (p != null) { fov.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(p.Value); }

                p = m_Header.GetAlgorithmOutput(Constants.NIPOutputTags.FiducialPreLocalizationPopAvg.ToString());
                if (p != null) { fov.FiducialPreLocalizationPopAvg = Convert.ToSingle(p.Value); }

                // Per-channel outputs are looked up by base name plus channel letter, for example
                // "AIMObserved" + "G" for slot 1.
                for (i = 0; i < colors.Count; ++i)
                {
                    string channel = (string)colors[i];

                    p = m_Header.GetAlgorithmOutput("AIMObserved" + channel);
                    if (p != null) { fov.AIMObserved[i] = Convert.ToSingle(p.Value); }

                    p = m_Header.GetAlgorithmOutput("BackgroundLaplacianStd" + channel);
                    if (p != null) { fov.BackgroundLaplacianStd[i] = Convert.ToSingle(p.Value); }

                    p = m_Header.GetAlgorithmOutput("BackgroundIntensityAvg" + channel);
                    if (p != null) { fov.BackgroundIntensityAvg[i] = Convert.ToSingle(p.Value); }

                    p = m_Header.GetAlgorithmOutput("BackgroundIntensityStd" + channel);
                    if (p != null) { fov.BackgroundIntensityStd[i] = Convert.ToSingle(p.Value); }
                }

                #endregion

                #region transfer fov dotStat properties

                ArrayList reporters = m_FOV.GetReporters();
                if (reporters == null)
                {
                    m_Error = string.Format("No reporters to tabulate");
                    return false;
                }

                // Fiducial reporters are counted and then skipped. Reporters with a class below 1
                // are only counted. Only class 1 and above contribute lengths and per-code counts.
                foreach (NanoReporter reporter in reporters)
                {
                    int iClassID = reporter.GetClassID();
                    SortedList spots = reporter.GetSpots();

                    for (int spot_index = 0; spot_index < spots.Count; ++spot_index)
                    {
                        NanoSpot spot = (NanoSpot)spots.GetByIndex(spot_index);
                        TalviTo.IO.Constants.ChannelCode channelN = spot.GetChannelID();

                        int channel = 0;
                        // A channel code outside B, G, Y and R leaves channel at 0, so such spots
                        // are counted as blue.
                        switch (channelN)
                        {
                            case TalviTo.IO.Constants.ChannelCode.B: channel = 0; break;
                            case TalviTo.IO.Constants.ChannelCode.G: channel = 1; break;
                            case TalviTo.IO.Constants.ChannelCode.Y: channel = 2; break;
                            case TalviTo.IO.Constants.ChannelCode.R: channel = 3; break;
                        }

                        spot_counts[channel]++;

                        // Spots of class 0 or of negative classes other than -2 are counted in
                        // spot_counts but are kept out of both intensity statistics.
                        if (iClassID == -2)
                            fiduc_iStat[channel].Include(spot.GetIntensityBS());
                        else if (iClassID > 0)
                            reporter_iStat[channel].Include(spot.GetIntensityBS());
                    }

                    int count = (int)fov.ClassCountList[iClassID];
                    fov.ClassCountList[iClassID] = (count + 1);

                    if (iClassID == -2)
                    {
                        int fiduc_count = fov.FiducialCount;
                        fov.FiducialCount = ++fiduc_count;
                        continue;
                    }

                    if (iClassID < 1)
                        continue;

                    // Length is the distance from the first to the last spot in the sorted list.
                    // For example, a squared distance of 25 adds 5. Single-spot reporters and zero
                    // distances add nothing.
                    if (spots.Count > 1)
                    {
                        float dX = ((NanoSpot)spots.GetByIndex(0)).GetDistanceSquared((NanoSpot)spots.GetByIndex(spots.Count - 1));
                        if (dX > 0.0) 
                            stats_deltaX.Include((float)Math.Sqrt(dX));
                    }

                    string code = reporter.GetCode();
                    // Codes not found in lane.CodeList skip the per-code counts and the valid
                    // counts.
                    NanoCode nc = (NanoCode)lane.CodeList[code];
                    if (nc != null)
                    {
                        count = (int)nc.ClassCountList[iClassID];
                        nc.ClassCountList[iClassID] = (count + 1);

                        // A reporter is valid only when it is class 1 and its FOV is registered.
                        // Both the code's count and the FOV's count are increased. The per-code
                        // counts are never reset here, so they add up across FOVs.
                        if (iClassID == 1 && fov.Registered != 0)
                        {
                            int num_valid = nc.ValidCount;
                            nc.ValidCount = ++num_valid;

                            int valid_count = fov.ValidCount;
                            fov.ValidCount = ++valid_count;
                        }
                    }
                }

                // Copies the per-channel totals and the average and standard deviation of the
                // accumulated values into the slot-indexed arrays on fov.
                for (i = 0; i < spot_counts.Length; ++i)
                {
                    fov.SpotCounts[i] = spot_counts[i];

                    fov.FiducialIntensityAvg[i] = (float)fiduc_iStat[i].ToAvg();
                    fov.FiducialIntensityStd[i] = (float)fiduc_iStat[i].ToStd();

                    fov.ReporterIntensityAvg[i] = (float)reporter_iStat[i].ToAvg();
                    fov.ReporterIntensityStd[i] = (float)reporter_iStat[i].ToStd();
                }

                fov.ReporterLengthPopAvg = (float)stats_deltaX.ToAvg();
                fov.ReporterLengthPopStd = (float)stats_deltaX.ToStd();

                #endregion
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), 
                                                  string.Format("Error converting dotStats - {0}", ex.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns "" both for a missing tag and for a tag whose value is empty. Callers use
        /// IsNullOrEmpty, so the two cases are treated the same. ItemizeHeaderTags must have run
        /// first.
        /// </summary>
        private string FindHeaderTagValue(string name)
        {
            int index = m_ItemizedHeaderTags.IndexOfKey(name);
            if (index > -1)
                return (string)m_ItemizedHeaderTags.GetByIndex(index);

            return "";
        }

        /// <summary>
        /// Reads lines until the second line that starts with a double quote and stores each
        /// name=value line in m_ItemizedHeaderTags. That closing line holds the column definitions.
        /// Fails on an empty line, an empty tag name, a duplicate tag (SortedList.Add throws),
        /// reaching the end of the file without the closing quote line, or fewer than two columns.
        /// </summary>
        private bool ItemizeHeaderTags()
        {
            bool invalidEOF = false;
            bool segValid = false;

            try
            {
                string line = null;
                m_ItemizedHeaderTags = new SortedList();

                while ((line = m_Reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                          "Empty line found in Header");
                        return false;
                    }

                    if (line[0] == '\"')
                    {
                        if (segValid == true)
                        {
                            // second double quote - we're done
                            invalidEOF = true;
                            break;
                        }
                        segValid = true;
                    }
                    else
                    {
                        // Lines that do not split into exactly two parts are skipped. This covers
                        // "</header>" and any value that itself contains '='. Such lines are kept
                        // whether or not the opening quote line has been seen.
                        string[] s = line.Split('=');
                        if (s.Length == 2)
                        {
                            if (!string.IsNullOrEmpty(s[0]))
                                m_ItemizedHeaderTags.Add(s[0], s[1]);
                            else
                            {
                                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                                  "Invalid header entry found");
                                return false;
                            }
                        }
                    }
                }

                if (invalidEOF == false)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                      "Invalid end of header found");
                    return false;
                }

                // to active line - col defs
                string[] colNames = line.Split(new char[] { ',' });
                // The last field is dropped because the column line ends with a comma. For the
                // line WriteHeader produces, the 14 fields give count 13, and the kept names start
                // with the lone quote character and end with StringClass.
                int count = colNames.Length - 1;
                if (count < 2)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                      "Invalid column header count");
                    return false;
                }

                for (int i = 0; i < count; i++)
                {
                    m_ColumnNames.Add(colNames[i]);
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                  ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefers the softwareVersion tag and falls back to version. Returns "" when neither is
        /// present.
        /// </summary>
        private string ParseSWVersion()
        {
            string value = FindHeaderTagValue("softwareVersion"); // 1.1
            if (!string.IsNullOrEmpty(value))
                return value;

            value = FindHeaderTagValue("version"); // 1.0
            if (!string.IsNullOrEmpty(value))
                return value;

            return "";
        }

        /// <summary>
        /// The fileVersion tag replaces the header's version only when the tag is present. Only the
        /// exact strings "1.2" and "1.3" use ReadHeader_1_2. Every other value, including "1.0",
        /// "1.1" or a missing tag, goes to ReadHeader_1_1. An itemizing error is wrapped with an
        /// "Invalid header" prefix.
        /// </summary>
        private bool ReadHeader()
        {
            try
            {
                if (ItemizeHeaderTags() == false)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                      string.Format("Invalid header - {0}", m_Error));
                    return false;
                }

                string value = FindHeaderTagValue("fileVersion");
                if (!string.IsNullOrEmpty(value))
                    m_Header.SetFileVersion(value);

                if (m_Header.GetFileVersion().Equals("1.3"))
                {
                    ReadHeader_1_2();
                }
                else if (m_Header.GetFileVersion().Equals("1.2"))
                {
                    ReadHeader_1_2();
                }
                else
                {
                    ReadHeader_1_1();
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                  ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills outputs from their defaults and overrides each one from a tag with the same name.
        /// It then sets every user parameter to its default and maps only six tag names
        /// (useFiducials, useBleedThroughFilter and so on) onto user parameter names.
        /// </summary>
        private void ReadHeader_1_1()
        {
            string value = ParseSWVersion();
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().SetSoftwareVersion(value);

            NIPOutputSectionTags outputDefs = new NIPOutputSectionTags();
            foreach (NanoParameter output in outputDefs.m_Tags)
            {
                output.Value = output.ValueDef;
                value = FindHeaderTagValue(output.Tag);
                if (!string.IsNullOrEmpty(value))
                    output.Value = value;

                m_Header.AddAlgorithmOutput(output);
            }

            // Each character is one channel number, so "0123" adds channels 0, 1, 2 and 3. A
            // non-digit character throws, and ReadHeader reports the failure.
            string activeChannels = FindHeaderTagValue("activeChannels");
            int count = 0;
            if (activeChannels.Length > 0)
            {
                do
                {
                    string sValue = string.Format("{0}", activeChannels[count]);
                    m_Header.GetAlgorithmOptions().AddActiveChannel(Convert.ToInt32(sValue));
                    ++count;
                } while (count < activeChannels.Length);
            }

            NIPParameterSectionTags userDefs = new NIPParameterSectionTags();
            foreach (NanoParameter param in userDefs.m_Tags)
            {
                param.Value = param.ValueDef;
                m_Header.GetAlgorithmOptions().AddUserParameter(param);
            }

            value = FindHeaderTagValue("useFiducials");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.FiducalsPresent.ToString()).Value = value;

            value = FindHeaderTagValue("useBleedThroughFilter");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.FilterBleedThrough.ToString()).Value = value;

            value = FindHeaderTagValue("maxSegPerCh");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.MaxSegPerCh.ToString()).Value = value;

            value = FindHeaderTagValue("maxStringSize");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.MaxStringSize.ToString()).Value = value;

            value = FindHeaderTagValue("spotToSpotMin");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.SpotToSpotMin.ToString()).Value = value;

            value = FindHeaderTagValue("spotToSpotMax");
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().GetUserParameter(Constants.NIPParameterTags.SpotToSpotMax.ToString()).Value = value;
        }

        /// <summary>
        /// Unlike ReadHeader_1_1, user parameters are read from tags named after each parameter's
        /// own Tag, which is the layout WriteHeader produces. Parameters and outputs with missing
        /// or empty tags get their defaults.
        /// </summary>
        private void ReadHeader_1_2()
        {
            string value = ParseSWVersion();
            if (!string.IsNullOrEmpty(value))
                m_Header.GetAlgorithmOptions().SetSoftwareVersion(value);

            value = FindHeaderTagValue("activeChannels");
            if (!string.IsNullOrEmpty(value))
            {
                int count = 0;
                if (value.Length > 0)
                {
                    do
                    {
                        string sValue = string.Format("{0}", value[count]);
                        m_Header.GetAlgorithmOptions().AddActiveChannel(Convert.ToInt32(sValue));
                        ++count;
                    } while (count < value.Length);
                }
            }

            NIPParameterSectionTags userDefs = new NIPParameterSectionTags();
            foreach (NanoParameter param in userDefs.m_Tags)
            {
                value = FindHeaderTagValue(param.Tag);
                if (!string.IsNullOrEmpty(value))
                    param.Value = value;
                else
                    param.Value = param.ValueDef;

                m_Header.GetAlgorithmOptions().AddUserParameter(param);
            }

            NIPOutputSectionTags outputDefs = new NIPOutputSectionTags();
            foreach (NanoParameter output in outputDefs.m_Tags)
            {
                value = FindHeaderTagValue(output.Tag);
                if (!string.IsNullOrEmpty(value))
                    output.Value = value;
                else
                    output.Value = output.ValueDef;

                m_Header.AddAlgorithmOutput(output);
            }
        }

        /// <summary>
        /// Reads version 1.0 spot rows. The leading comma leaves field 0 empty. Fields 1 to 11 are
        /// FOV ID, spot ID, channel letter, code, code index, intensity, background-subtracted
        /// intensity, area, reporter ID, quoted centroid and distance. No class ID is read.
        /// </summary>
        private bool ReadData()
        {
            try
            {
                string line = null;
                string[] colData = null;
                string sDotCoords = "";
                string[] dotCoord = null;
                SortedList reporters = new SortedList();
              
                //Now Reading Spots
                while ((line = m_Reader.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(line))
                        continue;

                    colData = line.Split(new char[] { ',' });
                    // Only rows with fewer than two fields are rejected here. Shorter rows that
                    // pass this check throw when indexed, and the catch below turns that into
                    // false.
                    if (colData.Length < 2)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(),
                                                          "Invalid column count for spot entry");
                        return false;
                    }

                    // Every row sets the FOV ID, so the last row read decides it.
                    m_FOV.SetID(Convert.ToInt32(colData[1]));

                    NanoSpot spot = new NanoSpot();

                    spot.SetID(Convert.ToInt32(colData[2]));
                    // Convert.ToChar needs a string of exactly one character, so a channel field
                    // of any other length throws.
                    spot.SetChannelIDAscii(Convert.ToChar(colData[3]));
                    spot.SetCodeIndex(Convert.ToInt32(colData[5]));
                    spot.SetIntensity(Convert.ToUInt32(colData[6]));
                    spot.SetIntensityBS(Convert.ToUInt32(colData[7]));
                    spot.SetArea(Convert.ToUInt32(colData[8]));
                    spot.SetReporterID(Convert.ToInt32(colData[9]));
                    spot.SetDistance2Spot(Convert.ToSingle(colData[11]));

                    sDotCoords = colData[10];
                    // Strips the surrounding quotes. For example, "\"12.5x30\"" becomes "12.5x30"
                    // and splits on 'x' into X 12.5 and Y 30. Any other shape leaves the centroid
                    // unset.
                    sDotCoords = sDotCoords.Substring(1, sDotCoords.Length - 2);
                    dotCoord = sDotCoords.Split('x');
                    if (dotCoord.Length == 2)
                    {
                        spot.SetCentroidX(Convert.ToSingle(dotCoord[0]));
                        spot.SetCentroidY(Convert.ToSingle(dotCoord[1]));
                    }
                    
                    // Spots are grouped by reporter ID. The reporter's code comes from the first
                    // row seen for that ID.
                    if (!reporters.ContainsKey(spot.GetReporterID()))
                    {
                        NanoReporter reporter = new NanoReporter();
                        reporter.SetID(spot.GetReporterID());
                        reporter.SetCode(colData[4]);
                        reporter.AddSpot(spot);
                        reporters.Add(spot.GetReporterID(), reporter);
                    }
                    else
                    {
                        ((NanoReporter)reporters[spot.GetReporterID()]).AddSpot(spot);
                    }
                }
            
                // SortedList.Values yields reporters in ascending reporter ID order, so that is
                // the order in which they are added to the FOV.
                foreach (NanoReporter reporter in reporters.Values)
                {
                    m_FOV.AddReporter(reporter);
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                return false;
            }
               
            return true;
        }

        /// <summary>
        /// Same row layout as ReadData plus field 12, the reporter class ID. That field is read
        /// only from the first row of each reporter, and later rows of the same reporter are not
        /// checked against it.
        /// </summary>
        private bool ReadData_1_1()
        {
            m_Error = string.Format("NanoResultsFile::ReadData_1_1 - ");

            try
            {
                string line = null;
                string[] colData = null;
                string sDotCoords = "";
                string[] dotCoord = null;
                SortedList reporters = new SortedList();

                //Now Reading Spots
                while ((line = m_Reader.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(line))
                        continue;

                    colData = line.Split(new char[] { ',' });
                    if (colData.Length < 2)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), 
                                                          "Invalid column count for spot entry");
                        return false;
                    }

                    m_FOV.SetID(Convert.ToInt32(colData[1]));

                    NanoSpot spot = new NanoSpot();

                    spot.SetID(Convert.ToInt32(colData[2]));
                    spot.SetChannelIDAscii(Convert.ToChar(colData[3]));
                    spot.SetCodeIndex(Convert.ToInt32(colData[5]));
                    spot.SetIntensity(Convert.ToUInt32(colData[6]));
                    spot.SetIntensityBS(Convert.ToUInt32(colData[7]));
                    spot.SetArea(Convert.ToUInt32(colData[8]));
                    spot.SetReporterID(Convert.ToInt32(colData[9]));
                    spot.SetDistance2Spot(Convert.ToSingle(colData[11]));

                    sDotCoords = colData[10];
                    sDotCoords = sDotCoords.Substring(1, sDotCoords.Length - 2);
                    dotCoord = sDotCoords.Split('x');
                    if (dotCoord.Length == 2)
                    {
                        spot.SetCentroidX(Convert.ToSingle(dotCoord[0]));
                        spot.SetCentroidY(Convert.ToSingle(dotCoord[1]));
                    }

                    if (!reporters.ContainsKey(spot.GetReporterID()))
                    {
                        NanoReporter reporter = new NanoReporter();
                        reporter.SetID(spot.GetReporterID());
                        reporter.SetCode(colData[4]);
                        reporter.AddSpot(spot);
                        reporter.SetClassID(Convert.ToInt32(colData[12]));
                        reporters.Add(spot.GetReporterID(), reporter);
                    }
                    else
                    {
                        ((NanoReporter)reporters[spot.GetReporterID()]).AddSpot(spot);
                    }
                }

                foreach (NanoReporter reporter in reporters.Values)
                {
                    m_FOV.AddReporter(reporter);
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one row per spot, grouped by reporter in the FOV's list order. Field positions
        /// match those read by ReadData_1_1. A null reporter list or a null spot list writes
        /// nothing for that level.
        /// </summary>
        private bool WriteData()
        {
            try
            {
                string holdString = "";

                holdString = m_FOV.GetID().ToString();
                ArrayList reporters = m_FOV.GetReporters();
                int rCount = 0;
                
                if (reporters != null)
                    rCount = reporters.Count;

                for (int rIndex = 0; rIndex < rCount; rIndex++)
                {
                    NanoReporter reporter = (NanoReporter)reporters[rIndex];

                    string strReporterID = reporter.GetID().ToString();
                    string strClassID = reporter.GetClassID().ToString();
                    SortedList spots = reporter.GetSpots();
                    int sCount = 0;
                    if (spots != null) { sCount = spots.Count; }

                    for (int sIndex = 0; sIndex < sCount; sIndex++)
                    {
                        NanoSpot spot = (NanoSpot)spots.GetByIndex(sIndex);

                        // The leading comma makes field 0 empty and the trailing comma ends each
                        // row, matching the reader, which starts at index 1.
                        m_out.Write(",");
                        m_out.Write(holdString); m_out.Write(",");
                        m_out.Write(spot.GetID().ToString()); m_out.Write(",");
                        m_out.Write(spot.GetChannelID().ToString()); m_out.Write(",");
                        m_out.Write(reporter.GetCode()); m_out.Write(",");
                        m_out.Write(spot.GetCodeIndex().ToString()); m_out.Write(",");
                        m_out.Write(spot.GetIntensity().ToString()); m_out.Write(",");
                        m_out.Write(spot.GetIntensityBS().ToString()); m_out.Write(",");
                        m_out.Write(spot.GetArea().ToString()); m_out.Write(",");
                        m_out.Write(strReporterID); m_out.Write(",\"");
                        // The centroid is written inside quotes as XxY with up to two decimals,
                        // for example 12.5 and 30.0 give "12.5x30". The distance keeps up to three
                        // decimals.
                        m_out.Write(spot.GetCentroidX().ToString("0.##"));
                        m_out.Write("x");
                        m_out.Write(spot.GetCentroidY().ToString("0.##")); m_out.Write("\",");
                        m_out.Write(spot.GetDistance2Spot().ToString("0.###")); m_out.Write(",");
                        m_out.Write(strClassID);
                        m_out.WriteLine(",");
                    }
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the header block that ItemizeHeaderTags and ReadHeader_1_2 expect: a
        /// quote-prefixed opening line, name=value tags, a "&lt;/header&gt;" line that the reader
        /// skips, then the quote-prefixed column line that ends the header.
        /// </summary>
        private bool WriteHeader()
        {
            try
            {
                m_out.WriteLine("\"<header>");
                m_out.WriteLine("fileVersion={0}", m_Header.GetFileVersion());
                m_out.WriteLine("softwareVersion={0}", m_Header.GetAlgorithmOptions().GetSoftwareVersion());

                string activeChannels = "";
                int count = 0;

                // Channel numbers are joined with no separator, for example 0, 1, 2, 3 becomes
                // "0123", which the header readers split back one character at a time.
                while ( count < m_Header.GetAlgorithmOptions().GetChannelCount())
                {
                    activeChannels = activeChannels + string.Format("{0}",m_Header.GetAlgorithmOptions().GetActiveChannel(count));
                    ++count;
                } 
                m_out.WriteLine("activeChannels={0}", activeChannels);

                // Parameters and outputs are written under their own Tag names, so a 1.2 or 1.3
                // reader maps them back one to one.
                foreach (NanoParameter param in m_Header.GetAlgorithmOptions().UserParameters)
                {
                    m_out.WriteLine("{0}={1}", param.Tag, param.Value);
                }

                foreach (NanoParameter output in m_Header.AlgorithmOutputs)
                {
                    m_out.WriteLine("{0}={1}", output.Tag, output.Value);
                }

                m_out.WriteLine("</header>");

                // The leading quote closes the header for the reader, and the trailing comma is
                // the one ItemizeHeaderTags removes when counting columns.
                string holder = "\",fov,Dot#,Channel,Code,CodeIndex,Intensity,Intensity-chMean,Area,StringIndex,DotCoord,Dist2dot,StringClass,";
                m_out.WriteLine(holder);

            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                return false;
            }

            return true;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the disposing path does any work, and it runs Cleanup. When disposing is false
        /// nothing is released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // cleanup locals
                Cleanup();
            }
        }

        /// <summary>
        /// Runs Cleanup through Dispose(true) and then suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
