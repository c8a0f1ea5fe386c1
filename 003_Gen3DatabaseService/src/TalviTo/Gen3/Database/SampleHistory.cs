using System;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // The sample history data for one record (status only) in the history
    [DataContract]
    public class SampleHistory
    {
        // The ID of the sample
        [DataMember]
        public int ID { get; set; }

        // The ID of the account
        [DataMember]
        public int UserID { get; set; }
        
        // The Name of the Account
        [DataMember]
        public string UserName { get; set; }
        
        [DataMember]
        public int SampleID { get; set; }
        
        [DataMember]
        public string SampleName { get; set; }
        /// <summary>
        /// The attribute still applies to Status across the blank line; Status and StatusID are
        /// both serialized.
        /// </summary>
        [DataMember]
        
        public StatusClassType Status { get; set; }

        [DataMember]
        public int StatusID { get; set; }

        /// <summary>
        /// When this status record was created.
        /// </summary>
        [DataMember]
        public DateTime CreatedDate { get; set; }
    }
}
