using System;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Brief summary of file contents/intent:
    /// Contains the ScriptFile class, describing a stored script file for the instrument, including 
    /// timing information.
    /// </summary>
	[DataContract]
	public class ScriptFile
	{    
		[DataMember]
        public int ID { get; set; }
        [DataMember]		
        public string Name { get; set; }
    	/// <summary>
    	/// An int, not a bool, so any integer value serializes.
    	/// </summary>
    	[DataMember]
        public int Active { get; set; }
		[DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public DateTime UpdatedDate { get; set; }
		[DataMember]
        public int DocumentID { get; set; }
		/// <summary>
		/// The timing information in whole seconds; sub-second durations cannot be represented.
		/// </summary>
		[DataMember]        
        public int ProcessTimeInSeconds { get; set; }        
	}
}
