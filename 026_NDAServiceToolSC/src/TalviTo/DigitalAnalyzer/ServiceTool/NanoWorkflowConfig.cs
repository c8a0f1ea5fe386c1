/*
 * Loads, validates, saves, backs up and restores the service tool's XML configuration together
 * with the scanner configuration. NanoWorkflowConfig is the serialized service-tool section, with
 * one settings object per workflow. NanoWorkflowConfigFile finds its file through the
 * ConfigurationPath app setting and deserializes it into a NanoConfigRoot next to the scanner
 * section. It then builds a ConfigProperties tree over that root. Every save and backup first
 * checks the channel-order lists, and a restore replaces both sections in memory and then writes
 * both files. Methods return false with m_Error set, joining inner exception messages line by
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;

using TalviTo.IO;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Root element of the service-tool XML file. ConfigVersion is stored as an attribute and every
    /// other public field as a child element.
    /// </summary>
    public class NanoWorkflowConfig
    {
        [XmlAttribute]
        public string ConfigVersion;

        public NanoAutoCalibrationConfig AutoCalibration;
        public NanoAutoCalAdjConfig AutoCalAdj;
        public NanoBarcodeReadConfig BarcodeRead;
        public NanoBottleReadConfig BarcodeReadBottle;
        public NanoDarkNoiseOptions MeasureDarkNoise;
        public NanoFilterSettlingConfig FilterSettling;
        public NanoFlatnessScanOptions FlatnessScan;
        public NanoGeneralOptions General;
        public NanoLaneCentersConfig LaneCenters;
        public NanoBackgroundConfig MeasureBackground;
        public NanoFlatnessConfig MeasureFlatness;
        public NanoOffsetsConfig MeasureOffsets;
        public NanoMeasurePowerConfig MeasurePower;
        public NanoPowerCycleOptions PowerCycle;
        public NanoProfileLedTempOptions ProfileLedTemp;
        public NanoScanFromCDFConfig ScanFromCDF;
        public NanoSearchConfig Search;
        public NanoUniformityTestOptions UniformityTest;
        public NanoUpdatePositionsConfig UpdateWorkflowPositions;
        public NanoZScanOptionsSingle ZScan;
        public NanoZScanOptionsMulti ZScanMulti;
        public NanoZScanOptionsQuartz ZScanQuartz;
        public NanoZScanOptionsSteel ZScanSteel;
        public NanoZScanOptionsSingle ZStability;

        /// <summary>
        /// Every section is allocated here. XmlSerializer calls this constructor before it fills in
        /// elements, so a section missing from the file keeps its default object instead of being
        /// null. ZScan and ZStability share a type but are separate instances.
        /// </summary>
        public NanoWorkflowConfig()
        {
            AutoCalibration     = new NanoAutoCalibrationConfig();
            AutoCalAdj          = new NanoAutoCalAdjConfig();
            BarcodeRead         = new NanoBarcodeReadConfig();
            BarcodeReadBottle   = new NanoBottleReadConfig();
            MeasureDarkNoise    = new NanoDarkNoiseOptions();
            FilterSettling      = new NanoFilterSettlingConfig();
            FlatnessScan        = new NanoFlatnessScanOptions();
            General             = new NanoGeneralOptions();
            LaneCenters         = new NanoLaneCentersConfig();
            MeasureBackground   = new NanoBackgroundConfig();
            MeasureFlatness     = new NanoFlatnessConfig();
            MeasureOffsets      = new NanoOffsetsConfig();
            MeasurePower        = new NanoMeasurePowerConfig();
            PowerCycle          = new NanoPowerCycleOptions();
            ProfileLedTemp      = new NanoProfileLedTempOptions();
            ScanFromCDF         = new NanoScanFromCDFConfig();
            Search              = new NanoSearchConfig();
            UniformityTest      = new NanoUniformityTestOptions();
            UpdateWorkflowPositions = new NanoUpdatePositionsConfig();
            ZScan               = new NanoZScanOptionsSingle();
            ZScanMulti          = new NanoZScanOptionsMulti();
            ZScanQuartz         = new NanoZScanOptionsQuartz();
            ZScanSteel          = new NanoZScanOptionsSteel();
            ZStability          = new NanoZScanOptionsSingle();
        }
    }

    public sealed class NanoWorkflowConfigFile : NanoConfigFileBase
    {
        private const string SERVICE_TOOL_CONFIG_FILE_NAME = "NDAServiceToolConfig.xml";

        private string               m_ServiceToolConfigPath;
        private NanoConfigRoot       m_ConfigRoot;
        private ConfigProperties     m_ConfigProps;
        
        /// <summary>
        /// Stamped into ConfigVersion on every service-tool write. Version(1, 0) prints as 1.0.
        /// </summary>
        private Version SERVICE_TOOL_CONFIG_VERSION = new Version(1, 0);

        /// <summary>
        /// Private, so instances only come from NewInstance, which also reads the file. Throws when
        /// the app setting is missing or empty or the file is absent, so callers get an exception
        /// rather than an Error string.
        /// </summary>
        private NanoWorkflowConfigFile()
        {
            m_Error = null;

            // Only required in the ServiceTool layer.
            string locationPath     = ConfigurationManager.AppSettings["ConfigurationPath"];

            if (String.IsNullOrEmpty(locationPath))
            {
                throw new Exception("ConfigurationPath setting is missing from EXE's app.config.");
            }

            m_ServiceToolConfigPath = Path.Combine(locationPath, SERVICE_TOOL_CONFIG_FILE_NAME);

            if (!File.Exists(m_ServiceToolConfigPath))
            {
                throw new Exception("Configuration file missing. (" + m_ServiceToolConfigPath + ")");
            }     
        }

        /// <summary>
        /// Each access builds a new object and runs ReadConfigFile again. Two accesses therefore
        /// give independent copies that do not see each other's edits.
        /// </summary>
        public static NanoWorkflowConfigFile NewInstance
        {
            get
            {
                NanoWorkflowConfigFile configFile = new NanoWorkflowConfigFile();
                configFile.ReadConfigFile();
                return configFile;
            }
        }

        /// <summary>
        /// Rejects any document that contains a DOCTYPE by throwing XmlException and resolves no
        /// external resources. Every deserialization in this class goes through it.
        /// </summary>
        private static XmlReader CreateSafeReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Builds the root before loading. This object and a fresh scanner config file are linked
        /// in, and the scanner section comes from that file. Only the ServiceTool section is read
        /// from this class's own file.
        /// </summary>
        private void ReadConfigFile()
        {
            // Have to initialize the top-level member here
            m_ConfigRoot                        = new NanoConfigRoot();
            m_ConfigRoot.nCounter               = new NanoNCounterConfig();
            m_ConfigRoot.WorkflowConfigFile     = this;
            m_ConfigRoot.ScannerConfigFile      = NanoScannerConfigFile.NewInstance;

            // In theory, data integrity is still guaranteed because our runtime knows about all of these types.
            m_ConfigRoot.nCounter.DigitalAnalyzer   = m_ConfigRoot.ScannerConfigFile.ScannerConfig;

            using (FileStream fileStream = new FileStream(m_ServiceToolConfigPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer xmlSerToolSettings        = new XmlSerializer(typeof(NanoWorkflowConfig));
                m_ConfigRoot.nCounter.ServiceTool       = (NanoWorkflowConfig)xmlSerToolSettings.Deserialize(CreateSafeReader(fileStream));
                // Its return value is not checked here. A channel-order failure only leaves
                // m_Error set, and the load still completes.
                PostDeserialization(m_ConfigRoot.nCounter);
            }

            // Built from the loaded root. RestoreBackupFile rebuilds it whenever the root's
            // contents change.
            m_ConfigProps               = NanoConfigNavigator.GetProperties(m_ConfigRoot, false, "");
        }

        private bool PostDeserialization(NanoNCounterConfig nCounterConfig)
        {
            // A missing version attribute is accepted. A malformed string such as 1.x makes the
            // Version constructor throw; that exception escapes ReadConfigFile but is caught in
            // RestoreBackupFile.
            if (nCounterConfig.ServiceTool.ConfigVersion != null)
            {
                Version version = new Version(nCounterConfig.ServiceTool.ConfigVersion);
            }

            if (!ValidateChannelLists(nCounterConfig))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks four channel lists with NanoScannerConfigFile.ValidateChannelOrders: Fov.Channels
        /// from the scanner section and three from the service-tool section. It stops at the first
        /// failing list, whose key is named in m_Error.
        /// </summary>
        public bool ValidateChannelLists(NanoNCounterConfig config)
        {
            Dictionary<string, IEnumerable<IFovChannel>> channelLists = new Dictionary<string, IEnumerable<IFovChannel>>();

            channelLists.Add("Fov.Channels", config.DigitalAnalyzer.Fov.Channels);
            channelLists.Add("FilterSettling.Channels", config.ServiceTool.FilterSettling.Channels);
            channelLists.Add("MeasureOffsets.Channels", config.ServiceTool.MeasureOffsets.Channels);
            channelLists.Add("ZScanMulti.Channels", config.ServiceTool.ZScanMulti.Channels);

            foreach (var ListPair in channelLists)
            {
                if (!NanoScannerConfigFile.ValidateChannelOrders(ListPair.Value))
                {
                    m_Error = "Invalid channel order values in: " + ListPair.Key + ". " + Environment.NewLine + Environment.NewLine;
                    m_Error += "Channel order must be between 0 and 3 " + Environment.NewLine;
                    m_Error += "and unique for each channel.";

                    return false;
                }
            }

            return true;
        }

        //*******************************
        // Collection Properties
        //******************************* 
        public NanoScannerConfig ScannerConfig
        {
            get 
            {
                // Both section getters read through m_ConfigRoot.nCounter, so after a restore they
                // return the restored objects. References taken before a restore still point at
                // the old ones.
                return m_ConfigRoot.nCounter.DigitalAnalyzer;
            }
        }

        public NanoWorkflowConfig WorkflowConfig
        {
            get
            {
                return m_ConfigRoot.nCounter.ServiceTool;
            }
        }

        public NanoConfigRoot RootConfig
        {
            get
            {
                return m_ConfigRoot;
            }
        }

        public ConfigProperties ConfigPropertiesRoot
        {
            get
            {
                return m_ConfigProps;
            }
        }

        //*******************************
        //  Public Methods
        //*******************************
        public bool WriteConfigFile()
        {
            return WriteConfigFile(true, true); 
        }

        /// <summary>
        /// Validation runs before anything is written. The core scanner file is written first, so a
        /// core failure leaves the service-tool file untouched, while a failure in the service-tool
        /// write leaves the core file already saved.
        /// </summary>
        public bool WriteConfigFile(bool bServiceTool, bool bCore)
        {
            m_Error             = null;

            try
            {
                if (!ValidateChannelLists(m_ConfigRoot.nCounter))
                {
                    return false;
                }

                if (bCore && !m_ConfigRoot.ScannerConfigFile.WriteConfigFile())
                {
                    m_Error     = m_ConfigRoot.ScannerConfigFile.Error;
                    return false;
                }

                if (bServiceTool)
                {
                    // FileMode.Create replaces any existing file. The version stamp is set on the
                    // in-memory object just before serializing.
                    using (FileStream fileStream = new FileStream(m_ServiceToolConfigPath, FileMode.Create, FileAccess.Write, FileShare.Write))
                    {
                        // Serialize the non-core workflow settings as well.
                        m_ConfigRoot.nCounter.ServiceTool.ConfigVersion = SERVICE_TOOL_CONFIG_VERSION.ToString();
                        XmlSerializer xmlSerToolSettings                = new XmlSerializer(typeof(NanoWorkflowConfig));
                        xmlSerToolSettings.Serialize(fileStream, m_ConfigRoot.nCounter.ServiceTool);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error      = ex.Message;

                // Appends each inner exception message on its own line, because XmlSerializer
                // usually reports the actual cause in an inner exception.
                for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    m_Error += Environment.NewLine;
                    m_Error += innerException.Message;
                }

                return false;
            }
        }

        /// <summary>
        /// Writes the whole root, scanner and service-tool sections together, to a path chosen by
        /// the caller. The regular config files are not written.
        /// </summary>
        public bool WriteBackupFile(string FilePath)
        {
            m_Error = null;

            try
            {
                if (!ValidateChannelLists(m_ConfigRoot.nCounter))
                {
                    return false;
                }

                using (FileStream fileStream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Write))
                {

                    XmlSerializer xmlSerializer                 = new XmlSerializer(typeof(NanoConfigRoot));
                    xmlSerializer.Serialize(fileStream, m_ConfigRoot);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;

                for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    m_Error += Environment.NewLine;
                    m_Error += innerException.Message;
                }

                return false;
            }
        }

        public bool RestoreBackupFile(string FilePath)
        {
            m_Error = null;

            try
            {
                using (FileStream fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer xmlSerializer     = new XmlSerializer(typeof(NanoConfigRoot));
                    NanoConfigRoot config           = (NanoConfigRoot)xmlSerializer.Deserialize(CreateSafeReader(fileStream));

                    // Both sections are checked before anything in memory is replaced, so a failed
                    // restore leaves the current configuration in place. The scanner file's Error
                    // is appended after any message set here.
                    if (!PostDeserialization(config.nCounter) || !m_ConfigRoot.ScannerConfigFile.PostDeserialization(config.nCounter.DigitalAnalyzer))
                    {
                        if (m_Error != null)
                        {
                            m_Error += Environment.NewLine;
                        }

                        m_Error += m_ConfigRoot.ScannerConfigFile.Error;
                        return false;
                    }

                    // Only nCounter is swapped, so the root keeps its links to this object and to
                    // the scanner config file. The scanner file also receives the restored
                    // section, so its own write saves it.
                    m_ConfigRoot.ScannerConfigFile.ScannerConfig    = config.nCounter.DigitalAnalyzer;
                    m_ConfigRoot.nCounter                           = config.nCounter;
                }
                // Update this when we change the contents of m_ConfigRoot.
                m_ConfigProps               = NanoConfigNavigator.GetProperties(m_ConfigRoot, false, "");

                // WorkflowConfigFile is this object, so the restore is saved to both regular files
                // at once. The method returns the result of that write.
                return m_ConfigRoot.WorkflowConfigFile.WriteConfigFile();
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;

                for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    m_Error += Environment.NewLine;
                    m_Error += innerException.Message;
                }

                return false;
            }
        }
    } // NanoWorkflowConfigFile

}
