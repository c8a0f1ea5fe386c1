/*
 * Reads the Fov_Metrics section of an MTX-format file in two layouts, 1.5 and 1.6, turning each
 * data row into a NanoFovMetrix and adding a clone of it to m_Lane.FovList keyed by its ID. Both
 * readers work through the shared m_in section reader, so they must be called when m_in sits just
 * before this section; each moves to the next section tag and rejects anything other than
 * Fov_Metrics. The first row of the section is a header naming the columns, and it is mapped
 * against a list of expected names, so the file's columns may come in any order or be absent.
 * Every failure writes a message to m_Error and returns false, and any rows already added stay in
 * FovList. The 1.6 reader differs only in its name list and in also reading FocusAction and four
 * FiducialEPMS values.
 */
namespace TalviTo.IO
{
  using TalviTo.Utilities;
  using System;
  using System.Collections;
  using System.Reflection;
  using System.Globalization;

  /// <summary>
  /// A class that supports the writing and reading of data in MTX format.
  /// </summary>
  public partial class NanoRCCFile : IDisposable
  {
    #region Methods
    /// <summary>
    /// Reads the 1.5 layout, consuming 61 expected-name slots in a fixed order taken from
    /// DetermineMetricsPerFovHeaderNames_1_5. Returns true once every data row has been added,
    /// which includes a section holding only its header row, where nothing is added.
    /// </summary>
    private bool Read_FovMetricsSection_1_5()
    {
      // Set by MoveToNextSection; null or empty means no further section tag was found.
      string sectionTag = null;
      // The expected tag is the enum member's name from ToString, compared with the file's tag by
      // exact, case-sensitive string equality.
      string FOV_METRICS_SECTION_TAG = Constants.MTXSectionTags.Fov_Metrics.ToString();
      // Declared outside the row loop and replaced with the split fields of each row in turn.
      string[] fieldArray = null;

      // The outer try turns any exception not handled per row, such as one raised while building
      // the header map or while adding to FovList, into a section-level message that carries no
      // row index.
      try
      {
        /// Check if the next section is [Fov_Metrics]
        sectionTag = m_in.MoveToNextSection();
        if (string.IsNullOrEmpty(sectionTag))
        {
          // Each failure path overwrites m_Error with a message built by NanoFormat.ErrorMessage
          // from the current method and a description.
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
          return false;
        }
        // Only the section immediately after the current position is checked, so another section
        // coming next fails here even if Fov_Metrics appears later in the file.
        if (!sectionTag.Equals(FOV_METRICS_SECTION_TAG))
        {
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", FOV_METRICS_SECTION_TAG));
          return false;
        }

        /// Read the [Fov_Metrics] section
        ArrayList aFOVMetricsList = m_in.ReadSection();
        // A section with no rows at all fails; a section with only its header row passes this
        // check and yields no metrics.
        if (aFOVMetricsList.Count == 0)
        {
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", FOV_METRICS_SECTION_TAG));
          return false;
        }

        /// Get the location of each data item based on the column header
        string[] metricsPerFovHeaderName = DetermineMetricsPerFovHeaderNames_1_5();
        // Given the same name array that drives the column mapping below.
        DetermineMetricsPerFovHeaderString(metricsPerFovHeaderName);

        // Row 0 is the header; it is split on plain commas, while data rows are split by
        // NanoSSVReader.ConvertCSVLineToArray, so header names must match the expected names
        // exactly as written between commas, with no trimming.
        string headerString = (string)aFOVMetricsList[0];
        // The count of expected names, not of the file's header columns.
        int metricsCount = metricsPerFovHeaderName.Length;
        string[] headerArray = headerString.Split(',');
        // metricsIndex[k] holds the file column that carries the k-th expected name, or -1 when
        // the header lacks it. Example: expected names ID, X, Y and header "Y,ID" give
        // metricsIndex = {1, -1, 0}, so ID comes from column 1, X is skipped and Y comes from
        // column 0.
        int[] metricsIndex = new int[metricsCount];
        // Maps each expected name to its position in metricsPerFovHeaderName; SortedList.Add
        // throws on a duplicate name, which the outer catch reports as a section error.
        SortedList metricsHeaderIndex = new SortedList();
        for (int i = 0; i < metricsCount; i++)
        {
          metricsHeaderIndex.Add(metricsPerFovHeaderName[i], i);
          // Every slot starts as missing, so a name absent from the header leaves that metric at
          // whatever the NanoFovMetrix constructor sets.
          metricsIndex[i] = -1;
        }
        for (int i = 0; i < headerArray.Length; i++)
        {
          // The SortedList indexer returns null for an unknown key, so header columns outside the
          // expected list are ignored; if a name repeats in the header, the later column wins
          // because it overwrites the slot.
          object oIndexPosition = metricsHeaderIndex[headerArray[i]];
          if (oIndexPosition != null)
            metricsIndex[(int)oIndexPosition] = i;
        }

        /// Read each line in the section, skipping past the section header...
        for (int i = 1; i < aFOVMetricsList.Count; i++)
        {
          // The loop starts at 1 to skip the header, and i is the row number quoted in error
          // messages, so the first data row is reported as 1.
          string dataLine = (string)aFOVMetricsList[i];

          // Fields are addressed by the column positions found in the header, so a row with fewer
          // fields than a mapped column throws IndexOutOfRangeException, which the inner catch
          // reports as an error for this row.
          fieldArray = NanoSSVReader.ConvertCSVLineToArray(dataLine);

          // A fresh object for each row, so no value from one row carries into the next.
          NanoFovMetrix fm = new NanoFovMetrix();

          // The inner try ties conversion failures to row i. Convert.ToSingle uses
          // InvariantCulture, so decimals need a dot on any machine locale; Convert.ToInt32 gets
          // no culture and uses the current one; an empty field throws FormatException in either
          // case.
          try
          {
            // iArrayIndex walks metricsIndex slot by slot and indexPosition takes each slot's
            // column. The assignments below must stay in exactly the order of the expected-name
            // array, because slots are consumed by position, not by name; adding a name to the
            // array without an assignment at the same place shifts every later metric into the
            // wrong field.
            int indexPosition = -1;
            int iArrayIndex = 0;
            // ID is required and becomes the FovList key; without an ID column the first data row
            // fails, and with it the whole section.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ID = Convert.ToInt32(fieldArray[indexPosition]);
            else
            {
              m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", i));
              return false;
            }
            // Coordinates are parsed as single-precision floats; for example "12.5" gives 12.5
            // under InvariantCulture even where the machine locale uses a comma for decimals.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.X = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.Y = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.Z = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // FocusQuality is a float, while the next four metrics are integers, so a value such
            // as "3.0" in those columns throws FormatException and fails the row.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FocusQuality = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FovClass = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Registered = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ValidCount = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialCount = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialLocalizationPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialPreLocalizationPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterLengthPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterLengthPopStd = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // Both time columns are stored as the raw field strings, with no parsing or checking.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AcquiredTime = fieldArray[indexPosition];
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ProcessedTime = fieldArray[indexPosition];
            // From here on, each per-channel metric takes four consecutive slots and fills indices
            // 0 to 3 of an array held by fm; each array needs at least four elements, or the write
            // throws and the row fails.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // Spot counts are parsed as integers, unlike the float channel metrics before them.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[0] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[1] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[2] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[3] = Convert.ToInt32(fieldArray[indexPosition]);
          }
          catch (Exception e)
          {
            // Reports the exception message with the data row number and stops; rows before this
            // one have already been added to FovList.
            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}", i, e.Message));
            return false;
          }

          // Adds a clone keyed by ID. This call sits outside the inner try, so an exception from
          // it is caught by the outer handler and reported without a row number.
          m_Lane.FovList.Add(fm.ID, fm.Clone());
        }
      }
      catch (Exception e)
      {
        // Section-level failure; the message names the section and carries the exception message.
        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", FOV_METRICS_SECTION_TAG, e.Message));
        return false;
      }

