namespace TalviTo.Gen3.Services.SampleTrackingMgr {
    using TalviTo.Gen3.Instrument;
    using TalviTo.Gen3.Database;
    using Run = TalviTo.Gen3.Database.Run;
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DocumentSaveMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class DocumentSaveMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Assay;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Name;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream DataStream;
        
        public DocumentSaveMessage() {
        }
        
        public DocumentSaveMessage(string Assay, string Name, System.IO.Stream DataStream) {
            this.Assay = Assay;
            this.Name = Name;
            this.DataStream = DataStream;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DocumentResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class DocumentResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Error;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Result;
        
        public DocumentResponse() {
        }
        
        public DocumentResponse(string Error, bool Result) {
            this.Error = Error;
            this.Result = Result;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FileDownloadMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class FileDownloadMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public FileMetaData FileMetaData;
        
        public FileDownloadMessage() {
        }
        
        public FileDownloadMessage(FileMetaData FileMetaData) {
            this.FileMetaData = FileMetaData;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FileDownloadReturnMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class FileDownloadReturnMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public FileMetaData DownloadedFileMetadata;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Error;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
        
        public FileDownloadReturnMessage() {
        }
        
        public FileDownloadReturnMessage(FileMetaData DownloadedFileMetadata, string Error, bool Result, System.IO.Stream FileByteStream) {
            this.DownloadedFileMetadata = DownloadedFileMetadata;
            this.Error = Error;
            this.Result = Result;
            this.FileByteStream = FileByteStream;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ProcessMgrClient : System.ServiceModel.ClientBase<IProcessMgr>, IProcessMgr {
        
        public ProcessMgrClient() {
        }
        
        public ProcessMgrClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ProcessMgrClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ProcessMgrClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ProcessMgrClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ScriptGroup[] GetScriptGroups() {
            return base.Channel.GetScriptGroups();
        }
        
        public ScriptGroup GetScriptGroupByID(int id) {
            return base.Channel.GetScriptGroupByID(id);
        }
        
        public ScriptGroup[] GetScriptGroupsByAssayID(int assayID) {
            return base.Channel.GetScriptGroupsByAssayID(assayID);
        }
        
        public ScriptGroup[] GetScriptGroupsByNameAndAssayID(string name, int assayID) {
            return base.Channel.GetScriptGroupsByNameAndAssayID(name, assayID);
        }
        
        public ScriptGroup[] GetScriptGroupsByScriptType(ScriptType st) {
            return base.Channel.GetScriptGroupsByScriptType(st);
        }
        
        public ScriptFile[] GetScriptFilesByGroup(ScriptGroup sg) {
            return base.Channel.GetScriptFilesByGroup(sg);
        }
        
        public ScriptParameter[] GetScriptGroupParameters(ScriptGroup sg) {
            return base.Channel.GetScriptGroupParameters(sg);
        }
        
        public ScriptTypeInfo[] GetScriptTypes() {
            return base.Channel.GetScriptTypes();
        }
        
        public ScriptGroup GetMaxVolumesForRun() {
            return base.Channel.GetMaxVolumesForRun();
        }
        
        public ScriptGroup GetAlertVolumesForRun() {
            return base.Channel.GetAlertVolumesForRun();
        }
        
        public string GetProcessError() {
            return base.Channel.GetProcessError();
        }
        
        public Assay[] GetAssays(AssayFilterType filter) {
            return base.Channel.GetAssays(filter);
        }
        
        public Assay GetAssay(string assay) {
            return base.Channel.GetAssay(assay);
        }
        
        public CodeSet[] GetAssayCodeSets(string assay) {
            return base.Channel.GetAssayCodeSets(assay);
        }
        
        public bool AddAssay(Assay assay) {
            return base.Channel.AddAssay(assay);
        }
        
        public bool DeleteAssay(string assay) {
            return base.Channel.DeleteAssay(assay);
        }
        
        public CodeSet[] GetCodeSets(AssayFilterType assayFilter, ActiveFilterType activeFilter) {
            return base.Channel.GetCodeSets(assayFilter, activeFilter);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DocumentResponse TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr.AddCodeSet(DocumentSaveMessage request) {
            return base.Channel.AddCodeSet(request);
        }
        
        public string AddCodeSet(string Assay, string Name, System.IO.Stream DataStream, out bool Result) {
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage inValue = new TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage();
            inValue.Assay = Assay;
            inValue.Name = Name;
            inValue.DataStream = DataStream;
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentResponse retVal = ((TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr)(this)).AddCodeSet(inValue);
            Result = retVal.Result;
            return retVal.Error;
        }
        
        public bool DeleteCodeSet(string name) {
            return base.Channel.DeleteCodeSet(name);
        }
        
        public CodeSet ActivateCodeSet(string name, bool bActivate) {
            return base.Channel.ActivateCodeSet(name, bActivate);
        }
        
        public CodeSet UpdateCodeSet(CodeSet updatedCodeset) {
            return base.Channel.UpdateCodeSet(updatedCodeset);
        }
        
        public CodeSet GetCodeSet(string name) {
            return base.Channel.GetCodeSet(name);
        }
        
        public CodeSet GetCodeSetByID(int codesetID) {
            return base.Channel.GetCodeSetByID(codesetID);
        }
        
        public Instrument AddInstrument(Instrument instNew) {
            return base.Channel.AddInstrument(instNew);
        }
        
        public Instrument UpdateInstrument(Instrument instNew) {
            return base.Channel.UpdateInstrument(instNew);
        }
        
        public Instrument[] GetInstruments() {
            return base.Channel.GetInstruments();
        }
        
        public Instrument GetInstrument(string name) {
            return base.Channel.GetInstrument(name);
        }
        
        public Project[] GetProjects() {
            return base.Channel.GetProjects();
        }
        
        public Project GetProject(string name) {
            return base.Channel.GetProject(name);
        }
        
        public Project AddProject(Project project) {
            return base.Channel.AddProject(project);
        }
        
        public Project UpdateProject(Project project) {
            return base.Channel.UpdateProject(project);
        }
        
        public bool DeleteProject(string name) {
            return base.Channel.DeleteProject(name);
        }
        
        public Run[] GetRunsByProject(string project) {
            return base.Channel.GetRunsByProject(project);
        }
        
        public Run[] GetRuns() {
            return base.Channel.GetRuns();
        }
        
        public RunQueryResults GetRunsByFilter(RunQueryFilter runFilter) {
            return base.Channel.GetRunsByFilter(runFilter);
        }
        
        public Run[] GetRunsByStatus(StatusClassType sct) {
            return base.Channel.GetRunsByStatus(sct);
        }
        
        public Run[] GetRunsByRunType(RunType rt) {
            return base.Channel.GetRunsByRunType(rt);
        }
        
        public Run UpdateRun(Run run) {
            return base.Channel.UpdateRun(run);
        }
        
        public Run GetRun(string name) {
            return base.Channel.GetRun(name);
        }
        
        public Run UpdateRunStatus(Run run, StatusClassType newStatus) {
            return base.Channel.UpdateRunStatus(run, newStatus);
        }
        
        public Run UpdateRunComment(Run run, string newComment) {
            return base.Channel.UpdateRunComment(run, newComment);
        }
        
        public Run GetRunByBarcode(string barcode) {
            return base.Channel.GetRunByBarcode(barcode);
        }
        
        public bool DeleteRun(string name) {
            return base.Channel.DeleteRun(name);
        }
        
        public Run ActivateRun(string name, bool bActivate) {
            return base.Channel.ActivateRun(name, bActivate);
        }
        
        public string GetNextRunName(string runPrefix) {
            return base.Channel.GetNextRunName(runPrefix);
        }
        
        public Sample GetSample(int id) {
            return base.Channel.GetSample(id);
        }
        
        public Sample[] GetSamples(string samplename) {
            return base.Channel.GetSamples(samplename);
        }
        
        public Sample[] GetSamplesByRunName(string name) {
            return base.Channel.GetSamplesByRunName(name);
        }
        
        public Sample[] GetSamplesByCardBarcode(string barcode) {
            return base.Channel.GetSamplesByCardBarcode(barcode);
        }
        
        public Sample[] GetSamplesByCodeSet(string codeset) {
            return base.Channel.GetSamplesByCodeSet(codeset);
        }
        
        public Sample[] GetSamplesByAssay(string assay) {
            return base.Channel.GetSamplesByAssay(assay);
        }
        
        public Sample[] GetSamplesByAssayType(AssayFilterType filter) {
            return base.Channel.GetSamplesByAssayType(filter);
        }
        
        public Sample UpdateSampleStatus(Sample sample, StatusClassType newStatus) {
            return base.Channel.UpdateSampleStatus(sample, newStatus);
        }
        
        public SampleHistory[] GetSampleHistory(Sample sample) {
            return base.Channel.GetSampleHistory(sample);
        }
        
        public int FixRlf(Sample sample) {
            return base.Channel.FixRlf(sample);
        }
        
        public SampleHistory[] GetSampleHistoryByProcess(Sample sample, StatusClassType status) {
            return base.Channel.GetSampleHistoryByProcess(sample, status);
        }
        
        public SampleFile[] GetSampleFilesByRun(string run, FileType fileType, DateFilterType dateType) {
            return base.Channel.GetSampleFilesByRun(run, fileType, dateType);
        }
        
        public SampleFile[] GetSampleFilesByBarcode(string barcode, FileType fileType, DateFilterType dateType) {
            return base.Channel.GetSampleFilesByBarcode(barcode, fileType, dateType);
        }
        
        public SampleFile[] GetSampleFilesByScanID(string scanID, FileType fileType) {
            return base.Channel.GetSampleFilesByScanID(scanID, fileType);
        }
        
        public SampleFile[] GetSampleFilesBySampleName(string name, FileType fileType, DateFilterType dateType) {
            return base.Channel.GetSampleFilesBySampleName(name, fileType, dateType);
        }
        
        public SampleFile[] GetSampleFilesBySampleID(int id, FileType fileType, DateFilterType dateType) {
            return base.Channel.GetSampleFilesBySampleID(id, fileType, dateType);
        }
        
        public Barcode ParseBarcode(string barcode, ConsumableClassType cct) {
            return base.Channel.ParseBarcode(barcode, cct);
        }
        
        public BottleMonitor AddBottleMonitor(BottleMonitor bm) {
            return base.Channel.AddBottleMonitor(bm);
        }
        
        public bool UpdateBottleMonitor(BottleMonitor bm) {
            return base.Channel.UpdateBottleMonitor(bm);
        }
        
        public bool SetOverrideBottleMonitor(BottleMonitor bm) {
            return base.Channel.SetOverrideBottleMonitor(bm);
        }
        
        public BottleMonitor[] GetBottleMonitors(BottleClassType filter) {
            return base.Channel.GetBottleMonitors(filter);
        }
        
        public BottleMonitor[] GetBottleMonitorsByInstrument(Instrument inst) {
            return base.Channel.GetBottleMonitorsByInstrument(inst);
        }
        
        public Consumable AddConsumable(Consumable data) {
            return base.Channel.AddConsumable(data);
        }
        
        public Consumable[] GetConsumables(ConsumableClassType filter, Instrument inst) {
            return base.Channel.GetConsumables(filter, inst);
        }
        
        public Consumable GetConsumable(ConsumableClassType cct, DateFilterType dft, Instrument inst) {
            return base.Channel.GetConsumable(cct, dft, inst);
        }
        
        public Consumable GetConsumableByBarcode(ConsumableClassType cct, string barcode) {
            return base.Channel.GetConsumableByBarcode(cct, barcode);
        }
        
        public Run CreateRun(Run run) {
            return base.Channel.CreateRun(run);
        }
        
        public Run CreateServiceRun(Run run) {
            return base.Channel.CreateServiceRun(run);
        }
        
        public Sample RegisterSample(Sample sample) {
            return base.Channel.RegisterSample(sample);
        }
        
        public bool PostHybProcessing(Instrument instrument, Run run) {
            return base.Channel.PostHybProcessing(instrument, run);
        }
        
        public bool PostHybUpdate(Run run, StatusClassType postHybStatus) {
            return base.Channel.PostHybUpdate(run, postHybStatus);
        }
        
        public bool ServiceRunUpdate(Run run, StatusClassType newStatus) {
            return base.Channel.ServiceRunUpdate(run, newStatus);
        }
        
        public bool ScanProcessing(Instrument instrument, Sample sample) {
            return base.Channel.ScanProcessing(instrument, sample);
        }
        
        public int GetCartridgeSampleScanCount(string barcode, string sample) {
            return base.Channel.GetCartridgeSampleScanCount(barcode, sample);
        }
        
        public bool AnalyzeComplete(Sample sample, SampleFile mtxfile, SampleFile rccfile) {
            return base.Channel.AnalyzeComplete(sample, mtxfile, rccfile);
        }
        
        public bool ReportUpdate(Run batch, StatusClassType postHybStatus) {
            return base.Channel.ReportUpdate(batch, postHybStatus);
        }
        
        public bool ReportComplete(Sample sample, SampleFile pdfFile, SampleFile xmlFile) {
            return base.Channel.ReportComplete(sample, pdfFile, xmlFile);
        }
        
        public bool RecordRunFile(RunFile file) {
            return base.Channel.RecordRunFile(file);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DocumentResponse TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr.SaveDocument(DocumentSaveMessage request) {
            return base.Channel.SaveDocument(request);
        }
        
        public string SaveDocument(string Assay, string Name, System.IO.Stream DataStream, out bool Result) {
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage inValue = new TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage();
            inValue.Assay = Assay;
            inValue.Name = Name;
            inValue.DataStream = DataStream;
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentResponse retVal = ((TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr)(this)).SaveDocument(inValue);
            Result = retVal.Result;
            return retVal.Error;
        }
        
        public System.IO.Stream OpenDocument(int id) {
            return base.Channel.OpenDocument(id);
        }
        
        public SampleFile[] ListDocuments(FileType filter) {
            return base.Channel.ListDocuments(filter);
        }
        
        public RunFile[] ListRunDocuments(Run run, FileType filter) {
            return base.Channel.ListRunDocuments(run, filter);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FileDownloadReturnMessage TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr.DownloadSystemFile(FileDownloadMessage request) {
            return base.Channel.DownloadSystemFile(request);
        }
        
        public FileMetaData DownloadSystemFile(FileMetaData FileMetaData, out string Error, out bool Result, out System.IO.Stream FileByteStream) {
            TalviTo.Gen3.Services.SampleTrackingMgr.FileDownloadMessage inValue = new TalviTo.Gen3.Services.SampleTrackingMgr.FileDownloadMessage();
            inValue.FileMetaData = FileMetaData;
            TalviTo.Gen3.Services.SampleTrackingMgr.FileDownloadReturnMessage retVal = ((TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr)(this)).DownloadSystemFile(inValue);
            Error = retVal.Error;
            Result = retVal.Result;
            FileByteStream = retVal.FileByteStream;
            return retVal.DownloadedFileMetadata;
        }
        
        public RunTypeInfo[] GetRunTypes() {
            return base.Channel.GetRunTypes();
        }
        
        public StatusType[] GetStatusTypes() {
            return base.Channel.GetStatusTypes();
        }
        
        public ConsumableType[] GetConsumableTypes() {
            return base.Channel.GetConsumableTypes();
        }
        
        public ConsumableType GetConsumableType(ConsumableClassType cct) {
            return base.Channel.GetConsumableType(cct);
        }
        
        public FileTypeInfo[] GetFileTypes() {
            return base.Channel.GetFileTypes();
        }
        
        public ScanTypeInfo[] GetScanTypes() {
            return base.Channel.GetScanTypes();
        }
        
        public BottleTypeInfo[] GetBottleTypes() {
            return base.Channel.GetBottleTypes();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DocumentResponse TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr.UploadScriptPackage(DocumentSaveMessage request) {
            return base.Channel.UploadScriptPackage(request);
        }
        
        public string UploadScriptPackage(string Assay, string Name, System.IO.Stream DataStream, out bool Result) {
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage inValue = new TalviTo.Gen3.Services.SampleTrackingMgr.DocumentSaveMessage();
            inValue.Assay = Assay;
            inValue.Name = Name;
            inValue.DataStream = DataStream;
            TalviTo.Gen3.Services.SampleTrackingMgr.DocumentResponse retVal = ((TalviTo.Gen3.Services.SampleTrackingMgr.IProcessMgr)(this)).UploadScriptPackage(inValue);
            Result = retVal.Result;
            return retVal.Error;
        }
        
        public ScriptPackage[] GetScriptPackages() {
            return base.Channel.GetScriptPackages();
        }
        
        public ScriptPackage[] GetScriptPackagesByName(string name) {
            return base.Channel.GetScriptPackagesByName(name);
        }
    }
}
