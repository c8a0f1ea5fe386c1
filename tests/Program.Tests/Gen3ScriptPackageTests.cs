using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Gen3ScriptPackage;
using Gen3ScriptPackage.Factories;
using Ionic.Zip;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder, and Dispose
    /// deletes it. Each test calls Build, which creates the folder before Dispose runs.
    /// </summary>
    public class Gen3ScriptPackageTests : IDisposable
    {
        /// <summary>
        /// The MetaData attributes and the TotalTime default are what the tests read back: script
        /// type PostHyb, Buffer at 2.5, and a 10-minute process time.
        /// </summary>
        const string Xaml =
            "<Activity x:Class=\"Main\" xmlns=\"http://schemas.microsoft.com/netfx/2009/xaml/activities\" " +
            "xmlns:g=\"clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" +
            "<Sequence><Sequence.Variables><Variable x:TypeArguments=\"x:TimeSpan\" Name=\"TotalTime\" Default=\"00:10:00\" /></Sequence.Variables>" +
            "<g:MetaData ScriptType=\"PostHyb\" Name=\"Main Script\" Bottle0Name=\"Buffer\" Bottle0VolUsed=\"2.5\" /></Sequence></Activity>";

        /// <summary>
        /// A GUID suffix keeps test instances that run in parallel from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pkg" + Guid.NewGuid().ToString("N"));

        public void Dispose() { Directory.Delete(dir, true); }

        Manifest Build(out string keyBase, string xaml = Xaml)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Main.xaml"), xaml);
            keyBase = Path.Combine(dir, "keys");
            Directory.CreateDirectory(keyBase);
            Helpers.GenerateKeyPair(keyBase); // writes keyBase + "\\public_key.xml" and "\\private_key.xml"
            var spec = new ScriptPackageSpecification("Pkg", "1.0.0", "Service Scripts", new[] { "AssayA" }, "General");
            spec.ScriptGroupXamlPaths.Add(Path.Combine(dir, "Main.xaml"));
            ScriptPackage package = ScriptPackageFactory.CreateFromXaml(spec);
            // The signature comes from the freshly generated private key, so only its matching
            // public_key.xml validates the package.
            return ManifestFactory.CreateSigned(package, keyBase + "\\private_key.xml");
        }

        [Fact]
        public void PackageBuiltFromXamlReadsBackSignedAndWhole()
        {
            Manifest manifest = Build(out string keyBase);
            string zip = Path.Combine(dir, "Pkg.zip");
            manifest.ToZipFile(zip);

            Manifest read = ManifestFactory.Create(zip);

            Assert.Equal("Pkg", read.ScriptPackage.Name);
            ScriptGroup group = read.ScriptPackage.ScriptGroups.Single();
            Assert.Equal("PostHyb", group.ScriptType);
            Assert.Equal(new[] { "AssayA" }, group.AssayTypes);
            Assert.Equal(2.5f, group.BottleVolumes["Buffer"]);
            // The group's script must point to the very ScriptFile object in the package list, not
            // an equal copy.
            Assert.Same(read.ScriptPackage.ScriptFiles.Single(), group.Scripts.Single().ScriptFile);
            Assert.Equal(TimeSpan.FromMinutes(10), read.ScriptPackage.ScriptFiles[0].Processtime);
            Assert.True(read.IsValid(keyBase + "\\public_key.xml"));
            // signed with another key than the one built in: the default check refuses it
            Assert.False(read.IsValid());
        }

        [Fact]
        public void ScriptChangedInsideThePackageIsRefused()
        {
            Manifest manifest = Build(out string keyBase);
            // The entry is rewritten below with no password, so the zip is written unencrypted.
            manifest.EncryptZip = false;
            string zip = Path.Combine(dir, "Pkg.zip");
            manifest.ToZipFile(zip);
            using (ZipFile z = ZipFile.Read(zip))
            {
                // Only the default time changes, which alters the file's bytes and breaks its
                // signed hash.
                z.UpdateEntry("Main.xaml", Xaml.Replace("00:10:00", "00:20:00"));
                z.Save();
            }

            Manifest read = ManifestFactory.Create(zip);

            Assert.False(read.IsValid(keyBase + "\\public_key.xml"));
            Assert.Contains("hash verification failed", read.ScriptPackage.ScriptFiles[0].ErrorMessage);
        }

        [Fact]
        public void PackageDatesReadBackOnADayFirstMachine()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // en-GB reads dates day first. 25 March cannot pass as month 25, so any culture-bound
            // parse of a month-first string fails or misreads here.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Manifest manifest = Build(out string keyBase);
                var date = new DateTime(2020, 3, 25, 14, 5, 6, DateTimeKind.Utc);
                manifest.ScriptPackage.CreatedDate = date;
                manifest.ScriptPackage.ScriptFiles[0].CreatedDate = date;
                manifest.ScriptPackage.ScriptGroups[0].CreatedDate = date;
                string zip = Path.Combine(dir, "Pkg.zip");
                manifest.ToZipFile(zip);

                Manifest read = ManifestFactory.Create(zip);

                Assert.Equal(date, read.ScriptPackage.CreatedDate);
                Assert.Equal(date, read.ScriptPackage.ScriptFiles[0].CreatedDate);
                // The UTC kind must survive the round trip, not only the clock value.
                Assert.Equal(DateTimeKind.Utc, read.ScriptPackage.ScriptFiles[0].CreatedDate.Kind);
                Assert.Equal(date, read.ScriptPackage.ScriptGroups[0].CreatedDate);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ScriptVariablesWithoutADefaultLoadAndASavedParameterReadsBack()
        {
            // TotalTime declared without a Default; Cycles read as a parameter
            string xaml = Xaml.Replace(" Default=\"00:10:00\"", "")
                .Replace("</Sequence.Variables>", "<Variable x:TypeArguments=\"x:Int32\" Name=\"Cycles\" Default=\"3\" /></Sequence.Variables>")
                .Replace("<g:MetaData", "<g:ReadParameters VariableName=\"Cycles\" /><g:MetaData");
            // A variable with no Default gives a process time of zero rather than failing to load.
            ScriptFile file = Build(out string keyBase, xaml).ScriptPackage.ScriptFiles.Single();
            Assert.Equal(TimeSpan.Zero, file.Processtime);

            ScriptParameter parameter = file.GetParameters().Single();
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                // WriteXml writes only the element's content, so the test supplies the wrapping
                // element.
                writer.WriteStartElement("ScriptParameter");
                parameter.WriteXml(writer);
                writer.WriteEndElement();
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // This positions the reader on the wrapping element that ReadXml expects to start
                // at.
                reader.MoveToContent();
                parameter.ReadXml(reader);
            }

            Assert.Equal("Cycles", parameter.Name);
            // The value 3 is the Cycles variable's Default, which the parameter carries through
            // the round trip.
            Assert.Equal(3, parameter.DefaultValue);
        }
    }
}
