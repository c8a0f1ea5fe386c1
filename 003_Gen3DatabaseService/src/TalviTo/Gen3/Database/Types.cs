/*
 * Declares the data contract enums the database services exchange with their clients: role and run
 * kinds, run list filters and sort fields, scan and system file kinds, barcode validation
 * outcomes, script kinds and log kinds. Each member that crosses the wire is marked EnumMember and
 * is serialized by name. Every enum's first member has the value 0 and is the default.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Database
{
    #region enumerations
    [DataContract]
    public enum RoleClassType
    {
      [EnumMember]
      None,
      [EnumMember]
      General,
      [EnumMember]
      Administrator,
      [EnumMember]
      TalviTo
    };

    [DataContract]
    public enum RunType
    {
      [EnumMember]
      None,
      [EnumMember]
      PostHyb,
      [EnumMember]
      Service,
      [EnumMember]
      User,
      [EnumMember]
      UserUploaded
    };

    [DataContract]
    public enum RunStatusFilters
    {
      [EnumMember]
      All,
      [EnumMember]
      Processing,
      [EnumMember]
      Complete,
      [EnumMember]
      Error,
      [EnumMember]
      Created,
      [EnumMember]
      Aborted,
      [EnumMember]
      Rescan,
      [EnumMember]
      ResultsAvailable,
      [EnumMember]
      LogsAvailable,
      [EnumMember]
      CreatedOrProcessing,
      [EnumMember]
      NotAbandoned,
      [EnumMember]
      RunsEnded,
      [EnumMember]
      Scans,
      /// <summary>
      /// Any is an alias with the same value, 0, as All and has no EnumMember, so on the wire it is
      /// written as All. A switch cannot hold case labels for both names. A member added after it
      /// without a value would take 1, the same value as Processing.
      /// </summary>
      Any = All // the web app's data download filter: no status filter
    };

    [DataContract]
    public enum RunSortFields
    {
      [EnumMember]
      Name,
      [EnumMember]
      Status,
      [EnumMember]
      SampleCount,
      [EnumMember]
      UpdatedDate,
      [EnumMember]
      Comments,
      [EnumMember]
      PostHybRunFolderName
    };

    [DataContract]
    public enum ScanType
    {
      [EnumMember]
      None,
      [EnumMember]
      Standard,
      [EnumMember]
      Smart,
      [EnumMember]
      Fast
    };        

    [DataContract]
    public enum SystemFileType
    {
      [EnumMember]
      None,
      [EnumMember]
      Log,
      [EnumMember]
      Config      
    };

    [DataContract]
    public enum ValidateBarcodeType
    {
      /// <summary>
      /// Valid is listed first, so it has the value 0, and a zero-initialized ValidateBarcodeType
      /// reads as Valid until it is set.
      /// </summary>
      [EnumMember]
      Valid,
      [EnumMember]
      Length,
      [EnumMember]
      NonNumeric,
      [EnumMember]
      Expired,
      [EnumMember]
      InvalidFormat,
      [EnumMember]
      Exception,
      [EnumMember]
      NotDefined,
      [EnumMember]
      Exists, 
      [EnumMember]
      InvalidProductCode,
      [EnumMember]
      BarcodeInvalid,
      [EnumMember]
      BarcodeUnknown,
      [EnumMember]
      CHECKSUM_ERROR,
      [EnumMember]
      FORMAT_ERROR,
      [EnumMember]
      GenerateCartridgeBarcode,
      [EnumMember]
      INVALID_SOURCE,
      [EnumMember]
      INVALID_TYPE,
      [EnumMember]
      MaxInstrumentIdExceeded,
      [EnumMember]
      NULL,
      [EnumMember]
      NotUnique,
      [EnumMember]
      ReagentExpired,
      [EnumMember]
      ReagentWithinDay28,
      [EnumMember]
      ReagentsExpired,
      [EnumMember]
      ReagentsNotDefined
    };

    /// <summary>
    /// The values follow declaration order, from None at 0 to stPreFlight at 15. Inserting a member
    /// in the middle shifts every later number.
    /// </summary>
    [DataContract]
    public enum ScriptType
    {
        [EnumMember]
        None,
        [EnumMember]
        General,
        [EnumMember]
        PostHyb,
        [EnumMember]
        BottlePressureCheck,
        [EnumMember]
        PreRun,
        [EnumMember]
        PostRun,
        [EnumMember]
        DiagnosticScripts,
        [EnumMember]
        InstrumentMaintenance,
        [EnumMember]
        BottlePressure,
        [EnumMember]
        CommandInfo,
        [EnumMember]
        EXECUTABLE,
        [EnumMember]
        Protocol,
        [EnumMember]
        RunTemplateGroups,
        [EnumMember]
        RunTemplateReport,
        [EnumMember]
        StandAlone,
        [EnumMember]
        stPreFlight
    };

    [DataContract]
    public enum LogType
    {
      [EnumMember]
      None,
      [EnumMember]
      ErrorRecovery,
      [EnumMember]
	  LightEngineTest
    };    
    #endregion enumerations
}
