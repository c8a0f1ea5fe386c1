/*
 * Maps the Security element; UserManagementEnabled stays raw string text, not a boolean, while
 * SessionTimeout must parse as an int.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public class Security
    {
        [XmlAttribute(AttributeName = "UserManagementEnabled", DataType = "string")]
        public string UserManagementEnabled { get; set; }

        [XmlAttribute(AttributeName = "SessionTimeout", DataType = "int")]
        public int SessionTimeout { get; set; }
    }
}
