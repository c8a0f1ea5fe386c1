/*
 * Serializable record of an error as plain strings: where it came from, the exception message, the
 * inner exception, and extra information and detail.
 */
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class WorkflowFault
    {
        [DataMember]
        public string Source { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }
        [DataMember]
        public string InnerException { get; set; }
        [DataMember]
        public string ExtraInfo { get; set; }
        [DataMember]
        public string Detail { get; set; }
    }
}
