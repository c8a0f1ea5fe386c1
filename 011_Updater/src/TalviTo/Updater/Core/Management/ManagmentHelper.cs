/*
 * Checks that a patch CAB stream carries a trusted signature whose certificate hash matches the
 * configured one, and only then takes the versioned manifest out of it as a stream.
 * ExtractPatchDefXmlFromCab calls VerifyCabSignature first. VerifyCabSignature copies the stream
 * to a temporary file for WinTrust and rewinds it, so the CAB engine can read it again from the
 * start. VersionInfo wraps System.Version to order versions and to test a version against a patch
 * target's comparison filter and type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using TalviTo.Updater.Core.Utility;
using TalviTo.Updater.Core.WinTrust;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using TalviTo.Updater.Core.Types;
using TalviTo.Updater.Core.Configuration;

namespace TalviTo.Updater.Core.Management
{
    class ManagmentHelper
    {
       
        /// <summary>
        /// Returns null instead of throwing when the signature check fails, when the CAB lists no
        /// files, or when no entry matches the manifest name; only a null stream argument throws.
        /// </summary>
        static public Stream ExtractPatchDefXmlFromCab(Stream cabFile)
        {
            if (cabFile == null)
                throw new ArgumentNullException("cabFile");
            Stream patchDef = null;

            // Check for cab signature.
            if (VerifyCabSignature(cabFile))
            {
                // Parse the cab for files.
                CabEngine cabExtractor = new CabEngine();
                var fileList = cabExtractor.GetFiles(cabFile);

                // The expected entry name is the three parts joined with no separator, so parts
                // "A", 2 and ".x" give "A2.x"; the match below ignores case, and only the first
                // matching entry is unpacked.
                string manifestName = Helpers.ManifestName + Helpers.CurrentSchemaVersion.ToString() + Helpers.ManifestExtension;

                if (fileList != null)
                {
                    // Unpack manifest into Stream for Opening with XDocument.
                    foreach (string fileName in fileList)
                    {
                        if (fileName != null &&
                            fileName.Equals(manifestName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            patchDef = cabExtractor.Unpack(cabFile, fileName);
                            break;
                        }
                    }
                }
            }

            // Just in case we failed to get a file out, send back a null.
            return patchDef;
        }

        /// <summary>
        /// Returns true only when WinTrust accepts the file and the signer certificate's hash
        /// string equals UpdaterConfig's PatchCertificateHash. The stream must support seeking,
        /// because it is rewound both before and after the copy.
        /// </summary>
        static public bool VerifyCabSignature(Stream cabStream)
        {
            // GetTempFileName creates an empty file, so OpenWrite below writes the CAB from its
            // first byte with nothing left over.
            string tempFile = Path.GetTempFileName();
            bool result = false;

            //Write the Stream to file to verify Trust.
            using (FileStream fsDest = File.OpenWrite(tempFile))
            {
                cabStream.Seek(0, SeekOrigin.Begin); //just to make sure
                cabStream.CopyTo(fsDest);
            }

            //WinTrust needs a file path.
            cabStream.Seek(0, SeekOrigin.Begin); //we need to restore read position for caller
            if (WinTrust.WinTrust.WinVerifyTrust(tempFile))
            {
                X509Certificate cabCertificate = X509Certificate.CreateFromSignedFile(tempFile);
                
                // The != on strings is ordinal and case-sensitive, so the configured hash must be
                // in the same hex form that GetCertHashString produces.
                if (cabCertificate.GetCertHashString() != UpdaterConfig.Instance.PatchCertificateHash)
                {
                    // [H] marks a hash mismatch after trust passed; [T] below marks failure of the
                    // trust check itself.
                    CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.info, "Signature [H] invalid for patch CAB file.");
                }
                else
                {
                    CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.info, "Signature verified for CAB file.");

                    result = true;
                }
            }
            else
            {
                CommonHelper.Logger.LogMessage(Gen3.Core.MessageType.info, "Signature [T] invalid for patch CAB file.");
            }

            File.Delete(tempFile); //temporary file cleanup
            return result;
        }
    }

    public class VersionInfo
    {

        public VersionInfo(Version value)
        {
            version = value;
        }

        Version version;

        /// <summary>
        /// Any parse exception is swallowed, so a malformed string gives an instance with a null
        /// version instead of an error.
        /// </summary>
        public VersionInfo(string p)
        {
            try
            {
                version = new Version(p);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses Version's &lt; operator, which compares component by component, so 1.10 counts as
        /// newer than 1.9.
        /// </summary>
        public bool isOlder(VersionInfo other)
        {
            return version < other.version;
        }

        public bool isCompatible(MsiPatchTarget patchTarget)
        {
            bool result = false;
            var patchTargetVer = new VersionInfo(patchTarget.TargetVersion);
            if (patchTargetVer == null)
                return result;

            Version thisVerCompared = new Version();
            Version otherVerCompared = new Version();

            switch (patchTarget.ComparisonFilter)
            {
                case MsiPatchTarget.ComparisonFilters.MajorMinor:
                    thisVerCompared = new Version(this.version.Major, this.version.Minor);
                    otherVerCompared = new Version(patchTargetVer.version.Major, patchTargetVer.version.Minor);
                    break;
                case MsiPatchTarget.ComparisonFilters.MajorMinorUpdate:
                    // MajorMinorUpdate needs both versions to have a build part: a version parsed
                    // from "x.y" has Build -1, and the three-part Version constructor rejects that
                    // with ArgumentOutOfRangeException.
                    thisVerCompared = new Version(this.version.Major, this.version.Minor, this.version.Build);
                    otherVerCompared = new Version(patchTargetVer.version.Major, patchTargetVer.version.Minor,
                        patchTargetVer.version.Build);
                    break;
            }

            switch (patchTarget.ComparisonType)
            {
                case MsiPatchTarget.ComparisonTypes.GreaterThanOrEqual:
                    result = (thisVerCompared >= otherVerCompared);
                    break;
                case MsiPatchTarget.ComparisonTypes.Equal:
                    result = (thisVerCompared == otherVerCompared);
                    break;
            }

            return result;
        }

        public override string ToString()
        {
            return version.ToString();
        }
    }
}
