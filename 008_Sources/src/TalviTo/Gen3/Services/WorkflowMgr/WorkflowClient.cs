namespace TalviTo.Gen3.Services.WorkflowMgr {
#if WORKFLOWCLIENT_CONTRACT // duplicate of Reference.cs beside it (its actions match the service)
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WorkflowMgr.IWorkflowMgr", CallbackContract=typeof(IWorkflowMgrCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWorkflowMgr {
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/GetError", ReplyAction="WorkflowMgr/IWorkflowMgr/GetErrorResponse")]
        string GetError();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/RebootComputer", ReplyAction="WorkflowMgr/IWorkflowMgr/RebootComputerResponse")]
        bool RebootComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/Startup", ReplyAction="WorkflowMgr/IWorkflowMgr/StartupResponse")]
        void Startup();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/Shutdown", ReplyAction="WorkflowMgr/IWorkflowMgr/ShutdownResponse")]
        bool Shutdown(bool hwShutDown);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ShutdownComputer", ReplyAction="WorkflowMgr/IWorkflowMgr/ShutdownComputerResponse")]
        bool ShutdownComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ClearCriticalHardware", ReplyAction="WorkflowMgr/IWorkflowMgr/ClearCriticalHardwareResponse")]
        StateType ClearCriticalHardware(string overrideCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/VerifyOverrideCode", ReplyAction="WorkflowMgr/IWorkflowMgr/VerifyOverrideCodeResponse")]
        StateType VerifyOverrideCode(string overrideCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/StartRun", ReplyAction="WorkflowMgr/IWorkflowMgr/StartRunResponse")]
        void StartRun(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/AbortRun", ReplyAction="WorkflowMgr/IWorkflowMgr/AbortRunResponse")]
        void AbortRun(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ResumeRun", ReplyAction="WorkflowMgr/IWorkflowMgr/ResumeRunResponse")]
        void ResumeRun();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/PauseRun", ReplyAction="WorkflowMgr/IWorkflowMgr/PauseRunResponse")]
        void PauseRun();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/OpenDrawer", ReplyAction="WorkflowMgr/IWorkflowMgr/OpenDrawerResponse")]
        void OpenDrawer();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/CloseDrawer", ReplyAction="WorkflowMgr/IWorkflowMgr/CloseDrawerResponse")]
        void CloseDrawer(bool readBarcode);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/SetCriticalJamOnClose", ReplyAction="WorkflowMgr/IWorkflowMgr/SetCriticalJamOnCloseResponse")]
        void SetCriticalJamOnClose();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/CancelBottleBarcodeRead", ReplyAction="WorkflowMgr/IWorkflowMgr/CancelBottleBarcodeReadResponse")]
        bool CancelBottleBarcodeRead();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ReadBarcode", ReplyAction="WorkflowMgr/IWorkflowMgr/ReadBarcodeResponse")]
        EventDataType ReadBarcode(out string barcode, BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsDrawerOpen", ReplyAction="WorkflowMgr/IWorkflowMgr/IsDrawerOpenResponse")]
        StateType IsDrawerOpen();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsDrawerLocked", ReplyAction="WorkflowMgr/IWorkflowMgr/IsDrawerLockedResponse")]
        StateType IsDrawerLocked();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsBottleLow", ReplyAction="WorkflowMgr/IWorkflowMgr/IsBottleLowResponse")]
        StateType IsBottleLow(BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsBottlePresent", ReplyAction="WorkflowMgr/IWorkflowMgr/IsBottlePresentResponse")]
        StateType IsBottlePresent(BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsWasteBottleFull", ReplyAction="WorkflowMgr/IWorkflowMgr/IsWasteBottleFullResponse")]
        StateType IsWasteBottleFull();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/GetCurrentProcessingTime", ReplyAction="WorkflowMgr/IWorkflowMgr/GetCurrentProcessingTimeResponse")]
        RunProcessTime GetCurrentProcessingTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ServToolWorkflowStart", ReplyAction="WorkflowMgr/IWorkflowMgr/ServToolWorkflowStartResponse")]
        void ServToolWorkflowStart(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ServToolWorkflowCancel", ReplyAction="WorkflowMgr/IWorkflowMgr/ServToolWorkflowCancelResponse")]
        void ServToolWorkflowCancel();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ServToolWorkflowPause", ReplyAction="WorkflowMgr/IWorkflowMgr/ServToolWorkflowPauseResponse")]
        void ServToolWorkflowPause();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ServToolWorkflowResume", ReplyAction="WorkflowMgr/IWorkflowMgr/ServToolWorkflowResumeResponse")]
        void ServToolWorkflowResume();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/GetSystemInformation", ReplyAction="WorkflowMgr/IWorkflowMgr/GetSystemInformationResponse")]
        System.Collections.Generic.Dictionary<string, string> GetSystemInformation();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/OpenClamp", ReplyAction="WorkflowMgr/IWorkflowMgr/OpenClampResponse")]
        bool OpenClamp();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/CloseClamp", ReplyAction="WorkflowMgr/IWorkflowMgr/CloseClampResponse")]
        bool CloseClamp();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/IsSystemReady", ReplyAction="WorkflowMgr/IWorkflowMgr/IsSystemReadyResponse")]
        bool IsSystemReady();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/GetOperationStatus", ReplyAction="WorkflowMgr/IWorkflowMgr/GetOperationStatusResponse")]
        EventDataType GetOperationStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/EmailRunUpdated", ReplyAction="WorkflowMgr/IWorkflowMgr/EmailRunUpdatedResponse")]
        bool EmailRunUpdated(string run);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/ConfigureInstrumentMobileService", ReplyAction="WorkflowMgr/IWorkflowMgr/ConfigureInstrumentMobileServiceResponse")]
        bool ConfigureInstrumentMobileService(MobileServiceConfiguration config);
        
        [System.ServiceModel.OperationContractAttribute(Action="WorkflowMgr/IWorkflowMgr/GetInstrumentMobileServiceConfiguration", ReplyAction="WorkflowMgr/IWorkflowMgr/GetInstrumentMobileServiceConfigurationResponse")]
        MobileServiceConfiguration GetInstrumentMobileServiceConfiguration();
    }
    
    /// <summary>
    ///   <para>A callback contract is a multiple calls per call contract where the calls
    /// are in the reverse direction, the server calls the client apps. A callback contract
    /// is defined with each event begin a method in the contract.</para>
    /// </summary>
    public interface IWorkflowMgrCallback {
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/OpenDrawerComplete")]
        void OpenDrawerComplete(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/CloseDrawerComplete")]
        void CloseDrawerComplete(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/StartupComplete")]
        void StartupComplete(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/StartupProgressUpdate")]
        void StartupProgressUpdate(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/PostHybProgressUpdate")]
        void PostHybProgressUpdate(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/PostHybComplete")]
        void PostHybComplete(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/ScanProgressUpdate")]
        void ScanProgressUpdate(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/ScanComplete")]
        void ScanComplete(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/LaneProcessed")]
        void LaneProcessed(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/CartridgeProcessed")]
        void CartridgeProcessed(EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/ServiceProtocolProgressUpdate")]
        void ServiceProtocolProgressUpdate(EventDataType[] eventData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="WorkflowMgr/IWorkflowMgr/ServiceProtocolComplete")]
        void ServiceProtocolComplete(EventDataType eventData);
    }
#endif
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WorkflowMgrClient : System.ServiceModel.DuplexClientBase<IWorkflowMgr>, IWorkflowMgr {
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        /// <summary>
        /// Fired when a OpenDrawerComplete event is received.
        /// </summary>
        public event System.EventHandler<OpenDrawerCompleteReceivedEventArgs> OpenDrawerCompleteReceived;
        
        /// <summary>
        /// Fired when a CloseDrawerComplete event is received.
        /// </summary>
        public event System.EventHandler<CloseDrawerCompleteReceivedEventArgs> CloseDrawerCompleteReceived;
        
        /// <summary>
        /// Fired when a StartupComplete event is received.
        /// </summary>
        public event System.EventHandler<StartupCompleteReceivedEventArgs> StartupCompleteReceived;
        
        /// <summary>
        /// Fired when a StartupProgressUpdate event is received.
        /// </summary>
        public event System.EventHandler<StartupProgressUpdateReceivedEventArgs> StartupProgressUpdateReceived;
        
        /// <summary>
        /// Fired when a PostHybProgressUpdate event is received.
        /// </summary>
        public event System.EventHandler<PostHybProgressUpdateReceivedEventArgs> PostHybProgressUpdateReceived;
        
        /// <summary>
        /// Fired when a PostHybComplete event is received.
        /// </summary>
        public event System.EventHandler<PostHybCompleteReceivedEventArgs> PostHybCompleteReceived;
        
        /// <summary>
        /// Fired when a ScanProgressUpdate event is received.
        /// </summary>
        public event System.EventHandler<ScanProgressUpdateReceivedEventArgs> ScanProgressUpdateReceived;
        
        /// <summary>
        /// Fired when a ScanComplete event is received.
        /// </summary>
        public event System.EventHandler<ScanCompleteReceivedEventArgs> ScanCompleteReceived;
        
        /// <summary>
        /// Fired when a LaneProcessed event is received.
        /// </summary>
        public event System.EventHandler<LaneProcessedReceivedEventArgs> LaneProcessedReceived;
        
        /// <summary>
        /// Fired when a CartridgeProcessed event is received.
        /// </summary>
        public event System.EventHandler<CartridgeProcessedReceivedEventArgs> CartridgeProcessedReceived;
        
        /// <summary>
        /// Fired when a ServiceProtocolProgressUpdate event is received.
        /// </summary>
        public event System.EventHandler<ServiceProtocolProgressUpdateReceivedEventArgs> ServiceProtocolProgressUpdateReceived;
        
        /// <summary>
        /// Fired when a ServiceProtocolComplete event is received.
        /// </summary>
        public event System.EventHandler<ServiceProtocolCompleteReceivedEventArgs> ServiceProtocolCompleteReceived;

        public string GetError() {
            return base.Channel.GetError();
        }
        
        public bool RebootComputer() {
            return base.Channel.RebootComputer();
        }
        
        public void Startup() {
            base.Channel.Startup();
        }
        
        public bool Shutdown(bool hwShutDown) {
            return base.Channel.Shutdown(hwShutDown);
        }
        
        public bool ShutdownComputer() {
            return base.Channel.ShutdownComputer();
        }
        
        public StateType ClearCriticalHardware(string overrideCode) {
            return base.Channel.ClearCriticalHardware(overrideCode);
        }
        
        public StateType VerifyOverrideCode(string overrideCode) {
            return base.Channel.VerifyOverrideCode(overrideCode);
        }
        
        public void StartRun(Run run) {
            base.Channel.StartRun(run);
        }
        
        public void AbortRun(Run run) {
            base.Channel.AbortRun(run);
        }
        
        public void ResumeRun() {
            base.Channel.ResumeRun();
        }
        
        public void PauseRun() {
            base.Channel.PauseRun();
        }
        
        public void OpenDrawer() {
            base.Channel.OpenDrawer();
        }
        
        public void CloseDrawer(bool readBarcode) {
            base.Channel.CloseDrawer(readBarcode);
        }
        
        public void SetCriticalJamOnClose() {
            base.Channel.SetCriticalJamOnClose();
        }
        
        public bool CancelBottleBarcodeRead() {
            return base.Channel.CancelBottleBarcodeRead();
        }
        
        public EventDataType ReadBarcode(out string barcode, BottleType type) {
            return base.Channel.ReadBarcode(out barcode, type);
        }
        
        public StateType IsDrawerOpen() {
            return base.Channel.IsDrawerOpen();
        }
        
        public StateType IsDrawerLocked() {
            return base.Channel.IsDrawerLocked();
        }
        
        public StateType IsBottleLow(BottleType type) {
            return base.Channel.IsBottleLow(type);
        }
        
        public StateType IsBottlePresent(BottleType type) {
            return base.Channel.IsBottlePresent(type);
        }
        
        public StateType IsWasteBottleFull() {
            return base.Channel.IsWasteBottleFull();
        }
        
        public RunProcessTime GetCurrentProcessingTime() {
            return base.Channel.GetCurrentProcessingTime();
        }
        
        public void ServToolWorkflowStart(Run run) {
            base.Channel.ServToolWorkflowStart(run);
        }
        
        public void ServToolWorkflowCancel() {
            base.Channel.ServToolWorkflowCancel();
        }
        
        public void ServToolWorkflowPause() {
            base.Channel.ServToolWorkflowPause();
        }
        
        public void ServToolWorkflowResume() {
            base.Channel.ServToolWorkflowResume();
        }
        
        public System.Collections.Generic.Dictionary<string, string> GetSystemInformation() {
            return base.Channel.GetSystemInformation();
        }
        
        public bool OpenClamp() {
            return base.Channel.OpenClamp();
        }
        
        public bool CloseClamp() {
            return base.Channel.CloseClamp();
        }
        
        public bool IsSystemReady() {
            return base.Channel.IsSystemReady();
        }
        
        public EventDataType GetOperationStatus() {
            return base.Channel.GetOperationStatus();
        }
        
        public bool EmailRunUpdated(string run) {
            return base.Channel.EmailRunUpdated(run);
        }
        
        public bool ConfigureInstrumentMobileService(MobileServiceConfiguration config) {
            return base.Channel.ConfigureInstrumentMobileService(config);
        }
        
        public MobileServiceConfiguration GetInstrumentMobileServiceConfiguration() {
            return base.Channel.GetInstrumentMobileServiceConfiguration();
        }
        
        public enum EndpointConfiguration {
            
            WorkflowMgr,
        }

        public class OpenDrawerCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public OpenDrawerCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class CloseDrawerCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public CloseDrawerCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class StartupCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public StartupCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class StartupProgressUpdateReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public StartupProgressUpdateReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class PostHybProgressUpdateReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public PostHybProgressUpdateReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class PostHybCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public PostHybCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class ScanProgressUpdateReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public ScanProgressUpdateReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class ScanCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public ScanCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class LaneProcessedReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public LaneProcessedReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class CartridgeProcessedReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public CartridgeProcessedReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }

        public class ServiceProtocolProgressUpdateReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public ServiceProtocolProgressUpdateReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType[] eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType[])(this.results[0]));
                }
            }
        }

        public class ServiceProtocolCompleteReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            
            private object[] results;
            
            public ServiceProtocolCompleteReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                    base(exception, cancelled, userState) {
                this.results = results;
            }
            
            public EventDataType eventData {
                get {
                    this.RaiseExceptionIfNecessary();
                    return ((EventDataType)(this.results[0]));
                }
            }
        }
        
        [System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext=false, ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Reentrant)]
        private class WorkflowMgrClientCallback : IWorkflowMgrCallback {
            
            private WorkflowMgrClient proxy;
            
            public void Initialize(WorkflowMgrClient proxy) {
                this.proxy = proxy;
            }
            
            public void OpenDrawerComplete(EventDataType eventData) {
                this.proxy.OnOpenDrawerCompleteReceived(new object[] {
                            eventData});
            }
            
            public void CloseDrawerComplete(EventDataType eventData) {
                this.proxy.OnCloseDrawerCompleteReceived(new object[] {
                            eventData});
            }
            
            public void StartupComplete(EventDataType eventData) {
                this.proxy.OnStartupCompleteReceived(new object[] {
                            eventData});
            }
            
            public void StartupProgressUpdate(EventDataType eventData) {
                this.proxy.OnStartupProgressUpdateReceived(new object[] {
                            eventData});
            }
            
            public void PostHybProgressUpdate(EventDataType eventData) {
                this.proxy.OnPostHybProgressUpdateReceived(new object[] {
                            eventData});
            }
            
            public void PostHybComplete(EventDataType eventData) {
                this.proxy.OnPostHybCompleteReceived(new object[] {
                            eventData});
            }
            
            public void ScanProgressUpdate(EventDataType eventData) {
                this.proxy.OnScanProgressUpdateReceived(new object[] {
                            eventData});
            }
            
            public void ScanComplete(EventDataType eventData) {
                this.proxy.OnScanCompleteReceived(new object[] {
                            eventData});
            }
            
            public void LaneProcessed(EventDataType eventData) {
                this.proxy.OnLaneProcessedReceived(new object[] {
                            eventData});
            }
            
            public void CartridgeProcessed(EventDataType eventData) {
                this.proxy.OnCartridgeProcessedReceived(new object[] {
                            eventData});
            }
            
            public void ServiceProtocolProgressUpdate(EventDataType[] eventData) {
                this.proxy.OnServiceProtocolProgressUpdateReceived(new object[] {
                            eventData});
            }
            
            public void ServiceProtocolComplete(EventDataType eventData) {
                this.proxy.OnServiceProtocolCompleteReceived(new object[] {
                            eventData});
            }
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.WorkflowMgr)) {
                return new System.ServiceModel.NetTcpBinding() {
                    MaxBufferSize = int.MaxValue,
                    ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                    MaxReceivedMessageSize = 2147483647,
                    Security = {
                        Mode = System.ServiceModel.SecurityMode.None,
                    },
                };
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.WorkflowMgr)) {
                return new System.ServiceModel.EndpointAddress("net.tcp://localhost:8527/WorkflowMgr");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return WorkflowMgrClient.GetBindingForEndpoint(EndpointConfiguration.WorkflowMgr);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return WorkflowMgrClient.GetEndpointAddress(EndpointConfiguration.WorkflowMgr);
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, EndpointConfiguration endpointConfiguration) : 
                base(callbackInstance, WorkflowMgrClient.GetBindingForEndpoint(endpointConfiguration), WorkflowMgrClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(callbackInstance, WorkflowMgrClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public WorkflowMgrClient(System.ServiceModel.InstanceContext callbackInstance, EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, WorkflowMgrClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public WorkflowMgrClient(EndpointConfiguration endpointConfiguration) : 
                this(new WorkflowMgrClientCallback(), endpointConfiguration) {
        }
        
        private WorkflowMgrClient(WorkflowMgrClientCallback callbackImpl, EndpointConfiguration endpointConfiguration) : 
                base(new System.ServiceModel.InstanceContext(callbackImpl), endpointConfiguration.ToString()) {
            callbackImpl.Initialize(this);
        }
        
        public WorkflowMgrClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                this(new WorkflowMgrClientCallback(), binding, remoteAddress) {
        }
        
        private WorkflowMgrClient(WorkflowMgrClientCallback callbackImpl, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(new System.ServiceModel.InstanceContext(callbackImpl), binding, remoteAddress) {
            callbackImpl.Initialize(this);
        }
        
        public WorkflowMgrClient() : 
                this(new WorkflowMgrClientCallback()) {
        }
        
        private WorkflowMgrClient(WorkflowMgrClientCallback callbackImpl) : 
                base(new System.ServiceModel.InstanceContext(callbackImpl)) {
            callbackImpl.Initialize(this);
        }
        
        private void OnOpenDrawerCompleteReceived(object state) {
            if ((this.OpenDrawerCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.OpenDrawerCompleteReceived(this, new OpenDrawerCompleteReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnCloseDrawerCompleteReceived(object state) {
            if ((this.CloseDrawerCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.CloseDrawerCompleteReceived(this, new CloseDrawerCompleteReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnStartupCompleteReceived(object state) {
            if ((this.StartupCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.StartupCompleteReceived(this, new StartupCompleteReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnStartupProgressUpdateReceived(object state) {
            if ((this.StartupProgressUpdateReceived != null)) {
                object[] results = ((object[])(state));
                this.StartupProgressUpdateReceived(this, new StartupProgressUpdateReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnPostHybProgressUpdateReceived(object state) {
            if ((this.PostHybProgressUpdateReceived != null)) {
                object[] results = ((object[])(state));
                this.PostHybProgressUpdateReceived(this, new PostHybProgressUpdateReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnPostHybCompleteReceived(object state) {
            if ((this.PostHybCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.PostHybCompleteReceived(this, new PostHybCompleteReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnScanProgressUpdateReceived(object state) {
            if ((this.ScanProgressUpdateReceived != null)) {
                object[] results = ((object[])(state));
                this.ScanProgressUpdateReceived(this, new ScanProgressUpdateReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnScanCompleteReceived(object state) {
            if ((this.ScanCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.ScanCompleteReceived(this, new ScanCompleteReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnLaneProcessedReceived(object state) {
            if ((this.LaneProcessedReceived != null)) {
                object[] results = ((object[])(state));
                this.LaneProcessedReceived(this, new LaneProcessedReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnCartridgeProcessedReceived(object state) {
            if ((this.CartridgeProcessedReceived != null)) {
                object[] results = ((object[])(state));
                this.CartridgeProcessedReceived(this, new CartridgeProcessedReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnServiceProtocolProgressUpdateReceived(object state) {
            if ((this.ServiceProtocolProgressUpdateReceived != null)) {
                object[] results = ((object[])(state));
                this.ServiceProtocolProgressUpdateReceived(this, new ServiceProtocolProgressUpdateReceivedEventArgs(results, null, false, null));
            }
        }
        
        private void OnServiceProtocolCompleteReceived(object state) {
            if ((this.ServiceProtocolCompleteReceived != null)) {
                object[] results = ((object[])(state));
                this.ServiceProtocolCompleteReceived(this, new ServiceProtocolCompleteReceivedEventArgs(results, null, false, null));
            }
        }
    }
}
