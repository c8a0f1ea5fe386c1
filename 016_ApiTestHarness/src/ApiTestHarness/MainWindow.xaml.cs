/*
 * Declares the state of a WPF window used to drive instrument libraries and devices by hand. It
 * holds compile-time constants for image size, filter color names, pixel ranges, channel and valve
 * counts, a motor delay and a wavelength range, plus library instances, acquisition results and
 * raw image buffer pointers. Most devices get a set of fields: an interface-typed handle, a bool
 * flag with Simulated in its name, and a string ending in Prepend. The rest are internal control
 * references grouped by tab, from system and power through analyzer, camera, stage, light engine,
 * fluidics, heaters, barcodes, pumps, magnets, temperatures and an optical power meter. Interface
 * and control fields start as null and bools as false until assigned, so any code reading them
 * must allow for that.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using nCounterHW.Shared.Types;
using TalviTo.AnalyzerLib;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using Colors = System.Windows.Media.Colors;
using DataGrid = System.Windows.Controls.DataGrid;
using GroupBox = System.Windows.Controls.GroupBox;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using MessageBox = System.Windows.MessageBox;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;

namespace ApiTestHarness
{
    public partial class MainWindow : Window
    {
        #region Const values
        /// <summary>
        /// Size of one image in pixels: 1920 × 1440 = 2,764,800 pixels, which is 2,764,800 bytes at
        /// one byte per pixel or 5,529,600 bytes at two bytes per pixel.
        /// </summary>
        private const int ImageWidth = 1920;
        private const int ImageHeight = 1440;

        /// <summary>
        /// Ten fixed filter names: four colors, one clear, three numbered shutters, one calibration
        /// and one indeterminate. Because they are const strings, they can be used directly as
        /// switch case labels.
        /// </summary>
        private const string EmissionFilterColorGreen = "GREEN";
        private const string EmissionFilterColorRed = "RED";
        private const string EmissionFilterColorBlue = "BLUE";
        private const string EmissionFilterColorYellow = "YELLOW";
        private const string EmissionFilterColorClear = "CLEAR";
        private const string EmissionFilterColorShutter1 = "SHUTTER_1";
        private const string EmissionFilterColorShutter2 = "SHUTTER_2";
        private const string EmissionFilterColorShutter3 = "SHUTTER_3";
        private const string EmissionFilterColorCalibration = "CALIBRATION";
        private const string EmissionFilterColorIndeterminate = "INDETERMINATE";

        /// <summary>
        /// Full-scale unsigned values for 8 and 16 bits, 2^8 − 1 and 2^16 − 1. Their ratio is
        /// exactly 257, since 65535 / 257 = 255.
        /// </summary>
        private const int MaxValue8Bit = 255;
        private const int MaxValue16Bit = 65535;
        /// <summary>
        /// Four matches the four per-channel control sets ch1 to ch4 on the camera tab and the four
        /// AcquiredImage controls with their Blue, Yellow, Green and Red labels on the analyzer
        /// tab.
        /// </summary>
        private const int NumChannels = 4;

        /// <summary>
        /// With this pause between consecutive moves, a run of 10 moves spends 9 × 20 = 180 ms
        /// waiting between them.
        /// </summary>
        private const int MotorTimingDelayBetweenMoves = 20; // ms
        /// <summary>
        /// Thirty-four matches the numbered check boxes Valves1CheckBox to Valves34CheckBox on the
        /// fluidics tab. ValvesAllCheckBox is a separate control and is not part of that count.
        /// </summary>
        private const int MaxNumValves = 34;

        /// <summary>
        /// Bounds for a wavelength value on the optical power meter tab, spanning 1100 − 350 = 750.
        /// Whether the ends themselves are allowed depends on the comparison that uses them.
        /// </summary>
        private const int OPM_WAVELENGTH_MIN = 350;
        private const int OPM_WAVELENGTH_MAX = 1100;
        #endregion Const values

        #region Members

        // library instances
        private AnalyzerLibrary _analyzerLib;
        /// <summary>
        /// Together with the analyzer library field above, these hold one instance per library
        /// area. They are not readonly, so they can be replaced after construction.
        /// </summary>
        private SystemLibrary _systemLib;
        private MicroFluidicsLibrary _microFluidicsLib;
        /// <summary>
        /// Tracker for LED usage. The light engine tab has start, stop, get and reset tracking
        /// buttons with labels for the data and its unit.
        /// </summary>
        private LedUsageTracker _ledUsageTracker;

        // results
        private AcquireResults _acquireResults;
        /// <summary>
        /// Holds raw IntPtr addresses. The garbage collector does not track memory behind an
        /// IntPtr, so keeping them in this list neither keeps that memory alive nor frees it.
        /// </summary>
        private List<IntPtr> _imageBufferPtrs;

        // local storage
        private bool _initialized;
        /// <summary>
        /// Keeps the result of the most recent bottle read in a field, so it stays available after
        /// the read that produced it has returned.
        /// </summary>
        private RESULT _lastBottleReadResult;

        // devices
        private TalviTo.DeviceInterfaces.IAirPump _vacuumPump;
        /// <summary>
        /// Flag and Prepend string for the vacuum pump handle above. The same set of three fields
        /// repeats below for the pressure pump, both liquid pumps and both heaters.
        /// </summary>
        private bool _vacuumSimulated;
        private string _vacuumPrepend;

        /// <summary>
        /// Uses the same IAirPump interface as the vacuum pump, so both handles accept any
        /// implementation of it.
        /// </summary>
        private TalviTo.DeviceInterfaces.IAirPump _pressurePump;
        private bool _pressureSimulated;
        private string _pressurePrepend;

        /// <summary>
        /// Valves get a flag and a Prepend string but no device handle field. The stage door,
        /// nest-in-park and drawer-to-clamp entries below follow the same pattern.
        /// </summary>
        private bool _valvesSimulated;
        private string _valvesPrepend;

        /// <summary>
        /// Both liquid pumps share the ILiquidPump interface, matching the two parallel buffer and
        /// immobilize control groups on the fluidics tab.
        /// </summary>
        private TalviTo.DeviceInterfaces.ILiquidPump _bufferPump;
        private bool _bufferPumpSimulated;
        private string _bufferPumpPrepend;

        private TalviTo.DeviceInterfaces.ILiquidPump _immobilizePump;
        private bool _immobilizePumpSimulated;
        private string _immobilizePumpPrepend;

        /// <summary>
        /// Both heaters use IThermal and correspond to the Heater1 and Heater2 groups on the heater
        /// tab and the two heater boxes on the power tab.
        /// </summary>
        private TalviTo.DeviceInterfaces.IThermal _heater1;
        private bool _heater1Simulated;
        private string _heater1Prepend;

        private TalviTo.DeviceInterfaces.IThermal _heater2;
        private bool _heater2Simulated;
        private string _heater2Prepend;

        /// <summary>
        /// Both magnet handles are declared together, ahead of their flags. The magnets tab has a
        /// single MagnetsSimulateCheckBox, while each magnet keeps its own Simulated flag.
        /// </summary>
        private TalviTo.DeviceInterfaces.ISingleAxisMotor _magnet1;
        private TalviTo.DeviceInterfaces.ISingleAxisMotor _magnet2;
        private bool _magnet1Simulated;
        private string _magnet1Prepend;

        private bool _magnet2Simulated;
        private string _magnet2Prepend;

        /// <summary>
        /// These three flag and Prepend pairs line up with the stage door, nest-in-park and
        /// drawer-to-clamp status buttons and labels on the sensors tab.
        /// </summary>
        private bool _stageDoorSimulated;
        private string _stageDoorPrepend;

        private bool _getNestInParkSimulated;
        private string _getNestInParkPrepend;

        private bool _drawerToClampSimulated;
        private string _drawerToClampPrepend;

        /// <summary>
        /// A flag with no Prepend string and no handle; the system tab has a
        /// simPowerManagerCheckBox with a matching name.
        /// </summary>
        private bool _simulatingPowerManager;

        #endregion Members

        #region Controls

        // system tab
        internal TabItem SystemTab;
        /// <summary>
        /// System lifecycle controls: activate, deactivate, reset and a firmware version request,
        /// with versionLabel to show the version.
        /// </summary>
        internal Button ActivateSystemButton;
        internal Button DeactivateSystemButton;
        internal Button SystemResetButton;
        internal Button GetFWVersionButton;
        internal Label versionLabel;
        /// <summary>
        /// One all-systems simulation box comes first, followed by six boxes for drawer, power
        /// manager, bottle manager, fan control, bottle reader and card reader.
        /// </summary>
        internal CheckBox simSystemAllCheckBox;
        internal CheckBox simDrawerCheckBox;
        internal CheckBox simPowerManagerCheckBox;
        internal CheckBox simBottleManagerCheckBox;
        internal CheckBox simFanControlCheckBox;
        internal CheckBox simBottleReaderCheckBox;
        internal CheckBox simCardReaderCheckBox;
        internal GroupBox SystemMethodsGroupBox;
        /// <summary>
        /// Analyzer lifecycle buttons in call order by name (initialize, start, stop, exit), plus a
        /// separate camera reset.
        /// </summary>
        internal Button initializeButton;
        internal Button startButton;
        internal Button stopButton;
        internal Button exitButton;
        internal Button resetCameraButton;
        /// <summary>
        /// One all-analyzer simulation box, then nine for camera, light engine, filter wheel, XY,
        /// Z, dichroic, sensor, clamp and optical power meter.
        /// </summary>
        internal CheckBox simAnalyzerAllCheckBox;
        internal CheckBox simCamCheckBox;
        internal CheckBox simLightEngineCheckBox;
        internal CheckBox simFilterWheelCheckBox;
        internal CheckBox simXyCheckBox;
        internal CheckBox simZCheckBox;
        internal CheckBox simDichroicCheckBox;
        internal CheckBox simSensorCheckBox;
        internal CheckBox simClampCheckBox;
        internal CheckBox simOpmBox;
        /// <summary>
        /// Load and unload, with readCardBarcodeCheckBox choosing whether a card barcode is read
        /// and cardBarcodeLabel showing it.
        /// </summary>
        internal Button loadButton;
        internal Button unloadButton;
        internal CheckBox readCardBarcodeCheckBox;
        internal Label cardBarcodeLabel;
        internal Button functionalStateCheckButton;
        internal Button doorStateButton;
        internal Label doorStateLabel;
        /// <summary>
        /// Emergency stop and override buttons sit next to the functional state and door state
        /// checks.
        /// </summary>
        internal Button EStopButton;
        internal Button overrideButton;
        /// <summary>
        /// Eight enable boxes: stage X and Y, two magnets, the buffer and immobilize pumps, the
        /// filter wheel and the dichroic.
        /// </summary>
        internal GroupBox EnableGroupBox;
        internal CheckBox StageXEnableCheckBox;
        internal CheckBox StageYEnableCheckBox;
        internal CheckBox Magnet1EnableCheckBox;
        internal CheckBox Magnet2EnableCheckBox;
        internal CheckBox BufferEnableCheckBox;
        internal CheckBox ImmobilizeEnableCheckBox;
        internal CheckBox FilterWheelEnableCheckBox;
        internal CheckBox DichroicEnableCheckBox;

        // power tab
        internal TabItem powerTab;
        /// <summary>
        /// Two bulk buttons, all on and all off, followed by seventeen power check boxes, one per
        /// named part.
        /// </summary>
        internal Button enableAllPowerButton;
        internal Button disableAllPowerButton;
        internal CheckBox Barcode1CheckBox;
        internal CheckBox Barcode2CheckBox;
        internal CheckBox ClampCheckBox;
        internal CheckBox CameraCheckBox;
        internal CheckBox DichroicCheckBox;
        internal CheckBox IlluminationCheckBox;
        internal CheckBox XYMotorsCheckBox;
        internal CheckBox NPointControllerCheckBox;
        internal CheckBox BufferPumpCheckBox;
        internal CheckBox CardManifoldCheckBox;
        internal CheckBox Heater1CheckBox;
        internal CheckBox Heater2CheckBox;
        internal CheckBox ImmobilizePumpCheckBox;
        internal CheckBox PumpManifoldCheckBox;
        internal CheckBox PressurePumpCheckBox;
        internal CheckBox VacuumPumpCheckBox;
        internal CheckBox LogoCheckBox;

        // analyzer tab
        internal TabItem analyzerTab;
        /// <summary>
        /// Two autofocus modes: one takes an explicit minimum and maximum, the other a single range
        /// value.
        /// </summary>
        internal GroupBox minMaxAutofocusGroupBox;
        internal TextBox afMinTextBox;
        internal TextBox afMaxTextBox;
        internal Button minMaxAutofocusButton;
        internal GroupBox rangeAutofocusGroupBox;
        internal TextBox afRangeTextBox;
        internal Button rangeAutofocusButton;
        internal GroupBox imagingGroupBox;
        /// <summary>
        /// Target X, Y and Z for an acquisition, with moveCheckBox choosing whether to move there
        /// first.
        /// </summary>
        internal TextBox nextXTextBox;
        internal TextBox nextYTextBox;
        internal TextBox nextZTextBox;
        internal Button acquireButton;
        internal CheckBox moveCheckBox;
        /// <summary>
        /// Four image controls numbered 1 to 4 sit beside labels ordered Blue, Yellow, Green, Red.
        /// </summary>
        internal Image AcquiredImage1;
        internal Image AcquiredImage2;
        internal Image AcquiredImage3;
        internal Image AcquiredImage4;
        internal Label AcquiredImageBlueLabel;
        internal Label AcquiredImageYellowLabel;
        internal Label AcquiredImageGreenLabel;
        internal Label AcquiredImageRedLabel;
        /// <summary>
        /// Button for saving the acquired images.
        /// </summary>
        internal Button SaveImagesButton;

        // camera tab
        internal TabItem cameraTab;
        internal GroupBox CameraParametersGroupBox;
        /// <summary>
        /// Binning choice for the camera itself, separate from afBinningCombo used for autofocus.
        /// </summary>
        internal ComboBox cameraBinningCombo;
        internal GroupBox CameraTestGroupBox;
        /// <summary>
        /// Iteration counts for repeated acquisition and autofocus, with exposure text boxes for
        /// 1X1 and 4X4.
        /// </summary>
        internal NumericUpDown AcquisitionIterationSpinner;
        internal TextBox Exposure1X1TextBox;
        internal NumericUpDown AutofocusIterationSpinner;
        internal TextBox Exposure4X4TextBox;
        /// <summary>
        /// Autofocus settings: binning, Led, Ex and Em colors, scoring method, exposure, Z step and
        /// LED intensity.
        /// </summary>
        internal ComboBox afBinningCombo;
        internal ComboBox afLedColorCombo;
        internal ComboBox afExColorCombo;
        internal ComboBox afEmColorCombo;
        internal ComboBox afScoringMethodCombo;
        internal NumericUpDown afExposureSpinner;
        internal NumericUpDown afZStepSpinner;
        internal NumericUpDown afLedIntensitySpinner;
        /// <summary>
        /// Channel 1 uses six controls: Led, Ex and Em color combos plus exposure, Z offset and LED
        /// intensity. Channels 2, 3 and 4 repeat the same six, one set per NumChannels.
        /// </summary>
        internal ComboBox ch1LedColorCombo;
        internal ComboBox ch1ExColorCombo;
        internal ComboBox ch1EmColorCombo;
        internal NumericUpDown ch1ExposureSpinner;
        internal NumericUpDown ch1ZOffsetSpinner;
        internal NumericUpDown ch1LedIntensitySpinner;
        internal ComboBox ch2LedColorCombo;
        internal ComboBox ch2ExColorCombo;
        internal ComboBox ch2EmColorCombo;
        internal NumericUpDown ch2ExposureSpinner;
        internal NumericUpDown ch2ZOffsetSpinner;
        internal NumericUpDown ch2LedIntensitySpinner;
        internal ComboBox ch3LedColorCombo;
        internal ComboBox ch3ExColorCombo;
        internal ComboBox ch3EmColorCombo;
        internal NumericUpDown ch3ExposureSpinner;
        internal NumericUpDown ch3ZOffsetSpinner;
        internal NumericUpDown ch3LedIntensitySpinner;
        internal TabItem ch3ExposureSpinner1;
        internal ComboBox ch4LedColorCombo;
        internal ComboBox ch4ExColorCombo;
        internal ComboBox ch4EmColorCombo;
        internal NumericUpDown ch4ExposureSpinner;
        internal NumericUpDown ch4ZOffsetSpinner;
        internal NumericUpDown ch4LedIntensitySpinner;
        /// <summary>
        /// Camera data group, showing the camera temperature.
        /// </summary>
        internal GroupBox CameraDataGroupBox;
        internal Label CameraTemperatureLabel;

        // xyz table tab
        internal TabItem xyzTableTab;
        /// <summary>
        /// Safe position and stage initialization apply to the stage as a whole, not to a single
        /// axis.
        /// </summary>
        internal Button safePositionButton;
        internal Button initializeStageButton;
        /// <summary>
        /// X axis controls: enable and is-enabled query, a start-move with a separate wait, a
        /// combined move-to, Where and WhereNow queries each with its own text box, a limits query
        /// filling negative and positive boxes, and homing.
        /// </summary>
        internal Button xEnableButton;
        internal Button xIsEnabledButton;
        internal Button xStartMoveToButton;
        internal Button xMoveWaitButton;
        internal Button xMoveToButton;
        internal Button xWhereButton;
        internal Button xWhereNowButton;
        internal TextBox xPositionTextBox;
        internal TextBox xWhereTextBox;
        internal TextBox xWhereNowTextBox;
        internal TextBox xIsEnabledTextBox;
        internal Button xLimitsButton;
        internal TextBox xNegLimitTextBox;
        internal TextBox xPosLimitTextBox;
        internal Button xHomeButton;
        /// <summary>
        /// The Y axis repeats the X axis set control for control.
        /// </summary>
        internal Button yEnableButton;
        internal Button yIsEnabledButton;
        internal Button yStartMoveToButton;
        internal Button yMoveWaitButton;
        internal Button yMoveToButton;
        internal Button yWhereButton;
        internal Button yWhereNowButton;
        internal TextBox yPositionTextBox;
        internal TextBox yWhereTextBox;
        internal TextBox yWhereNowTextBox;
        internal TextBox yIsEnabledTextBox;
        internal Button yLimitsButton;
        internal TextBox yNegLimitTextBox;
        internal TextBox yPosLimitTextBox;
        internal Button yHomeButton;
        /// <summary>
        /// The Z axis repeats the same set; its start-move and wait controls are named without the
        /// Button suffix.
        /// </summary>
        internal Button zEnableButton;
        internal Button zIsEnabledButton;
        internal Button zStartMoveTo;
        internal Button zMoveWait;
        internal Button zMoveToButton;
        internal Button zWhereButton;
        internal Button zWhereNowButton;
        internal TextBox zPositionTextBox;
        internal TextBox zWhereTextBox;
        internal TextBox zWhereNowTextBox;
        internal TextBox zIsEnabledTextBox;
        internal Button zLimitsButton;
        internal TextBox zNegLimitTextBox;
        internal TextBox zPosLimitTextBox;
        internal Button zHomeButton;
        /// <summary>
        /// One test group per axis, each with its own iteration count.
        /// </summary>
        internal GroupBox XAxisTestGroupBox;
        internal NumericUpDown XAxisIterationSpinner;
        internal GroupBox YAxisTestGroupBox;
        internal NumericUpDown YAxisIterationSpinner;
        internal GroupBox ZAxisTestGroupBox;
        internal NumericUpDown ZAxisIterationSpinner;

        // light engine tab
        internal TabItem lightEngineTab;
        /// <summary>
        /// Filter color selection, with set and get buttons.
        /// </summary>
        internal ComboBox FilterColorComboBox;
        internal Button SetColor;
        internal Button GetColor;
        /// <summary>
        /// Separate iteration counts for filter wheel and LED tests.
        /// </summary>
        internal NumericUpDown FwIterationSpinner;
        internal NumericUpDown LEDIterationSpinner;
        internal Label LEDTrackingLabel;
        internal Button StartTrackingButton;
        internal Button StopTrackingButton;
        internal Button GetTrackingButton;
        internal Button ResetTrackingButton;
        internal Label TrackingDataLabel;
        internal Label TrackingDataUnitLabel;
        /// <summary>
        /// Four radio buttons for red, green, blue or LEDs off, followed by three whose names
        /// contain LedEnable.
        /// </summary>
        internal RadioButton RedRadioButton;
        internal RadioButton GreenRadioButton;
        internal RadioButton BlueRadioButton;
        internal RadioButton LEDsOffRadioButton;
        internal RadioButton BlueLedEnableRadioButton;
        internal RadioButton RedLedEnableRadioButton;
        internal RadioButton GreenLedEnableRadioButton;

        // clamp tab
        internal TabItem clampTab;
        /// <summary>
        /// Clamp status, open, close, and an open-with-move variant.
        /// </summary>
        internal Label clampStatusLabel;
        internal Button getClampStatusButton;
        internal Button openClampButton;
        internal Button closeClampButton;
        internal Button openClampWithMoveButton;

        // dichroic tab
        internal TabItem dichroicTab;
        /// <summary>
        /// The dichroic tab has only an iteration spinner.
        /// </summary>
        internal NumericUpDown DichroicIterationSpinner;

        // sensors tab
        internal TabItem sensorsTab;
        /// <summary>
        /// Status buttons for the stage door, nest in park and drawer to clamp, plus jam sensor
        /// read and tare, each with a label.
        /// </summary>
        internal Button GetStageDoorStatus;
        internal Button GetNestInParkStatus;
        internal Button DrawerToClampStatus;
        internal Button ReadJamSensor;
        internal Button TareJamSensor;
        internal Label NestInParkStatusLabel;
        internal Label DrawerToClampStatusLabel;
        internal Label StageDoorStatusLabel;
        internal Label JamSensorStatusLabel;
        /// <summary>
        /// BottleComboBox picks which bottle the low and present checks apply to; the waste bottle
        /// full check has its own button and label.
        /// </summary>
        internal ComboBox BottleComboBox;
        internal Button GetBottleLowStatus;
        internal Button GetBottlePresentStatus;
        internal Label BottleLowStatusLabel;
        internal Label BottlePresentStatusLabel;
        internal Button GetWasteBottleFullStatus;
        internal Label WasteBottleFullStatusLabel;

        // fluidics tab
        internal TabItem fluidicsTab;
        /// <summary>
        /// A create box and an all box come before the 34 numbered valve boxes, the count held in
        /// MaxNumValves.
        /// </summary>
        internal CheckBox ValvesCreateCheckBox;
        internal CheckBox ValvesAllCheckBox;
        internal CheckBox Valves1CheckBox;
        internal CheckBox Valves2CheckBox;
        internal CheckBox Valves3CheckBox;
        internal CheckBox Valves4CheckBox;
        internal CheckBox Valves5CheckBox;
        internal CheckBox Valves6CheckBox;
        internal CheckBox Valves7CheckBox;
        internal CheckBox Valves8CheckBox;
        internal CheckBox Valves9CheckBox;
        internal CheckBox Valves10CheckBox;
        internal CheckBox Valves11CheckBox;
        internal CheckBox Valves12CheckBox;
        internal CheckBox Valves13CheckBox;
        internal CheckBox Valves14CheckBox;
        internal CheckBox Valves15CheckBox;
        internal CheckBox Valves16CheckBox;
        internal CheckBox Valves17CheckBox;
        internal CheckBox Valves18CheckBox;
        internal CheckBox Valves19CheckBox;
        internal CheckBox Valves20CheckBox;
        internal CheckBox Valves21CheckBox;
        internal CheckBox Valves22CheckBox;
        internal CheckBox Valves23CheckBox;
        internal CheckBox Valves24CheckBox;
        internal CheckBox Valves25CheckBox;
        internal CheckBox Valves26CheckBox;
        internal CheckBox Valves27CheckBox;
        internal CheckBox Valves28CheckBox;
        internal CheckBox Valves29CheckBox;
        internal CheckBox Valves30CheckBox;
        internal CheckBox Valves31CheckBox;
        internal CheckBox Valves32CheckBox;
        internal CheckBox Valves33CheckBox;
        internal CheckBox Valves34CheckBox;
        /// <summary>
        /// Set and get for valve states, with active and inactive valves shown in two text boxes.
        /// </summary>
        internal Button SetValves;
        internal Button GetValves;
        internal TextBox ActiveValvesTextBox;
        internal TextBox InactiveValvesTextBox;
        /// <summary>
        /// Buffer pump group: create, delete and init, dispense and wait options, velocity and
        /// volume inputs, a delay spinner, and queries for state, position and info.
        /// </summary>
        internal CheckBox BufferPumpCreateCheckBox;
        internal Button BufferPumpCreateButton;
        internal Button BufferPumpDeleteButton;
        internal Button BufferPumpInitButton;
        internal CheckBox BufferPumpDispenseCheckBox;
        internal CheckBox BufferPumpWaitCheckBox;
        internal TextBox BufferPumpVelocityTextBox;
        internal TextBox BufferPumpVolumeTextBox;
        internal NumericUpDown BufferPumpDelaySpinner;
        internal Button BufferPumpStateButton;
        internal Label BufferPumpStateLabel;
        internal Button BufferPumpWaitButton;
        internal Button BufferPumpGoButton;
        internal Button BufferPumpWhereNowButton;
        internal Label BufferPumpWhereNowLabel;
        internal Button BufferPumpInfoButton;
        /// <summary>
        /// Labels for the pressure and temperature reported for the buffer pump.
        /// </summary>
        internal Label BufferPsiLabel;
        internal Label BufferTempCLabel;
        /// <summary>
        /// The immobilize pump group mirrors the buffer pump group one for one.
        /// </summary>
        internal CheckBox ImmobilizePumpCreateCheckBox;
        internal Button ImmobilizePumpCreateButton;
        internal Button ImmobilizePumpDeleteButton;
        internal Button ImmobilizePumpInitButton;
        internal CheckBox ImmobilizePumpDispenseCheckBox;
        internal CheckBox ImmobilizePumpWaitCheckBox;
        internal TextBox ImmobilizePumpVelocityTextBox;
        internal TextBox ImmobilizePumpVolumeTextBox;
        internal NumericUpDown ImmobilizePumpDelaySpinner;
        internal Button ImmobilizePumpStateButton;
        internal Label ImmobilizePumpStateLabel;
        internal Button ImmobilizePumpWaitButton;
        internal Button ImmobilizePumpGoButton;
        internal Button ImmobilizePumpWhereNowButton;
        internal Label ImmobilizePumpWhereNowLabel;
        internal Button ImmobilizePumpInfoButton;
        internal Label ImmobilizePsiLabel;
        internal Label ImmobilizeTempCLabel;

        // heater tab
        internal TabItem heaterTab;
        /// <summary>
        /// Heater 1: create and delete with a create box, init and close, a set-temperature
        /// spinner, get, and a check with its own spinner.
        /// </summary>
        internal Button Heater1CreateButton;
        internal Button Heater1DeleteButton;
        internal CheckBox Heater1CreateCheckBox;
        internal Button Heater1InitButton;
        internal Button Heater1CloseButton;
        internal NumericUpDown Heater1SetTempSpinner;
        internal Button Heater1SetTempButton;
        internal Button Heater1GetTempButton;
        internal Button Heater1CheckTempButton;
        internal NumericUpDown Heater1CheckTempSpinner;
        /// <summary>
        /// Heater 2 mirrors heater 1 one for one.
        /// </summary>
        internal Button Heater2CreateButton;
        internal Button Heater2DeleteButton;
        internal CheckBox Heater2CreateCheckBox;
        internal Button Heater2InitButton;
        internal Button Heater2CloseButton;
        internal NumericUpDown Heater2SetTempSpinner;
        internal Button Heater2SetTempButton;
        internal Button Heater2GetTempButton;
        internal Button Heater2CheckTempButton;
        internal NumericUpDown Heater2CheckTempSpinner;

        // barcode tab
        internal TabItem barcodeTab;
        /// <summary>
        /// Bottle barcode read, show and cancel, and card barcode read and reset, each reader with
        /// its own text label.
        /// </summary>
        internal Button ReadBottleBarcodeButton;
        internal Button ShowReadBottleBarcodeButton;
        internal Button CancelBottleBarcodeButton;
        internal Label BottleReaderText;
        internal Button ReadCardBarcodeButton;
        internal Button ResetCardBarcodeButton;
        internal Label CardReaderText;

        // pumps tab
        internal TabItem pumpsTab;
        /// <summary>
        /// Vacuum pump: simulate box, create, delete, init, enable, disable and state, with
        /// pressure and enable labels. The pressure pump group below matches it.
        /// </summary>
        internal CheckBox VacuumPumpSimulateCheckBox;
        internal Button VacuumPumpCreateButton;
        internal Button VacuumPumpDeleteButton;
        internal Button VacuumPumpInitButton;
        internal Button VacuumPumpEnableButton;
        internal Button VacuumPumpDisableButton;
        internal Button VacuumPumpStateButton;
        internal Label VacuumPumpPressureLabel;
        internal Label VacuumPumpEnableLabel;
        internal CheckBox PressurePumpSimulateCheckBox;
        internal Button PressurePumpCreateButton;
        internal Button PressurePumpDeleteButton;
        internal Button PressurePumpInitButton;
        internal Button PressurePumpEnableButton;
        internal Button PressurePumpDisableButton;
        internal Button PressurePumpStateButton;
        internal Label PressurePumpPressureLabel;
        internal Label PressurePumpEnableLabel;

        // magnets tab
        internal TabItem magnetsTab;
        /// <summary>
        /// Magnet 1: create, delete and init, position and velocity inputs, a delay, an
        /// absolute-motion box, and a motion button. Magnet 2 has the same controls.
        /// </summary>
        internal CheckBox MagnetsSimulateCheckBox;
        internal Button Magnet1CreateButton;
        internal Button Magnet1DeleteButton;
        internal Button Magnet1InitButton;
        internal TextBox Magnet1Position;
        internal NumericUpDown Magnet1DelaySpinner;
        internal CheckBox Magnet1AbsoluteMotionCheckBox;
        internal TextBox Magnet1Velocity;
        internal Button Magnet1MotionButton;
        internal Button Magnet2CreateButton;
        internal Button Magnet2DeleteButton;
        internal Button Magnet2InitButton;
        internal TextBox Magnet2Position;
        internal NumericUpDown Magnet2DelaySpinner;
        internal CheckBox Magnet2AbsoluteMotionCheckBox;
        internal Button Magnet2MotionButton;
        internal TextBox Magnet2Velocity;

        // temperature tab
        internal TabItem temperatureTab;
        /// <summary>
        /// Six temperature labels, followed by three fan boxes: two whose names end in High and one
        /// in On.
        /// </summary>
        internal Label CardManifoldTemperatureLabel;
        internal Label PumpManifoldTemperatureLabel;
        internal Label IlluminationTemperatureLabel;
        internal Label YMotionTemperatureLabel;
        internal Label HmxTemperatureLabel;
        internal Label SystemInterfaceTemperatureLabel;
        internal CheckBox Fan1High;
        internal CheckBox Fan2On;
        internal CheckBox Fan3High;

        // optical power meter tab
        internal TabItem opmTab;
        /// <summary>
        /// Ambient baseline, per-color measurements and a remeasure, with labels for measured
        /// wavelength and power.
        /// </summary>
        internal Button AmbientBaselineButton;
        internal Button MeasureRedButton;
        internal Button MeasureGreenButton;
        internal Button MeasureBlueButton;
        internal Button ReMeasureLedButton;
        internal Label OpmMeasuredWavelengthLabel;
        internal Label OpmMeasuredPowerLabel;
        /// <summary>
        /// A calibration point takes a reference wavelength, a reference power and a measured
        /// power; clear and read act on stored points.
        /// </summary>
        internal Button WriteOpmCalibrationPointButton;
        internal Label OpmCalRefWavelengthLabel;
        internal TextBox OpmCalRefWavelengthTextBox;
        internal Label OpmCalRefPowerLabel;
        internal TextBox OpmCalRefPowerTextBox;
        internal Label OpmCalOpmMeasuredPowerLabel;
        internal TextBox OpmCalMeasuredPowerTextBox;
        internal Button ClearOpmCalibrationPointButton;
        internal Button ReadOpmCalibrationPointButton;
        /// <summary>
        /// Six radio buttons, a low and a high for each of red, green and blue.
        /// </summary>
        internal RadioButton OpmRedLowRadioButton;
        internal RadioButton OpmRedHighRadioButton;
        internal RadioButton OpmGreenLowRadioButton;
        internal RadioButton OpmGreenHighRadioButton;
        internal RadioButton OpmBlueLowRadioButton;
        internal RadioButton OpmBlueHighRadioButton;
        /// <summary>
        /// Config write and write set use the wavelength and responsivity text boxes, and read
        /// shows the stored values in two labels.
        /// </summary>
        internal Button WriteOpmConfigButton;
        internal Button WriteOpmConfigSetButton;
        internal TextBox OpmWavelengthConfigTextBox;
        internal TextBox OpmResponsivityConfigTextBox;
        internal Button ReadOpmConfigButton;
        internal Label StoredWavelengthLabel;
        internal Label StoredResponsivityLabel;
        internal Button ClearOpmResponsivityConfigButton;
        /// <summary>
        /// Date and serial number config each have a write with its input and a separate read.
        /// </summary>
        internal Button WriteOpmDateConfigButton;
        internal DatePicker OpmConfigDatePicker;
        internal Button ReadDateConfigButton;
        internal Button WriteOpmSerialNumberConfigButton;
        internal TextBox OpmSerialNumberConfigTextBox;
        internal Button ReadSerialNumberConfigButton;

        // status
        internal TextBox StatusTextBox;

        #endregion Controls
    }
}
