namespace TalviTo.Gen3.Core
{
    // SCREEN TYPES
    public enum ScreenType
    {
        /// <summary>
        /// None is 0, so default(ScreenType) and an unset field read as None. Each member takes the
        /// next integer in order, so inserting or removing one changes the value of every member
        /// after it, including any value already stored as a number.
        /// </summary>
        None,
        MainMenu,
        DownloadMenu,
        AdministrationMenu,
        MonitorBottlesMenu,
        OpenDrawer,
        LoadCard,
        RemoveCard,
        CloseDrawer,
        RunSelect,
        RescanSelect,
        QuickStart,
        RunReview,
        Credentials,
        StartRun,
        RunCompleteCompleted,
        DownloadResults,
        DownloadLogs,
        DeleteRuns,
        MonitorBottleLevels,
        EmptyWaste,
        ChangeReagents,
        RLFSelect,
        ScriptPkgSelect,
        UploadRLF,
        SystemInformation,
        Service,
        ServiceDetails,
        UpdateSoftware,
        Configuration,
        ServiceMode,
        AutoCloseWarning,
        Step,
        RemoveSticker,
        InsertCard,
        AddSticker,
        AutoCloseDrawerWarning,
        AutoPreppingSample,
        BarcodeFail,
        CartridgeScanWindow,
        ContinueScreen,
        CreateRun,
        CredentialsAuthentication,
        DataExport,
        DownloadData,
        DrawerOpenFail,
        ErrorReport,
        IgnoreCompleteBarcode,
        InstrumentWindow,
        LoadCartridge,
        Maintenance,
        MaintenanceManager,
        OpenDrawerAlertBottle,
        OpenDrawerAlertCart,
        OpenDrawerSystemReset,
        ProcessRunScreen,
        QuickRun,
        ReadyToRun,
        ReagentSetup,
        RescanCancelConfirmation,
        RunComplete,
        RunDetails,
        RunProgress,
        SampleTrackingPreviewRLF,
        SampleTrackingUploadRLF,
        SampleTrackingUploadScriptPackage,
        SelectSample,
        ServiceLogin,
        ServicePath,
        UploadCodeSets,
        UploadSelect,
        stAdviceTraySetup,
        stCloseCartShelf,
        stIntroduceCartDoorOpen,
        stOpenCartDoor,
        stOpenCartShelf,
        stRemoveReagents,
        stRemoveTray,
        stShowPostRunMessage
    }

    // WORKFLOW TYPES
    public enum WorkflowType
    {
        /// <summary>
        /// None is 0 and is the default WorkflowType. As with the other enums here, the order of
        /// the members fixes their values.
        /// </summary>
        None,
        Gen3Message,
        Gen3Error,
        Gen3StartRun,
        Gen3Download,
        Gen3DeleteRuns,
        Gen3Main,
        Gen3Administration,
        Gen3EmptyWaste,
        Gen3ChangeReagents,
        Gen3MonitorBottles,
        Gen3ControlElements,
        Gen3RunInProgress,
        Gen3StartRescan,
        Analyze,
        Application,
        BARCODE_CONFIG,
        Cancel,
        ClientGui,
        Common,
        CommonScreens,
        Configuration,
        Control,
        ControlCardProcessing,
        ControlRun,
        Core,
        Delete,
        Deposition,
        DrawerOperation,
        ErrorCode,
        Exception,
        ExportData,
        Folder,
        GENERAL,
        Gen3Run,
        Generic,
        Global,
        GlobalMessages,
        Info,
        InstrumentMgr,
        Maintenance,
        /// <summary>
        /// NULL is a separate member with the value 41, not the default. A test against None does
        /// not match it.
        /// </summary>
        NULL,
        PostAnalysis,
        ProcessRun,
        QuickCheckup,
        QuickStart,
        Run,
        RunComplete,
        RunReport,
        RunSelect,
        RunSummary,
        SamplePrep,
        SampleTracking,
        SelectSample,
        Service,
        ServiceMgr,
        ServiceStart,
        ServiceWF,
        Setup,
        Startup,
        StateMachine,
        System,
        SystemCore,
        SystemReset,
        wtCommon,
        wtInfo,
        wtPostRun,
        wtStopRun,
        HybNorm,
        Scan,
        QualityControl,
        /// <summary>
        /// This is the last member, with the value 71. New members added after it keep the existing
        /// values, while adding them earlier in the list, for example in alphabetical order,
        /// renumbers everything behind them.
        /// </summary>
        NanoWorkflow // the workflow controller's e-mail texts (038 EmailManager)
    }

