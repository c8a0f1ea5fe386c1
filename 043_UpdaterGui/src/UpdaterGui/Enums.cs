/*
 * Defines the named constants for the updater screen: press buttons, controls and text blocks
 * mirrored from the XAML, error and informational message kinds, screen kinds and workflow states.
 * Every member takes an implicit value, counting up from 0 in declaration order, so the position
 * of a member fixes its number.
 */
namespace UpdaterGui
{
    /// <summary>
    /// Individual screen press button types.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// Back is 0, so it is the value of a ButtonType field that was never assigned.
        /// </summary>
        Back,   
        Begin,    
        Check,
        Continue,
        Done,
        Reboot,
    };

    /// <summary>
    /// 🎛️ Mirror these controls from UpdaterGui.xaml here.
    /// Note: https://msdn.microsoft.com/en-us/library/aa970453(v=vs.110).aspx
    /// </summary>
    public enum ControlElementType
    {
        // ComboBox
        ComboBoxAssay,
        /// <summary>
        /// ComboBoxAssay is 0, so ComboBoxCodeset is 1 and ComboBoxResolution is 4. Inserting or
        /// reordering a member shifts every later value and leaves the trailing number comments
        /// stale, while appending at the end keeps existing values.
        /// </summary>
        ComboBoxCodeset,
        ComboBoxProtocol,
        ComboBoxNumberOfSamples,
        ComboBoxResolution,

        // Label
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
        LabelCreatedBy,
        LabelInitiatedBy,
        LabelScanMode,
        LabelInstrumentID,
        LabelTimeStarted,
        LabelTimeCompleted,
        LabelTimeElapsed,
        LabelDateFilter,
        LabelServiceWorkflowName,
        LabelServiceWorkflowState,
        LabelServiceWorkflowNumRuns,
        LabelTimeCurrent,       // 26
        LabelInstName,          // 27
        LabelInstID,            // 28
        LabelSWVersion,         // 29
        LabelIPAddress,         // 30
        LabelMACAddress,        // 31
        LabelWebAppUrl,         // 32

        // Button
        ButtonUpload,           // 33
        ButtonUploadRLF,        // 34
        ButtonUploadScript,     // 35
        ButtonInsertCard,       // 36
        ButtonReplaceCard,      // 37
        /// <summary>
        /// ButtonContinue is 38, while ButtonType.Continue is 3. The two enums are separate types
        /// whose numbers do not line up, so casting one to the other is not meaningful.
        /// </summary>
        ButtonContinue,
        ButtonNext,
        ButtonBack,
        ButtonCancel,
        ButtonOK,
        ButtonYes,
        ButtonNo,
        ButtonHelp,

        // Grid Columns
        ColumnHeaderLane,
        ColumnHeaderSample,
        ColumnHeaderRLF,
        ColumnHeaderOwner,
        ColumnHeaderScanMode,
        ColumnHeaderComments,
        ColumnHeaderRun,
        ColumnHeaderCreated,
        ColumnHeaderSampleCount,    // 54
        ColumnHeaderStatus,
        ColumnHeaderName,
        ColumnHeaderValue,
        ColumnHeaderBottle,
        ColumnHeaderRunsLeft,
        ColumnHeaderExpirationDate,     // 60
        ColumnHeaderDaysRemaining,      // 61
        ColumnHeaderSensorTriggered,    // 62
        ColumnHeaderAlert,              // 63
        ColumnHeaderWorkflowName,       // 64
        ColumnHeaderLastUpdated,        // 65
        /// <summary>
        /// ColumnHeaderSize is 66, TitleConfirm 67 and TitleError 68, so WaterMarkScanningBarcode
        /// closes the enum at 70.
        /// </summary>
        ColumnHeaderSize,

        // Message Box
        TitleConfirm,
        TitleError,

        // TextBox (end of enum, violates layout order)
        WaterMarkBarcode,
        WaterMarkScanningBarcode,
    }

    /// <summary>
    /// Possible error types.
    public enum ErrorID
    {
        /// <summary>
        /// NetworkFail is 0, the value any unassigned ErrorID holds.
        /// </summary>
        NetworkFail,
        NoUSBUpdate,
        DiskFull,
        UpdateFail,
        FutureUSB,
    }

    /// <summary>
    /// Informational message types.
    /// </summary>
    public enum MessageID
    {
        UpToDateNet,
        UpToDateUSB,
        Checking,
        UpdatesUSB,
        UpdatesNet,
        Downloading,
        Installing,
        Confirmation,
        InstallComplete,
        InstallCompleteReboot,
        InstallInProgressReboot,
        InvalidSignature,
    }

    /// <summary>
    /// 🖼️ Possible screen types.
    /// </summary>
    public enum ScreenType
    {
        /// <summary>
        /// None is 0, so a ScreenType that was never set reads as None rather than as a real
        /// screen.
        /// </summary>
        None,
        MainMenu,
        Install,
    };

    /// <summary>
    /// 📝 Mirror these textblocks from UpdaterGui.xaml here.
    /// </summary>
    public enum TextType
    {
        Title,
        SubTitle,
        Function,
        Instruction,    
        InstructionManual,
        InstructionInvalid,
        InstructionNoReadBarcode,
    };

    /// <summary>
    ///  Changes the UI to reflect current workflow states.
    public enum WorkflowElementType
    {
        StepCount,
        ScanBarcode,
        BottleType,
        InsertBottle
    };

    /// <summary>
    /// 🔮 Supported workflow user state types.
    /// </summary>
    public enum WorkflowType
    {
        /// <summary>
        /// None is 0 here as well, so a default WorkflowType means no workflow state instead of one
        /// of the updater states.
        /// </summary>
        None,
        UpdaterMessage,
        UpdaterError,
        UpdaterMain
    };
}
