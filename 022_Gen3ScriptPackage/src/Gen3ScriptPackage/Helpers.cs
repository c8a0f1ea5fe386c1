using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Xml.Linq;

#pragma warning disable 1591

namespace Gen3ScriptPackage
{
    #region Helper Methods

    /// <summary>
    /// Helper class for Gen3ScriptPackage. Contains helpful methods for common actions.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Default version for packages
        /// </summary>
        public const string DefaultSchemaVersion = "1.2.0";

        /// <summary>
        /// The hash covers the XDocument as re-saved, not the original file bytes, so it depends on
        /// how Save formats the document.
        /// </summary>
        internal static string GetScriptHash(XDocument XamlDoc)
        {
            using (Stream stream = new MemoryStream())
            {
                // Get data from the memorystream to the xdoc
                XamlDoc.Save(stream);
                // We have to reset the position back to the proper starting location (since we just wrote data to the
                // stream
                stream.Seek(0, SeekOrigin.Begin);
                // Copmute data in the stream
                SHA256Managed sha = new SHA256Managed();
                // SHA-256 gives 32 bytes, which becomes a 64-character uppercase hex string once
                // BitConverter's dashes are removed.
                byte[] hashBytes = sha.ComputeHash(stream);
                
                // Return result as a hex string
                return BitConverter.ToString(hashBytes).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// Gets the actual package signature for the ScriptPackage
        /// </summary>
        internal static string GetPackageSignature(ScriptPackage PackageToSign, Stream PrivateKey)
        {
            // Generate key from private key stream
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Make sure we start from the beging
            PrivateKey.Seek(0, SeekOrigin.Begin);
            // Disposing the reader also closes PrivateKey, so the caller's stream is unusable
            // after this call.
            using (StreamReader sr = new StreamReader(PrivateKey))
            {
                // The key must be the XML form written by ToXmlString(true), as GenerateKeyPair
                // produces; signing needs the private parameters.
                rsa.FromXmlString(sr.ReadToEnd());
            }

            // Get the dat that we want to sign as a stream. We will read this into a byte array to encrypt
            byte[] rgbData;
            // Sign the xml data of the object
            using (Stream s = PackageToSign.ToXml())
            {
                // Signs the exact bytes ToXml emits. Verification must hash the same serialization
                // with SHA-256, or it fails.
                rgbData = rsa.SignData(s, new SHA256CryptoServiceProvider());
            }

            // With a 2048-bit key from GenerateKeyPair the signature is 256 bytes, which is 344
            // Base64 characters.
            return Convert.ToBase64String(rgbData);
        }

        /// <summary>
        /// Gets the actual package signature for the ScriptPackage
        /// </summary>
        internal static string GetPackageSignature(ScriptPackage PackageToSign, string PrivateKeyFilePath)
        {
            // Checked up front so a missing key is reported with its path instead of failing
            // inside signing.
            if (File.Exists(PrivateKeyFilePath))
            {
                // The opened file is closed when the inner overload disposes its StreamReader.
                return GetPackageSignature(PackageToSign, File.OpenRead(PrivateKeyFilePath));
            }
            else
            {
                throw new FileNotFoundException("Keyfile not found.", PrivateKeyFilePath);
            }
        }

        /// <summary>
        /// Verifies that the hash of the passed package is valid
        /// </summary>
        internal static bool VerifyPackageSignature(ScriptPackage PackageToVerify, string Signature, string PublicKeyFile)
        {
            if (File.Exists(PublicKeyFile))
            {
                using (FileStream fs = File.OpenRead(PublicKeyFile))
                {
                    return VerifyPackageSignature(PackageToVerify, Signature, fs);
                }
            }
            else
            {
                throw new FileNotFoundException("File was not found", PublicKeyFile);
            }
        }

        /// <summary>
        /// Verifies that the hash of the passed package is valid
        /// </summary>
        internal static bool VerifyPackageSignature(ScriptPackage PackageToVerify, string Signature, Stream PublicKeyStream)
        {
            bool valid;

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

            if (Signature == null)
            {
                //There is no hash stored in the package, so the package is automatically invalid
                return false;
            }

            //Read the public key from the key file:
            PublicKeyStream.Seek(0, SeekOrigin.Begin);
            // Disposing the reader closes PublicKeyStream, including the FileStream opened by the
            // path overload.
            using (StreamReader sr = new StreamReader(PublicKeyStream))
            {
                rsa.FromXmlString(sr.ReadToEnd());
            }

            // This MUST be the same type of stream as was used to create the initial hash.
            using (MemoryStream ms = (MemoryStream)PackageToVerify.ToXml())
            {
                // Message to verify
                Byte[] test = ms.ToArray();

                // Verify data
                valid = rsa.VerifyData(test, new SHA256Managed(), Convert.FromBase64String(Signature));

                // ErrorMessage is set only on a mismatch. A null signature returns false with the
                // message untouched, and a signature that is not valid Base64 throws
                // FormatException instead of returning false.
                if(!valid)
                {
                   PackageToVerify.ErrorMessage = "Script Package Checksum is Invalid.";
                }
            }

            return valid;
        }

        /// <summary>
        /// Generates a public/private key pair and saves them to the given location
        /// </summary>
        /// <param name="OutputPath"></param>
        public static void GenerateKeyPair(string OutputPath)
        {
            // Store off output values.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            // The public XML holds only the modulus and exponent. The private XML also holds the
            // private parameters, so keep the two files apart.
            string publicKey = rsa.ToXmlString(false);
            // Both files go under OutputPath with a hard-coded backslash, and existing files of
            // the same name are overwritten.
            string privateKey = rsa.ToXmlString(true);

            // Save public key
            using (StreamWriter sw = new StreamWriter(OutputPath + "\\public_key.xml"))
            {
                sw.Write(publicKey);
            }

            // Save private key
            using (StreamWriter sw = new StreamWriter(OutputPath + "\\private_key.xml"))
            {
                sw.Write(privateKey);
            }
        }
    }
    #endregion

    #region Comparer Classes

    /// <summary>
    /// Class used to compare version strings
    /// </summary>
    public class VersionComparer : IComparer<string>
    {
        /// <summary>
        /// Compares dotted versions one component at a time. A missing or non-numeric component
        /// counts as 0, so "1.2" equals "1.2.0" and "1.x" equals "1.0". One null argument throws on
        /// Split; two nulls compare equal.
        /// </summary>
        public int Compare(string stringOne, string stringTwo)
        {
            if (stringOne == stringTwo)
            {
                return 0;
            }

            // Split each string into its major numbers
            string[] oneParts = stringOne.Split('.');
            string[] twoParts = stringTwo.Split('.');

            // Get the maximum number of components to search
            int maxParts = (new int[] { oneParts.Length, twoParts.Length }).Max();
            // Reused for both sides. Each TryParse overwrites it, and the values are copied out
            // right after.
            int tempVal;
            // Loop through each component (Begining with the major number and working right
            // Be careful not to reverse components, since this is sorting left to right.
            for (int i = 0; i < maxParts; i++)
            {
                // Parse values; handle null
                if (!Int32.TryParse(oneParts.ElementAtOrDefault(i), out tempVal))
                {
                    tempVal = 0;
                }
                int valOne = tempVal;

                if (!Int32.TryParse(twoParts.ElementAtOrDefault(i), out tempVal))
                {
                    tempVal = 0;
                }
                int valTwo = tempVal;

                // Return result based on component relevence
                if (valOne > valTwo)
                {
                    // The first differing component decides. "1.10" sorts above "1.9" because 10 >
                    // 9, unlike an ordinal string compare.
                    return 1;
                }
                else if (valTwo > valOne)
                {
                    return -1;
                }
            }

            // stringOne not greater than stringTwo
            // stringTwo not greater than stringOne
            // Equal
            return 0;
        }
    }
    #endregion


    #region Interop

    public static class NativeMethods
    {
        /// <summary>
        /// The caller must size pszPath for at least MAX_PATH (260) characters. The function
        /// returns false when no relative path exists, as between different drives.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "PathRelativePathTo", CharSet = CharSet.Auto)]
        public static extern bool PathRelativePathTo([Out] System.Text.StringBuilder pszPath,
            [In] string pszFrom, [In] FileAttributes dwAttrFrom, [In] string pszTo, [In] FileAttributes dwAttrTo);
    }
    #endregion

}
