/*
 * Builds a fixed catalogue of typed configuration parameters and keeps it as an ordered list in
 * m_Tags. The constructor creates NanoParameter objects one after another and appends each to the
 * list. Each entry gets a type from Constants.ParameterType, a section name and a parameter name
 * (both from enum values via ToString), a default string and two further strings. Nothing is read
 * from a file or passed in, so every instance starts with the same entries in the same order.
 * Callers read the public list directly. Dispose empties that list, which is the only state the
 * class keeps.
 */
using System;
using System.Collections;
using TalviTo.NanoCore;

namespace TalviTo.NanoIO
{
    /// <summary>
    /// Implements IDisposable only to empty its list. It holds no handles or streams and declares
    /// no finalizer, so the list is emptied only when Dispose is called explicitly or through a
    /// using block.
    /// </summary>
    public class NIPParameterSectionTags : IDisposable
    {
        /// <summary>
        /// Public and writable, so callers can add, remove or replace entries, or swap in another
        /// list, after construction. The non-generic ArrayList stores items as object, so readers
        /// must cast each one back to NanoParameter. Entries sit in the order the constructor adds
        /// them, and any code that indexes by position depends on that order.
        /// </summary>
        public ArrayList m_Tags;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public NIPParameterSectionTags()
        {
            //--------------------------------------------------------------------
            //Assign values in the data item
            //--------------------------------------------------------------------
            m_Tags = new ArrayList();

            // The four locals are reused for every entry: each block overwrites the name, default
            // and object, then appends the object. t_Section is set only twice, once for the
            // imaging group and once for the reporter group. Every entry after the second
            // assignment inherits that section, including those under the batch header and plex
            // field markers. A new block that forgets to reassign t_ParameterName or
            // t_DefaultValue silently repeats the previous entry's values.
            string t_Section;
            string t_ParameterName;
            string t_DefaultValue;
            // Holds a fresh NanoParameter for each block. Reassigning it after Add does not change
            // the object already stored, because the list keeps its own reference to each
            // instance.
            NanoParameter t_NanoParameter;


            //--------------------------------------------------------------------
            // Assign the values in AlgImaging category
            //--------------------------------------------------------------------
            t_Section = Constants.ConfigSectionTags.AlgImaging.ToString();
            
            // The imaging section gets exactly the three entries that follow; the section is
            // reassigned before the reporter entries. ImagingTimeout is the only INTEGER among
            // these three.
            t_ParameterName = Constants.NIPParameterTags.ImagingTimeout.ToString();
            t_DefaultValue = "20000";
            // The argument layout used throughout is: type, section, the name passed twice, the
            // default passed twice, then two further strings and false. Here the pair is "1" and
            // the default, so the default 20000 sits at the second place of the pair and also
            // fills both default slots.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "1", t_DefaultValue, false);

            // Add appends at the end, so this first entry is at index 0 and later entries follow
            // in source order. ArrayList accepts repeated items without complaint, so adding a
            // parameter name twice would keep both entries.
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.AllowGapTDC.ToString();
            t_DefaultValue = "true";
            // For BOOLEAN entries the pair is built around the default. A default of "true" gives
            // "false" then the default; a default of "false" gives the default then "true". Either
            // way the pair reads "false", "true", so only the two default slots differ between the
            // flags.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "false", t_DefaultValue, false);


            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.DisableCartridgeVoltageCheck.ToString();
            t_DefaultValue = "false";
            // This follows the same BOOLEAN pattern with a default of false: the default fills the
            // first place of the pair and "true" the second. The result is the same "false",
            // "true" pair as AllowGapTDC.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);

            m_Tags.Add(t_NanoParameter);


            //--------------------------------------------------------------------
            // Assign the values in ReporterID category 
            //--------------------------------------------------------------------
            t_Section = Constants.ConfigSectionTags.AlgReporter.ToString();

            // From here to the end of the constructor every entry uses the AlgReporter section
            // tag. That tag value, not the heading text above, decides where these entries land.
            t_ParameterName = Constants.NIPParameterTags.EnableBackgroundSubtraction.ToString();
            t_DefaultValue = "true";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "false", t_DefaultValue, false);

