using System;
using System.Configuration;

namespace TalviTo.Data
{
    // Whose encrypted files a key opens (the configuration update file of the upload-configuration page)
    public enum NanoBitsAndBytesClient
    {
        ConfigVector
    }

    // The maker's AES key and IV of a client's files. They are the maker's values and not in the first commit: a site's
    // settings may hold them (appSettings "<client>Key" and "<client>IV", base64); without them no file opens.
    public static class NanoBitsAndBytes
    {
        /// <summary>
        /// The setting name is the client name plus "Key", so ConfigVector reads "ConfigVectorKey".
        /// Text that is not base64 makes FromBase64String throw.
        /// </summary>
        public static byte[] GetBits(NanoBitsAndBytesClient client)
        {
            return FromSetting(client + "Key");
        }

        public static byte[] GetBytes(NanoBitsAndBytesClient client)
        {
            return FromSetting(client + "IV");
        }

        static byte[] FromSetting(string name)
        {
            return Convert.FromBase64String(ConfigurationManager.AppSettings[name] ?? "");
        }
    }
}
