/*
 * Defines the enumerations shared by the service tool: config key kinds and tags, download, file,
 * graph and image kinds, user responses, lane and slot numbers, return states and workflow types.
 * Many members carry explicit numbers, so casts to and from int depend on them. Some enums also
 * hold a second name that shares a value with another member.
 */
using System;

namespace TalviTo.DigitalAnalyzer.ServiceTool.Constants
{
    public enum NanoConfigKeyTypes
    {
        Number,
        File,
        Folder,
        String,
        /// <summary>
        /// Each of these names shares its value (0 to 3) with one of the first four members, so
        /// either name parses to the same value and the two compare as equal.
        /// </summary>
        eNumeric = Number, eFilePath = File, eFolder = Folder, eString = String // the tool's (035) names
    }
    public enum NanoConfigKeyFileTags
    {
        APFFile,
        RLFFile,
        SearchMetaFile,
        FileNameMaximumSPF,
        FileNameDefaultSPF
    }
    public enum NanoConfigKeyFolderTags
    {
        APFFolder,
        RLFFolder,
        MtxFolder,
        CDFFolder,
        HWLogFolder,
        ImgFolder,
        MTXFolder = MtxFolder // the tool's (035) name
    }
    public enum NanoConfigKeyStringTags
    {
        CartridgeID,
        ScannerID
    }
    public enum NanoDownloadType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member. The file, graph, image,
        /// lane and slot enums below follow the same pattern.
        /// </summary>
        EmbeddedIni = 1,
        EmbeddedLog = 2
    }
    public enum NanoFileTypes
    {
        APF = 1,
        RLF = 2
    }
    public enum NanoGraphType
    {
        ZScan = 1,
        EdgeDetection = 2,
        ShutterTest = 3
    }
    public enum NanoImageType
    {
        Raw = 1,
        Processed = 2
    }
    public enum NanoInputResponse
    {
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
    public enum NanoLaneIDs
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10,
        Eleven = 11,
        Twelve = 12
    }
    public enum NanoReturnState
    {
        /// <summary>
        /// Success is 0, so a NanoReturnState that was never assigned reads as Success.
        /// </summary>
        Success = 0,
        Failure = 1,
        Exception = 2,
        Cancel = 3,
        Unknown = 4
    }
    public enum NanoSlotIDs
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6
    }
    public enum NanoWorkflowType
    {
        ZScan = 1,
        MeasureFlatness = 2,
        MeasureOffsets = 3,
        /// <summary>
        /// The numbers skip 4, 5, 7 and 8, and every value is explicit, so an int stored elsewhere
        /// must be cast back using exactly these numbers.
        /// </summary>
        LaneCenters = 6,
        UpdateWorkflowPositions = 9,
        AutoCalibration = 10,
        FilterSettling = 11,
        ZStability = 12,
        Search = 13,
        PowerCycle = 14,
        ScanFromCDF = 15,
        FlatnessScan = 16,
        MeasureDarkNoise = 17,
        MeasureBackground = 18,
        BarcodeRead = 19,
        AutoCalAdj = 20,
        UniformityTest = 21,
        ZScanMulti = 22,
        BarcodeReadBottle = 23,
        ZScanQuartz = 24,
        ProfileLedTemp = 25,
        MeasurePower = 26,
        ZScanSteel = 27,
        // the tool's (035) name
        Other = 0
    }
}