    // CONTROL ELEMENTS 
    public enum ControlElementType
    {
        /// <summary>
        /// This enum has no None member. ComboFilterBy is 0, so default(ControlElementType) and an
        /// unset field cannot be told apart from a real reference to this element.
        /// </summary>
        ComboFilterBy,
        ComboBoxAssay,
        ComboBoxCodeset,
        ComboBoxProtocol,
        ComboBoxNumberOfSamples,
        ComboBoxScanResolution,
        ComboBoxScanMode,
        LabelFilterBy,
        LabelAssay,
        LabelProtocol,
        LabelRun,
        LabelBarcode,
        LabelStatus,
        LabelCurrentProcess,
        LabelETC,
        LabelTimeLeft,
        LabelUserName,
        LabelPassword,
        LabelPin,
        LabelCreatedBy,
        LabelInitiatedBy,
        LabelScanMode,
        LabelScanResolution,
        LabelInstrumentID,
        LabelTimeStarted,
        LabelTimeCompleted,
        LabelTimeElapsed,
        LabelDateFilter,
        LabelRunTypeFilter,
        LabelServiceWorkflowState,
        LabelServiceWorkflowNumRuns,
        LabelPath,
        LabelSelectAssay,
        LabelScriptType,
        LabelScriptTypeFilter,
        LabelEstimated,
        LabelRunCount,
        LabelTimeCurrent,
        LabelSiteName,
        LabelInstName,
        LabelInstID,
        LabelSWVersion,
        LabelIPAddress,
        LabelMACAddress,
        LabelWebAppUrl,
        LabelFirmwareVersion,
        LabelUserManagementEnabled,
        LabelReagentExpiration,
        LabelDaysRemaining,
        LabelEnterCredentials,
        LabelEnterCredentialsService,
        LabelPleaseContact,
        LabelTapToContinue,
        LabelInteruptBoot,
        LabelBufferA,
        LabelBufferB,
        LabelBufferC,
        LabelWaste,
        ButtonUpload,
        ButtonUploadRLF,
        ButtonUploadScript,
        ButtonInsertCard,
        ButtonReplaceCard,
        ButtonContinue,
        ButtonNext,
        ButtonBack,
        ButtonCancel,
        ButtonOK,
        ButtonYes,
        ButtonNo,
        ButtonHelp,
        ButtonParameters,
        ButtonDone,
        ButtonLog,
        ButtonAbort,
        ButtonSelectAll,
        ButtonUnselectAll,
        ButtonEnter,
        ButtonMainMenu,
        ButtonResume,
        ButtonOpenDrawer,
        ButtonCloseDrawer,
        ButtonRetry,
        ButtonExplorer,
        ButtonOverrideReagentLevelSensor,
        ButtonOverrideWasteLevelSensor,
        ButtonGoBack,
        ButtonConfirmLevels,
        ButtonPowerOff,
        ButtonDeleteRuns,
        ColumnHeaderLane,
        ColumnHeaderSample,
        ColumnHeaderRLF,
        ColumnHeaderOwner,
        ColumnHeaderScanMode,
        ColumnHeaderComments,
        ColumnHeaderRun,
        ColumnHeaderCreated,
        ColumnHeaderSampleCount,
        ColumnHeaderStatus,
        ColumnHeaderName,
        ColumnHeaderValue,
        ColumnHeaderBottle,
        ColumnHeaderRunsLeft,
        ColumnHeaderExpirationDate,
        ColumnHeaderDaysRemaining,
        ColumnHeaderSensorTriggered,
        ColumnHeaderAlert,
        ColumnHeaderWorkflowName,
        ColumnHeaderLastUpdated,
        ColumnHeaderSize,
        TitleConfirmAbort,
        TitleConfirm,
        TitleError,
        TitleWarningCardInvalid,
        TitleWarningCardReadFailed,
        TitleWarningCardExpired,
        TitleWarningCardExists,
        TitleDownloadLogs,
        TitleUploadFromUSB,
        TitleAutoDrawerClose,
        TitlePressureCheck,
        TitleStartRun,
        TitleCriticalSystemError,
        TitleWarningWasteNotEmpty,
        TitleWarningReagentNotFull,
        TitleConfirmOverride,
        TitleLevelSensorOverride,
        TitleConfirmPowerOff,
        TitleConfirmDelete,
        WaterMarkBarcode,
        WaterMarkScanningBarcode,
        AlternateQuickStartInstruction,
        ALERT,
        AbortRunConfirm,
        Assay,
        Back,
        Barcode,
        Button,
        ButtonTextBypassLSF,
        CONFIRM,
        Cancel,
        CartridgeErrorTitle,
        CloseWindow,
        CodeSetTextBlock,
        ConfirmNo,
        ConfirmWindowTitle,
        ConfirmYes,
        ContactFAE,
        Continue,
        CriticalSystemAlertTitle,
        CurrentProcess,
        DeleteRuns,
        DrawerIsClosingTitle,
        ENTER_BARCODE,
        ETC,
        EnterPassword,
        Error,
        ErrorInformation,
        ErrorMessageTitle,
        ErrorTitle,
        ExecutionErrorCaption,
        ExitButton,
        HeaderSystemTitle,
        HeaderSystemValue,
        INFORMATION_WARN_CANCEL_RETURN,
        IgnoreButton,
        Instruction,
        Instrument,
        LabelAbortTheRun,
        LabelAbortTheRunNo,
        LabelContinueToRun,
        LevelSensorOverrideMessageTitle,
        Logs,
        MIDDLEPRISMBUFFER,
        MIDDLEPRISMCARTRIDGE,
        MIDDLEPRISMREPORTER,
        MaxInstrumentIdExceededTitle,
        Name,
        NoUSBPresent,
        NumberOfRuns,
        OVERRIDE,
        Ok,
        OverrideSensor,
        OverrideSensorConfirm,
        Parameters,
        ProtocolTextBlock,
        RETRY,
        ReagentDaysLeft,
        ReagentExpDate,
        ReagentExpired,
        ReagentWithinDay28,
        RunCompleteCallSign,
        RunCompleteRunComputerName,
        RunCompleteRunCreated,
        RunCompleteRunName,
        RunCompleteRunProtocol,
        RunCompleteRunScanName,
        RunCompleteRunState,
        RunCompleteRunUpdated,
        RunCompleteSessionInfo,
        RunControlProcessing,
        RunName,
        RunNameTextBlock,
        RunProgressDrawerClosed,
        RunProgressDrawerLocked,
        RunProgressDrawerOpen,
        RunStatusElapsedTitle,
        SCAN_BARCODE,
        ScriptPackageType,
        StartTime,
        StatusText,
        StrCommError,
        SystemAlert,
        SystemComputerTitle,
        SystemControllerTitle,
        SystemHelpTitle,
        SystemIpAddress,
        SystemMacAddress,
        SystemSerialTitle,
        SystemSessionTitle,
        SystemSoftwareTitle,
        SystemTimeTitle,
        SystemVersionTitle,
        TapToContinue,
        TextBlockProtocolSystemColumn,
        TextColumnRunCreatedDate,
        TextColumnRunSampleCount,
        TextColumnRunStatus,
        TextColumnRunSummaryComment,
        TextColumnSampleLane,
        TextColumnSampleName,
        TextColumnScriptOwner,
        TextColumnScriptRLF,
        TextColumnScriptScanMode,
        TimeLeft,
        Type,
        TypeFilter,
        Upload,
        UploadRLF,
        Warning,
        Window,
        WorkflowState,
        XTRABUFFER,
        buttonSelectUnselectAll,
        captionDatabaseError,
        captionDeleteRun,
        ceProgramTitle,
        downloadLogs,
        progressMessage,
        textBlockDateType,
        textBlockRunCountLabel,
        textBlockRunType
    }

