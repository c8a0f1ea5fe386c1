/*
 * Offers a one-call way to apply a vector file to a system data folder, plus builders for two
 * fixed template files.
 */
using System.Xml.XPath;
using TalviTo.Gen3.Extensions;

namespace TalviTo.Gen3.Core
{
    public class ConfigVectorLogic
    {
        /// <summary>
        /// Returns false both when the file cannot be read or decrypted and when an update fails;
        /// the reason in ConfigVectorFile.Error is not passed on.
        /// </summary>
        public static bool UpdateSystemWithVector(string fileNameOfVector, string systemDataFolder)
        {
            var cvf = ConfigVectorFile.ReadFile(fileNameOfVector);
            if (cvf == null)
            {
                return false;
            }
            if(!cvf.UpdateSystemFiles(systemDataFolder))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds an in-memory file holding one set of two element paths, each set to "0"; nothing
        /// is saved until a caller invokes Write.
        /// </summary>
        public static ConfigVectorFile GetHeaterTemplateFile()
        {
            ConfigVectorFile cvf = new ConfigVectorFile();
            ConfigVectorSet set = new ConfigVectorSet("nCounterImagerConfig.xml");
            set.Vectors.Add(new ConfigVector("NanoScannerConfig/Fluidics/Heater1Drift", "0"));
            set.Vectors.Add(new ConfigVector("NanoScannerConfig/Fluidics/Heater2Drift", "0"));
            cvf.Sets.Add(set);
            return cvf;
        }
        public static ConfigVectorFile GetTemplateFileEnableIMS()
        {
            ConfigVectorFile cvf = new ConfigVectorFile();
            ConfigVectorSet set = new ConfigVectorSet("Gen3.xml");
            // The '@' in these paths makes UpdateSystemFile treat them as attributes rather than
            // elements.
            set.Vectors.Add(new ConfigVector("System/InstrumentMobileService/@IsEnabled", "true"));
            set.Vectors.Add(new ConfigVector("System/InstrumentMobileService/@PublishStatus", "true"));
            set.Vectors.Add(new ConfigVector("System/InstrumentMobileService/@PushNotifications", "true"));
            cvf.Sets.Add(set);
            return cvf;
        }
    }
}