      // Reached only when every data row converted and was added.
      return true;
    }

    /// <summary>
    /// Reads the given section of the file
    /// </summary>
    private bool Read_FovMetricsSection_1_6()
    {
      // Reads the 1.6 layout through the same steps as the 1.5 reader, using
      // DetermineMetricsPerFovHeaderNames_1_6 and 66 slots: the 61 of 1.5, plus FocusAction after
      // ProcessedTime and four FiducialEPMS values at the end.
      string sectionTag = null;
      string FOV_METRICS_SECTION_TAG = Constants.MTXSectionTags.Fov_Metrics.ToString();
      string[] fieldArray = null;

      // As in the 1.5 reader, exceptions from the header map or from FovList.Add land here and are
      // reported without a row number.
      try
      {
        /// Check if the next section is [Fov_Metrics]
        sectionTag = m_in.MoveToNextSection();
        if (string.IsNullOrEmpty(sectionTag))
        {
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No section tags found");
          return false;
        }
        // Only the next section is checked; the message repeats the expected position of this
        // section.
        if (!sectionTag.Equals(FOV_METRICS_SECTION_TAG))
        {
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] should be the fifth section tag", FOV_METRICS_SECTION_TAG));
          return false;
        }

        /// Read the [Fov_Metrics] section
        ArrayList aFOVMetricsList = m_in.ReadSection();
        // An empty section fails, while a header-only section returns true with nothing added.
        if (aFOVMetricsList.Count == 0)
        {
          m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[{0}] section has no data", FOV_METRICS_SECTION_TAG));
          return false;
        }

        /// Get the location of each data item based on the column header
        string[] metricsPerFovHeaderName = DetermineMetricsPerFovHeaderNames_1_6();
        // The same helper as in the 1.5 reader, given the 1.6 name list.
        DetermineMetricsPerFovHeaderString(metricsPerFovHeaderName);

        // Split on plain commas, so header names must match the expected 1.6 names exactly.
        string headerString = (string)aFOVMetricsList[0];
        int metricsCount = metricsPerFovHeaderName.Length;
        string[] headerArray = headerString.Split(',');
        // Same scheme as the 1.5 reader: slot k holds the file column for the k-th 1.6 name, or
        // -1. Because lookup is by name, a file whose columns come in reverse order still maps
        // each metric to the right field.
        int[] metricsIndex = new int[metricsCount];
        SortedList metricsHeaderIndex = new SortedList();
        for (int i = 0; i < metricsCount; i++)
        {
          // A duplicate expected name makes SortedList.Add throw, which the outer catch reports.
          metricsHeaderIndex.Add(metricsPerFovHeaderName[i], i);
          metricsIndex[i] = -1;
        }
        for (int i = 0; i < headerArray.Length; i++)
        {
          // Unknown header columns give null and are ignored; a repeated header name keeps its
          // last column.
          object oIndexPosition = metricsHeaderIndex[headerArray[i]];
          if (oIndexPosition != null)
            metricsIndex[(int)oIndexPosition] = i;
        }

        /// Read each line in the section, skipping past the section header...
        for (int i = 1; i < aFOVMetricsList.Count; i++)
        {
          // i counts data rows from 1, matching the row number in error messages.
          string dataLine = (string)aFOVMetricsList[i];

          // A row shorter than a mapped column index fails with IndexOutOfRangeException in the
          // inner catch.
          fieldArray = NanoSSVReader.ConvertCSVLineToArray(dataLine);

          // New object per row; metrics with no column keep their constructor values.
          NanoFovMetrix fm = new NanoFovMetrix();

          try
          {
            // The assignment order below must match the 1.6 name array slot for slot; FocusAction
            // sits after ProcessedTime here, so the 1.5 name array cannot drive this code without
            // shifting every later field.
            int indexPosition = -1;
            int iArrayIndex = 0;
            // Missing ID column fails the first data row and so the whole section.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ID = Convert.ToInt32(fieldArray[indexPosition]);
            else
            {
              m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - Undefined FOV ID", i));
              return false;
            }
            // Floats are parsed with InvariantCulture, so "0.75" reads as 0.75 on any machine
            // locale.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.X = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.Y = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Coords.Z = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FocusQuality = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // Integer fields use Convert.ToInt32 with the current culture; a decimal point in
            // these fields throws FormatException.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FovClass = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.Registered = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ValidCount = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialCount = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialLocalizationPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialPreLocalizationPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialNIRPctAvgDevPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialNIRPctStdDevPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterLengthPopAvg = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterLengthPopStd = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // Time columns are stored as raw strings.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AcquiredTime = fieldArray[indexPosition];
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ProcessedTime = fieldArray[indexPosition];
            // FocusAction is read as an integer and cast to Constants.NanoFocusAction; a C# enum
            // cast does not check that the number is a defined member, so an unlisted value is
            // stored as is.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FocusAction = (Constants.NanoFocusAction)Convert.ToInt32(fieldArray[indexPosition]);
            // Per-channel metrics fill indices 0 to 3 of fm's arrays, four consecutive slots each.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.AIMObserved[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.ReporterIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundLaplacianStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityAvg[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.BackgroundIntensityStd[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialX[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.PixelShiftInitialY[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            // Spot counts are integers.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[0] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[1] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[2] = Convert.ToInt32(fieldArray[indexPosition]);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.SpotCounts[3] = Convert.ToInt32(fieldArray[indexPosition]);
            // The four FiducialEPMS floats take the last four slots; a header without these
            // columns leaves them at their defaults instead of failing the row.
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialEPMS[0] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialEPMS[1] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialEPMS[2] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
            if ((indexPosition = metricsIndex[iArrayIndex++]) > -1) fm.FiducialEPMS[3] = Convert.ToSingle(fieldArray[indexPosition], CultureInfo.InvariantCulture);
          }
          catch (Exception e)
          {
            // Row-level failure with the row number; rows added before it stay in FovList.
            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("[Fov_Metrics] section line #{0} - {1}", i, e.Message));
            return false;
          }

          // Adds a clone keyed by ID, outside the inner try, so a failure here gets the
          // section-level message.
          m_Lane.FovList.Add(fm.ID, fm.Clone());
        }
      }
      catch (Exception e)
      {
        // Section-level failure carrying the exception message.
        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), string.Format("Error reading [{0}] section - {1}", FOV_METRICS_SECTION_TAG, e.Message));
        return false;
      }

      // Reached only when every data row converted and was added.
      return true;
    }
    #endregion
  }
}
