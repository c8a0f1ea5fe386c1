/*
 * Declares two WCF service contracts and the enums that go with them. The first contract covers
 * process data: assays, code sets, instruments, projects, runs, samples, files, consumables,
 * documents and scripts. The second covers user accounts and system settings. Both contracts
 * require a session, so a client opens one sessionful channel and makes its sequence of calls on
 * it. Every argument and result crosses the wire as a serialized copy, so any change the service
 * makes reaches the caller only through a return value. The plain enums below the contracts give
 * fixed numbers to names that match schema tables and their fields.
 */
using TalviTo.Gen3.Instrument;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;


namespace TalviTo.Gen3.Database
{
  #region Gen3 Interface definitions
  /// <summary>
  /// SessionMode.Required makes the service host reject any endpoint whose binding cannot carry a
  /// session, such as a plain BasicHttpBinding. Operation names must stay unique in the contract.
  /// Adding an overload of an existing method needs a distinct OperationContract Name, or the
  /// contract description fails to build.
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required)]
  public interface IProcessMgr
  {
    #region General Items
    /// <summary>
    /// This operation takes no arguments, so the text it reports comes from state the service
    /// keeps, not from anything in the request.
    /// </summary>
    [OperationContract]
    string GetProcessError();
    #endregion General Items

    #region GEN3 : Assay 
    [OperationContract]
    Assay[] GetAssays(AssayFilterType filter);
    [OperationContract]
    Assay GetAssay(string assay);
    [OperationContract]
    CodeSet[] GetAssayCodeSets(string assay);
    /// <summary>
    /// AddAssay and DeleteAssay report only a bool and hand no Assay back, so GetAssay is the way
    /// to read what was stored afterwards.
    /// </summary>
    [OperationContract]
    bool AddAssay(Assay assay);
    [OperationContract]
    bool DeleteAssay(string assay);
    #endregion GEN3 : Assay 

    #region GEN3 : Codeset
    [OperationContract]
    CodeSet[] GetCodeSets(AssayFilterType assayFilter, ActiveFilterType activeFilter);
    /// <summary>
    /// AddCodeSet uses the same DocumentSaveMessage in and DocumentResponse out as SaveDocument and
    /// UploadScriptPackage. A new code set therefore arrives as a document message rather than as a
    /// CodeSet object, while updates go through UpdateCodeSet with a CodeSet.
    /// </summary>
    [OperationContract]
    DocumentResponse AddCodeSet(DocumentSaveMessage msg);
    [OperationContract]
    bool DeleteCodeSet(string name);
    /// <summary>
    /// A single call both activates and deactivates, chosen by bActivate. The returned CodeSet is
    /// the only view the caller gets of the stored state after the change.
    /// </summary>
    [OperationContract]
    CodeSet ActivateCodeSet(string name, bool bActivate);
    [OperationContract]
    CodeSet UpdateCodeSet(CodeSet updatedCodeset);
    [OperationContract]
    CodeSet GetCodeSet(string name);
	[OperationContract]
	CodeSet GetCodeSetByID(int codesetID);
    #endregion GEN3 : Codeset

    #region GEN3 : Instrument
    /// <summary>
    /// Instrument operations take and return whole Instrument objects. The argument is a serialized
    /// copy, so the caller must use the returned Instrument, not its own instance, to see what the
    /// service stored.
    /// </summary>
    [OperationContract]
    Instrument AddInstrument(Instrument instNew);
    [OperationContract]
    Instrument UpdateInstrument(Instrument instNew);
    [OperationContract]
    Instrument[] GetInstruments();
    [OperationContract]
    Instrument GetInstrument(string name);
    #endregion Instrument

    #region GEN3: Project
    [OperationContract]
    Project[] GetProjects();
    [OperationContract]
    Project GetProject(string name);
    [OperationContract]
    Project AddProject(Project project);
    [OperationContract]
    Project UpdateProject(Project project);
    [OperationContract]
    bool DeleteProject(string name);
    #endregion GEN3: Project

    #region GEN3 : Run 
    [OperationContract]
    Run[] GetRunsByProject(string project);
    [OperationContract]
    Run[] GetRuns();
    /// <summary>
    /// This is the only run query that takes a filter object and returns a wrapper type instead of
    /// a bare Run array.
    /// </summary>
    [OperationContract]
    RunQueryResults GetRunsByFilter(RunQueryFilter runFilter);
    [OperationContract]
    Run[] GetRunsByStatus(StatusClassType sct);
    [OperationContract]
    Run[] GetRunsByRunType(RunType rt);
    [OperationContract]
    Run UpdateRun(Run run);
    [OperationContract]
    Run GetRun(string name);
    /// <summary>
    /// UpdateRunStatus and UpdateRunComment send the whole Run plus the new value. The service
    /// receives a copy, so the caller's Run stays unchanged and the returned Run carries the
    /// result.
    /// </summary>
    [OperationContract]
    Run UpdateRunStatus(Run run, StatusClassType newStatus);
    [OperationContract]
    Run UpdateRunComment(Run run, string newComment);
    [OperationContract]
    Run GetRunByBarcode(string barcode);
    [OperationContract]
    bool DeleteRun(string name);
    [OperationContract]
    Run ActivateRun(string name, bool bActivate);
    [OperationContract]
    string GetNextRunName(string runPrefix);
    #endregion GEN3 : Run 

    #region GEN3 : Sample 
    /// <summary>
    /// GetSample selects by numeric id and returns one Sample. GetSamples selects by name and
    /// returns an array, so a name lookup can yield several matches or none.
    /// </summary>
    [OperationContract]
    Sample GetSample(int id);
    [OperationContract]
    Sample[] GetSamples(string samplename);
    [OperationContract]
    Sample[] GetSamplesByRunName(string name);
    [OperationContract]
    Sample[] GetSamplesByCardBarcode(string barcode);
    [OperationContract]
    Sample[] GetSamplesByCodeSet(string codeset);
    [OperationContract]
    Sample[] GetSamplesByAssay(string assay);
    [OperationContract]
    Sample[] GetSamplesByAssayType(AssayFilterType filter);
    [OperationContract]
    Sample UpdateSampleStatus(Sample sample, StatusClassType newStatus);
    [OperationContract]
    SampleHistory[] GetSampleHistory(Sample sample);
    [OperationContract]
    SampleHistory[] GetSampleHistoryByProcess(Sample sample, StatusClassType status);
    [OperationContract]
    int FixRlf(Sample sample);
    #endregion GEN3 : Sample 

    #region GEN3 : SampleDocument
    // GEN3.1
    [OperationContract]
    SampleFile[] GetSampleFilesByRun(string run, FileType fileType, DateFilterType dateType);
    [OperationContract]
    SampleFile[] GetSampleFilesByBarcode(string barcode, FileType fileType, DateFilterType dateType);
    /// <summary>
    /// Unlike the other SampleFile lookups in this group, the scan id query takes no
    /// DateFilterType, so its results cannot be narrowed by date.
    /// </summary>
    [OperationContract]
    SampleFile[] GetSampleFilesByScanID(string scanID, FileType fileType);
    [OperationContract]
    SampleFile[] GetSampleFilesBySampleName(string name, FileType fileType, DateFilterType dateType);
    [OperationContract]
    SampleFile[] GetSampleFilesBySampleID(int id, FileType fileType, DateFilterType dateType);
    #endregion GEN3 : SampleDocument

    #region GEN3 : Consumables and Barcodes
    // New GEN3 calls for barcode processing
    [OperationContract]
    Barcode ParseBarcode(string barcode, ConsumableClassType cct);
    // New GEN3 calls for bottle monitors
    [OperationContract]
    BottleMonitor AddBottleMonitor(BottleMonitor bm);
    /// <summary>
    /// Update and override calls return only a bool, while AddBottleMonitor returns the stored
    /// BottleMonitor. A caller that needs the current values after an update must fetch them again
    /// through GetBottleMonitors or GetBottleMonitorsByInstrument.
    /// </summary>
    [OperationContract]
    bool UpdateBottleMonitor(BottleMonitor bm);
    [OperationContract]
    bool SetOverrideBottleMonitor(BottleMonitor bm);
    [OperationContract]
    BottleMonitor[] GetBottleMonitors(BottleClassType filter);
    [OperationContract]
    BottleMonitor[] GetBottleMonitorsByInstrument(Instrument inst);
    [OperationContract]
    Consumable AddConsumable(Consumable data);
    /// <summary>
    /// Consumable queries take a whole Instrument rather than an id, so the full Instrument is
    /// serialized into each request.
    /// </summary>
    [OperationContract]
    Consumable[] GetConsumables(ConsumableClassType filter,
                                Instrument inst);
    /// <summary>
    /// GetConsumable returns a single consumable chosen by class, date filter and instrument. Which
    /// one comes back when several fit is decided by the service, not by this contract.
    /// </summary>
    [OperationContract]
    Consumable GetConsumable(ConsumableClassType cct,
                             DateFilterType dft,
                             Instrument inst);
    [OperationContract]
    Consumable GetConsumableByBarcode(ConsumableClassType cct,
                                      string barcode);
    #endregion GEN3 : Consumables and Barcodes

    // SERVICE FUNCTIONS
    #region GEN3 : Service 
    // Create initial Post Hyb test or user requested Post Hyb processing
    [OperationContract]
    Run CreateRun(Run run);
    [OperationContract]
    Run CreateServiceRun(Run run);
    [OperationContract]
    Sample RegisterSample(Sample sample);
    // update instrument time and run comment and status
    [OperationContract]
    bool PostHybProcessing(Instrument instrument, Run run);
    // update batch status, comment and card barcode
    [OperationContract]
    bool PostHybUpdate(Run run, StatusClassType postHybStatus);
    // update instrument time and run comment and status
    [OperationContract]
    bool ServiceRunUpdate(Run run, StatusClassType newStatus);
    // New Scan Processing
    [OperationContract]
    bool ScanProcessing(Instrument instrument, Sample sample);
    #endregion GEN3 : Service 

    // New GEN3 calls for smart scan
    [OperationContract]
    int GetCartridgeSampleScanCount(string barcode, string sample);

    #region GEN3 : Analysis
    // update sample status and add new sample files
    [OperationContract]
    bool AnalyzeComplete(Sample sample, 
                         SampleFile mtxfile, SampleFile rccfile);
    #endregion GEN3 : Analysis

    #region GEN3 : PDF/CSV
    // update batch status
    [OperationContract]
    bool ReportUpdate(Run batch, StatusClassType postHybStatus);

    // update sample status, pdf and xml file information
    [OperationContract]
    bool ReportComplete(Sample sample, 
                        SampleFile pdfFile, SampleFile xmlFile);

    // Used to record run (folder scoped) file information
    [OperationContract]
    bool RecordRunFile(RunFile file);
    #endregion GEN3 : PDF/CSV

    #region GEN3 : Document
    // Saving, Opening, and Listing Documents
    [OperationContract]
    DocumentResponse SaveDocument(DocumentSaveMessage msg);

    /// <summary>
    /// A Stream return makes the stream the entire reply body. It is sent without buffering only
    /// when the binding's transfer mode is Streamed or StreamedResponse; otherwise WCF buffers the
    /// whole document in memory first. The caller owns the returned stream and must close it to
    /// free the channel's resources.
    /// </summary>
    [OperationContract]
    Stream OpenDocument(int id);

    [OperationContract]
    SampleFile[] ListDocuments(FileType filter);

    [OperationContract]
    RunFile[] ListRunDocuments(Run run, FileType filter);

    /// <summary>
    /// IsOneWay = false is also the default and keeps this call request-reply, so the caller waits
    /// for the FileDownloadReturnMessage. A one-way operation could return nothing at all.
    /// </summary>
    [OperationContract(IsOneWay = false)]
    FileDownloadReturnMessage DownloadSystemFile(FileDownloadMessage request);
    #endregion GEN3 Document

    #region GEN3 : List data from tables
    /// <summary>
    /// These lookups read reference tables and take no filter. GetConsumableType is the one
    /// exception that selects a single entry, by ConsumableClassType.
    /// </summary>
    [OperationContract]
    RunTypeInfo[] GetRunTypes();
    [OperationContract]
    StatusType[] GetStatusTypes();
    [OperationContract]
    ConsumableType[] GetConsumableTypes();
    [OperationContract]
    ConsumableType GetConsumableType(ConsumableClassType cct);
    [OperationContract]
    FileTypeInfo[] GetFileTypes();
    [OperationContract]
    ScanTypeInfo[] GetScanTypes();
    [OperationContract]
    BottleTypeInfo[] GetBottleTypes();
    #endregion GEN3 : List data from tables

    #region GEN3 : Script Execution, External Protocols
    [OperationContract]
    DocumentResponse UploadScriptPackage(DocumentSaveMessage msg);

    [OperationContract]
    ScriptPackage[] GetScriptPackages();

    [OperationContract]
    ScriptPackage[] GetScriptPackagesByName(string name);

    [OperationContract]
    ScriptGroup[] GetScriptGroups();

    /// <summary>
    /// Script groups can be reached by id, by assay id, by name together with assay id, or by
    /// ScriptType. Only the id lookup returns a single group; the others return arrays that may
    /// hold several groups or none.
    /// </summary>
    [OperationContract]
    ScriptGroup GetScriptGroupByID(int id);

    [OperationContract]
    ScriptGroup[] GetScriptGroupsByAssayID(int assayID);

    [OperationContract]
    ScriptGroup[] GetScriptGroupsByNameAndAssayID(string name, int assayID);

    [OperationContract]
    ScriptGroup[] GetScriptGroupsByScriptType(ScriptType st);

    [OperationContract]
    ScriptFile[] GetScriptFilesByGroup(ScriptGroup sg);

    [OperationContract]
    ScriptParameter[] GetScriptGroupParameters(ScriptGroup sg);

    [OperationContract]
    ScriptTypeInfo[] GetScriptTypes();

    [OperationContract]
    ScriptGroup GetMaxVolumesForRun();

    [OperationContract]
    ScriptGroup GetAlertVolumesForRun();
    #endregion GEN3 : Script Execution, External Protocols
  } 
  #endregion Gen3 Interface definitions


  #region Gen3 System Interface definitions
  /// <summary>
  /// This contract also requires a session, so it needs a sessionful binding just like the process
  /// contract. It reports errors through its own GetError rather than GetProcessError.
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required)]
  public interface ISystemAccountMgr
  {
    #region general methods
    [OperationContract]
    string GetError();
    #endregion general methods

    #region user account methods
    /// <summary>
    /// The user name and password travel as plain string parameters inside the request message. How
    /// they are protected in transit depends entirely on the binding's security settings.
    /// </summary>
    [OperationContract]
    UserAccount Login(string username, string Password);
    [OperationContract]
    UserAccount AddUserAccount(UserAccount usr);
    [OperationContract]
    bool DeleteUserAccount(UserAccount usr);
    [OperationContract]
    UserAccount UpdateUserAccount(UserAccount usr);
    /// <summary>
    /// Activation and lookup accept a user name, DeleteUserAccount needs a whole UserAccount, and
    /// GetUserAccountByID takes the numeric key.
    /// </summary>
    [OperationContract]
    UserAccount ActivateUserAccount(string username, bool bActivate);
    [OperationContract]
    UserAccount[] GetUserAccounts();
    [OperationContract]
    UserAccount GetUserAccount(string username);
    [OperationContract]
    UserAccount GetUserAccountByID(int id);
    [OperationContract]
    Role[] GetRoles();
    [OperationContract]
    Role GetRole(string rolename);
    /// <summary>
    /// Privileges can be read three ways: through a Role, directly for a UserAccount, or for an
    /// Assay. Each way returns an array that may be empty.
    /// </summary>
    [OperationContract]
    Privilege[] GetRolePrivileges(Role role);
    [OperationContract]
    Privilege[] GetUserPrivileges(UserAccount usr);
    [OperationContract]
    Privilege[] GetAssayPrivileges(Assay asy);
    [OperationContract]
    Alert[] GetAlerts();
    [OperationContract]
    AlertType[] GetAlertTypes();
    [OperationContract]
    Alert[] GetUserAlerts(UserAccount usr);
    #endregion user account methods

    #region system information methods
    /// <summary>
    /// UpdateSystemInformation is the only setter in this group that returns the stored object.
    /// UpdateDateTimeInformation, UpdateSSHInformation, UpdateIPInformation and SetAutoLogin report
    /// only a bool.
    /// </summary>
    [OperationContract]
    SystemInformation UpdateSystemInformation(SystemInformation info);
    [OperationContract]
    SystemInformation GetSystemInformation();
    [OperationContract]
    bool SetAutoLogin(UserAccount user);
    [OperationContract]
    DateTimeInformation GetCurrentDateTimeInformation();
    [OperationContract]
    bool UpdateDateTimeInformation(DateTimeInformation NewDateTime);
    /// <summary>
    /// SSH settings are fetched per user name, while IP and date-time settings take no key.
    /// </summary>
    [OperationContract]
    SSHInformation GetSSHInformation(string userName);
    [OperationContract]
    bool UpdateSSHInformation(SSHInformation info);
    [OperationContract]
    IPInformation GetIPInformation();
    [OperationContract]
    bool UpdateIPInformation(IPInformation info);
    #endregion system information methods
  }
  #endregion Gen3 System Interface definitions

   #region status type class enum
  /// <summary>
  /// Because the enum is a data contract, only members marked EnumMember cross the wire, and each
  /// goes by its name. Renaming a member therefore breaks clients, and a numeric value that matches
  /// no member cannot be serialized. Explicit values group statuses by stage in blocks of 100: 1 to
  /// 3 general, 100s run, 200s post hyb, 300s scan, 400s analysis, 500s report and 600s service.
  /// The system reset and file blocks start at 701 and 801, so no member holds 700 or 800.
  /// </summary>
  [DataContract]
  public enum StatusClassType
  {
    // [ General ]
    [EnumMember]
    None = 0,
    /// <summary>
    /// Here an attribute shares a line with the previous member. Each EnumMember applies to the
    /// member that follows it, so Deleted and Archived are still serialized.
    /// </summary>
    [EnumMember]
    Created = 1, [EnumMember]
    Deleted = 2, [EnumMember]
    Archived = 3,

    // Run [ Test Sample ] Status (Gen3)
    // These are created within HCS as for test
    [EnumMember]
    RunRegistered = 100,
    [EnumMember]
    RunInProgress = 101,
    [EnumMember]
    RunComplete = 102,
    [EnumMember]
    SampleRegistered = 103,

    // Post Hyb Status
    [EnumMember]
    PostHybPending = 200, [EnumMember]
    PostHybProcessing = 201,
    [EnumMember]
    PostHybComplete = 202, [EnumMember]
    PostHybError = 203, [EnumMember]
    PostHybAbort = 204,

    // Scan Status
    [EnumMember]
    ScanPending = 300,
    [EnumMember]
    ScanProcessing = 301,
    [EnumMember]
    ScanComplete = 302,
    [EnumMember]
    ScanError = 303,
    [EnumMember]
    ScanAbort = 304,

    // Data Analysis Status
    [EnumMember]
    AnalysisPending = 400,
    [EnumMember]
    AnalysisProcessing = 401,
    [EnumMember]
    AnalysisComplete = 402,
    [EnumMember]
    AnalysisError = 403,

    // Report Status
    [EnumMember]
    ReportPending = 500,
    [EnumMember]
    ReportProcessing = 501,
    [EnumMember]
    ReportComplete = 502,
    [EnumMember]
    ReportError = 503,
    [EnumMember]
    ReportCompleteWithError = 504,

    // Service Status
    [EnumMember]
    ServicePending = 600,
    [EnumMember]
    ServiceComplete = 601,
    [EnumMember]
    ServiceError = 602,

    // System Reset Status
    [EnumMember]
    SystemResetProcessing = 701,
    [EnumMember]
    SystemResetComplete = 702,
    [EnumMember]
    SystemResetError = 703,

    // File Status
    [EnumMember]
    FileDepricated = 801,
    [EnumMember]
    FileCurrent = 802,
    [EnumMember]
    SampleRescan = 803,

    // All
    [EnumMember]
    All = 9999,
    /// <summary>
    /// All is pinned at 9999, and no member from here on has an explicit value. Each one therefore
    /// takes the previous value plus one: Acquisition is 10000, Complete 10001, and so on up to QC
    /// at 10016. Inserting a member inside this tail shifts every later number, while appending
    /// after QC keeps the existing ones.
    /// </summary>
    [EnumMember]
    Acquisition,
    [EnumMember]
    Complete,
    [EnumMember]
    CompletedWithError,
    [EnumMember]
    CompletedWithErrorCode,
    [EnumMember]
    Error,
    [EnumMember]
    Hybridization,
    [EnumMember]
    Imaging_needed,
    [EnumMember]
    Initialized,
    [EnumMember]
    NotCompletedWithError,
    [EnumMember]
    NotCompletedWithErrorCode,
    [EnumMember]
    Pending,
    [EnumMember]
    Prov,
    [EnumMember]
    ProvAbort,
    [EnumMember]
    Ready,
    [EnumMember]
    Scanning,
    [EnumMember]
    Washing,
    [EnumMember]
    QC
  };
  #endregion status type enum class 
  #region schema tables enum
  /// <summary>
  /// Every member has an explicit number, running from 0 to 36 with no gaps. Reordering lines
  /// changes no value, and a new table needs the next free number, 37.
  /// </summary>
  public enum SchemaTables
  {
    Roles = 0,
    Users = 1,
    UserPrivileges = 2,
    RolePrivileges = 3,
    Privileges = 4,
    Codesets = 5,
    Assays = 6,
    AssayAttributes = 7,
    AssayAttributeValues = 8,
    Runs = 9,
    Samples = 10,
    SampleHistory = 11,
    SampleAssayAttributes = 12,
    Consumables = 13,
    ConsumableTypes = 14,
    InstrumentTypes = 15,
    Instruments = 16,
    StatusTypes = 17,
    SampleFiles = 18,
    FileTypes = 19,
    SystemInformation = 20,
    Documents = 21,
    Alerts = 22,
    AlertTypes = 23,
    UserAlerts = 24,
    RunFiles = 25,
    RunTypes = 26,
    ScanTypes = 27,
    BottleMonitor = 28,
    BottleTypes = 29,
    Projects = 30,
    ScriptPackages = 31,
    ScriptGroups = 32,
    ScriptGroupsFiles = 33,
    ScriptGroupsAssays = 34,
    ScriptFiles = 35,
    ScriptTypes = 36
  }
  #endregion schema tables enum
  #region alert enums
  /// <summary>
  /// Each SchemaTable enum from here on starts with an ID member at 0 and numbers the rest
  /// explicitly in declaration order with no gaps. Names such as AlertTypeID here repeat the 0
  /// member of another enum.
  /// </summary>
  public enum SchemaTableAlerts
  {
    AlertID = 0,
    Name = 1,
    Description = 2,
    AlertTypeID = 3
  }
  public enum SchemaTableAlertTypes
  {
    AlertTypeID = 0,
    Type = 1,
    Description = 2
  }
  #endregion alert enums
  #region Assay enum
  //AssayEnum 
  public enum SchemaTableAssayAttributes
  {
    AssayAttributeID = 0,
    AttributeName = 1,
    DisplayName = 2,
    AssayID = 3
  }
  public enum SchemaTableAssayAttributeValues
  {
    AssayAttributeValueID = 0,
    AttributeValue = 1,
    DisplayValue = 2,
    AssayAttributeID = 3
  }
  public enum SchemaTableAssays
  {
    AssayID = 0,
    Name = 1,
    Title = 2,
    Description = 3,
    Ivd = 4,
    CreatedDate = 5,
    Active = 6,
    RunCreationURL = 7,
    Version = 8,
    VersionCardLower = 9,
    VersionCardUpper = 10,
  }
  #endregion Assay enum
  #region Bottle enum
  public enum SchemaTableBottleTypes
  {
    BottleTypeID = 0,
    Name = 1,
    Description = 2
  }
  public enum SchemaTableBottleMonitor
  {
    BottleMonitorID = 0,
    BottleTypeID = 1,
    InstrumentID = 2,
    VolumeLeft = 3,
    VolumeLimit = 4,
    VolumeAlert = 5,
    OverrideSensorFailure = 6,
    DaysSinceReplaced = 7,
    LifeTimeDaysLimit = 8,
    InstrumentTime = 9
  }
  #endregion Bottle enum
  #region Codeset enum
  /// <summary>
  /// DocumentID at 8 repeats the 0 member of SchemaTableDocuments, which is the same pattern
  /// RunFiles, SampleFiles and ScriptFiles follow.
  /// </summary>
  public enum SchemaTableCodeSets
  {
    CodesetID = 0,
    AssayID = 1,
    Name = 2,
    DataResolution = 3,
    Active = 4,
    CreatedDate = 5,
    UpdatedDate = 6,
    Version = 7,
    DocumentID = 8
  }
  #endregion Codeset enum
  #region Consumable enum
  public enum SchemaTableConsumables
  {
    ConsumableID = 0,
    Barcode = 1,
    CreatedDate = 2,
    UpdatedDate = 3,
    ConsumableTypeID = 4,
    InstrumentID = 5
  }
  public enum SchemaTableConsumableTypes
  {
    ConsumableTypeID = 0,
    Type = 1,
    Description = 2,
    ProductCode = 3
  }
  #endregion Consumable enum
  #region Document enum
  public enum SchemaTableDocuments
  {
    DocumentID = 0,
    DocumentGUID = 1,
    Content = 2,
    DocumentName = 3,
    FileTypeID = 4
  }
  #endregion Document enum
  #region FileType enum
  public enum SchemaTableFileTypes
  {
    FileTypeID = 0,
    Type = 1,
    Description = 2
  }
  #endregion FileType enum
  #region Instrument enum
  public enum SchemaTableInstruments
  {
    InstrumentID = 0,
    Name = 1,
    Active = 2,
    CreatedDate = 3,
    UpdatedDate = 4,
    InstrumentTypeID = 5,
    SerialNumber = 6
  }
  public enum SchemaTableInstrumentTypes
  {
    InstrumentTypeID = 0,
    Name = 1
  }
  #endregion Instrument enum
  #region Project enum
  public enum SchemaTableProjects
  {
    ProjectID = 0,
    UserID = 1,
    Name = 2,
    CreatedDate = 3,
    UpdatedDate = 4,
    Active = 5,
    Comments = 6
  }
  #endregion Project enum
  #region Role/Privilege enum
  //RolePriv enum
  public enum SchemaTableRolePrivileges
  {
    RolePrivilegeID = 0,
    RoleID = 1,
    PrivilegeID = 2
  }
  public enum SchemaTableRoles
  {
    RoleID = 0,
    Name = 1,
    Active = 2,
    Description = 3
  }
  public enum SchemaTablePrivileges
  {
    PrivilegeID = 0,
    Name = 1,
    Active = 2,
    Description = 3,
    AssayID = 4
  }
  #endregion Role/Privilege enum
  #region Run/RunFile enum
  /// <summary>
  /// This is the widest of these enums, with values 0 to 17. It holds four separate consumable ids
  /// plus instrument, project, script group and run type ids, so a new field would take 18.
  /// </summary>
  public enum SchemaTableRuns
  {
    RunID = 0,
    UserID = 1,
    Name = 2,
    Comments = 3,
    CreatedDate = 4,
    UpdatedDate = 5,
    Active = 6,
    StatusTypeID = 7,
    NotificationProgress = 8,
    NotificationReport = 9,
    CardConsumableID = 10,
    InstrumentID = 11,
    CleaningConsumableID = 12,
    ElutionConsumableID = 13,
    ImmobilizationConsumableID = 14,
    ProjectID = 15,
    ScriptGroupID = 16,
    RunTypeID = 17      
  }
  public enum SchemaTableRunFiles
  {
    RunFileID = 0,
    Name = 1,
    CreatedDate = 2,
    RunID = 3,
    DocumentID = 4
  }
  public enum SchemaTableRunTypes
  {
    RunTypeID = 0,
    Name = 1,
    Description = 2
  }
  #endregion Run/RunFile enum
  #region Sample enum
  //Sample enum 
  public enum SchemaTableSampleHistory
  {
    SampleHistoryID = 0,
    CreatedDate = 1,
    StatusTypeID = 2,
    SampleID = 3,
    UserID = 4
  }
  /// <summary>
  /// The status member here is CurrentStatusTypeID, while Runs and SampleHistory use StatusTypeID.
  /// Code that picks a field by name has to follow each enum's own spelling.
  /// </summary>
  public enum SchemaTableSamples
  {
    SampleID = 0,
    Name = 1,
    Fov = 2,
    LaneID = 3,
    Comments = 4,
    RunID = 5,
    CodesetID = 6,
    CreatedUserID = 7,
    CurrentStatusTypeID = 8,
    Active = 9,
    CreatedDate = 10,
    UpdatedDate = 11,
    CodeSetConsumableID = 12,
    ScanTypeID = 13
  }
  public enum SchemaTableSampleFiles
  {
    SampleFileID = 0,
    Name = 1,
    CreatedDate = 2,
    SampleID = 3,
    DocumentID = 4,
    CodesetID = 5,
    CurrentStatus = 6
  }
  public enum SchemaTableSampleAssayAttributes
  {
    SampleAssayAttributeID = 0,
    AttributeValue = 1,
    SampleID = 2,
    AssayAttributeID = 3
  }
  public enum SchemaTableSampleErrors
  {
    Sample_error_id = 0,
    CreatedDate = 1,
    SampleID = 2,
    ErrorTypeID = 3
  }
  public enum SchemaTableScanTypes
  {
    ScanTypeID = 0,
    Name = 1,
    Description = 2
  }
  #endregion Sample enum
  #region Script enum
  public enum SchemaTableScriptPackages
  {
    ScriptPackageID = 0,
    Name = 1,
    Version = 2,
    CreatedDate = 3,
    UpdatedDate = 4
  }
  /// <summary>
  /// The four bottle volume members, 11 to 14, cover waste, cleaning, elution and immobilization.
  /// </summary>
  public enum SchemaTableScriptGroups
  {
    ScriptGroupID = 0,
    Name = 1,
    ScriptPackageID = 2,
    Version = 3,
    Active = 4,
    PrivilegeID = 5,    
    CreatedDate = 6,
    UpdatedDate = 7,
    ScriptTypeID = 8,
    Description = 9,
    DisplayName = 10,
    BottleVolumeWaste = 11,
    BottleVolumeCleaning = 12,
    BottleVolumeElution = 13,
    BottleVolumeImmobilization = 14
  }
  public enum SchemaTableScriptGroupsFiles
  {
    ScriptGroupsFileID = 0,
    ScriptGroupID = 1,
    ScriptFileID = 2
  }
  public enum SchemaTableScriptGroupsAssays
  {
    ScriptGroupsAssaysID = 0,
    ScriptGroupID = 1,
    AssayID = 2
  }
  public enum SchemaTableScriptFiles
  {
    ScriptFileID = 0,
    Name = 1,
    Active = 2,
    CreatedDate = 3,
    UpdatedDate = 4,
    DocumentID = 5,
    ProcessTimeInSeconds = 6
  }
  public enum SchemaTableScriptTypes
  {
    ScriptTypeID = 0,
    Name = 1,
    Description = 2
  } 
  #endregion Script Enum enum
  #region status enum
  public enum SchemaTableStatusTypes
  {
    StatusTypeID = 0,
    Name = 1,
    Description = 2
  }
  #endregion status enum
  #region system enums
  public enum SchemaTableSystemInformation
  {
    SystemInformationID = 0,
    Name = 1,
    SmtpHost = 2,
    SmtpPort = 3,
    SmtpUser = 4,
    SmtpPassword = 5,
    CreatedDate = 6,
    UpdatedDate = 7,
    SmtpFromAddress = 8,
    EnableSSL = 9,
    SecurityProtocol = 10,
    DefaultUserID = 11,
    SoftwareVersion = 12,
    Type = 13,
    SchemaVersion = 14
  }
  /// <summary>
  /// The members have the implicit values 0, 1 and 2 in declaration order, so None is the default.
  /// As a data contract enum it travels by name: renaming a member breaks clients, while reordering
  /// changes only the numbers.
  /// </summary>
  [DataContract]
  public enum InstrumentClassType
  {
    [EnumMember]
    None,
    [EnumMember]
    Gen3,
    [EnumMember]
    MAXdx,
  }
  #endregion system enum
  #region user enum
  //Project and User enums
    public enum SchemaTableUsers
  {
    UserID = 0,
    RoleID = 1,
    Name = 2,
    Password = 3,
    Email = 4,
    Active = 5,
    CreatedDate = 6,
    UpdatedDate = 7,
    DisplayName = 8
  }
  public enum SchemaTableUserAlerts
  {
    UserAlertID = 0,
    UserID = 1,
    AlertID = 2
  }
  public enum SchemaTableUserPrivileges
  {
    UserPrivilegeID = 0,
    UserID = 1,
    PrivilegeID = 2
  }
  #endregion user enum
}