    /// <summary>
    /// Values are implicit and consecutive from 0, so the digits in a name are not its value and
    /// the reserved ranges noted below take up no values. default(MessageID) is M00000, not the
    /// None member near the end.
    /// </summary>
    public enum MessageID
    {
        M00000, // Default Text - an Exception of some sort occurred 
        M00001, // Cycle Failed  
        M00002, // Cycle Passed 
        M00003, // Imaging Start Failed - Could not start imaging 
        M00004, // Imaging Start Failed - could not start imaging due to hardware not ready 
        M00005, // Move Stage to Load Failed - Could not move Z axis to Load 
        M00006, // Move Stage to Image Failed - Could not move Z axis to Image 
        M00007, // Initialize Z Axis Failed - Could not move Z axis out of Load or Image position 
        M00008, // Move Stage to Load - Z axis is Locating Load Position 
        M00009, // Prime - Prime has failed 
        M00010, // Process Owner Shutdown - The process owner has stopped programs prematurely. 
        M00011, // Aborting - Evacuation sequence starting 
        M00012, // Abort Failed - Evacuation sequence failed 
        M00013, // Shutdown Failed - Program Stopped - System components failed to be removed
        M00014, // Failed to Communicate with GM - GM failed to reply to a ping 
        M00015, // File Read Failed - Failed to read data from a file 
        M00016, // File Write Failed - Failed to save to a data file 
        M00017, // Config File Missing 
        M00018, // Invalid Rename - in configuration file 
        M00019, // Config monitor.cfg file is not specified properly 
        M00020, // GM Specs file missing 
        M00021, // Invalid Specs - in GM specs file 
        M00022, // Firmware Specs file missing 
        M00023, // Missing JRE 
        M00024, // Missing Java-run-time-library (jre6) 
        M00025, // Please Note - JRE missing from Configuration file or File does not exist.  This will affect GUI and possibly program stability. 
        M00026, // Configuration Objects Missing - This can cause instablity 
        M00027, // Door Open - Aborting - Front access door was open while trying to startup 
        M00028, // Door Closed Failed - Failed to initialize stage due to pixel settings being invalid
        M00029, // Image Rack Failed - No Image Rack 
        M00030, // Imaging Rack Failed - Failed to initialize imaging rack 
        // M00031 to M00099 reserved 
        M00100, // Executing flashing of initcode onto instrument 
        M00101, // nSpend chip blank, running in spend programming mode 
        M00102, // A problem occurred while initializing the system - Contact Support 
        M00103, // Problem initializing network connection - Contact Support 
        M00104, // Upload to website complete 
        M00105, // Error from web app 
        M00106, // Started firmware version 
        M00107, // Closing drawer in 30 seconds  
        M00108, // Closing drawer in 5 seconds  
        M00109, // Stopping the run in progress 
        M00110, // Stopping an active run due to RUN BUTTON being released early.
        M00111, // No other processes allowed at this time 
        M00112, // The reagent cartridge is not inserted properly... confirm and REINSERT 
        M00113, // First time REAGENT CARTRIDGE has been inserted... installing now 
        M00114, // A cancel was called - this function is currently not supported 
        M00115, // REAGENT CARTRIDGE was not found 
        M00116, // Couldn't Update Barcode at this time 
        M00117, // No working NSPEND Chip found - Unable to write to GM-II 
        M00118, // UI - Warning: Wrong language code selected. Current system language will be set to FRENCH.
        M00119, // UI - Warning: Wrong language code selected. Current system language will be set to ENGLISH.
        M00120, // An Error occurred remounting the front usb celbuttonsudrive b/c the processing of the run results took too long...
        M00121, // An Error occurred remounting the front usb celbuttonsudrive b/c the thawing time took too long... reinsert csdcard, let thaw complete for 30-45 mins...
        M00122, // Your password expires in 
        M00123, // No calibration file loaded 
        M00124, // Closing Drawer;  10 seconds until start of Checking Bubble Pressure 
        M00125, // This protocol has already Initialized. Use the Resume button instead. Or run the Abort and start a new protocol 
        M00126, // Outside of scan area. Please reposition sample and start again 
        // M00127 to M00199 reserved for future use 
        M00200, // PROGRESS - Text for progress screen
        M00201, // PROGRESS - Subtext for Standby
        M00202, // PROGRESS - Subtext for checking bubble
        M00203, // PROGRESS -Subtext for warm-up
        M00204, // PROGRESS - Subtext for Charge Pump
        M00205, // PROGRESS - Subtext for cartridge integrity
        M00206, // PROGRESS - Subtext for run
        M00207, // PROGRESS - Subtext for end run
        M00208, // PROGRESS - Subtext for data processing
        M00209, // PROGRESS - Subtext for tilt imager
        M00210, // PROGRESS - Subtext for homing imager
        M00211, // PROGRESS - Subtext for Isolated charge pump
        M00212, // PROGRESS - Subtext for FRONTPORT
        M00213, // PROGRESS - Subtext for SECONDSYRINGE
        M00214, // PROGRESS - Subtext for IMAGETIMER
        M00215, // PROGRESS - Subtext for ABORTING
        M00216, // PROGRESS - Subtext for PROCESSCOMPLETE
        M00217, // PROGRESS - Subtext for CleaningFluidicsLines
        M00218, // PROGRESS - Subtext for CleaningIrrigationSystem
        M00219, // PROGRESS - Subtext for DataAnalysis
        M00220, // PROGRESS - Subtext for GeneratingReport
        M00221, // PROGRESS - Subtext for ContainerReport
        M00222, // PROGRESS - Subtext for QCReport
        M00223, // PROGRESS - Subtext for RCCReport
        M00224, // PROGRESS - Subtext for customize SP60
        M00225, // PROGRESS - Subtext for CleaningSystemFluidics
        M00226, // PROGRESS - Subtext for CleanSystemFluidics
        M00227, // PROGRESS - Subtext for Rinse
        M00228, // PROGRESS - Subtext for CTCCustomPrimeFluidics
        M00229, // PROGRESS - Subtext for CTC site step
        M00230, // PROGRESS - Subtext for CTC site step
        M00231, // PROGRESS - Subtext for GM2Insert60Barcode
        M00232, // PROGRESS - Subtext for GM2Insert120Barcode
        M00233, // PROGRESS - Subtext for SP60CartridgeIntegrity
        M00234, // PROGRESS - Subtext for SP120CartridgeIntegrity
        M00235, // PROGRESS - Subtext for GM2CartridgeIntegrity
        M00236, // PROGRESS - Subtext for UnloadPartiallyUsedCartridge
        M00237, // PROGRESS - Subtext for MountingWastelevelSensor
        M00238,
        M00239, // PROGRESS - Subtext for MountingReagentSensor
        M00240, // PROGRESS - Subtext for HardwareChecks.
        M00241, // PROGRESS - Subtext for StopACTPump
        M00242, // PROGRESS - Subtext for StopBCAPump
        M00243, // PROGRESS - Subtext for DrainWasteToExcessWaste
        M00244, // PROGRESS - Subtext for InitializeWastePackqProt
        M00245, // PROGRESS - Subtext for DrainWasteToWastePackq
        M00246, // PROGRESS - Subtext for FrontPortTrashFluidics
        M00247, // PROGRESS - Subtext for FrontportP1BubbleCheck
        M00248, // PROGRESS - Subtext for FrontportP2BubbleCheck
        M00249, // PROGRESS - Subtext for Frontport CSD instructions
        M00250, // PROGRESS - Subtext for FlowCheckInstr
        M00251, // PROGRESS - Subtext for GoToDO_TECRHKDuringCooldown
        M00252, // PROGRESS - Subtext for HeatAndCoolTECsEveryRun
        M00253, // PROGRESS - Subtext for ProtocolValidationSubCmd
        M00254, // PROGRESS - Subtext for StopACTFluidicsAndLightingService
        M00255, // PROGRESS - Subtext for SetTransporterToLoad
        M00256, // PROGRESS - Subtext for TransportSample
        M00257, // PROGRESS - Subtext for StageAtLoadEntranceAwaitingSampleCartridgeMsg
        /// <summary>
        /// There is no gap after the progress block, so M00300 is 116, directly after M00257.
        /// </summary>
        M00300, // TemperatureManager Failure Message Text 
        M00301, // TemperatureManager Timeout Message Text  
        M00302, // TemperatureManager Wait For Freezer Message Text  
        M00303, // A problem occurred after performing a column move, contract support 
        M00304, // Shutdown Complete 
        M00305, // We have advice for you... should you choose to look at it.
        M00306, // Please add range  
        M00307, // Please add select a dots first  
        M00308, // You have not selected a valid Codeset...
        M00309, // Your operator restarted the system, your process is being taken over, please close your drawer as soon as your process reaches this point in the workflow, unless asked to intervene... then please do follow the directions on the screen.
        M00310, // Too many lanes selected, please select no more than
        M00311, // Lanes was updated to: 
        M00312, // Reagent Cartridge does not appear to be an SP60 
        M00313, // Reagent Cartridge is not expired, but also has unexpected serial number... Aborting 
        M00400, // Error - scaninterface return code not valid 
        M00401, // Invalid barcode scanned 
        M00500, // Message to trigger the Recovery Procedure in process manager 
        M00501, // Message to trigger the Recovery Procedure in process manager at a certain point in the run, resume process if recovery procedure success
        M00600, // Scientist restarted the system - select Yes to continue running this process or select No to abort the process
        M00601, // FIRST TIME MESSAGE - this message should never be seen, so if you see it, you should submit a support ticket
        /// <summary>
        /// Named members start here at 136, right after M00601 (135). Adding a member anywhere
        /// before the end shifts the values of the None and WC members that follow.
        /// </summary>
        UnexpectedBuildProcessState, // custom shell: build process is not complete
        WaitAppStart, // custom shell: waiting for the services before starting the GUI
        ResetBuildProcessState, // custom shell: confirm resetting the build process
        EnterAdvanceUserPass, // custom shell: advanced user credentials for Explorer
        AbortingRequested,
        AdjustParameters,
        AppIsLoading,
        BARCODE_READ_CANCEL,
        BackWarningMessage,
        BackWarningMessageReady,
        BackWarningMessageReadySec,
        BackWarningMessageSec,
        BottleReagentSensorWarning,
        BottleSampleSensorWarning,
        BottleStabilityExpired,
        BottleWashSensorWarning,
        CloseGUI,
        ConfirmServiceAbort,
        ERR_8294_PROTOCOL_SCRIPT_SETTING_ERROR,
        Error_cleanVolumeRun,
        Error_rccVolumeRun,
        ExNoCardLoaded,
        ExRunInProgress,
        ExpiresTodayLastRun,
        ExpiresTodayNotLastRun,
        GENERIC_CANCEL,
        LastDay,
        LastRun,
        LastRunAndLastDay,
        LevelSensorNotRead,
        LocationA,
        LocationB,
        LocationClean,
        LocationDrain,
        LocationPrime,
        MID_INFO_PASSWORD_RQD,
        MsgConfirmRunDelete,
        NoPressureSetup,
        NoSystemResetSetup,
        OverrideLevelCheckWarning,
        PowerDownHW,
        PowerOff,
        RPT_106_USER_OVERRIDE_BOTTLE_SENSOR,
        ReagentBottleExpired,
        ReagentExpired,
        ReagentNoRunsLeft,
        ReagentNotDefined,
        RunCanceled,
        RunDownloaded,
        RunHasBeenCanceled,
        Running_Status_Aborting,
        Running_Status_Cancelled,
        Running_Status_Completed,
        Running_Status_Error,
        Running_Status_Idle,
        Running_Status_Running,
        RunsDeleted,
        RunsLeftAndExpiration,
        STOCK_LEVELS_SENSOR_FAIL,
        SampleExpired,
        SampleNoRunsLeft,
        SampleTrackingScriptPackageAlreadyExists,
        ScriptAlreadyRunning,
        ServiceLoginCheck,
        WASTE_LEVELS_SENSOR_FAIL,
        WarningCartridgeDetected,
        WarningCloseDrawer,
        WarningCloseDrawerAgain,
        WarningClosePunchedConsumablesPackage,
        WarningClosePunchedConsumablesPackageAgain,
        WarningLockedReleaseWhenDone,
        WarningSwapCartridge,
        WashExpired,
        WashNoRunsLeft,
        WasteNotSensed,
        WasteReagentSensorError,
        WasteRunsFull,
        WasteRunsLeftValue,
        WasteRunsOverLimit,
        diagCopyLogFilesDone,
        /// <summary>
        /// The line after this one holds None (217) and WC50056 to WC50088 (218 to 227). Jumps in
        /// the WC digits, such as 50063 to 50081, leave no gaps in the values.
        /// </summary>
        mnIntroduceCartDoorOpen,
        // the e-mail subjects and texts of the workflow controller (038 EmailManager); None: no text
        None, WC50056, WC50057, WC50058, WC50059, WC50060, WC50061, WC50062, WC50063, WC50081, WC50088
    }

