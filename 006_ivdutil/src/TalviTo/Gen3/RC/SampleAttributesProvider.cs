using System;
using System.Collections;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using Sample = TalviTo.Gen3.Database.Sample;
using SampleAttribute = TalviTo.Gen3.Database.SampleAttribute;
using AssayAttribute = TalviTo.Gen3.Database.AssayAttribute;
using SampleHistory = TalviTo.Gen3.Database.SampleHistory;
using SampleFile = TalviTo.Gen3.Database.SampleFile;

/// <summary>
/// This class provides some reusable functions and user "wrapper" functions for
/// interfacing with the Gen3 database API
/// </summary>
namespace TalviTo.Gen3.RC
{
    /// <summary>
    /// Retrives Attributes from the database. using the RPA API 
    /// </summary>
    public class SampleAttributesProvider
    {
        // class variables 
        private string m_Error;

        /// <summary>
        /// Set once in the constructor, which rejects null arguments, so it is never null
        /// afterwards.
        /// </summary>
        private DatabaseProvider m_DBProvider;
        private Logger m_fileLogger;
         
        // static variables
        private static readonly string m_UsernameUnknown = "Unknown";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbProvider"></param>
        /// <param name="fileLogger"></param>
        public SampleAttributesProvider (DatabaseProvider dbProvider, Logger fileLogger)
        {
            if (dbProvider == null)
            {
                throw new ArgumentNullException("DatabaseProvider");
            }

            if (fileLogger == null)
            {
                throw new ArgumentNullException("Logger");                
            }

            // database provider is used to query the Database
            m_DBProvider = dbProvider;

            // logger is used to log messages in a file
            m_fileLogger = fileLogger;
        }

        #region public properties
        /// <summary>
        /// Gets the latest error message
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }
        #endregion

