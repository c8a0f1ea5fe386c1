/*
 * Outcome or category of an event, exchanged as a WCF data contract; None is value 0, so an unset
 * field holds it.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public enum ResultType
    {
        [EnumMember]
        None,
        [EnumMember]
        Success,
        [EnumMember]
        Error,
        [EnumMember]
        Exception,
        [EnumMember]
        Cancel,
        [EnumMember]
        Message,
        [EnumMember]
        Pause,
        [EnumMember]
        Resume,
        [EnumMember]
        Status
    };
}