    // ERROR IDS 
    public enum ErrorID
    {
        /// <summary>
        /// This enum has no None member. E00001 is 0, so default(ErrorID) and an unset field read
        /// as E00001. From E00001 to E00060 each value is one less than the digits, and E00200
        /// follows as 60.
        /// </summary>
        E00001,
        E00002,
        E00003,
        E00004,
        E00005,
        E00006,
        E00007,
        E00008,
        E00009,
        E00010,
        E00011,
        E00012,
        E00013,
        E00014,
        E00015,
        E00016,
        E00017,
        E00018,
        E00019,
        E00020,
        E00021,
        E00022,
        E00023,
        E00024,
        E00025,
        E00026,
        E00027,
        E00028,
        E00029,
        E00030,
        E00031,
        E00032,
        E00033,
        E00034,
        E00035,
        E00036,
        E00037,
        E00038,
        E00039,
        E00040,
        E00041,
        E00042,
        E00043,
        E00044,
        E00045,
        E00046,
        E00047,
        E00048,
        E00049,
        E00050,
        E00051,
        E00052,
        E00053,
        E00054,
        E00055,
        E00056,
        E00057,
        E00058,
        E00059,
        E00060,
        /// <summary>
        /// The enum has 115 members, valued 0 to 114, so casting the number 200 gives a value
        /// Enum.IsDefined rejects, not E00200.
        /// </summary>
        E00200,
        E00201,
        E00202,
        E00203,
        E00204,
        E00205,
        E00206,
        E00207,
        E00208,
        E00209,
        E00210,
        GuiCodeError, // custom shell: error shown on the system alert
        Aborted,
        BARCODE_EXPIRATION_DATE_ALERT,
        BARCODE_OVERRIDE_FAIL,
        BARCODE_READ_FAIL_DUPLICATE,
        BARCODE_READ_FAIL_RETRY,
        BOTTLE_NOT_DETECTED,
        CardBarcodeExistsError,
        CardBarcodeNeverUsedError,
        CardFileNotCopied,
        CardStickerNotRead,
        CardStickerNotRead_AutoGeneration,
        CardStickerReadFail,
        CardStickerUnsupported,
        ContactTalviTo,
        DBRunUpdateFailed,
        DbRetrieveSystemInformation,
        DrawerCloseErrorBlocked,
        EmptyWasteNotRemoved,
        ExceptionEncountered,
        Gen3GuiBarcodeCancel,
        GetSystemConfiguration,
        INVALID_BARCODE_CHECKSUM_ERROR,
        INVALID_BARCODE_FORMAT_ERROR,
        NoCodesetsAvailable,
        NoNewRLFInStartFolder,
        NoNewScriptPackageFound,
        NoRLFInStartFolder,
        NoScriptPackageFound,
        NoUSBDrive,
        RetrieveUSBError,
        RunFileMoveFailed,
        ScriptPackageNotSigned,
        SprintPlatformSoftwareIssue,
        USBDriveNotFound,
        /// <summary>
        /// Unknown is 106 and is not the default, so an ErrorID that was never set reads as E00001,
        /// not Unknown.
        /// </summary>
        Unknown,
        ZzForceToPrimeMessage,
        ZzReagentIsAlmostFullMessage,
        ZzReagentIsExpiredMessage,
        ZzRetryToPrimeMessage,
        ZzSaveRunLogMessage,
        ZzTosProcessorOverHeatedAndRebootingMessage,
        ZzWasteIsFullMessage,
        edDriveNotFound
    }

