namespace TalviTo.IO
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using Utilities;
    using Constants;

    public partial class NanoRCCFile: IDisposable
    {
        #region Private Methods
        
        #region Version 1.0 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.0
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_0()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_Lane.QualityScore = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.1 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.1
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_1()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_1)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.2 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.2
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_2()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_2)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_Lane.ScannerID = line[1];
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.3 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.3
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_3()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_3)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_FovCounted = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[3]);
                m_Lane.ScannerID = line[1];
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.4 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.4
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_4()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_4)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_FovCounted = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[3]);
                m_Lane.ScannerID = line[1];
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[4]);
                m_Lane.StagePosition = Convert.ToInt32(line[1]);
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.5 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.5
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_5()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_5)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_FovCounted = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[3]);
                m_Lane.ScannerID = line[1];
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[4]);
                m_Lane.StagePosition = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[5]);
                m_Lane.BindingDensity = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.6 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.6
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_6()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_6)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_FovCounted = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[3]);
                m_Lane.ScannerID = line[1];
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[4]);
                m_Lane.StagePosition = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[5]);
                m_Lane.BindingDensity = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[6]);
                m_Lane.CartridgeID = line[1];
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.7 File Format Methods

        /// <summary>
        /// Read the [Lane_Attributes] section for file format 1.7
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneSection_1_7()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Lane_Attributes.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the third section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCLane_AttributesTags_1_7)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.ID = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.FovCount = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[2]);
                m_FovCounted = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[3]);
                m_Lane.ScannerID = line[1];
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[4]);
                m_Lane.StagePosition = Convert.ToInt32(line[1]);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[5]);
                m_Lane.BindingDensity = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[6]);
                m_Lane.CartridgeID = line[1];
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[7]);
                m_Lane.CartridgeBarcode = line[1];
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region LaneMetricsSection

        /// <summary>
        /// Read the [Lane_Metrics] section for file format 1.5
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_LaneMetricsSection_1_5()
        {
            // local variables
            string tag;
            string SectionTagName = MTXSectionTags.Lane_Metrics.ToString();
            string[] line = null;     // the line of string values to return

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the 7th section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(MTXLane_MetricsTags_1_5)).Length;

                // check the structure
                if (sectionLines.Count != ExpectedLineCount)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " + "have {1} values", SectionTagName, ExpectedLineCount));
                    return false;
                }

                // set all values
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[0]);
                m_Lane.LaneMetrics.InverseRateObs = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);
                line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[1]);
                m_Lane.LaneMetrics.InverseRateApplied = Convert.ToDouble(line[1], CultureInfo.InvariantCulture);

            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.0 File Format Methods

        /// <summary>
        /// Read the [Code_Summary] section for file format 1.0
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_CodeSummarySection_1_0()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Code_Summary.ToString();
            string[] line = null;     // the line of string values to return
            NanoCodeClass codeClass = null;

            // This section only has one class at this time
            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the fourth section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCCode_SummaryTags)).Length;

                // make sure there is more than just a header line
                if (sectionLines.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section has " +
                            "no data", SectionTagName));
                    return false;
                }

                // Create our class
                codeClass = new NanoCodeClass();
                codeClass.Active = 3;
                codeClass.Date = "NA";
                codeClass.Key = 0;
                codeClass.Name = "CodeSummarySection";
                codeClass.Preparer = "NanoIO RCC Reader";
                m_Lane.CodeClassList.Add(codeClass.Key, codeClass);

                // check the structure
                int ExpectedValueCount = ExpectedLineCount;
                for (int i = 1; i < sectionLines.Count; i++)
                {
                    line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[i]);
                    if (line.Length != ExpectedValueCount)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " +
                            "have {1} values", SectionTagName, ExpectedValueCount));
                        return false;
                    }

                    // set all values
                    NanoCode code = new NanoCode();
                    code.Key = 0;
                    code.Code = line[(int)RCCCode_SummaryTags.Code];
                    code.GeneName = line[(int)RCCCode_SummaryTags.GeneName];
                    try
                    {
                        code.QualityScore = Convert.ToSingle(line[(int)RCCCode_SummaryTags.QualityScore], CultureInfo.InvariantCulture);
                        code.ValidCount = Convert.ToInt32(line[(int)RCCCode_SummaryTags.Count]);
                    }
                    catch (Exception ex)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                            String.Format("[{0}] section line #{1} - {2}", SectionTagName,
                            i.ToString(), ex.Message));
                        return false;
                    }

                    // add to the dictionary.  Can trap duplicate codes
                    m_Lane.CodeList.Add(code.Code, code.Clone());
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.1 File Format Methods

        /// <summary>
        /// Read the [Code_Summary] section for file format 1.1
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_CodeSummarySection_1_1()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Code_Summary.ToString();
            string[] line = null;     // the line of string values to return
            NanoCodeClass codeClass = null;

            // This section only has one class at this time
            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the fourth section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCCode_SummaryTags_1_1)).Length;

                // make sure there is more than just a header line
                if (sectionLines.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section has " +
                            "no data", SectionTagName));
                    return false;
                }

                // Create our class
                codeClass = new NanoCodeClass();
                codeClass.Active = 3;
                codeClass.Date = "NA";
                codeClass.Key = 0;
                codeClass.Name = "ActiveCodes";
                codeClass.Preparer = "NanoIO RCC Reader";
                m_Lane.CodeClassList.Add(codeClass.Key, codeClass);

                // check the structure
                int ExpectedValueCount = ExpectedLineCount;
                for (int i = 1; i < sectionLines.Count; i++)
                {
                    line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[i]);
                    if (line.Length != ExpectedValueCount)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " +
                            "have {1} values", SectionTagName, ExpectedValueCount));
                        return false;
                    }

                    // set all values
                    NanoCode code = new NanoCode();
                    code.Key = m_Lane.CodeList.Count;
                    code.ClassKey = 0;
                    code.Code = line[(int)RCCCode_SummaryTags_1_1.Code];
                    code.GeneName = line[(int)RCCCode_SummaryTags_1_1.GeneName];
                    code.Accession = line[(int)RCCCode_SummaryTags_1_1.Accession];
                    try
                    {
                        code.ValidCount = Convert.ToInt32(line[(int)RCCCode_SummaryTags_1_1.Count]);
                    }
                    catch (Exception ex)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                            String.Format("[{0}] section line #{1} - {2}", SectionTagName,
                            i.ToString(), ex.Message));
                        return false;
                    }

                    // add to the dictionary.  Can trap duplicate codes
                    m_Lane.CodeList.Add(code.Code, code.Clone());
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.3 File Format Methods

        /// <summary>
        /// Read the [Code_Summary] section for file format 1.3
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_CodeSummarySection_1_3()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Code_Summary.ToString();
            string[] line = null;     // the line of string values to return
            NanoCodeClass codeClass = null;

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the fourth section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCCode_SummaryTags_1_3)).Length;

                // make sure there is more than just a header line
                if (sectionLines.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section has " +
                            "no data", SectionTagName));
                    return false;
                }

                // check the structure
                // Moving codeclass back to within the loop so that we get all the codeclasses in
                int ExpectedValueCount = ExpectedLineCount;
                for (int i = 1; i < sectionLines.Count; i++)
                {
                    line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[i]);
                    if (line.Length != ExpectedValueCount)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " +
                            "have {1} values", SectionTagName, ExpectedValueCount));
                        return false;
                    }

                    // Check for name.
                    string name = line[0];
                    codeClass = null;
                    NanoCodeClass codeClassTemp = null;
                    for (int k = 0; k < m_Lane.CodeClassList.Count; k++)
                    {
                        // Check for match
                        codeClassTemp = (NanoCodeClass)m_Lane.CodeClassList.GetByIndex(k);
                        if (codeClassTemp.Name.Equals(name))
                        {
                            codeClass = codeClassTemp;
                            break;
                        }
                    }

                    // Create our class
                    if (codeClass == null)
                    {
                        codeClass = new NanoCodeClass();
                        codeClass.Active = 3;
                        codeClass.Date = "NA";
                        codeClass.Key = m_Lane.CodeClassList.Count;
                        codeClass.Name = name;
                        codeClass.Preparer = "NanoIO RCC Reader";
                        m_Lane.CodeClassList.Add(codeClass.Key, codeClass);
                    }

                    // set all values
                    NanoCode code = new NanoCode();
                    code.Key = m_Lane.CodeList.Count;
                    code.ClassKey = codeClass.Key;
                    code.Code = line[(int)RCCCode_SummaryTags_1_3.Code];
                    code.GeneName = line[(int)RCCCode_SummaryTags_1_3.Name];
                    code.Accession = line[(int)RCCCode_SummaryTags_1_3.Accession];
                    try
                    {
                        code.ValidCount = Convert.ToInt32(line[(int)RCCCode_SummaryTags_1_3.Count]);
                    }
                    catch (Exception ex)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                            String.Format("[{0}] section line #{1} - {2}", SectionTagName,
                            i.ToString(), ex.Message));
                        return false;
                    }

                    // add to the dictionary.  Can trap duplicate codes
                    m_Lane.CodeList.Add(code.Code, code.Clone());
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region Version 1.4 File Format Methods

        /// <summary>
        /// Read the [Code_Summary] section for file format 1.4
        /// </summary>
        /// <returns>True on success.</returns>
        private bool Read_CodeSummarySection_1_4()
        {
            // local variables
            string tag;
            string SectionTagName = RCCSectionTags.Code_Summary.ToString();
            string[] line = null;     // the line of string values to return
            NanoCodeClass codeClass = null;

            try
            {
                // first make sure this is the right section
                tag = m_in.MoveToNextSection();
                if (string.IsNullOrEmpty(tag))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "No section tags found");

                    return false;
                }
                else if (!tag.Equals(SectionTagName))
                {
                    this.m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "[" + SectionTagName + "] should be the fourth section tag");
                    return false;
                }

                // initialize working variables.
                var sectionLines = m_in.ReadSection();
                var ExpectedLineCount = Enum.GetNames(typeof(RCCCode_SummaryTags_1_4)).Length;

                // make sure there is more than just a header line
                if (sectionLines.Count == 0)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section has " +
                            "no data", SectionTagName));
                    return false;
                }

                // check the structure
                // Moving codeclass back to within the loop so that we get all the codeclasses in
                int ExpectedValueCount = ExpectedLineCount;
                for (int i = 1; i < sectionLines.Count; i++)
                {
                    line = NanoSSVReader.ConvertCSVLineToArray((string)sectionLines[i]);
                    if (line.Length != ExpectedValueCount)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("[{0}] section should " +
                            "have {1} values", SectionTagName, ExpectedValueCount));
                        return false;
                    }

                    // Check for name.
                    string name = line[(int)RCCCode_SummaryTags_1_4.CodeClass];
                    codeClass = null;
                    NanoCodeClass codeClassTemp = null;
                    for (int k = 0; k < m_Lane.CodeClassList.Count; k++)
                    {
                        // Check for match
                        codeClassTemp = (NanoCodeClass)m_Lane.CodeClassList.GetByIndex(k);
                        if (codeClassTemp.Name.Equals(name))
                        {
                            codeClass = codeClassTemp;
                            break;
                        }
                    }

                    // Create our class
                    if (codeClass == null)
                    {
                        codeClass = new NanoCodeClass();
                        codeClass.Active = 3;
                        codeClass.Date = "NA";
                        codeClass.Key = m_Lane.CodeClassList.Count;
                        codeClass.Name = name;
                        codeClass.Preparer = "NanoIO RCC Reader";
                        m_Lane.CodeClassList.Add(codeClass.Key, codeClass);
                    }

                    // set all values
                    NanoCode code = new NanoCode();
                    code.Key = m_Lane.CodeList.Count;
                    code.ClassKey = codeClass.Key;
                    code.Code = "#" + String.Format("{0:00000}", code.Key);
                    code.GeneName = line[(int)RCCCode_SummaryTags_1_4.Name];
                    code.Accession = line[(int)RCCCode_SummaryTags_1_4.Accession];
                    try
                    {
                        code.ValidCount = Convert.ToInt32(line[(int)RCCCode_SummaryTags_1_4.Count]);
                    }
                    catch (Exception ex)
                    {
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                            String.Format("[{0}] section line #{1} - {2}", SectionTagName,
                            i.ToString(), ex.Message));
                        return false;
                    }

                    // add to the dictionary.  Can trap duplicate codes
                    m_Lane.CodeList.Add(code.Code, code);
                }
            }
            catch (Exception ex)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(),
                    String.Format("Error reading [{0}] section - {1}", SectionTagName, ex.Message));
                return false;
            }

            return true;
        }

        #endregion

        #region CodeSummaryPerFOV

        private bool Read_CodeSummaryPerFov_1_0()
        {

            return true;
        }

        #endregion

        #endregion
    }
}