        /// <summary>
        /// These are the Attributes added, in addition to Reporter probe Attributes, in the mtx output file. this list was taken 
        /// from the IVD ASSAY SPEC .docx file (Validation > Shared > Assays folder)
        /// Gets attributes and their values for a sample. 
        /// dbProvider is used to get related attributes values from the database.
        /// You can fill this function with any attributes info you want. 
        /// Use the same order for AReadout and ANormalized.
        /// Attribute value must be a string. 
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        public SampleAttribute[] GetSampleAttributes(string cartID, Run run, Sample sample)
        {
            string methodName = "GetSampleAttributes";
            AttributeType at = AttributeType.None;

            // A null sample or run yields null with m_Error set, and nothing is logged in that
            // case.
            if ( sample == null )
            {
                m_Error = string.Format("Invalid sample object.");
                return null;
            }

            if ( run == null )
            {
                m_Error = string.Format("Invalid run object.");
                return null;
            }

            // Output order is the sample's own attributes first, then the sixteen fixed attributes
            // below in this order. Consumers that read by position depend on this order.
            ArrayList attrList = new ArrayList();

            if (sample.Attributes != null)
            {
                foreach (SampleAttribute sampleAttribute in sample.Attributes)
                {
                    attrList.Add(sampleAttribute);
                }
            }
            else
            {
                // Missing sample attributes are only a warning, and the fixed attributes are still
                // returned.
                m_Error = string.Format("No {0} assay attributes for sample {1}.",
                                        sample.CodeSetInfo != null ? sample.CodeSetInfo.Name : string.Empty, sample.Name);
                m_fileLogger.LogMessage(MessageType.WARNING, m_Error, methodName);
            }

            at = AttributeType.Comments;
            // Each call returns a fresh attribute even when its lookup fails, so the array length
            // does not depend on database errors.
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Comments"));

            at = AttributeType.CodeSet;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "CodeSet"));

            at = AttributeType.RunID;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Run ID"));

            at = AttributeType.SampleID;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Sample ID"));

            at = AttributeType.InstrumentID;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Instrument ID"));

            at = AttributeType.CodesetKitBarcode;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Codeset Barcode"));

            at = AttributeType.CardBarcode;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Card Barcode"));

            at = AttributeType.CartID;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Card ID"));

            at = AttributeType.LaneNumber;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "Lane Number"));

            at = AttributeType.UserRegister;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "SampleRegistered User"));

            at = AttributeType.DateRegister;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "SampleRegistered Timestamp"));

            at = AttributeType.UserPostHyb;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "PostHybProcessing User"));

            at = AttributeType.DatePostHyb;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "PostHybProcessing Timestamp"));

            at = AttributeType.UserScan;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "ScanProcessing User"));

            at = AttributeType.DateScan;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "ScanProcessing Timestamp"));

            // MTX File name must be set at the end of processing. MtxFileCreator.SetMTXFileName()
            at = AttributeType.MTXFilename;
            attrList.Add(GetSampleAttributeByName(cartID, run, sample, at, "MTX Filenamep"));

            return (SampleAttribute[])attrList.ToArray(typeof(SampleAttribute));
        }

        /// <summary>
        /// Gets a sample attribute object from a sample attributes array.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private SampleAttribute GetSampleAttributeByName(string cartID, Run run, Sample sample, AttributeType at, string name)
        {
            string methodName = "GetSampleAttributeByName";

            // The attribute name comes only from the label argument. The value of at only selects
            // how the value is computed.
            SampleAttribute attribute = new SampleAttribute();
            attribute.AttributeInfo = GetAssayAttribute(name);
            string value = string.Empty;

            // Any exception while reading the value is logged and swallowed, and the attribute
            // keeps an empty value.
            try
            {
                // An AttributeType with no branch below leaves the value empty.
                if (at == AttributeType.CodeSet)
                {
                    if ( sample.CodeSetInfo != null )
                        value = sample.CodeSetInfo.Name;
                }
                else if ( at == AttributeType.Comments )
                {
                   // Copied without a check, so the value is null when the sample has no comments,
                   // unlike the branches that keep the empty default.
                   value = sample.Comments;                    
                }
                else if (at == AttributeType.RunID)
                {
                    if (run != null)
                        value = run.Name;
                }
                else if (at == AttributeType.SampleID)
                {
                    value = sample.Name;
                }
                else if (at == AttributeType.CodesetKitBarcode)
                {
                    if (sample.CodesetConsumble != null)
                        value = sample.CodesetConsumble.Barcode;
                }
                else if (at == AttributeType.CardBarcode)
                {
                    if (run != null && run.CardInfo != null)
                        value = run.CardInfo.Barcode;
                }
                else if (at == AttributeType.CartID)
                {
                    value = cartID; 
                }
                else if (at == AttributeType.LaneNumber)
                {
                    value = sample.LaneID.ToString();
                }
                else if ( at == AttributeType.UserPostHyb)
                { 
                    value = GetSampleUsernameByProcess( sample, StatusClassType.PostHybProcessing);
                }
                else if (at == AttributeType.UserScan)
                { 
                    value = GetSampleUsernameByProcess( sample, StatusClassType.ScanProcessing);
                }
                else if (at == AttributeType.UserRegister)
                { 
                    value = GetSampleUsernameByProcess( sample, StatusClassType.SampleRegistered);
                }
                else if (at == AttributeType.DatePostHyb)
                {
                    value = GetSampleHistoryDateTimeByProcess( sample, StatusClassType.PostHybProcessing);
                }
                else if (at == AttributeType.DateScan)
                {
                    value = GetSampleHistoryDateTimeByProcess( sample, StatusClassType.ScanProcessing);
                }
                else if (at == AttributeType.DateRegister)
                {
                    value = GetSampleHistoryDateTimeByProcess( sample, StatusClassType.SampleRegistered);
                }
                else if (at == AttributeType.MTXFilename)
                {
                    value = GetMtxFilename(sample);
                } 
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_fileLogger.LogMessage(MessageType.EXCEPTION, m_Error, methodName);
            }

            attribute.Value = value;

            return attribute;
        }

        /// <summary>
        /// Gets an assay attribute object from the assay attributes array.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private AssayAttribute GetAssayAttribute(string name)
        {      
            // Only Name is set. Nothing is looked up, so the object carries no other assay data.
            return new AssayAttribute( ) { Name = name }; 
        }

        /// <summary>
        /// Gets the user name of a sample based on when a process(Sample registration, Post hyb, scan) was performed.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="statusClassType"></param>
        /// <returns></returns>
        private string GetSampleUsernameByProcess(Sample sample, StatusClassType statusClassType)
        {
            string methodName = "GetSampleUsernameByProcess";

            if (sample == null)
            {
                return m_UsernameUnknown;
            }

            // "Unknown" is returned for a null sample, a null or empty history, a thrown
            // exception, or histories all dated DateTime.MinValue.
            string userName = m_UsernameUnknown;
 
            try
            {
                SampleHistory[] sampleHistories = m_DBProvider.GetSampleHistory(sample, statusClassType);

                if (sampleHistories == null )
                {
                    return m_UsernameUnknown;
                }

                int comparison = 0;
                DateTime createdDate = DateTime.Now;
                DateTime datetime = DateTime.MinValue;

                foreach (SampleHistory sampleHist in sampleHistories)
                {                    
                    createdDate = sampleHist.CreatedDate;
                    // Because the test is a strict '>', the first entry wins among equal
                    // timestamps. Two entries at the same time by A and then B return A.
                    comparison = DateTime.Compare(createdDate, datetime);
                    //  capture the most recent operation.
                    if (comparison > 0)
                    {
                        datetime = createdDate;
                        // UserName is taken as stored and may itself be null or empty.
                        userName = sampleHist.UserName;                        
                    }                    
                }                          

                return userName;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_fileLogger.LogMessage(MessageType.EXCEPTION, m_Error, methodName);
                return m_UsernameUnknown;
            }
        }

        /// <summary>
        /// Gets the date time of a sample based on when a process (Sample registration, Post hyb, scan) was performed.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="statusClassType"></param>
        /// <returns></returns>
        private string GetSampleHistoryDateTimeByProcess(Sample sample, StatusClassType statusClassType)
        {
            string methodName = "GetSampleHistoryDateTimeByProcess";

            // In a custom format ':' is the current culture's time separator, so the exact text
            // depends on culture. '-' is copied literally.
            const string dateFilter = "MM-dd-yyyy HH:mm:ss";

            if (sample == null)
            {   // minimum datetime value
                // The fallback is DateTime.MinValue in the same format, so callers always get a
                // well-formed timestamp string and cannot tell "no history" from a stored
                // MinValue.
                return DateTime.MinValue.ToString(dateFilter);
            }

            try
            {
                // get status by sample id and status class
                SampleHistory[] sampleHistories = m_DBProvider.GetSampleHistory(sample, statusClassType);

                if (sampleHistories == null)
                {
                    return DateTime.MinValue.ToString(dateFilter);
                }

                int comparison = 0;
                DateTime createdDate = DateTime.Now;
                // Starting at MinValue means an empty array returns MinValue, and entries dated
                // MinValue never change the result.
                DateTime datetime = DateTime.MinValue;

                foreach (SampleHistory sampleHist in sampleHistories)
                {
                    createdDate = sampleHist.CreatedDate;
                    comparison = DateTime.Compare(createdDate, datetime);
                    //  capture the most recent operation.
                    if (comparison > 0)
                    {
                        datetime = createdDate;
                    }
                }

                // CreatedDate is compared and formatted as stored, with no time-zone conversion.
                return datetime.ToString(dateFilter);
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_fileLogger.LogMessage(MessageType.EXCEPTION, m_Error, methodName);
                return DateTime.MinValue.ToString(dateFilter);
            }
        }

        /// <summary>
        /// Gets MTX filename.
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        private string GetMtxFilename(Sample sample)
        {
            string methodName = "GetMtxFilename";
            
            string mtxFilename = string.Empty;

            try
            {
                // A null sample throws here, is logged, and yields an empty name.
                SampleFile[] sampleFiles = m_DBProvider.GetFilesBySampleID(sample.ID, FileType.MTX, DateFilterType.CREATED);

                if ((sampleFiles != null) && (sampleFiles.Length > 0))
                {
                    // the first mtx file returned for the sample is used.
                    if (sampleFiles[0] != null)
                    {
                        mtxFilename = sampleFiles[0].Name;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_fileLogger.LogMessage(MessageType.EXCEPTION, m_Error, methodName);
                mtxFilename = string.Empty;
            }

            // An empty string means either no MTX file or a failed lookup.
            return mtxFilename;
        }

    }

}
