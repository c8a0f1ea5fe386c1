/*
 * Holds the details of one cartridge (date, ID, barcode, index, email, archive folder and a
 * scan-time estimate in minutes) together with a sorted list of lanes. It also supplies static
 * string rules for cartridge IDs, sample IDs and sample comments. Copies made through the copy
 * constructor or Clone get their own lane list, but that list is a shallow SortedList copy, so the
 * lane entries themselves are shared. The Validate methods return an Exception describing the
 * first rule broken, or null on success, and the Is...Valid wrappers turn that result into a bool.
 */
using System;
using System.Collections;
namespace TalviTo.IO
{
    public class NanoCartridge : ICloneable
    {
        private String m_Date;
        private String m_ID;
        private String m_Barcode;
        private int m_Index;
        private string m_Email;
        private String m_ArchiveFolder;
        private int m_ScanTimeEstimate; // minute(s)
        
        private SortedList m_LaneList;

        /// <summary>
        /// Every string starts empty rather than null, and the lane list starts empty.
        /// </summary>
        public NanoCartridge()
        {
            m_Date = "";
            m_ID = "";
            m_Barcode = ""; // for the cartridge
            m_Index = 0;
            m_Email = "";
            m_ArchiveFolder = ""; // for its data
            m_ScanTimeEstimate = 0;
            
            m_LaneList = new SortedList();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public NanoCartridge(NanoCartridge info)
        {
            this.m_Date = info.m_Date;
            this.m_ID = info.m_ID;
            this.m_Barcode = info.m_Barcode;
            this.m_Index = info.m_Index;
            this.m_Email = info.m_Email;
            this.m_ArchiveFolder = info.m_ArchiveFolder;
            this.m_ScanTimeEstimate = info.m_ScanTimeEstimate;
            
            // SortedList.Clone is shallow: the copy has its own key/value table, so adding or
            // removing lanes on one cartridge leaves the other alone, but the lane objects stored
            // as values are the same instances.
            this.m_LaneList = (SortedList)info.m_LaneList.Clone();
        }

        /// <summary>
        /// Goes through the copy constructor, so the lane list is copied the same shallow way.
        /// </summary>
        public object Clone()
        {
            return new NanoCartridge(this);
        }
                
        public String Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        public String ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public String Barcode
        {
            get { return m_Barcode; }
            set { m_Barcode = value; }
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public String Email
        {
            get { return m_Email; }
            set { m_Email = value; }
        }

        public String ArchiveFolder
        {
            get { return m_ArchiveFolder; }
            set { m_ArchiveFolder = value; }
        }

        public int ScanTimeEstimate
        {
            get { return m_ScanTimeEstimate; }
            set { m_ScanTimeEstimate = value; }
        }

        /// <summary>
        /// The getter hands out the live list, so changes made through it alter this cartridge. The
        /// setter stores a shallow clone, so later changes to the caller's list do not show up
        /// here. Assigning null throws, because Clone is called on the value.
        /// </summary>
        public SortedList LaneList
        {
            get { return m_LaneList; }
            set { m_LaneList = (SortedList)value.Clone(); }
        }
    }

    /// <summary>
    /// Provides rules to validate cartridge ids, sample ids and sample comments.
    /// Note that cartridge barcodes are NOT validated.
    /// </summary>
    public class NanoCartridgeRules
    {
        // Prevent anyone from instantiating this class

        private NanoCartridgeRules()
        {
        }

        // invalid filename character(s)
        // underscore is a problem.
        // comma also a problem.
        public static char[] INVALID_CARTRIDGE_CHARS = new char[11]
            { 
                '\\', 
                '/', 
                ':', 
                '"', 
                '*', 
                '?', 
                '<', 
                '>', 
                '|', 
                '_', 
                ','
            };
        
        //
        // Helper method to validate a cartridge ID
        //
        private static bool ContainsInvalidCartridgeCharacters(string inputStr)
        {
            // IndexOfAny returns -1 only when none of the listed characters appear; for example,
            // CART-01 passes while CART_01 fails on the underscore.
            return (inputStr.IndexOfAny(INVALID_CARTRIDGE_CHARS) != -1);
        }

        // enclosure folder name becomes cid
        // so must check for invalid Windows chars
        private static bool ContainsInvalidFilenameCharacters(string inputStr)
        {
            // The set comes from the running platform and can include characters absent from the
            // custom list, such as the null character, so this second check catches those.
            char[] invalidFilenameChars = System.IO.Path.GetInvalidFileNameChars();

            return (inputStr.IndexOfAny(invalidFilenameChars) != -1);
        }

        public static String GetInvalidCartridgeChars()
        {
            // Each character is followed by one space, so 2N characters are needed; with the
            // eleven listed that is 22, within the capacity of 23. The result keeps a trailing
            // space.
            System.Text.StringBuilder invalidCharsStr = new System.Text.StringBuilder(2 * INVALID_CARTRIDGE_CHARS.Length + 1);
            for (int i = 0; i < INVALID_CARTRIDGE_CHARS.Length; i++)
            {
                invalidCharsStr.Append(INVALID_CARTRIDGE_CHARS[i]);
                invalidCharsStr.Append(" ");
            }

            return invalidCharsStr.ToString();
        }
     

        //
        // Method to validate cartridge id
        //
        public static bool IsCartridgeIDValid( String cID )
        {
            // Valid exactly when ValidateCartridgeID finds no broken rule. The reason text is
            // discarded, so call the Validate method when the message must be shown.
            return (ValidateCartridgeID( cID ) == null);
        }

        public static bool IsSampleIDValid(String sID)
        {
            return (ValidateSampleID(sID) == null);
        }

        public static bool IsSampleCommentsValid( String sComments )
        {
            return ( ValidateSampleComments( sComments ) == null );
        }

        /// <summary>
        /// Validation rules for cid.
        /// </summary>
        /// <param name="cID">initial string</param>
        /// <returns></returns>
        public static Exception ValidateCartridgeID( String cID )
        {
            //
            // #defined constants
            //  
            int MAX_CID_LENGTH = 64; 

            // Rules run in a fixed order and the first failure is returned, so a 70-character ID
            // containing ':' reports illegal characters, not its length. Null is rejected here,
            // before IndexOfAny is called on it.
            if ( String.IsNullOrEmpty(cID) ) 
            {
                return new Exception("Cartridge ID cannot be empty");
            }

            if ( ContainsInvalidCartridgeCharacters(cID) ) 
            {
                return new Exception("Cartridge ID contains illegal character(s)");
            }

            if (ContainsInvalidFilenameCharacters(cID))
            {
                return new Exception("Cartridge ID contains illegal filename character(s)");
            }

            // The limit is inclusive: 64 characters pass and 65 fail.
            if (cID.Length > MAX_CID_LENGTH)
            {
                return new Exception(string.Format("Cartridge ID cannot exceed {0} characters", MAX_CID_LENGTH));
            }

            return null; // validation success
        }

        /// <summary>
        /// Validation rules for sample id.
        /// 
        /// </summary>
        /// <param name="sID">initial string</param>
        /// <returns></returns>
        public static Exception ValidateSampleID(String sID)
        {
            //
            // #defined constants
            //  
            int MAX_SAMPLE_ID_LENGTH = 64;

            // Sample IDs follow the same rules, order and 64-character limit as cartridge IDs;
            // only the messages differ.
            if (String.IsNullOrEmpty(sID))
            {
                return new Exception("Sample ID cannot be empty");
            }

            if (ContainsInvalidCartridgeCharacters(sID))
            {
                return new Exception("Sample ID contains illegal character(s)");
            }

            if (ContainsInvalidFilenameCharacters(sID))
            {
                return new Exception("Sample ID contains illegal filename character(s)");
            }

            if (sID.Length > MAX_SAMPLE_ID_LENGTH)
            {
                return new Exception(string.Format("Sample ID cannot exceed {0} characters", MAX_SAMPLE_ID_LENGTH));
            }

            return null; // validation success
        }

        /// <summary>
        /// Validation rules for Sample Comments.
        /// </summary>
        /// <param name="sComments">initial string</param>
        /// <returns></returns>
        public static Exception ValidateSampleComments(String sComments)
        {
            //
            // #defined constants
            //  
            int MAX_SAMPLE_COMMENTS_LENGTH = 255;

            // Unlike the ID checks, a null or empty comment is accepted.
            if ( String.IsNullOrEmpty(sComments) )
            {
                return null;
            }

            // Only the custom list is checked, not the platform filename characters; for example,
            // a comment like "a, b" fails on the comma.
            if (sComments.IndexOfAny(INVALID_CARTRIDGE_CHARS) != -1)
            {
                return new Exception("Sample comments contain illegal character(s)");
            }

            // The limit is inclusive (255 passes, 256 fails) and is checked only after the
            // character test.
            if (sComments.Length > MAX_SAMPLE_COMMENTS_LENGTH)
            {
                return new Exception(string.Format("Sample comments cannot exceed {0} characters", MAX_SAMPLE_COMMENTS_LENGTH));
            }

            return null; // validation success
        }
   }
}
