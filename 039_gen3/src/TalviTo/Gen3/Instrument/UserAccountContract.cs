using System.IO;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Instrument
{
    // DatabaseProvider hands out the client's UserAccount (037); a Run carries the contract's (003). Both are one
    // data contract (UserAccount, namespace .../TalviTo.Gen3.Database), so the one is read as the other.
    internal static class UserAccountContract
    {
        public static Database.UserAccount From(Services.SampleTrackingMgr.UserAccount user)
        {
            // A null account gives null back without touching either serializer.
            if (user == null) return null;
            using (var ms = new MemoryStream())
            {
                new DataContractSerializer(typeof(Services.SampleTrackingMgr.UserAccount)).WriteObject(ms, user);
                // Rewind, or ReadObject starts at the end of what WriteObject just wrote.
                ms.Position = 0;
                return (Database.UserAccount)new DataContractSerializer(typeof(Database.UserAccount)).ReadObject(ms);
            }
        }
    }
}
