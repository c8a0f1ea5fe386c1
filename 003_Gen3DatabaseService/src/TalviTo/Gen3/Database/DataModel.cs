/*
 * Defines the WCF data contracts that the database service exchanges with its clients. They cover
 * link rows that join users to alerts and privileges and roles to privileges, user accounts and
 * roles with their privilege and alert arrays, and system, date-time, SSH and IP settings. Each
 * type is a plain property bag, and only members marked [DataMember] are serialized; every
 * property here is marked. UserAccount nests a Role, and SystemInformation nests a UserAccount, so
 * one reply can return the settings together with the logged-in user.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Net;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Join row linking one user to one alert; ID is the row's own key, while UserID and AlertID
    /// point at the two sides.
    /// </summary>
    [DataContract]
    public class UserAlert
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int UserID { get; set; }

        [DataMember]
        public int AlertID { get; set; }
    };

    /// <summary>
    /// Join row granting one privilege directly to one user, apart from any privilege the user gets
    /// through a role.
    /// </summary>
    [DataContract]
    public class UserPrivilege
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int UserID { get; set; }

        [DataMember]
        public int PrivilegeID { get; set; }
    };

    /// <summary>
    /// Join row linking one role to one privilege by their IDs.
    /// </summary>
    [DataContract]
    public class RolePrivilege
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int RoleID { get; set; }

        [DataMember]
        public int PrivilegeID { get; set; }
    };

    /// <summary>
    /// Marking the class [Serializable] as well as [DataContract] lets an account pass through
    /// serializers other than the WCF one; Role carries the same pair of attributes because an
    /// account embeds it.
    /// </summary>
    [DataContract, Serializable]
    public class UserAccount
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }    //  User ID -- unique

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Active is an int flag, not a bool, here and in Role.
        /// </summary>
        [DataMember]
        public int Active { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public DateTime UpdatedDate { get; set; }

        [DataMember]
        public string DisplayName { get; set; }   // Last Name, 1st Name, M.I.

        // Privileges lists will be loaded upon login

        [DataMember]
        public Role RoleInfo { get; set; }    // privileges are part of the role

        [DataMember]
        public Privilege[] Privileges { get; set; }  // user privileges are added on top of role privileges

        [DataMember]
        public Alert[] Alerts { get; set; }  // list of alerts for this user
    };

    [DataContract, Serializable]
    public class Role
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Active { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public RoleClassType RoleType { get; set; }

        [DataMember]
        public Privilege[] Privileges { get; set; }   // privileges will be loaded upon login
    };

    [DataContract]
    public class SystemInformation
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SmtpHost { get; set; }

        [DataMember]
        public int SmtpPort { get; set; }

        [DataMember]
        public string SmtpUser { get; set; }

        [DataMember]
        public string SmtpPassword { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public DateTime UpdatedDate { get; set; }

        [DataMember]
        public string SmtpFromAddress { get; set; }

        [DataMember]
        public bool EnableSSL { get; set; }

        /// <summary>
        /// Holds the System.Net SecurityProtocolType enum, whose values are the TLS/SSL protocol
        /// flags used by .NET networking.
        /// </summary>
        [DataMember]
        public System.Net.SecurityProtocolType SecurityProtocol { get; set; }

        [DataMember]
        public string SchemaVersion { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public UserAccount UserInfo { get; set; } // User Information if the login is still valid.
    }

    /// <summary>
    /// Carries a clock value and a time zone name, plus a flag recording whether daylight saving
    /// adjustment is turned off.
    /// </summary>
    [DataContract]
    public class DateTimeInformation
    {
        [DataMember]
        public DateTime DateTime { get; set; }

        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool DisableDaylightSavingTimeAdjustment { get; set; }
    }

    /// <summary>
    /// SSH endpoint settings with credentials, an on/off switch and a home directory.
    /// </summary>
    [DataContract]
    public class SSHInformation
    {
        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public string HomeDirectory { get; set; }
    }

    /// <summary>
    /// Network settings, with every address held as text rather than as an IPAddress, plus a flag
    /// that selects dynamic addressing.
    /// </summary>
    [DataContract]
    public class IPInformation
    {
        [DataMember]
        public string IPAddress { get; set; }

        [DataMember]
        public string Subnet { get; set; }

        [DataMember]
        public string Gateway { get; set; }

        [DataMember]
        public string DNS1 { get; set; }

        [DataMember]
        public string DNS2 { get; set; }

        [DataMember]
        public bool UseDynamicIP { get; set; }
    }
}
