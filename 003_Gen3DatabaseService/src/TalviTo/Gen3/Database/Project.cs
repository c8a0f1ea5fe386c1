using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
	/// <summary>
    /// Brief summary of file intent/contents:
    /// Provides the Project class definition.
    /// </summary>
    [DataContract, Serializable]
    public class Project
    {
        /// <summary>
        /// ID is the identity key; BuildSqlCmdUpdateProject matches the row on it.
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }
                
        /// <summary>
        /// Active is held as an int; the mapper turns a NULL column into 0.
        /// </summary>
        [DataMember]
        public int Active { get; set; }
        
        /// <summary>
        /// Left at DateTime.MinValue, it is written as the local time of the insert.
        /// </summary>
        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public DateTime UpdatedDate { get; set; }

        [DataMember]
        public string Comments { get; set; }

        // UserAccount property
        [DataMember]
        public UserAccount UserInfo { get; set; }

        // Array of Run objects
        [DataMember]
        public Run[] RunList { get; set; }
	}
}
