/*
 * Reads an APF algorithm-parameter file into a NanoAlgorithmOptions object. Read checks the path,
 * then ReadCore opens the file with NanoSSVReader and reads four sections in turn. AlgReporter
 * lines are matched against the NIPParameterTags names, set typed options, and are kept as user
 * parameters; ChannelTransform and BldThrMap lines are collected and turned into matrices
 * afterwards. The ICCC, Registration and SpotDensityLimit sections are parsed into name/value
 * lists and copied into the options' keys. Every failure sets Error and makes Read return false,
 * and options filled before the failure stay in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalviTo.IO;
using TalviTo.NanoIO;
using TalviTo.NanoCore;
using System.Collections;
using System.Text.RegularExpressions;

namespace TalviTo.NanoIO
{
    public class NanoAPFFile : IDisposable
    {
        /// <summary>
        /// Holds the message of the latest failure. A later successful Read leaves it as it was.
        /// </summary>
        private String m_Error;
        private String m_FilePath;
        private bool m_Disposed;
        private String m_Version;
        private NanoAlgorithmOptions m_Parameters;

        public NanoAPFFile(String filepath)
        {
            m_Error = "";
            m_Version = "";
            m_FilePath = filepath;
            m_Parameters = new NanoAlgorithmOptions();
        }


        /// <summary>
        /// Only marks the object as disposed. The file reader is opened and closed inside ReadCore,
        /// so no reader is kept open between calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_Disposed = true;
        }
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public String Error
        {
            get { return m_Error; }
        }

        public String FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        public String FileVersion
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public NanoAlgorithmOptions Parameters
        {
            get { return m_Parameters; }
            set { m_Parameters = value; }
        }


        private bool HandleBleedThrough(ArrayList bleedThroughEntries)
        {
            // [BldThrMap]
            // BldThrMapG-relativeB=2.266e-02
            // BldThrMapG-relativeR=3.169e-01
            // BldThrMapG-relativeY=6.050e-01
            // BldThrMapY-relativeB=0.000e+00
            // BldThrMapY-relativeR=0.000e+00
            // BldThrMapY-relativeG=0.000e+00
            // BldThrMapR-relativeB=0.000e+00
            // BldThrMapR-relativeY=0.000e+00
            // BldThrMapR-relativeG=0.000e+00
            // BldThrMapB-relativeG=-2.177e-01
            // BldThrMapB-relativeY=-2.147e-01
            // BldThrMapB-relativeR=-6.000e-01

            String expectedNamePrefix = "BldThrMap";
            // Letter positions in this string give the matrix indices: B is 0, G is 1, Y is 2 and
            // R is 3.
            String channels = "BGYR";

            float[,] matrix = new float[4, 4];
            foreach (DictionaryEntry entry in bleedThroughEntries)
            {
                String name = (String)entry.Key;
                // For a key such as BldThrMapG-relativeB, the letter right after the prefix (G)
                // picks the row and the last letter (B) picks the column, giving row 1, column 0.
                String sBaseChannel = name.Substring(expectedNamePrefix.Length, 1);
                String sBleedChannel = name.Substring(name.Length - 1, 1);
                // SimpleAnalyzer has some weird logic in a loop to find the correct matrix index;
                // we are not going to go that route, because it is not correct.  For instance, 
                // worst case if the ini lines are in a weird order.  The loop should break when
                // the letter is found, but the first and second half of color list just says
                // find a blank.  So a string like "|abcdef| B | ghijkl" would return 6 for 'g'
                // instead of 1.  So let's treat it like an assoc array.
                int rowIndex = channels.IndexOf(sBaseChannel);
                int colIndex = channels.IndexOf(sBleedChannel);
                // Keys with an unknown letter, or with the same letter at both ends, are skipped,
                // so the diagonal and any pair with no line stay 0.
                if (rowIndex >= 0 && colIndex >= 0 && rowIndex != colIndex)
                {
                    // Values are parsed with the invariant culture, so 2.266e-02 reads the same on
                    // any machine. A value that cannot be parsed throws, and ReadCore's catch
                    // reports it.
                    float val = System.Convert.ToSingle((String)entry.Value, System.Globalization.CultureInfo.InvariantCulture);
                    matrix[rowIndex, colIndex] = val;
                }
            }

            // The matrix is stored even when no BldThrMap lines were found, which leaves a
            // zero-filled map. This method has no path that returns false.
            m_Parameters.SetBleedThroughMap(matrix);
            return true;
        }

        private bool HandleChannelTransforms(ArrayList channelTransformEntries)
        {
            String expectedNamePrefix = "ChannelTransform";
            String channels = "BGYR";

            // Rows are the four channels in BGYR order and columns are the six entry positions.
            float[,] matrix = new float[4, 6] ;

            foreach (DictionaryEntry entry in channelTransformEntries)
            {
                String name = (String)entry.Key;
                // For ChannelTransformY3, the letter Y gives row 2 and the digit 3 gives column 2.
                // Only the single character after the letter is read.
                String sChannel = name.Substring(expectedNamePrefix.Length, 1);
                String sEntryIndex = name.Substring(expectedNamePrefix.Length + 1, 1);

                // SimpleAnalyzer has some weird logic in a loop to find the correct matrix index;
                // we are not going to go that route, because it is not correct.  For instance, 
                // worst case if the ini lines are in a weird order.  The loop should break when
                // the letter is found, but the first and second half of color list just says
                // find a blank.  So a string like "|abcdef| B | ghijkl" would return 6 for 'g'
                // instead of 1.  So let's treat it like an assoc array.

                int rowIndex = channels.IndexOf(sChannel);
                int colIndex = (System.Convert.ToInt32(sEntryIndex) - 1); // convert elementIndex to a zero-based index value

                float val = System.Convert.ToSingle((String)entry.Value, System.Globalization.CultureInfo.InvariantCulture);
                // An unknown channel letter gives row -1, and a digit outside 1 to 6 gives a
                // column outside the matrix. Either makes this store throw, which ReadCore reports
                // as a failed read. Positions with no line stay 0.
                matrix[rowIndex, colIndex] = val;
            }

            // As with the bleed-through map, the matrix is stored even if empty, and this method
            // has no path that returns false.
            m_Parameters.SetPredefinedChannelTransforms(matrix);
            return true;
        }

        /// <summary>
        /// Maps each NIPParameterTags member name to its integer value, so ReadCore can switch on a
        /// key read from the file by its exact name.
        /// </summary>
        private SortedList ListBasicValueTypes() 
        {
            SortedList list = new SortedList();
            Array tagList = Enum.GetValues(typeof(Constants.NIPParameterTags));
            for (int i = 0; i < tagList.Length; i++)
            {
                int tag = (int)tagList.GetValue(i);
                String tagName = ((Constants.NIPParameterTags)tag).ToString();
                list.Add(tagName, tag);
            } // for eact tag
            return list;
        }



        /// <summary>
        /// Checks only that a path is set and that the file exists, reporting either failure before
        /// any parsing starts, then hands over to ReadCore.
        /// </summary>
        public bool Read()
        {
            if (String.IsNullOrEmpty(this.m_FilePath))
            {
                m_Error = "Filepath cannot be empty";
                return false;
            }

		    FileInfo fileInfo = new FileInfo(this.m_FilePath);
		    if (! fileInfo.Exists)
		    {
			    m_Error = String.Format ("File does not exist: {0}", this.m_FilePath);
			    return false;
            }
            return ReadCore();
        }

        /// <summary>
        /// Fills m_Parameters step by step, so a failure in a later section leaves earlier values
        /// set. The reader is closed in the finally block on every path, including the early
        /// returns.
        /// </summary>
        private bool ReadCore()
        {
            //
            // [AlgReporter]
            //
            NanoSSVReader ssvReader = null;
            try
            {
                ssvReader = new NanoSSVReader(this.m_FilePath, IO.Constants.SSVBracketType.Preceeds);
            
                ArrayList iniLines = ReadSection(ssvReader, Constants.APFSectionTags.AlgReporter);
                if (iniLines == null)
                {
                    return false;
                }

                SortedList items = ListBasicValueTypes();
                String val, key;

                ArrayList channelTransformEntries = new ArrayList();
                ArrayList bleedThroughEntries = new ArrayList();
                for (int index = 0; index < iniLines.Count; index++)
                {
                    String line = (String)iniLines[index];
                    DictionaryEntry entry = NanoSSVReader.ConvertINILineToEntry(line);
                    key = (String)entry.Key;
                    val = (String)entry.Value;
                    // Here is where we do key specific assignment of entries
                    object tagIndex = items[key];
                    // The non-generic SortedList returns null for an unknown key. Tag names are
                    // tested before the ChannelTransform and BldThrMap prefixes, so a key matching
                    // a tag name always takes this branch.
                    if (tagIndex != null)
                    {
                        switch ((int)tagIndex)
                        {
                            // NOTE: please check the default values before implementing!
                            case (int)Constants.NIPParameterTags.MaxSegPerCh:
                                // Integer settings are converted with the current culture, while
                                // the two spot-to-spot floats below use the invariant culture.
                                this.m_Parameters.SetMaxSegPerCh(System.Convert.ToInt32(val)); break;
                            case (int)Constants.NIPParameterTags.FiducalsPresent:
                                // Convert.ToBoolean accepts only True or False text (any case,
                                // surrounding spaces allowed), and the result is stored as 1 or 0.
                                // Text such as 1 throws and fails the whole read.
                                this.m_Parameters.SetFiducalsPresent(System.Convert.ToInt32(System.Convert.ToBoolean(val))); break;
                            case (int)Constants.NIPParameterTags.UsePredefinedChannelTransforms:
                                this.m_Parameters.SetUsePredefinedChannelTransforms(System.Convert.ToInt32(System.Convert.ToBoolean(val))); break;
                            case (int)Constants.NIPParameterTags.MaxStringSize:
                                this.m_Parameters.SetMaxStringSize(System.Convert.ToInt32(val)); break;
                            case (int)Constants.NIPParameterTags.SearchDistHorizontal:
                                this.m_Parameters.SetSearchDistHorz(System.Convert.ToInt32(val)); break;
                            case (int)Constants.NIPParameterTags.SearchDistVertical:
                                this.m_Parameters.SetSearchDistVert(System.Convert.ToInt32(val)); break;
                            case (int)Constants.NIPParameterTags.FilterBleedThrough:
                                this.m_Parameters.SetFilterBleedThrough(System.Convert.ToInt32(System.Convert.ToBoolean(val))); break;
                            case (int)Constants.NIPParameterTags.SpotToSpotMin:
                                this.m_Parameters.SetSpotToSpotMin(System.Convert.ToSingle(val, System.Globalization.CultureInfo.InvariantCulture)); break;
                            case (int)Constants.NIPParameterTags.SpotToSpotMax:
                                this.m_Parameters.SetSpotToSpotMax(System.Convert.ToSingle(val, System.Globalization.CultureInfo.InvariantCulture)); break;
                            case (int)Constants.NIPParameterTags.Name:
                                this.m_Parameters.SetSoftwareName(val); break;
                            case (int)Constants.NIPParameterTags.Version:
                                this.m_Parameters.SetSoftwareVersion(val); break;
                        }
                        // Runs after the switch and also for tag names with no case, so every tag
                        // line is kept as a string user parameter that GetValues and
                        // GetUserParameter can find by name.
                        NanoParameter param = new NanoParameter(Constants.ParameterType.String, 
                                                             Constants.APFSectionTags.AlgReporter.ToString(),
                                                             key, key, val, val, val, val, false);
                        this.m_Parameters.AddUserParameter(param);

                    } // if we care (validated) about this key
                    else if (key.StartsWith("ChannelTransform"))
                    {
                        // Transform and bleed-through lines are gathered here and turned into
                        // matrices after the loop. They are not stored as user parameters.
                        channelTransformEntries.Add(entry);
                    } // if ChannelTransform type
                    else if (key.StartsWith("BldThrMap"))
                    {
                        bleedThroughEntries.Add(entry);
                    } // if bleedthrough 

                    else
                    {
                        // Store anything else as a user parameter
                        NanoParameter param = new NanoParameter(Constants.ParameterType.String, 
                                                             Constants.APFSectionTags.AlgReporter.ToString(),
                                                             key, key, val, val, val, val, false);
                        this.m_Parameters.AddUserParameter(param);
                    }
                } // for eact tag

                if (! HandleChannelTransforms(channelTransformEntries))
                {
                    return false;
                }

                if (! HandleBleedThrough(bleedThroughEntries))
                {
                    return false;
                }

                //
                // [ICCC]
                //
                iniLines = ReadSection(ssvReader, Constants.APFSectionTags.ICCC);
                if (iniLines == null)
                {
                    return false;
                }
                // Each of the three remaining sections is required. A missing or empty section, a
                // duplicate name, a missing name, or a value that does not convert stops the read
                // with the message set by ReadSection, GetNameValuePairs or ParseSection.
                if (! ParseSection(m_Parameters.ICCC, iniLines))
                {
                    return false;
                }

                //
                // [Registration]
                //
                iniLines = ReadSection(ssvReader, Constants.APFSectionTags.Registration);
                if (iniLines == null)
                {
                    return false;
                }
                if (!ParseSection(m_Parameters.Registration, iniLines))
                {
                    return false;
                }

                //
                // [SpotDensityLimit]
                //
                iniLines = ReadSection(ssvReader, Constants.APFSectionTags.SpotDensityLimit);
                if (iniLines == null)
                {
                    return false;
                }
                if (!ParseSection(m_Parameters.SpotDensityLimit, iniLines))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled earlier lands here, including unparsable AlgReporter
                // values and out-of-range matrix positions, and its message becomes Error.
                m_Error = String.Format("Failed to read APF file: {0}", ex.Message);
                return false;
            }
            finally
            {
                if (ssvReader != null)
                {
                    ssvReader.Close();
                }
            }
            return true;

        }

        /// <summary>
        /// Returns null, with Error naming the section, when the section cannot be found or yields
        /// no lines. Callers therefore only need to test for null.
        /// </summary>
        private ArrayList ReadSection(NanoSSVReader reader, Constants.APFSectionTags nextSection)
        {
            bool status = true;
            String section = ((Constants.APFSectionTags)nextSection).ToString();

            status = reader.MoveToSection(section);
            if (!status)
            {
                this.m_Error = "[" + section + "] section not found";
                return null;
            }

            ArrayList iniLines = reader.ReadSection();
            if (iniLines.Count == 0)
            {
                this.m_Error = "[" + section + "] section has no data";
                return null;
            }

            return iniLines;
        }

        private static Boolean ParseINILine(String line, out String sName, out String sValue)
        {
            sName = null;
            sValue = null;
            if (! String.IsNullOrEmpty(line))
            {
                // The pattern needs a non-empty name and exactly one equals sign. Gain=1.5 gives
                // Gain and 1.5, and Gain= gives an empty value. Lines like a=b=c, or lines with no
                // equals sign, are rejected. Spaces are kept in both parts.
                Match pair = Regex.Match(line, @"^([^=]+)=([^=]*)$");
                if (pair.Success)
                {
                    sName = pair.Groups[1].Value;
                    sValue = pair.Groups[2].Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lines rejected by ParseINILine are silently dropped. A name seen twice makes
        /// SortedList.Add throw, which becomes a null result with Error naming the duplicate.
        /// </summary>
        private SortedList<String, String> GetNameValuePairs(ArrayList paramLines)
        {
            SortedList<String, String> result = new SortedList<String, String>();
            for (int index = 0; index < paramLines.Count; index++)
            {
                String line = (String)paramLines[index];
                String name, val;
                if (ParseINILine(line, out name, out val))
                {
                    try
                    {
                        result.Add(name, val);
                    }
                    catch (Exception)
                    {
                        this.m_Error = "Duplicate item detected: " + name;
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// All six names are required. A missing name makes the indexer throw KeyNotFoundException,
        /// and a value that does not convert also throws; both are reported as a failed ICCC
        /// section. Extra names are ignored, and fields assigned before the failing name keep their
        /// new values.
        /// </summary>
        private bool ParseSection(TalviTo.IO.ConfigIP.ICCCKey key, ArrayList paramLines)
        {
            String sectionName = "ICCC";
            String value = null;

            // Validate the number and order of parameters
            SortedList<String, String> items = GetNameValuePairs(paramLines);
            if (items == null)
            {
                return false;
            }

            // Parse the paramters
            try
            {
                value = items["CorrectionMode"];
                // The integer-to-enum cast accepts any value, including values that are not
                // members of InvCorrectionMode. The same holds for the math-mode cast below.
                key.CorrectionMode = (IO.Constants.InvCorrectionMode)System.Convert.ToInt32(value);

                value = items["DynamicHighSpikeCount"];
                key.DynamicHighSpikeCount = Convert.ToInt32(value);

                value = items["DynamicSpikeMathMode"];
                key.DynamicSpikeMathMode = (IO.Constants.InvEstMathMode)System.Convert.ToInt32(value);

                value = items["FlatInverseRate"];
                key.FlatInverseRate = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["InverseRateMax"];
                key.InverseRateMax = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["LimitInverseRate"];
                key.LimitInverseRate = Convert.ToBoolean(value);
            }
            catch (Exception ae)
            {
                this.m_Error = String.Format("Failed to read {0} section: {1}", sectionName, ae.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Six names are required, with the same missing-name and conversion behaviour as the ICCC
        /// overload. StartWithPreDefTransforms is optional and is set to false when absent, so a
        /// value from an earlier read does not carry over.
        /// </summary>
        private bool ParseSection(TalviTo.IO.ConfigIP.RegistrationKey key, ArrayList paramLines)
        {
            String sectionName = "Registration";
            String value = null;

            // Validate the number and order of parameters
            SortedList<String, String> items = GetNameValuePairs(paramLines);
            if (items == null)
            {
                return false;
            }

            // Parse the paramters
            try
            {
                value = items["EnableResearch"];
                key.EnableResearch = Convert.ToBoolean(value);

                value = items["PassRadiusCleanup"];
                key.PassRadiusCleanup = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["SearchRadiusCleanup"];
                key.SearchRadiusCleanup = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["SearchRadiusInitial"];
                key.SearchRadiusInitial = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["SearchRadiusMax"];
                key.SearchRadiusMax = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                value = items["FocusFieldIntensityMultiplier"];
                key.FocusFieldIntensityMultiplier = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                // "pre_def" value is present in the NIP.INI file, and should be
                // present in the APF.  This written out version of it doesn't have
                // that value, but the logic allows reading it in
                // if it is indeed present (to support someone hand editing the APF).

                String transformsKeyName = "StartWithPreDefTransforms";
                if (items.ContainsKey(transformsKeyName))
                {
                    value = items[transformsKeyName];
                    key.StartWithPreDefTransforms = Convert.ToBoolean(value);
                }
                else
                {
                    key.StartWithPreDefTransforms = false;
                }

            }
            catch (Exception ae)
            {
                this.m_Error = String.Format("Failed to read {0} section: {1}", sectionName, ae.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires Enable, SkipRemainingChannels and ValuePerSquareUM. As in the other overloads,
        /// fields assigned before a failing name keep their new values.
        /// </summary>
        private bool ParseSection(TalviTo.IO.ConfigIP.SpotDensityLimitKey key, ArrayList paramLines)
        {
            String sectionName = "SpotDensityLimit";
            String value = null;

            // Validate the number and order of parameters
            SortedList<String, String> items = GetNameValuePairs(paramLines);
            if (items == null)
            {
                return false;
            }

            // Parse the paramters
            try
            {
                value = items["Enable"];
                key.Enable = Convert.ToBoolean(value);

                value = items["SkipRemainingChannels"];
                key.SkipRemainingChannels = Convert.ToBoolean(value);

                value = items["ValuePerSquareUM"];
                key.ValuePerSquareUM = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ae)
            {
                this.m_Error = String.Format("Failed to read {0} section: {1}", sectionName, ae.Message);
                return false;
            }
            return true;
        }
    }



}
