using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ionic.Zip;
using TalviTo.Updater.Core;
using TalviTo.Updater.Core.Configuration;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.Management;
using TalviTo.Updater.Core.TransferEngine;
using TalviTo.Updater.Core.Types;
using Xunit;

namespace Program.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// A fresh folder for each run, so cache and USB files left by an earlier run are not read
        /// back as this run's results.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));

        // The updater reads Updater.config from its working folder.
        static UpdaterTests()
        {
            Directory.CreateDirectory(Root);
            // The static constructor runs before the first test instance exists, so this file is
            // in place before UpdaterConfig.Instance is first read. The spaces around the values
            // are what the trimming test checks.
            File.WriteAllText("Updater.config", $@"<Updater>
  <LocalCache> {Root}/cache </LocalCache>
  <UpdateLocation> {Root}/usb </UpdateLocation>
  <UpdateLogLocation>{Root}/log</UpdateLogLocation>
  <UpdateServerLocation>https://127.0.0.1:1/UpdateManager.svc</UpdateServerLocation>
  <PatchCertificateHash> AB12 </PatchCertificateHash>
  <AnimateScreen IsEnabled=""true"" Duration=""250"" AccelerationRatio=""0.5"" TargetProperty=""Left"" Direction=""-1"" />
  <UpdateCodes><UpdateCode>6d4f4a0e-1111-2222-3333-444455556666</UpdateCode></UpdateCodes>
</Updater>");
        }

        [Fact]
        public void ConfigurationIsReadAndTrimmed()
        {
            var config = UpdaterConfig.Instance;
            Assert.Equal(Root + "/cache", config.LocalCacheLocation);
            // The padded " AB12 " comes back without its spaces.
            Assert.Equal("AB12", config.PatchCertificateHash);
            Assert.Equal(-1, config.AnimateScreen.Direction);
            Assert.Equal(new Guid("6d4f4a0e-1111-2222-3333-444455556666"), config.UpgradeCodes.Single());

            string err = null;
            // A missing file gives null and a non-empty error through the ref argument rather than
            // an exception.
            Assert.Null(UpdaterConfig.Deserialize(Path.Combine(Root, "missing.config"), ref err));
            Assert.False(string.IsNullOrEmpty(err));
        }

        [Fact]
        public void ManifestListsPatchesInstallersAndNote()
        {
            var xml = @"<PatchDefinition Note=""Fixes"">
  <MspPatch><Name>Core</Name><Version>3.1.0.0</Version><Id>0f8fad5b-d9cb-469f-a165-70867728950e</Id>
    <File><FilePath>.\Patches\core.msp</FilePath><Sha256Hash>00</Sha256Hash></File>
    <XmlPatchDefinition>&lt;MsiPatch PatchGUID=""{7C9A1D3E-0000-4000-8000-000000000001}""&gt;&lt;TargetProduct&gt;&lt;TargetVersion ComparisonType=""Equal"" ComparisonFilter=""MajorMinorUpdate""&gt;3.0.2&lt;/TargetVersion&gt;&lt;/TargetProduct&gt;&lt;/MsiPatch&gt;</XmlPatchDefinition>
  </MspPatch>
  <MsiInstaller><Name>Tools</Name><Version>1.0</Version></MsiInstaller>
  <MsuPatch><Name>KB400</Name><File><FilePath>.\os\kb400.msu</FilePath></File></MsuPatch>
</PatchDefinition>";
            var def = (PatchDefinition)new XmlSerializer(typeof(PatchDefinition)).Deserialize(new StringReader(xml));

            Assert.Equal("Fixes", def.Note);
            // Patches keep document order, and each element name picks its own subtype.
            Assert.Equal(new[] { typeof(MspPatch), typeof(MsiInstaller), typeof(MsuPatch) }, def.Select(p => p.GetType()));
            var msp = (MspPatch)def[0];
            Assert.Equal(@".\Patches\core.msp", msp.File.FilePath);
            // The patch ID comes from the embedded MsiPatch's PatchGUID, with its braces dropped.
            Assert.Equal(new Guid("7C9A1D3E-0000-4000-8000-000000000001"), MspPatch.GetPatchIdFromXmlDef(msp.XmlPatchDefinition));
            var target = msp.GetTargetFromXmlDef();
            Assert.True(new VersionInfo("3.0.2.17").isCompatible(target));
            Assert.False(new VersionInfo("3.0.3.0").isCompatible(target));
        }

        [Fact]
        public void MajorMinorTargetAcceptsNewerInstalledVersions()
        {
            var target = new MsiPatchTarget { TargetVersion = "2.5.0", ComparisonFilter = MsiPatchTarget.ComparisonFilters.MajorMinor, ComparisonType = MsiPatchTarget.ComparisonTypes.GreaterThanOrEqual };
            // GreaterThanOrEqual against 2.5.0: 2.5.9 and 3.0 pass, and 2.4.9 fails.
            Assert.True(new VersionInfo("2.5.9").isCompatible(target));
            Assert.True(new VersionInfo("3.0").isCompatible(target));
            Assert.False(new VersionInfo("2.4.9").isCompatible(target));
            // Parts compare as numbers, not text, so 2.4 is older than 2.10.
            Assert.True(new VersionInfo("2.4").isOlder(new VersionInfo("2.10")));
        }

        /// <summary>
        /// Puts the content into update.zip at the configured USB location, under the entry
        /// Patches/core.msp. Each call overwrites the zip.
        /// </summary>
        static string MakeUsbZip(byte[] content)
        {
            var zipPath = Path.Combine(Root, "usb", "update.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Patches/core.msp", content);
                zip.Save(zipPath);
            }
            return zipPath;
        }

        /// <summary>
        /// Upper-case hex without dashes. The first download test lowercases it and the check still
        /// passes.
        /// </summary>
        static string Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        [Fact]
        public async Task DownloadExtractsPatchFromUsbZipIntoCache()
        {
            var content = new byte[200000];
            new Random(1).NextBytes(content);
            // FilePath is the zip's path followed directly by the entry's path inside it.
            var patch = new MspPatch { Id = Guid.NewGuid(), Name = "Core", File = new UpdaterFile { FilePath = MakeUsbZip(content) + @".\Patches\core.msp", Sha256Hash = Sha256(content).ToLower() } };
            var reports = new List<TransferTaskProgressArgs>();

            // SyncProgress reports on the calling thread, so the reports list is complete once the
            // await returns.
            await UpdateModelFactory.CreateMixed().DownloadAsync(new List<IUpdaterItem> { patch }, new SyncProgress<TransferTaskProgressArgs>(reports.Add));

            // The cache keeps each patch under its Id in braced upper-case form, with the entry's
            // relative path below that.
            var cached = Path.Combine(Root + "/cache", patch.Id.ToString("B").ToUpper(), @"Patches\core.msp");
            Assert.Equal(content, File.ReadAllBytes(cached));
            // The last report carries the full byte count and the file count.
            Assert.Equal(content.Length, reports.Last().BytesTransferred);
            Assert.Equal(1, reports.Last().totalFiles);
        }

        [Fact]
        public async Task DownloadRejectsFileWithWrongHash()
        {
            var patch = new MspPatch { Id = Guid.NewGuid(), Name = "Core", File = new UpdaterFile { FilePath = MakeUsbZip(new byte[] { 1, 2, 3 }) + @".\Patches\core.msp", Sha256Hash = Sha256(new byte[] { 9 }) } };

            // A hash mismatch throws InvalidDataException and leaves no file in the cache. A null
            // progress is accepted.
            await Assert.ThrowsAsync<InvalidDataException>(() => UpdateModelFactory.CreateMixed().DownloadAsync(new List<IUpdaterItem> { patch }, null));

            Assert.False(File.Exists(Path.Combine(Root + "/cache", patch.Id.ToString("B").ToUpper(), @"Patches\core.msp")));
        }

        [Fact]
        public async Task InstallWithNothingSelectedReportsNothingToUpdate()
        {
            // An empty selection returns NothingToUpdate.
            var result = await UpdateModelFactory.CreateMixed().InstallAsync(new List<IUpdaterItem>(), new SyncProgress<InstallProgressArgs>(p => { }), null);
            Assert.Equal(UpdateResult.NothingToUpdate, result);
        }

        /// <summary>
        /// Progress&lt;T&gt; would post reports through the synchronization context, possibly after
        /// the await returns. This class calls the action at once.
        /// </summary>
        class SyncProgress<T> : IProgress<T>
        {
            readonly Action<T> report;
            public SyncProgress(Action<T> report) { this.report = report; }
            public void Report(T value) { report(value); }
        }
    }
}
