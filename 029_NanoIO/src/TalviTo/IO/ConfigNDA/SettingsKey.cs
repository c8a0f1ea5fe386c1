/*
 * Holds general analyzer settings as public fields for XML serialization, and the two fields
 * marked XmlIgnore are left out of it. The constructor sets the SPF file names, the image
 * extension, the focus scoring method, the logging flags and the simulation defaults.
 */
using System.Xml.Serialization;

namespace TalviTo.IO.ConfigNDA
{
    public class SettingsKey
    {
        /// <summary>
        /// Several names are aliases: NoSimulation equals Off, DisableIC and Yes equal All, and
        /// DALSim, PartialIC and YesAndNoHardwareMode equal Partial. Comparisons use the number, so
        /// any alias matches its base value, but turning a value back into text may give any of the
        /// names that share it.
        /// </summary>
        public enum SimulationMode
        {
            Off = 0,
            All = 1,
            Partial = 2,
            NoSimulation = Off,
            DisableIC = All,
            DALSim = Partial,
            PartialIC = Partial,
            YesAndNoHardwareMode = Partial,
            Yes = All // the service tool's (026) name
        }
        
        public string DeleteData;
        /// <summary>
        /// XmlIgnore also keeps this field and ScannerID out of the list that
        /// NanoConfigNavigator.ReadProperties builds.
        /// </summary>
        [XmlIgnore]
        public string RawImageFileExt;
        [XmlIgnore]
        public string ScannerID;
        public string FileNameMaximumSPF;
        public string FileNameDefaultSPF;
        public int AnalysisThreads;
        public int FovThreads;
        public int LogCartAFS;
        public int LogCartFocus;
        public int LogCartNCP;
        public int LogCartSTE;
        public int LogCartSurf;
        public int LogCartXYZ;
        public int LogFovTemp;
        public int LogFovTiming;
        public int MinimumDiskSpace;
        public int NativeFocusScoringMethod;
        public int ResolutionMaxEnabled;
        public int ResolutionMax;
        public int ResolutionHigh;
        public int ResolutionMedium;
        public int ResolutionLow;
        public SimulationMode SimulateHW;
        public int SimulateIP;
        public int WriteRCI;
        public int WriteResults;
        public int DataDeliveryType;
        public int ArchiveMTX;

        /// <summary>
        /// Fields not set here keep their type defaults; for example, AnalysisThreads and
        /// FovThreads stay 0 and DeleteData stays null.
        /// </summary>
        public SettingsKey()
        {
            FileNameMaximumSPF = "NanoCheckerboardMaximum.SPF";
            FileNameDefaultSPF = "NanoCheckerboardDefault.SPF";
            RawImageFileExt = "TIF";
            NativeFocusScoringMethod = 2;
            LogCartAFS = 0;
            LogCartFocus = 1;
            LogCartNCP = 1;
            LogCartSTE = 0;
            LogCartSurf = 1;
            LogCartXYZ = 1;
            LogFovTemp = 0;
            LogFovTiming = 1;
            SimulateHW = SimulationMode.Off;
            SimulateIP = 0;
            WriteResults = 0;
            WriteRCI = 0;
        }
    }
}
