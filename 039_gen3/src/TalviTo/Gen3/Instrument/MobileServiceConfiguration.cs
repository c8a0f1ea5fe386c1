/*
 * Serializable settings for the mobile service: switches for the service, status publishing and
 * push notifications, plus a server password.
 */
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class MobileServiceConfiguration
    {
        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public bool PublishStatus { get; set; }

        [DataMember]
        public bool PushNotifications { get; set; }

        [DataMember]
        public string ServerPassword { get; set; }
    }
}
