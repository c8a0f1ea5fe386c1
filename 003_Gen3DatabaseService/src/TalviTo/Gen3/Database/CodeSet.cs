using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
	/// <summary>
    /// Brief summary of File Intent/Contents;
    /// Provides the CodeSet class definition
	/// </summary>		
    [DataContract, Serializable]
    public class CodeSet
    {
        /// <summary>
        /// SchemaTableCodeSets lists Version and DocumentID last, so the column positions do not
        /// follow the order of these properties.
        /// </summary>
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int DocumentID { get; set; }  // this is a hidden link to the Package DB

        /// <summary>
        /// GetCodeSet, DeleteCodeSet and ActivateCodeSet in IProcessMgr address a code set by this
        /// name, not by ID.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        // These properties are 'decimal' in the database
        [DataMember]
        public string Version { get; set; }

        // This is an integer in the meta-data since Enumerated constants are simpler
        [DataMember]
        public int DataResolution { get; set; }

        /// <summary>
        /// Whether the CodeSet is Active. This is a bit value represented by an int. 
        /// The meta-data does not know about bit properties
        /// </summary>
        [DataMember]
        public int Active { get; set; }

        // The date of item creation
        [DataMember]
        public DateTime CreatedDate { get; set; }

        // The date of last update
        [DataMember]
        public DateTime UpdatedDate { get; set; }

        // AssayInfo property
        [DataMember]
        public Assay AssayInfo { get; set; }
    }
}