    public enum ButtonType
    {
        /// <summary>
        /// Back is 0, so default(ButtonType) and an unset field read as Back, not as "no button".
        /// </summary>
        Back,
        Next,
        Cancel,
        Resume,
        Confirm,
        Help,
        InitiateRun,
        SysInfo,
        Download,
        Administration,
        DownloadLogs,
        OpenDrawer,
        CloseDrawer,
        DownloadResults,
        UploadRLF,
        QuickStart,
        Scan,
        Rescan,
        ReadBarcode,
        ManualBarcode,
        MonitorBottles,
        EmptyWaste,
        ChangeReagents,
        ServiceTool,
        SWUpdate,
        UploadScript,
        RunScript,
        DownloadEmail,
        Begin,
        Configuration,
        FluidicsServTool,
        ImagingServTool,
        Explorer,
        RemoteSetup,
        PowerOff,
        Bottles,
        Close,
        ENTER_BARCODE,
        LaunchSampleScan,
        Ok,
        SCAN_BARCODE,
        ViewSampleSheet
    }

    // TEXT TYPES 
    public enum TextType
    {
        /// <summary>
        /// Title is 0 and is therefore the default TextType. There is no member meaning "no text
        /// type".
        /// </summary>
        Title,
        SubTitle,
        Function,
        Instruction,
        InstructionManual,
        InstructionInvalid,
        InstructionNoReadBarcode,
        CompleteInstructions,
        ControlText,
        Header,
        Header1,
        Heading,
        Label,
        Label0,
        LocalizedLabel,
        MessageInformation,
        Screen,
        Text3,
        Text5,
        ttBody,
        ttBodyWithOutBarcode
    }

    public enum WorkflowElementType
    {
        /// <summary>
        /// StepCount is 0 and is therefore the default. There is no None member, so an unset
        /// WorkflowElementType reads as StepCount.
        /// </summary>
        StepCount,
        ScanBarcode,
        BottleType,
        InsertBottle,
        CapColor,
        BarcodeVisible
    }
}    
