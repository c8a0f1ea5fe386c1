namespace TalviTo.Gen3.Services.WorkflowMgr {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProcessType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public enum ProcessType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Registered = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHyb = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scan = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Analyze = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Startup = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReadBarcode = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpenDrawer = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CloseDrawer = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CloseDrawerReadBarcode = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceProtocol = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemResetScript = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PressureScript = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Shutdown = 13,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Clean,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Drain,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsCardInSlotA,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsCardInSlotB,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Prime,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResetSubsystem
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResultType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public enum ResultType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exception = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancel = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Message = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pause = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Resume = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Status = 8,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivitySucceeded,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommandRunning,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Gen3RunComplete,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Info,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pass,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PipelineManagement,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProtocolPaused,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunAborted,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunError,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunWarning,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceScriptComplete,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BUSY,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SCAN_BARCODE_REQUEST,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SCAN_BARCODE_COMPLETE
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StateType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public enum StateType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fail = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Yes = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        No = 2,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Activated,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Active,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotActivated,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        On,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OnOk,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OnYes,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Open,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Opened,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Out,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RfidBlockStage5,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnKnown,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserActionType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public enum UserActionType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InsertCard = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveSticker = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_JamSensor_OnOpen = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_JamSensor_OnClose = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_HardwareInitialization = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddSticker = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StickerCheckLimitReached = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BarcodeNotRead = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CardNotDetected = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_BarcodeRead = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_Drawer_OnOpen = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_Drawer_OnClose = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_Clamp = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_Pump = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error_Hardware = 98,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Other = 99,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Abort,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BlockedDrawer,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Bottle,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelReadBarcode,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelTimerAndForcedPrime,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cartridge,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CartridgeRemoval,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommandCanceled,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConsumablesPack,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CriticalError,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CriticalJamCountExceededOnClose,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CriticalJamCountExceededOnOpen,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DrawerAccess,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionEncountered,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HWNotReady,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HWReadyError,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrimeDoesNotFinishPrimeItAgain,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentHasExpired,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentIsAlmostFull,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SaveRunLog,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Shutdown,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Start,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StickerLimitReached,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Stickers,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TakeOverBarcode,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownState,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WasteIsFullAndSystemIsIdle,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WasteIsFullAndSystemIsRunning
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WorkflowMgr.IWorkflowMgr", CallbackContract=typeof(IWorkflowMgrCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IWorkflowMgr {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/GetError", ReplyAction="http://tempuri.org/IWorkflowMgr/GetErrorResponse")]
        string GetError();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/RebootComputer", ReplyAction="http://tempuri.org/IWorkflowMgr/RebootComputerResponse")]
        bool RebootComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/Startup", IsOneWay=true)]
        void Startup();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/Shutdown", ReplyAction="http://tempuri.org/IWorkflowMgr/ShutdownResponse")]
        bool Shutdown(bool hwShutDown);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ShutdownComputer", ReplyAction="http://tempuri.org/IWorkflowMgr/ShutdownComputerResponse")]
        bool ShutdownComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ClearCriticalHardware", ReplyAction="http://tempuri.org/IWorkflowMgr/ClearCriticalHardwareResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType ClearCriticalHardware(string overrideCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/VerifyOverrideCode", ReplyAction="http://tempuri.org/IWorkflowMgr/VerifyOverrideCodeResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType VerifyOverrideCode(string overrideCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/StartRun", IsOneWay=true)]
        void StartRun(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/AbortRun", IsOneWay=true)]
        void AbortRun(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ResumeRun", IsOneWay=true)]
        void ResumeRun();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/PauseRun", IsOneWay=true)]
        void PauseRun();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/OpenDrawer", IsOneWay=true)]
        void OpenDrawer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/CloseDrawer", IsOneWay=true)]
        void CloseDrawer(bool readBarcode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/SetCriticalJamOnClose", ReplyAction="http://tempuri.org/IWorkflowMgr/SetCriticalJamOnCloseResponse")]
        void SetCriticalJamOnClose();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/CancelBottleBarcodeRead", ReplyAction="http://tempuri.org/IWorkflowMgr/CancelBottleBarcodeReadResponse")]
        bool CancelBottleBarcodeRead();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ReadBarcode", ReplyAction="http://tempuri.org/IWorkflowMgr/ReadBarcodeResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.EventDataType ReadBarcode(out string barcode, TalviTo.Gen3.Services.WorkflowMgr.BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsDrawerOpen", ReplyAction="http://tempuri.org/IWorkflowMgr/IsDrawerOpenResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType IsDrawerOpen();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsDrawerLocked", ReplyAction="http://tempuri.org/IWorkflowMgr/IsDrawerLockedResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType IsDrawerLocked();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsBottleLow", ReplyAction="http://tempuri.org/IWorkflowMgr/IsBottleLowResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType IsBottleLow(TalviTo.Gen3.Services.WorkflowMgr.BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsBottlePresent", ReplyAction="http://tempuri.org/IWorkflowMgr/IsBottlePresentResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType IsBottlePresent(TalviTo.Gen3.Services.WorkflowMgr.BottleType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsWasteBottleFull", ReplyAction="http://tempuri.org/IWorkflowMgr/IsWasteBottleFullResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.StateType IsWasteBottleFull();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/GetCurrentProcessingTime", ReplyAction="http://tempuri.org/IWorkflowMgr/GetCurrentProcessingTimeResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.RunProcessTime GetCurrentProcessingTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServToolWorkflowStart", IsOneWay=true)]
        void ServToolWorkflowStart(Run run);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServToolWorkflowCancel", IsOneWay=true)]
        void ServToolWorkflowCancel();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServToolWorkflowPause", IsOneWay=true)]
        void ServToolWorkflowPause();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServToolWorkflowResume", IsOneWay=true)]
        void ServToolWorkflowResume();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/GetSystemInformation", ReplyAction="http://tempuri.org/IWorkflowMgr/GetSystemInformationResponse")]
        System.Collections.Generic.Dictionary<string, string> GetSystemInformation();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/OpenClamp", ReplyAction="http://tempuri.org/IWorkflowMgr/OpenClampResponse")]
        bool OpenClamp();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/CloseClamp", ReplyAction="http://tempuri.org/IWorkflowMgr/CloseClampResponse")]
        bool CloseClamp();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/IsSystemReady", ReplyAction="http://tempuri.org/IWorkflowMgr/IsSystemReadyResponse")]
        bool IsSystemReady();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/GetOperationStatus", ReplyAction="http://tempuri.org/IWorkflowMgr/GetOperationStatusResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.EventDataType GetOperationStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/EmailRunUpdated", ReplyAction="http://tempuri.org/IWorkflowMgr/EmailRunUpdatedResponse")]
        bool EmailRunUpdated(string run);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ConfigureInstrumentMobileService", ReplyAction="http://tempuri.org/IWorkflowMgr/ConfigureInstrumentMobileServiceResponse")]
        bool ConfigureInstrumentMobileService(TalviTo.Gen3.Services.WorkflowMgr.MobileServiceConfiguration config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/GetInstrumentMobileServiceConfiguration", ReplyAction="http://tempuri.org/IWorkflowMgr/GetInstrumentMobileServiceConfigurationResponse")]
        TalviTo.Gen3.Services.WorkflowMgr.MobileServiceConfiguration GetInstrumentMobileServiceConfiguration();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWorkflowMgrCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/OpenDrawerComplete", IsOneWay=true)]
        void OpenDrawerComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/CloseDrawerComplete", IsOneWay=true)]
        void CloseDrawerComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/StartupComplete", IsOneWay=true)]
        void StartupComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/StartupProgressUpdate", IsOneWay=true)]
        void StartupProgressUpdate(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/PostHybProgressUpdate", IsOneWay=true)]
        void PostHybProgressUpdate(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/PostHybComplete", IsOneWay=true)]
        void PostHybComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ScanProgressUpdate", IsOneWay=true)]
        void ScanProgressUpdate(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ScanComplete", IsOneWay=true)]
        void ScanComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/LaneProcessed", IsOneWay=true)]
        void LaneProcessed(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/CartridgeProcessed", IsOneWay=true)]
        void CartridgeProcessed(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServiceProtocolProgressUpdate", IsOneWay=true)]
        void ServiceProtocolProgressUpdate(TalviTo.Gen3.Services.WorkflowMgr.EventDataType[] eventData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkflowMgr/ServiceProtocolComplete", IsOneWay=true)]
        void ServiceProtocolComplete(TalviTo.Gen3.Services.WorkflowMgr.EventDataType eventData);
    }
}