            // EnableBackgroundSubtraction is the first AlgReporter entry and sits at index 3,
            // after the three imaging entries at indexes 0 to 2.
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.BkgrndExtractednessThreshold.ToString();
            t_DefaultValue = "24";
            // Mirrors ImagingTimeout: INTEGER, with "1" as the first place of the pair and the
            // default 24 as the second.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1", t_DefaultValue, false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.BkgrndThreshold.ToString();
            t_DefaultValue = "3.0";
            // BkgrndThreshold and CountThreshold share the pair 3.0 and 6.0 but sit at opposite
            // ends of it. BkgrndThreshold defaults to 3.0, the first string, and CountThreshold to
            // 6.0, the second. Changing one of these defaults without touching its pair moves it
            // off that end.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "6.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.CountThreshold.ToString();
            t_DefaultValue = "6.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "3.0", t_DefaultValue, false);
            m_Tags.Add(t_NanoParameter);
 
            // The unsuffixed lettered PosCtrl thresholds all share the pair 1.0 and 4095.0 and
            // differ only in their default. A is 50.0, B and C are 400.0, D is 20.0, and E through
            // H are 4000.0. Every one of these defaults lies between the two strings of the pair.
            t_ParameterName = Constants.NIPParameterTags.PosCtrlAThreshold.ToString();
            t_DefaultValue = "50.0"; 
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlBThreshold.ToString();
            t_DefaultValue = "400.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                       t_DefaultValue, t_DefaultValue,
                                                       "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlCThreshold.ToString();
            t_DefaultValue = "400.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlDThreshold.ToString();
            t_DefaultValue = "20.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                       t_DefaultValue, t_DefaultValue,
                                                       "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlEThreshold.ToString();
            t_DefaultValue = "4000.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                       t_DefaultValue, t_DefaultValue,
                                                       "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlFThreshold.ToString();
            t_DefaultValue = "4000.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName, 
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlGThreshold.ToString();
            t_DefaultValue = "4000.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlHThreshold.ToString();
            t_DefaultValue = "4000.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlNThreshold.ToString();
            t_DefaultValue = "30.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                       t_DefaultValue, t_DefaultValue,
                                                       "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlOThreshold.ToString();
            t_DefaultValue = "30.0"; 
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                         t_DefaultValue, t_DefaultValue,
                                                         "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlPThreshold.ToString();
            t_DefaultValue = "30.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlQThreshold.ToString();
            t_DefaultValue = "10.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlRThreshold.ToString();
            t_DefaultValue = "30.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlSThreshold.ToString();
            t_DefaultValue = "30.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlTThreshold.ToString();
            t_DefaultValue = "30.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlUThreshold.ToString();
            t_DefaultValue = "10.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.ProbeLotNumber.ToString();
            t_DefaultValue = "";
            // The only STRING entry. Its default value is copied into all four slots after the
            // names, so the pair carries the same value as the default.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.STRING, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, t_DefaultValue, false);

            m_Tags.Add(t_NanoParameter);


            //---batch header stuff

            t_ParameterName = Constants.NIPParameterTags.EnableLaserOffsetCorrection.ToString();
            // The batch header marker above starts a new group only visually. t_Section is not
            // reassigned, so these entries still join AlgReporter. This flag defaults to true,
            // which gives the pair "false" followed by the default.
            t_DefaultValue = "true";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "false", t_DefaultValue, false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.ApplyXYOffset.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);

            m_Tags.Add(t_NanoParameter);
 
            // The four density and concentration limits share the pair 1.0 and 100.0.
            // MaxConcentration and MinConcentration both default to 6.0, and MinBindingDensity
            // defaults to 4.0 against 6.0 for MaxBindingDensity. Each min default is therefore no
            // greater than its max default.
            t_ParameterName = Constants.NIPParameterTags.MaxBindingDensity.ToString();
            t_DefaultValue = "6.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "100.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MaxConcentration.ToString();
            t_DefaultValue = "6.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "100.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinConcentration.ToString();
            t_DefaultValue = "6.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "100.0", false);

            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinBindingDensity.ToString();
            t_DefaultValue = "4.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        "1.0", "100.0", false);

            m_Tags.Add(t_NanoParameter);

