namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    using TalviTo.Gen3.Instrument;
    using TalviTo.Gen3.Database;
    using Run = TalviTo.Gen3.Database.Run;
    #pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FileType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum FileType : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MTX = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RCC = 2,
        DataFile = RCC, // a run's data files, as the web app's data download names them

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LOG = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PDF = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        XML = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RLF = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALF = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        XAML = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZIP = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunArchive = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IvdDataFileDat = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALL = 99,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CSV,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GeneralArchive
    }

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SampleTrackingMgr.IProcessMgr", SessionMode=System.ServiceModel.SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IProcessMgr
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroups", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupsResponse")]
        ScriptGroup[] GetScriptGroups();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroupByID", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupByIDResponse")]
        ScriptGroup GetScriptGroupByID(int id);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroupsByAssayID", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupsByAssayIDResponse")]
        ScriptGroup[] GetScriptGroupsByAssayID(int assayID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroupsByNameAndAssayID", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupsByNameAndAssayIDResponse")]
        ScriptGroup[] GetScriptGroupsByNameAndAssayID(string name, int assayID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroupsByScriptType", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupsByScriptTypeResponse")]
        ScriptGroup[] GetScriptGroupsByScriptType(ScriptType st);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptFilesByGroup", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptFilesByGroupResponse")]
        ScriptFile[] GetScriptFilesByGroup(ScriptGroup sg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptGroupParameters", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptGroupParametersResponse")]
        ScriptParameter[] GetScriptGroupParameters(ScriptGroup sg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptTypesResponse")]
        ScriptTypeInfo[] GetScriptTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetMaxVolumesForRun", ReplyAction="http://tempuri.org/IProcessMgr/GetMaxVolumesForRunResponse")]
        ScriptGroup GetMaxVolumesForRun();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetAlertVolumesForRun", ReplyAction="http://tempuri.org/IProcessMgr/GetAlertVolumesForRunResponse")]
        ScriptGroup GetAlertVolumesForRun();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetProcessError", ReplyAction="http://tempuri.org/IProcessMgr/GetProcessErrorResponse")]
        string GetProcessError();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetAssays", ReplyAction="http://tempuri.org/IProcessMgr/GetAssaysResponse")]
        Assay[] GetAssays(AssayFilterType filter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetAssay", ReplyAction="http://tempuri.org/IProcessMgr/GetAssayResponse")]
        Assay GetAssay(string assay);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetAssayCodeSets", ReplyAction="http://tempuri.org/IProcessMgr/GetAssayCodeSetsResponse")]
        CodeSet[] GetAssayCodeSets(string assay);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddAssay", ReplyAction="http://tempuri.org/IProcessMgr/AddAssayResponse")]
        bool AddAssay(Assay assay);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/DeleteAssay", ReplyAction="http://tempuri.org/IProcessMgr/DeleteAssayResponse")]
        bool DeleteAssay(string assay);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetCodeSets", ReplyAction="http://tempuri.org/IProcessMgr/GetCodeSetsResponse")]
        CodeSet[] GetCodeSets(AssayFilterType assayFilter, ActiveFilterType activeFilter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/AddCodeSetResponse")]
        DocumentResponse AddCodeSet(DocumentSaveMessage request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/DeleteCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/DeleteCodeSetResponse")]
        bool DeleteCodeSet(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ActivateCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/ActivateCodeSetResponse")]
        CodeSet ActivateCodeSet(string name, bool bActivate);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/UpdateCodeSetResponse")]
        CodeSet UpdateCodeSet(CodeSet updatedCodeset);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/GetCodeSetResponse")]
        CodeSet GetCodeSet(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetCodeSetByID", ReplyAction="http://tempuri.org/IProcessMgr/GetCodeSetByIDResponse")]
        CodeSet GetCodeSetByID(int codesetID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddInstrument", ReplyAction="http://tempuri.org/IProcessMgr/AddInstrumentResponse")]
        Instrument AddInstrument(Instrument instNew);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateInstrument", ReplyAction="http://tempuri.org/IProcessMgr/UpdateInstrumentResponse")]
        Instrument UpdateInstrument(Instrument instNew);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetInstruments", ReplyAction="http://tempuri.org/IProcessMgr/GetInstrumentsResponse")]
        Instrument[] GetInstruments();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetInstrument", ReplyAction="http://tempuri.org/IProcessMgr/GetInstrumentResponse")]
        Instrument GetInstrument(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetProjects", ReplyAction="http://tempuri.org/IProcessMgr/GetProjectsResponse")]
        Project[] GetProjects();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetProject", ReplyAction="http://tempuri.org/IProcessMgr/GetProjectResponse")]
        Project GetProject(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddProject", ReplyAction="http://tempuri.org/IProcessMgr/AddProjectResponse")]
        Project AddProject(Project project);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateProject", ReplyAction="http://tempuri.org/IProcessMgr/UpdateProjectResponse")]
        Project UpdateProject(Project project);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/DeleteProject", ReplyAction="http://tempuri.org/IProcessMgr/DeleteProjectResponse")]
        bool DeleteProject(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunsByProject", ReplyAction="http://tempuri.org/IProcessMgr/GetRunsByProjectResponse")]
        Run[] GetRunsByProject(string project);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRuns", ReplyAction="http://tempuri.org/IProcessMgr/GetRunsResponse")]
        Run[] GetRuns();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunsByFilter", ReplyAction="http://tempuri.org/IProcessMgr/GetRunsByFilterResponse")]
        RunQueryResults GetRunsByFilter(RunQueryFilter runFilter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunsByStatus", ReplyAction="http://tempuri.org/IProcessMgr/GetRunsByStatusResponse")]
        Run[] GetRunsByStatus(StatusClassType sct);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunsByRunType", ReplyAction="http://tempuri.org/IProcessMgr/GetRunsByRunTypeResponse")]
        Run[] GetRunsByRunType(RunType rt);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateRun", ReplyAction="http://tempuri.org/IProcessMgr/UpdateRunResponse")]
        Run UpdateRun(Run run);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRun", ReplyAction="http://tempuri.org/IProcessMgr/GetRunResponse")]
        Run GetRun(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateRunStatus", ReplyAction="http://tempuri.org/IProcessMgr/UpdateRunStatusResponse")]
        Run UpdateRunStatus(Run run, StatusClassType newStatus);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateRunComment", ReplyAction="http://tempuri.org/IProcessMgr/UpdateRunCommentResponse")]
        Run UpdateRunComment(Run run, string newComment);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunByBarcode", ReplyAction="http://tempuri.org/IProcessMgr/GetRunByBarcodeResponse")]
        Run GetRunByBarcode(string barcode);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/DeleteRun", ReplyAction="http://tempuri.org/IProcessMgr/DeleteRunResponse")]
        bool DeleteRun(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ActivateRun", ReplyAction="http://tempuri.org/IProcessMgr/ActivateRunResponse")]
        Run ActivateRun(string name, bool bActivate);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetNextRunName", ReplyAction="http://tempuri.org/IProcessMgr/GetNextRunNameResponse")]
        string GetNextRunName(string runPrefix);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSample", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleResponse")]
        Sample GetSample(int id);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamples", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesResponse")]
        Sample[] GetSamples(string samplename);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamplesByRunName", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesByRunNameResponse")]
        Sample[] GetSamplesByRunName(string name);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamplesByCardBarcode", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesByCardBarcodeResponse")]
        Sample[] GetSamplesByCardBarcode(string barcode);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamplesByCodeSet", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesByCodeSetResponse")]
        Sample[] GetSamplesByCodeSet(string codeset);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamplesByAssay", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesByAssayResponse")]
        Sample[] GetSamplesByAssay(string assay);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSamplesByAssayType", ReplyAction="http://tempuri.org/IProcessMgr/GetSamplesByAssayTypeResponse")]
        Sample[] GetSamplesByAssayType(AssayFilterType filter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateSampleStatus", ReplyAction="http://tempuri.org/IProcessMgr/UpdateSampleStatusResponse")]
        Sample UpdateSampleStatus(Sample sample, StatusClassType newStatus);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleHistory", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleHistoryResponse")]
        SampleHistory[] GetSampleHistory(Sample sample);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/FixRlf", ReplyAction="http://tempuri.org/IProcessMgr/FixRlfResponse")]
        int FixRlf(Sample sample);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleHistoryByProcess", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleHistoryByProcessResponse")]
        SampleHistory[] GetSampleHistoryByProcess(Sample sample, StatusClassType status);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleFilesByRun", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleFilesByRunResponse")]
        SampleFile[] GetSampleFilesByRun(string run, FileType fileType, DateFilterType dateType);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleFilesByBarcode", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleFilesByBarcodeResponse")]
        SampleFile[] GetSampleFilesByBarcode(string barcode, FileType fileType, DateFilterType dateType);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleFilesByScanID", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleFilesByScanIDResponse")]
        SampleFile[] GetSampleFilesByScanID(string scanID, FileType fileType);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleFilesBySampleName", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleFilesBySampleNameResponse")]
        SampleFile[] GetSampleFilesBySampleName(string name, FileType fileType, DateFilterType dateType);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetSampleFilesBySampleID", ReplyAction="http://tempuri.org/IProcessMgr/GetSampleFilesBySampleIDResponse")]
        SampleFile[] GetSampleFilesBySampleID(int id, FileType fileType, DateFilterType dateType);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ParseBarcode", ReplyAction="http://tempuri.org/IProcessMgr/ParseBarcodeResponse")]
        Barcode ParseBarcode(string barcode, ConsumableClassType cct);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddBottleMonitor", ReplyAction="http://tempuri.org/IProcessMgr/AddBottleMonitorResponse")]
        BottleMonitor AddBottleMonitor(BottleMonitor bm);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UpdateBottleMonitor", ReplyAction="http://tempuri.org/IProcessMgr/UpdateBottleMonitorResponse")]
        bool UpdateBottleMonitor(BottleMonitor bm);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/SetOverrideBottleMonitor", ReplyAction="http://tempuri.org/IProcessMgr/SetOverrideBottleMonitorResponse")]
        bool SetOverrideBottleMonitor(BottleMonitor bm);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetBottleMonitors", ReplyAction="http://tempuri.org/IProcessMgr/GetBottleMonitorsResponse")]
        BottleMonitor[] GetBottleMonitors(BottleClassType filter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetBottleMonitorsByInstrument", ReplyAction="http://tempuri.org/IProcessMgr/GetBottleMonitorsByInstrumentResponse")]
        BottleMonitor[] GetBottleMonitorsByInstrument(Instrument inst);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AddConsumable", ReplyAction="http://tempuri.org/IProcessMgr/AddConsumableResponse")]
        Consumable AddConsumable(Consumable data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetConsumables", ReplyAction="http://tempuri.org/IProcessMgr/GetConsumablesResponse")]
        Consumable[] GetConsumables(ConsumableClassType filter, Instrument inst);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetConsumable", ReplyAction="http://tempuri.org/IProcessMgr/GetConsumableResponse")]
        Consumable GetConsumable(ConsumableClassType cct, DateFilterType dft, Instrument inst);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetConsumableByBarcode", ReplyAction="http://tempuri.org/IProcessMgr/GetConsumableByBarcodeResponse")]
        Consumable GetConsumableByBarcode(ConsumableClassType cct, string barcode);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/CreateRun", ReplyAction="http://tempuri.org/IProcessMgr/CreateRunResponse")]
        Run CreateRun(Run run);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/CreateServiceRun", ReplyAction="http://tempuri.org/IProcessMgr/CreateServiceRunResponse")]
        Run CreateServiceRun(Run run);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/RegisterSample", ReplyAction="http://tempuri.org/IProcessMgr/RegisterSampleResponse")]
        Sample RegisterSample(Sample sample);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/PostHybProcessing", ReplyAction="http://tempuri.org/IProcessMgr/PostHybProcessingResponse")]
        bool PostHybProcessing(Instrument instrument, Run run);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/PostHybUpdate", ReplyAction="http://tempuri.org/IProcessMgr/PostHybUpdateResponse")]
        bool PostHybUpdate(Run run, StatusClassType postHybStatus);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ServiceRunUpdate", ReplyAction="http://tempuri.org/IProcessMgr/ServiceRunUpdateResponse")]
        bool ServiceRunUpdate(Run run, StatusClassType newStatus);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ScanProcessing", ReplyAction="http://tempuri.org/IProcessMgr/ScanProcessingResponse")]
        bool ScanProcessing(Instrument instrument, Sample sample);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetCartridgeSampleScanCount", ReplyAction="http://tempuri.org/IProcessMgr/GetCartridgeSampleScanCountResponse")]
        int GetCartridgeSampleScanCount(string barcode, string sample);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/AnalyzeComplete", ReplyAction="http://tempuri.org/IProcessMgr/AnalyzeCompleteResponse")]
        bool AnalyzeComplete(Sample sample, SampleFile mtxfile, SampleFile rccfile);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ReportUpdate", ReplyAction="http://tempuri.org/IProcessMgr/ReportUpdateResponse")]
        bool ReportUpdate(Run batch, StatusClassType postHybStatus);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ReportComplete", ReplyAction="http://tempuri.org/IProcessMgr/ReportCompleteResponse")]
        bool ReportComplete(Sample sample, SampleFile pdfFile, SampleFile xmlFile);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/RecordRunFile", ReplyAction="http://tempuri.org/IProcessMgr/RecordRunFileResponse")]
        bool RecordRunFile(RunFile file);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/SaveDocument", ReplyAction="http://tempuri.org/IProcessMgr/SaveDocumentResponse")]
        DocumentResponse SaveDocument(DocumentSaveMessage request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/OpenDocument", ReplyAction="http://tempuri.org/IProcessMgr/OpenDocumentResponse")]
        System.IO.Stream OpenDocument(int id);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ListDocuments", ReplyAction="http://tempuri.org/IProcessMgr/ListDocumentsResponse")]
        SampleFile[] ListDocuments(FileType filter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/ListRunDocuments", ReplyAction="http://tempuri.org/IProcessMgr/ListRunDocumentsResponse")]
        RunFile[] ListRunDocuments(Run run, FileType filter);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/DownloadSystemFile", ReplyAction="http://tempuri.org/IProcessMgr/DownloadSystemFileResponse")]
        FileDownloadReturnMessage DownloadSystemFile(FileDownloadMessage request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetRunTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetRunTypesResponse")]
        RunTypeInfo[] GetRunTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetStatusTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetStatusTypesResponse")]
        StatusType[] GetStatusTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetConsumableTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetConsumableTypesResponse")]
        ConsumableType[] GetConsumableTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetConsumableType", ReplyAction="http://tempuri.org/IProcessMgr/GetConsumableTypeResponse")]
        ConsumableType GetConsumableType(ConsumableClassType cct);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetFileTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetFileTypesResponse")]
        FileTypeInfo[] GetFileTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScanTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetScanTypesResponse")]
        ScanTypeInfo[] GetScanTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetBottleTypes", ReplyAction="http://tempuri.org/IProcessMgr/GetBottleTypesResponse")]
        BottleTypeInfo[] GetBottleTypes();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/UploadScriptPackage", ReplyAction="http://tempuri.org/IProcessMgr/UploadScriptPackageResponse")]
        DocumentResponse UploadScriptPackage(DocumentSaveMessage request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptPackages", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptPackagesResponse")]
        ScriptPackage[] GetScriptPackages();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IProcessMgr/GetScriptPackagesByName", ReplyAction="http://tempuri.org/IProcessMgr/GetScriptPackagesByNameResponse")]
        ScriptPackage[] GetScriptPackagesByName(string name);
    }
    #pragma warning restore 1591
}
