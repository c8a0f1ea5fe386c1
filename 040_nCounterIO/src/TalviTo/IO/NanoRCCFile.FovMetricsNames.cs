/*
 * Turns per-FOV metrics into comma-separated text for several file-format versions, and defines
 * two cloneable record classes. Header column names come from enum names: per-FOV tags first, then
 * every per-channel tag joined with every ChannelCode name. DetermineMetricsPerFovHeaderString
 * joins those names with commas. DetermineMetricsPerFovString picks a versioned formatter from a
 * version string, and each formatter writes scalar fields followed by one block per per-channel
 * metric, with one value for every ChannelCode value. Nothing here links a header list to a
 * formatter, so the caller chooses both and must keep their column order consistent.
 */
#region Using Directives

using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;

using ICSharpCode.SharpZipLib.Zip;

using TalviTo.IO.Constants;

#endregion

namespace TalviTo.IO
{
    public partial class NanoRCCFile : IDisposable
    {
        #region --- Methods ---

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (1.1) format.
        /// </summary>
        /// <param name="perFovEnum"></param>
        /// <param name="perChannelEnum"></param>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_1_1_Generic(Type perFovEnum, Type perChannelEnum)
        {
            // Enum.GetNames returns names ordered by underlying value, and the data formatters
            // walk channels with Enum.GetValues, which uses the same order. That shared order is
            // what lines up each channel-suffixed header name with its data column.
            string[] PerFovTagArray = Enum.GetNames(perFovEnum);
            string[] PerChannelTagArray = Enum.GetNames(perChannelEnum);
            string[] ChannelCodeArray = Enum.GetNames(typeof(ChannelCode));

            // Total column count is every per-FOV name plus one column per (per-channel tag,
            // channel) pair. For example, 3 per-FOV names, 2 per-channel tags and 4 channel names
            // give 3 + 2 * 4 = 11 names.
            int stringElementsNeeded = PerFovTagArray.Length + (PerChannelTagArray.Length * ChannelCodeArray.Length);

            // The capacity is only a starting size. After both loops the list holds exactly
            // stringElementsNeeded entries, one per Add below.
            ArrayList stringsArray = new ArrayList(stringElementsNeeded + 1); // add one just to be safe
            // Per-FOV names go first, in enum order. They correspond to the scalar fields that
            // each data formatter writes before its per-channel blocks.
            for (int i = 0; i < PerFovTagArray.Length; i++)
            {
                stringsArray.Add(PerFovTagArray[i]);
            }
            // The outer loop is the metric and the inner loop is the channel, so all channels of
            // one metric sit next to each other. The data formatters use the same grouping, with
            // one foreach over ChannelCode per metric.
            for (int i = 0; i < PerChannelTagArray.Length; i++)
            {
                string perChannelTag = PerChannelTagArray[i];
                for (int j = 0; j < ChannelCodeArray.Length; j++)
                {
                    // The channel name is appended directly to the tag with no separator, so a tag
                    // "T" and a channel "C" give the column name "TC".
                    stringsArray.Add(perChannelTag + ChannelCodeArray[j]);
                }
            }

            // Copies the untyped ArrayList into a string array of exactly the size computed above.
            // The list holds that many entries, so every index from 0 to stringElementsNeeded - 1
            // exists and the cast finds a string each time.
            string[] stringsNeeded = new string[stringElementsNeeded];
            for (int i = 0; i < stringsNeeded.Length; i++)
            {
                stringsNeeded[i] = (string)stringsArray[i];
            }
            // The returned array is newly allocated on each call, so callers may change it without
            // affecting later calls.
            return (stringsNeeded);
        }

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (1.3) format.
        /// </summary>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_1_3()
        {
            // The per-FOV tags are the 1.1 set and the per-channel tags are the 1.3 set. Each
            // wrapper below only swaps which pair of enum types goes to the generic builder.
            return (DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_1), typeof(MTXFov_PerChannelMetricsTags_1_3)));
        }

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (1.4) format.
        /// </summary>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_1_4()
        {
            // Only the per-FOV tag set moves to 1.4; the per-channel tags stay at 1.3, so the
            // channel columns match the 1.3 header.
            return (DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_4), typeof(MTXFov_PerChannelMetricsTags_1_3)));
        }

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (1.5) format.
        /// </summary>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_1_5()
        {
            return (DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_5), typeof(MTXFov_PerChannelMetricsTags_1_3)));
        }

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (1.6) format.
        /// </summary>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_1_6()
        {
            // Both tag sets change here: the per-FOV set becomes 1.6 and the per-channel set
            // becomes 1.4.
            return (DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_6), typeof(MTXFov_PerChannelMetricsTags_1_4)));
        }

        /// <summary>
        /// Returns an array of strings derived from the Enum Names. Based on the FileVersion (2.1) format.
        /// </summary>
        /// <returns></returns>
        public static string[] DetermineMetricsPerFovHeaderNames_2_1()
        {
            // Keeps the 1.6 per-FOV tags and changes only the per-channel set, so the leading
            // columns match the 1.6 header.
            return (DetermineMetricsPerFovHeaderNames_1_1_Generic(typeof(MTXFov_MetricsTags_1_6), typeof(MTXFov_PerChannelMetricsTags_2_1)));
        }

        /// <summary>
        /// This method will take header string array and turn them into one string that when
        /// written out becomes the header line.
        /// </summary>
        /// <param name="headerNames"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovHeaderString(string[] headerNames)
        {
            // Starting from an empty string means a zero-length array returns "". A null array
            // throws NullReferenceException at the Length check.
            string r = "";
            if (headerNames.Length > 0)
            {
                // The first name gets no leading comma and each later name is preceded by one, so
                // ["A","B","C"] gives "A,B,C" with no trailing comma. Names are not quoted, so a
                // name that contains a comma would split into two columns when read back.
                r = headerNames[0];
                for (int x = 1; x < headerNames.Length; x++)
                {
                    r = r + "," + headerNames[x];
                }
            }
            return (r);
        }

        /// <summary>
        /// This function will munge the fov into one string
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="fileVersion"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString(NanoFovMetrix fov, String fileVersion)
        {
            // Matching is exact string equality. "1.3" matches, but "1.30" or " 1.3" fall through
            // to the ArgumentException, and so does a null fileVersion. Several file versions
            // share one formatter because their line layout is the same.
            if (fileVersion == "1.0")
            {
                return (DetermineMetricsPerFovString_1_0(fov));
            }
            else if (fileVersion == "1.1")
            {
                return (DetermineMetricsPerFovString_1_1(fov));
            }
            else if (fileVersion == "1.2")
            {
                // File versions 1.1 and 1.2 produce identical lines.
                return (DetermineMetricsPerFovString_1_1(fov));
            }
            else if (fileVersion == "1.3")
            {
                return (DetermineMetricsPerFovString_1_3(fov));
            }
            else if (fileVersion == "1.4")
            {
                // File versions 1.4 through 1.7 all use the 1.4 layout.
                return (DetermineMetricsPerFovString_1_4(fov));
            }
            else if (fileVersion == "1.5")
            {
                return (DetermineMetricsPerFovString_1_4(fov));
            }
            else if (fileVersion == "1.6")
            {
                return (DetermineMetricsPerFovString_1_4(fov));
            }
            else if (fileVersion == "1.7")
            {
                return (DetermineMetricsPerFovString_1_4(fov));
            }
            else if (fileVersion == "1.8")
            {
                // File version 1.8 selects the 1.5 layout and 1.9 selects the 1.6 layout. The
                // number in a formatter's name is therefore not the file version that reaches it.
                return (DetermineMetricsPerFovString_1_5(fov));
            }
            else if (fileVersion == "1.9")
            {
                return (DetermineMetricsPerFovString_1_6(fov));
            }
            else
                throw new ArgumentException("Invalid FileVersion - " + fileVersion);
        }

        /// <summary>
        /// This function will munge the fov into one string
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_0(NanoFovMetrix fov)
        {
            // Builds the line by repeated string concatenation. Each += creates a new string
            // holding everything so far.
            string stringToReturn = null;

            // Enum.GetValues returns ChannelCode values in ascending order. Each per-channel
            // collection below is indexed by a value's int, so it needs an entry at every
            // ChannelCode value.
            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // ID, FovClass, Registered and FiducialCount use the plain {0} format. The fractional
            // values that follow pass InvariantCulture, so their decimal separator is always a
            // period and never clashes with the comma field separator.
            stringToReturn = string.Format("{0}", fov.ID);
            stringToReturn += string.Format(",{0}", fov.FovClass);
            stringToReturn += string.Format(",{0}", fov.Registered);
            stringToReturn += string.Format(",{0}", fov.FiducialCount);
            // "0.###" keeps at most three decimals and drops trailing zeros. For example, 1.23456
            // becomes "1.235", 2.5 stays "2.5", and 2.0 becomes "2".
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality);
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg);
            // In this 1.0 layout the NIR pair comes before PreLocalization. The 1.1 and later
            // layouts put PreLocalization first.
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg);
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg);
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg);
            // Here the coordinates follow the fiducial statistics, whereas the 1.1 and later
            // layouts place them right after the ID.
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X);
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y);
            stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z);

            // The foreach casts each boxed ChannelCode to int, which works only when the enum's
            // underlying type is int. "0.##" keeps two decimals, so 12.3456 becomes "12.35".
            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                // Block order in 1.0 is background, AIM, pixel shift, fiducial, then reporter. The
                // 1.1 and later layouts start with AIM, fiducial and reporter, and move background
                // after them.
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                stringToReturn += string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            // The line carries no leading comma and no line terminator. Adding a newline is left
            // to whoever writes it out.
            return (stringToReturn);
        }

        /// <summary>
        /// This function will munge the fov into one string
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_1(NanoFovMetrix fov)
        {
            // A StringBuilder with an initial capacity of 512 characters grows as needed, which
            // avoids the per-field string copies of the 1.0 formatter.
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // Writes fourteen scalar fields in this order: ID, X, Y, Z, focus quality, class,
            // registered, fiducial count, the four fiducial population values, then reporter
            // length average and std. The reporter length pair is new compared with 1.0.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd));

            // Ten per-channel blocks follow. With C channel values the line has 14 + 10 * C
            // fields, so 54 fields when C is 4.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                // The three background blocks come after the reporter blocks here, the reverse of
                // the 1.0 order. The two pixel-shift blocks close the line.
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            return (workString.ToString());
        }

        /// <summary>
        /// This function will munge the fov into one string for version 1.3.
        /// It produces a line in the file on success.
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_3(NanoFovMetrix fov)
        {
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // Writes the same fourteen scalar fields, in the same order, as the 1.1 formatter.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd));

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            // The only change from 1.1 is this eleventh per-channel block of spot counts at the
            // end. The line then has 14 + 11 * C fields.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(",{0:0.###}", fov.SpotCounts[value]);
            }

            return (workString.ToString());
        }

        /// <summary>
        /// This function will munge the fov into one string for version 1.4.
        /// It produces a line in the file on success.
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_4(NanoFovMetrix fov)
        {
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // ValidCount is inserted between Registered and FiducialCount, making fifteen scalar
            // fields. Everything after it matches the 1.3 layout.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.ValidCount) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd));

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            // The spot-count block still closes the line, giving 15 + 11 * C fields.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(",{0:0.###}", fov.SpotCounts[value]);
            }

            return (workString.ToString());
        }

        /// <summary>
        /// This function will munge the fov into one string for version 1.5.
        /// It produces a line in the file on success.
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_5(NanoFovMetrix fov)
        {
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // AcquiredTime and ProcessedTime are appended after the reporter length pair, making
            // seventeen scalar fields. Both are written with the plain {0} format.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.ValidCount) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd)
                 + string.Format(",{0}", fov.AcquiredTime)
                 + string.Format(",{0}", fov.ProcessedTime)
                );

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            // The per-channel blocks are unchanged from 1.4, so the line has 17 + 11 * C fields.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(",{0:0.###}", fov.SpotCounts[value]);
            }

            return (workString.ToString());
        }

        /// <summary>
        /// This function will munge the fov into one string for version 1.6.
        /// It produces a line in the file on success.
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_1_6(NanoFovMetrix fov)
        {
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // FocusAction is added as an eighteenth scalar field. The cast writes its numeric
            // value rather than a name.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.ValidCount) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd)
                 + string.Format(",{0}", fov.AcquiredTime)
                 + string.Format(",{0}", fov.ProcessedTime)
                 + string.Format(",{0}", (int)fov.FocusAction)
                );

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(",{0:0.###}", fov.SpotCounts[value]);
            }

            // A twelfth per-channel block, FiducialEPMS, is appended after the spot counts, giving
            // 18 + 12 * C fields.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialEPMS[value]);
            }

            return (workString.ToString());
        }

        /// <summary>
        /// This function will munge the fov into one string for version 2.1.
        /// It produces a line in the file on success.
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string DetermineMetricsPerFovString_2_1(NanoFovMetrix fov)
        {
            StringBuilder workString = new StringBuilder(512);

            Array enumValues = Enum.GetValues(typeof(ChannelCode));

            // Writes the same eighteen scalar fields as the 1.6 formatter, in the same order.
            workString.Append(string.Format("{0}", fov.ID) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.X) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Y) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.Coords.Z) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FocusQuality) + string.Format(",{0}", fov.FovClass) + string.Format(",{0}", fov.Registered) + string.Format(",{0}", fov.ValidCount) + string.Format(",{0}", fov.FiducialCount) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialPreLocalizationPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctAvgDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialNIRPctStdDevPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopAvg) + string.Format(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterLengthPopStd)
                 + string.Format(",{0}", fov.AcquiredTime)
                 + string.Format(",{0}", fov.ProcessedTime)
                 + string.Format(",{0}", (int)fov.FocusAction)
                );

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.AIMObserved[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.FiducialIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.ReporterIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ReporterIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundLaplacianStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.##}", fov.BackgroundIntensityAvg[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.BackgroundIntensityStd[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialX[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.PixelShiftInitialY[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(",{0:0.###}", fov.SpotCounts[value]);
            }

            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.FiducialEPMS[value]);
            }

            // Six ChTForm blocks follow FiducialEPMS, making 18 per-channel blocks and 18 + 18 * C
            // fields. Blocks 1, 2, 4 and 5 use "0.######", so 0.0012345678 becomes "0.001235".
            // Blocks 3 and 6 keep three decimals.
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.######}", fov.ChTForm1[value]);
            }
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.######}", fov.ChTForm2[value]);
            }
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ChTForm3[value]);
            }
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.######}", fov.ChTForm4[value]);
            }
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.######}", fov.ChTForm5[value]);
            }
            foreach (int value in enumValues)
            {
                workString.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.###}", fov.ChTForm6[value]);
            }
            return (workString.ToString());
        }

        #endregion
    } // end NanoRCCFile Class


    /// <summary>
    /// Holds one code class: an int key, name, date, source, preparer, and an int Active value.
    /// Clone returns an independent copy.
    /// </summary>
    public class NanoCodeClass : ICloneable
    {
        // VARIANTS
        private int m_Key;

        private string m_Name;
        private string m_Date;
        private string m_Source;
        private string m_Preparer;
        private int m_Active;

        public NanoCodeClass()
        {
            // Defaults are key 0, empty strings, and Active -1. The strings only become null if a
            // setter assigns null.
            m_Key = 0;

            m_Name = "";
            m_Date = "";
            m_Source = "";
            m_Preparer = "";
            m_Active = -1;
        }
        public NanoCodeClass(NanoCodeClass info)
        {
            // Copies field by field. Strings are immutable, so the copy shares no changeable state
            // with info. A null info throws NullReferenceException.
            m_Key = info.m_Key;
            m_Name = info.m_Name;
            m_Date = info.m_Date;
            m_Source = info.m_Source;
            m_Preparer = info.m_Preparer;
            m_Active = info.m_Active;
        }
        public object Clone()
        {
            // Clone returns object through ICloneable, so callers cast the result back to
            // NanoCodeClass.
            return new NanoCodeClass(this);
        }

        /// <summary>
        /// These properties are plain get/set pairs with no validation, and the string setters
        /// accept null.
        /// </summary>
        public int Key
        {
            set { m_Key = value; }
            get { return m_Key; }
        }
        public int Active
        {
            set { m_Active = value; }
            get { return m_Active; }
        }
        public string Date
        {
            set { m_Date = value; }
            get { return m_Date; }
        }
        public string Name
        {
            set { m_Name = value; }
            get { return m_Name; }
        }
        public string Source
        {
            set { m_Source = value; }
            get { return m_Source; }
        }
        public string Preparer
        {
            set { m_Preparer = value; }
            get { return m_Preparer; }
        }
    }
    /// <summary>
    /// Holds one code: key, class key, sequence and annotation strings, a valid count, a quality
    /// score, a non-generic per-class count list, and optional per-FOV valid counts.
    /// </summary>
    public class NanoCode : ICloneable
    {
        // VARIANTS
        private int m_Key;
        private int m_ClassKey;

        private string m_TargetSequence;
        private string m_Code;
        private string m_GeneName;
        private string m_ProbeID;
        private string m_Species;
        private string m_Accession;
        private string m_Comments;
        private int m_ValidCount;
        private float m_QualityScore;
        /// <summary>
        /// Non-generic SortedList. The default constructor keys it by each StringClass value's int
        /// and starts every count at zero.
        /// </summary>
        private SortedList m_ClassCountList;

        /// <summary>
        /// Per-FOV valid counts keyed by int. Both the default and the list-taking constructors
        /// leave it null until the property is set.
        /// </summary>
        private SortedList<int, int> m_ValidCountsPerFov;

        public NanoCode()
        {
            m_Key = 0;
            m_ClassKey = 0;
            m_TargetSequence = "";
            m_Code = "";
            m_GeneName = "";
            m_ProbeID = "";
            m_Species = "";
            m_Accession = "";
            m_Comments = "";
            m_QualityScore = 0.00f;
            m_ValidCount = 0;

            m_ClassCountList = new SortedList();
            int value;
            value = 0;

            // Adds one entry per StringClass value, each with count 0. SortedList.Add throws
            // ArgumentException on a duplicate key, so every StringClass value must be distinct.
            foreach (int valueEnum in Enum.GetValues(typeof(StringClass)))
            {
                m_ClassCountList.Add(valueEnum, value);
            }

            m_ValidCountsPerFov = null;
        }

        public NanoCode(SortedList stringClassList)
        {
            m_Key = 0;
            m_ClassKey = 0;
            m_TargetSequence = "";
            m_Code = "";
            m_GeneName = "";
            m_ProbeID = "";
            m_Species = "";
            m_Accession = "";
            m_Comments = "";
            m_QualityScore = 0.00f;
            m_ValidCount = 0;

            // Stores the caller's list by reference, so later changes made through either
            // reference show in both. The ClassCountList setter clones instead. A null list is
            // accepted here, but the copy constructor then throws when it calls Clone on it.
            m_ClassCountList = stringClassList;
        }
        public NanoCode(NanoCode info)
        {
            m_Key = info.m_Key;
            m_ClassKey = info.m_ClassKey;
            m_TargetSequence = info.m_TargetSequence;
            m_Code = info.m_Code;
            m_GeneName = info.m_GeneName;
            m_ProbeID = info.m_ProbeID;
            m_Species = info.m_Species;
            m_Accession = info.m_Accession;
            m_Comments = info.m_Comments;
            // Reads ValidCount through the property, which returns the same field.
            m_ValidCount = info.ValidCount;
            m_QualityScore = info.m_QualityScore;
            // SortedList.Clone is shallow. The new list can be changed independently, but any
            // reference-type values stored in it stay shared.
            m_ClassCountList = (SortedList)info.m_ClassCountList.Clone();
            // Copies per-FOV counts into a new SortedList<int,int>, so edits to the clone's list
            // do not reach the original. Null stays null.
            m_ValidCountsPerFov = info.m_ValidCountsPerFov == null ? null : new SortedList<int, int>(info.m_ValidCountsPerFov);
        }
        public object Clone()
        {
            // Clone goes through the copy constructor, so it inherits that constructor's rules:
            // ClassCountList must not be null, and both lists are copied.
            return new NanoCode(this);
        }

        public int Key
        {
            set { m_Key = value; }
            get { return m_Key; }
        }
        public int ClassKey
        {
            set { m_ClassKey = value; }
            get { return m_ClassKey; }
        }
        public string TargetSequence
        {
            set { m_TargetSequence = value; }
            get { return m_TargetSequence; }
        }
        public string Code
        {
            set { m_Code = value; }
            get { return m_Code; }
        }
        public string GeneName
        {
            set { m_GeneName = value; }
            get { return m_GeneName; }
        }
        public string ProbeID
        {
            set { m_ProbeID = value; }
            get { return m_ProbeID; }
        }
        public string Species
        {
            set { m_Species = value; }
            get { return m_Species; }
        }
        public string Accession
        {
            set { m_Accession = value; }
            get { return m_Accession; }
        }
        public string Comments
        {
            set { m_Comments = value; }
            get { return m_Comments; }
        }
        public SortedList ClassCountList
        {
            // The setter keeps a clone, so later edits to the caller's list are not seen here, and
            // a null value throws NullReferenceException. The getter returns the live list, so
            // edits through it change this instance.
            set { m_ClassCountList = (SortedList)value.Clone(); }
            get { return m_ClassCountList; }
        }
        public SortedList<int,int> ValidCountsPerFov
        {
            // Unlike ClassCountList, this setter keeps the caller's reference, so that list and
            // this instance share entries. Clone still makes a separate copy.
            set {  m_ValidCountsPerFov = value; }
            get {  return m_ValidCountsPerFov; }
        }

        /// <summary>
        /// Plain stored count. Nothing here ties it to ClassCountList or ValidCountsPerFov.
        /// </summary>
        public int ValidCount
        {
            set { m_ValidCount = value; }
            get { return m_ValidCount; }
        }
        /// <summary>
        /// Plain float that starts at 0, with no range check on assignment.
        /// </summary>
        public float QualityScore
        {
            set { m_QualityScore = value; }
            get { return m_QualityScore; }
        }
    }
}
