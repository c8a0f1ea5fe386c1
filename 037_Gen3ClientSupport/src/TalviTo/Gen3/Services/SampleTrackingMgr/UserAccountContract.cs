using System.IO;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    // The database client answers with these copies of the UserAccount/Role data contracts, while the 003 data
    // classes (Run, Sample, SystemInformation) hold TalviTo.Gen3.Database's: one data contract, so each reads as the other.
    public partial class UserAccount
    {
        public static implicit operator UserAccount(TalviTo.Gen3.Database.UserAccount user) => DataContractCopy.As<UserAccount>(user);
        public static implicit operator TalviTo.Gen3.Database.UserAccount(UserAccount user) => DataContractCopy.As<TalviTo.Gen3.Database.UserAccount>(user);
    }

    public partial class Role
    {
        public static implicit operator Role(TalviTo.Gen3.Database.Role role) => DataContractCopy.As<Role>(role);
    }

    internal static class DataContractCopy
    {
        internal static T As<T>(object value) where T : class
        {
            // Null maps to null, so a missing user or role converts without throwing.
            if (value == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                // This works only because both types share one data contract name and namespace;
                // elements the target doesn't know are kept in its ExtensionData.
                new DataContractSerializer(value.GetType()).WriteObject(stream, value);
                // Rewind so ReadObject starts at the first byte written.
                stream.Position = 0;
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