            // A BOOLEAN that defaults to false. It is the last unsuffixed entry; everything after
            // it carries an _IPF20 or _IPF30 suffix.
            t_ParameterName = Constants.NIPParameterTags.IPF_BasedField.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName, t_ParameterName,
                                                        t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);

            m_Tags.Add(t_NanoParameter);

            // IPF20 thresholds exist only for letters A through D, with defaults 350, 210, 175 and
            // 166. They reuse the 1.0 and 4095.0 pair of the unsuffixed thresholds, and each
            // default lies between those two values.
            t_ParameterName = Constants.NIPParameterTags.PosCtrlAThreshold_IPF20.ToString();
            t_DefaultValue = "350.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlBThreshold_IPF20.ToString();
            t_DefaultValue = "210.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                       "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlCThreshold_IPF20.ToString();
            t_DefaultValue = "175.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlDThreshold_IPF20.ToString();
            t_DefaultValue = "166.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "1.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            // EnableBackgroundSubtraction_IPF20 defaults to false, the opposite of the unsuffixed
            // EnableBackgroundSubtraction, which defaults to true. They are separate entries, so
            // changing one leaves the other as it is.
            t_ParameterName = Constants.NIPParameterTags.EnableBackgroundSubtraction_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            // This entry and the IPF20 flags up to EnableSinglePositiveCode_IPF20, except
            // MinAlignmentScore_IPF20, all default to false. Each therefore gets the pair "false",
            // "true".
            t_ParameterName = Constants.NIPParameterTags.AutoAdjustPositiveControlThresholds_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.IncludeMissingCodeClass_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.EnableBackgroundExtractedness_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.DisableAutomatedFHM_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinAlignmentScore_IPF20.ToString();
            t_DefaultValue = "270.0";
            // MinAlignmentScore_IPF20 is REAL with the pair 0.0 and 360.0 and a default of 270.0.
            // It is the only entry that uses that pair.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "360.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.EnableSinglePositiveCode_IPF20.ToString();
            t_DefaultValue = "false";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlAThreshold_IPF30.ToString();
            t_DefaultValue = "200.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlBThreshold_IPF30.ToString();
            t_DefaultValue = "200.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlCThreshold_IPF30.ToString();
            t_DefaultValue = "200.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlDThreshold_IPF30.ToString();
            t_DefaultValue = "200.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlEThreshold_IPF30.ToString();
            t_DefaultValue = "200.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlFThreshold_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlGThreshold_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlHThreshold_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlIThreshold_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            // CountThreshold_IPF30 defaults to 4.0 with the pair 0.0 and 100.0, while the
            // unsuffixed CountThreshold uses 6.0 with the pair 3.0 and 6.0. The two are
            // independent entries, and changing one does not touch the other.
            t_ParameterName = Constants.NIPParameterTags.CountThreshold_IPF30.ToString();
            t_DefaultValue = "4.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "100.0", false);
            m_Tags.Add(t_NanoParameter);

            // EarlyImagingTimeout_IPF30 is REAL with a default of 1.0, while ImagingTimeout is
            // INTEGER. It also lives in the AlgReporter section rather than AlgImaging, because
            // t_Section still holds the reporter tag.
            t_ParameterName = Constants.NIPParameterTags.EarlyImagingTimeout_IPF30.ToString();
            t_DefaultValue = "1.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "100.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.AutoAdjustThresholds_IPF30.ToString();
            t_DefaultValue = "1.0";
            // AutoAdjustThresholds_IPF30, DisableAutomatedFHM_IPF30 and
            // IncludeMissingCodeClass_IPF30 are passed as REAL with a default of 1.0 and the pair
            // 0.0 and 100.0. Their IPF20 namesakes are passed as BOOLEAN with a default of false,
            // so the type differs between the two runs even where the name stems match.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "100.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.DisableAutomatedFHM_IPF30.ToString();
            t_DefaultValue = "1.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "100.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.IncludeMissingCodeClass_IPF30.ToString();
            t_DefaultValue = "1.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "100.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.EnableBackgroundExtractedness_IPF30.ToString();
            t_DefaultValue = "false";
            // Returns to the BOOLEAN pattern: default false and pair "false", "true", matching the
            // IPF20 entry with the same stem.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.BOOLEAN, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "true", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinPlatescale_IPF30.ToString();
            t_DefaultValue = "100.0";
            // The platescale, binding density and concentration IPF30 entries use the wider pair
            // 0.0 and 10000.0, and all four default to 100.0. As a result, MinBindingDensity_IPF30
            // and MaxBindingDensity_IPF30 start out equal.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "10000.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinBindingDensity_IPF30.ToString();
            t_DefaultValue = "100.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "10000.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MaxBindingDensity_IPF30.ToString();
            t_DefaultValue = "100.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "10000.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinConcentration_IPF30.ToString();
            t_DefaultValue = "100.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "10000.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinPosCtrlGeoMean_IPF30.ToString();
            t_DefaultValue = "500.0";
            // The four MinPosCtrl IPF30 entries return to the 0.0 and 4095.0 pair used by the
            // IPF30 thresholds, and each defaults to 500.0.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinPosCtrlArithMean_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinPosCtrlMax_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.MinPosCtrl0_1_IPF30.ToString();
            t_DefaultValue = "500.0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "4095.0", false);
            m_Tags.Add(t_NanoParameter);

            //---plex field stuff

            t_ParameterName = Constants.NIPParameterTags.PlatescaleWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            // The plex field marker again changes no section. The six warn-limit entries that
            // start here are INTEGER with a default of 0, and that default also fills the first
            // place of their pair, so each starts at the bottom of its pair.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                           t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.BindingDensityWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.ConcentrationWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrlLinearityWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrl1VsCtrl3LinearityWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.FovWarnLimit_IPF30.ToString();
            t_DefaultValue = "0";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        t_DefaultValue, "50.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.LimitOfDetection_IPF30.ToString();
            t_DefaultValue = "0.5";
            // LimitOfDetection_IPF30, LimitOfQuantitation_IPF30 and
            // PosCtrl1VsCtrl3LinearityLOD_IPF30 are REAL with the pair 0.0 and 1.0. Each defaults
            // to 0.5, midway between the two.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "1.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.LimitOfQuantitation_IPF30.ToString();
            t_DefaultValue = "0.5";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "1.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.PosCtrl1VsCtrl3LinearityLOD_IPF30.ToString();
            t_DefaultValue = "0.5";
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0.0", "1.0", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.NegCtrlFlagsPerAnalyte_IPF30.ToString();
            t_DefaultValue = "3";
            // NegCtrlFlagsPerAnalyte_IPF30 is INTEGER with a default of 3, inside the pair 0 and
            // 50.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.INTEGER, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0", "50", false);
            m_Tags.Add(t_NanoParameter);

            t_ParameterName = Constants.NIPParameterTags.Fov_IPF30.ToString();
            t_DefaultValue = "4.2";
            // Fov_IPF30 is the last entry appended: REAL with a default of 4.2. It is a separate
            // entry from the INTEGER FovWarnLimit_IPF30 above. Any entry added after this block
            // lands at the end of m_Tags and shifts no existing index.
            t_NanoParameter = new NanoParameter(Constants.ParameterType.REAL, t_Section, t_ParameterName,
                                                        t_ParameterName, t_DefaultValue, t_DefaultValue,
                                                        "0", "100.0", false);
            m_Tags.Add(t_NanoParameter);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Reached only from Dispose(bool) with disposing true, since the false path does nothing.
        /// It empties the list but keeps the ArrayList object, so m_Tags stays non-null after
        /// disposal and any code holding the same reference sees zero entries. Running it twice
        /// does no harm: the null check passes again and Clear on an empty list changes nothing.
        /// The NanoParameter objects are only removed from the list, not disposed one by one.
        /// </summary>
        private void Cleanup()
        {
            // Free managed and unmanaged resources
            // Free unmanaged objects
            // Managed objects:
            if (null != m_Tags)
            {
                //Free the items held in the list
                m_Tags.Clear();
                //Dispose the list if it supports it
                IDisposable t_Disposable = m_Tags as IDisposable;
                // ArrayList itself does not implement IDisposable, so for the list the constructor
                // creates the cast yields null and only Clear runs. This branch acts only when
                // m_Tags has been replaced by a derived list type that implements IDisposable.
                if (null != t_Disposable)
                {
                    // Runs after Clear, so a disposable list is already empty by the time it is
                    // disposed.
                    t_Disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Releases the resources held by the object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Cleanup managed and unmanaged resources based on Dispose
            if (disposing)
            {
                // Dispose() has been called so it is safe to dispose managed resources
                Cleanup();
            }
        }

        /// <summary>
        /// Dispose. Call the Dispose method to free the resources held by the object.
        /// </summary>
        public void Dispose()
        {
            // Dispose has been called directly
            Dispose(true);
            // Stop native system from calling the finalizer
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
