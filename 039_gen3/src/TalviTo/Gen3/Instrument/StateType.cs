/*
 * Answer to the service's hardware queries; Fail is value 0 and so the default.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public enum StateType
    {
        [EnumMember]
        Fail,
        [EnumMember]
        Yes,
        [EnumMember]
        No
    };
}
