namespace TalviTo.Gen3.Services.SampleTrackingMgr {
    using TalviTo.Gen3.Database;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SampleTrackingMgr.ISystemAccountMgr", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ISystemAccountMgr {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetError", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetErrorResponse")]
        string GetError();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/Login", ReplyAction="http://tempuri.org/ISystemAccountMgr/LoginResponse")]
        UserAccount Login(string username, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/AddUserAccount", ReplyAction="http://tempuri.org/ISystemAccountMgr/AddUserAccountResponse")]
        UserAccount AddUserAccount(UserAccount usr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/DeleteUserAccount", ReplyAction="http://tempuri.org/ISystemAccountMgr/DeleteUserAccountResponse")]
        bool DeleteUserAccount(UserAccount usr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/UpdateUserAccount", ReplyAction="http://tempuri.org/ISystemAccountMgr/UpdateUserAccountResponse")]
        UserAccount UpdateUserAccount(UserAccount usr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/ActivateUserAccount", ReplyAction="http://tempuri.org/ISystemAccountMgr/ActivateUserAccountResponse")]
        UserAccount ActivateUserAccount(string username, bool bActivate);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISystemAccountMgr/GetUserAccounts", ReplyAction = "http://tempuri.org/ISystemAccountMgr/GetUserAccountsResponse")]
        UserAccount[] GetUserAccounts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetUserAccount", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetUserAccountResponse")]
        UserAccount GetUserAccount(string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetUserAccountByID", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetUserAccountByIDResponse")]
        UserAccount GetUserAccountByID(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetRoles", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetRolesResponse")]
        Role[] GetRoles();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetRole", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetRoleResponse")]
        Role GetRole(string rolename);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetRolePrivileges", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetRolePrivilegesResponse")]
        Privilege[] GetRolePrivileges(Role role);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetUserPrivileges", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetUserPrivilegesResponse")]
        Privilege[] GetUserPrivileges(UserAccount usr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetAssayPrivileges", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetAssayPrivilegesResponse")]
        Privilege[] GetAssayPrivileges(Assay asy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetAlerts", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetAlertsResponse")]
        Alert[] GetAlerts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetAlertTypes", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetAlertTypesResponse")]
        AlertType[] GetAlertTypes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetUserAlerts", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetUserAlertsResponse")]
        Alert[] GetUserAlerts(UserAccount usr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/UpdateSystemInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/UpdateSystemInformationResponse")]
        SystemInformation UpdateSystemInformation(SystemInformation info);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetSystemInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetSystemInformationResponse")]
        SystemInformation GetSystemInformation();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/SetAutoLogin", ReplyAction="http://tempuri.org/ISystemAccountMgr/SetAutoLoginResponse")]
        bool SetAutoLogin(UserAccount user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetCurrentDateTimeInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetCurrentDateTimeInformationResponse")]
        DateTimeInformation GetCurrentDateTimeInformation();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISystemAccountMgr/UpdateDateTimeInformation", ReplyAction = "http://tempuri.org/ISystemAccountMgr/UpdateDateTimeInformationResponse")]
        bool UpdateDateTimeInformation(DateTimeInformation NewDateTime);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISystemAccountMgr/GetSSHInformation", ReplyAction = "http://tempuri.org/ISystemAccountMgr/GetSSHInformationResponse")]
        SSHInformation GetSSHInformation(string userName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/UpdateSSHInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/UpdateSSHInformationResponse")]
        bool UpdateSSHInformation(SSHInformation info);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/GetIPInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/GetIPInformationResponse")]
        IPInformation GetIPInformation();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemAccountMgr/UpdateIPInformation", ReplyAction="http://tempuri.org/ISystemAccountMgr/UpdateIPInformationResponse")]
        bool UpdateIPInformation(IPInformation info);
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InstrumentClassType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum InstrumentClassType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Gen3 = 1,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LogType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum LogType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorRecovery = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LightEngineTest = 2,
    }

    public enum ParentStatusEnum : int {
        
        IN_PROGRESS = 0,
        
        COMPLETE = 1,
        
        ERROR = 2,
        
        CREATED = 3,
        
        SERVICE = 4,
        
        ABORTED = 5,
        ReadyForSamples
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RoleClassType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RoleClassType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Administrator = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TalviTo = 3,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RunSortFields", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RunSortFields : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Name = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Status = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleCount = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatedDate = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Comments = 4,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybRunFolderName
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RunStatusFilters", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RunStatusFilters : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processing = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Aborted = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rescan = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResultsAvailable = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LogsAvailable = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreatedOrProcessing = 9,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAbandoned,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunsEnded,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scans
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RunType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RunType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHyb = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Service = 2,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        User,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserUploaded
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ScanType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ScanType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standard = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Smart = 2,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fast
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ScriptType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ScriptType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHyb = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BottlePressureCheck = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PreRun = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostRun = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiagnosticScripts = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstrumentMaintenance = 7,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BottlePressure,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommandInfo,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXECUTABLE,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Protocol,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunTemplateGroups,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunTemplateReport,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StandAlone,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        stPreFlight
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="StatusClassType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum StatusClassType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Deleted = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Archived = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunRegistered = 100,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunInProgress = 101,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunComplete = 102,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleRegistered = 103,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybPending = 200,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybProcessing = 201,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybComplete = 202,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybError = 203,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostHybAbort = 204,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScanPending = 300,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScanProcessing = 301,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScanComplete = 302,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScanError = 303,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScanAbort = 304,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnalysisPending = 400,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnalysisProcessing = 401,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnalysisComplete = 402,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnalysisError = 403,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportPending = 500,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportProcessing = 501,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportComplete = 502,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportError = 503,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportCompleteWithError = 504,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServicePending = 600,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceComplete = 601,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceError = 602,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemResetProcessing = 701,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemResetComplete = 702,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemResetError = 703,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleDepricated = 801,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleRlfFix = 802,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleRescan = 803,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 9999,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Acquisition,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompletedWithError,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompletedWithErrorCode,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Hybridization,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Imaging_needed,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Initialized,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotCompletedWithError,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotCompletedWithErrorCode,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Prov,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProvAbort,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ready,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scanning,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Washing,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QC // read by Helpers.IsRunComplete; the database service sets no such status
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SystemFileType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum SystemFileType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Log = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Config = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ValidateBarcodeType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ValidateBarcodeType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Valid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Length = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NonNumeric = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Expired = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidFormat = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exception = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotDefined = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exists = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidProductCode = 8,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BarcodeInvalid,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BarcodeUnknown,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CHECKSUM_ERROR,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FORMAT_ERROR,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GenerateCartridgeBarcode,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INVALID_SOURCE,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INVALID_TYPE,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaxInstrumentIdExceeded,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NULL,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotUnique,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentExpired,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentWithinDay28,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentsExpired,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReagentsNotDefined
    }
}
