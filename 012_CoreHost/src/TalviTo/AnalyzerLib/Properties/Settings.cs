// Settings of TalviTo.AnalyzerLib: the generated Settings.Designer.cs is missing from the first commit.
// Only the settings the code reads; the defaults stand until DllAppConfigFile.Update loads the
// instrument's configuration (ConfigurationPath in the exe's app.config) over them.
namespace TalviTo.AnalyzerLib.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// A single shared instance. The Synchronized wrapper lets several threads read it
        /// concurrently.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the same instance on every call, so all readers see the same loaded values.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped, so the value is read-only at runtime and has no setter. The
        /// attribute default applies only when the loaded configuration has no entry. For every
        /// property here, the indexer key must equal the property name or the lookup throws
        /// SettingsPropertyNotFoundException. The cast must also equal the declared type, because
        /// unboxing to any other type throws InvalidCastException.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float CameraAutoExposureDefault {
            get {
                return ((float)(this["CameraAutoExposureDefault"]));
            }
        }
        /// <summary>
        /// A short, so a configured value must fit in −32768 to 32767.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public short CameraAutoFocusBinning {
            get {
                return ((short)(this["CameraAutoFocusBinning"]));
            }
        }
        /// <summary>
        /// Colour name kept as plain text, which settings loading does not check against any list.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GREEN")]
        public string CameraAutoFocusEmissionFilterColor {
            get {
                return ((string)(this["CameraAutoFocusEmissionFilterColor"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public float CameraAutoFocusExposureTime {
            get {
                return ((float)(this["CameraAutoFocusExposureTime"]));
            }
        }
        /// <summary>
        /// Also plain text, and independent of the emission filter colour: the defaults differ
        /// (GREENYELLOW versus GREEN).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GREENYELLOW")]
        public string CameraAutoFocusLightColor {
            get {
                return ((string)(this["CameraAutoFocusLightColor"]));
            }
        }
        /// <summary>
        /// A byte, so only 0 to 255 can be configured. Reading a larger configured value fails.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public byte CameraAutoFocusLightIntensity {
            get {
                return ((byte)(this["CameraAutoFocusLightIntensity"]));
            }
        }
        /// <summary>
        /// An int code rather than an enum, so loading accepts any integer.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CameraAutoFocusScoringMethod {
            get {
                return ((int)(this["CameraAutoFocusScoringMethod"]));
            }
        }
        /// <summary>
        /// A double, while the other autofocus numbers are float, short, byte or int.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double CameraAutoFocusStepSize {
            get {
                return ((double)(this["CameraAutoFocusStepSize"]));
            }
        }
        /// <summary>
        /// Brightness, frame rate, gain, gamma, sharpness, temperature and trigger delay all
        /// default to 1.0 until configured.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraBrightnessDefault {
            get {
                return ((float)(this["CameraBrightnessDefault"]));
            }
        }
        /// <summary>
        /// Retry count. NPointDetectionRetries has the same default of 3.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int CameraDetectionRetries {
            get {
                return ((int)(this["CameraDetectionRetries"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraFrameRateDefault {
            get {
                return ((float)(this["CameraFrameRateDefault"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraGainDefault {
            get {
                return ((float)(this["CameraGainDefault"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraGammaDefault {
            get {
                return ((float)(this["CameraGammaDefault"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int CameraImageBufferQueueSize {
            get {
                return ((int)(this["CameraImageBufferQueueSize"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraSharpnessDefault {
            get {
                return ((float)(this["CameraSharpnessDefault"]));
            }
        }
        /// <summary>
        /// Milliseconds per the suffix, so the default 1000 is one second.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int CameraShutterDefaultMs {
            get {
                return ((int)(this["CameraShutterDefaultMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraTemperatureDefault {
            get {
                return ((float)(this["CameraTemperatureDefault"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float CameraTriggerDelayDefault {
            get {
                return ((float)(this["CameraTriggerDelayDefault"]));
            }
        }
        /// <summary>
        /// The name of a bit-rate constant stored as text rather than as a number, so loading does
        /// not validate it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_BITRATE_1_Mbit_per_sec")]
        public string CanNetworkBitRate {
            get {
                return ((string)(this["CanNetworkBitRate"]));
            }
        }
        /// <summary>
        /// Port name kept as text; loading does not check it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("copley0")]
        public string CanNetworkPort {
            get {
                return ((string)(this["CanNetworkPort"]));
            }
        }
        /// <summary>
        /// Micrometres per the Um suffix. The clamping, open, park and safe positions all default
        /// to 0 on X, Y and Z, so they coincide until configured.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ClampingPositionXUm {
            get {
                return ((double)(this["ClampingPositionXUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ClampingPositionYUm {
            get {
                return ((double)(this["ClampingPositionYUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ClampingPositionZUm {
            get {
                return ((double)(this["ClampingPositionZUm"]));
            }
        }
        /// <summary>
        /// Acceleration and deceleration both default to 5000 on every axis, so the default ramps
        /// up and down at the same rate.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double DichroicAcceleration {
            get {
                return ((double)(this["DichroicAcceleration"]));
            }
        }
        /// <summary>
        /// The default node numbers are X 1, Y 2, filter wheel 7 and dichroic 8, all distinct. A
        /// short holds each one.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public short DichroicCanNode {
            get {
                return ((short)(this["DichroicCanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double DichroicDeceleration {
            get {
                return ((double)(this["DichroicDeceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double DichroicHomeAcceleration {
            get {
                return ((double)(this["DichroicHomeAcceleration"]));
            }
        }
        /// <summary>
        /// Homing method name stored as text. X, Y, filter wheel and dichroic all default to the
        /// same one.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string DichroicHomeMethod {
            get {
                return ((string)(this["DichroicHomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DichroicHomeTimeoutMs {
            get {
                return ((int)(this["DichroicHomeTimeoutMs"]));
            }
        }
        /// <summary>
        /// The fast homing speed defaults to ten times the slow one (1000 versus 100) on every
        /// axis.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double DichroicHomeVelocityFast {
            get {
                return ((double)(this["DichroicHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double DichroicHomeVelocitySlow {
            get {
                return ((double)(this["DichroicHomeVelocitySlow"]));
            }
        }
        /// <summary>
        /// The default jerk of 50000 is ten times the default acceleration of 5000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double DichroicJerk {
            get {
                return ((double)(this["DichroicJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double DichroicLead {
            get {
                return ((double)(this["DichroicLead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DichroicMoveTimeoutMs {
            get {
                return ((int)(this["DichroicMoveTimeoutMs"]));
            }
        }
        /// <summary>
        /// The negative and positive limits both default to 0 µm. Only the loaded configuration
        /// gives them a span.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DichroicNegativeSoftwareLimitUm {
            get {
                return ((double)(this["DichroicNegativeSoftwareLimitUm"]));
            }
        }
        /// <summary>
        /// Positions 1 to 3 default to 0, 1000 and 2000, evenly spaced 1000 apart.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DichroicPosition1 {
            get {
                return ((double)(this["DichroicPosition1"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double DichroicPosition2 {
            get {
                return ((double)(this["DichroicPosition2"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public double DichroicPosition3 {
            get {
                return ((double)(this["DichroicPosition3"]));
            }
        }
        /// <summary>
        /// The default error window of 100 is twice the warn window of 50. The X, Y and filter
        /// wheel windows use the same pair.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double DichroicPositionErrorWindow {
            get {
                return ((double)(this["DichroicPositionErrorWindow"]));
            }
        }
        /// <summary>
        /// The default indices Blue 1, Green 2 and Red 3 match the suffixes of DichroicPosition1 to
        /// DichroicPosition3.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DichroicPositionIndexBlue {
            get {
                return ((int)(this["DichroicPositionIndexBlue"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int DichroicPositionIndexGreen {
            get {
                return ((int)(this["DichroicPositionIndexGreen"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int DichroicPositionIndexRed {
            get {
                return ((int)(this["DichroicPositionIndexRed"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double DichroicPositionWarnWindow {
            get {
                return ((double)(this["DichroicPositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DichroicPositiveSoftwareLimitUm {
            get {
                return ((double)(this["DichroicPositiveSoftwareLimitUm"]));
            }
        }
        /// <summary>
        /// A one-second delay after a move by default, separate from the short SettlingTime value
        /// below.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DichroicPostMoveSettlingDelayMs {
            get {
                return ((int)(this["DichroicPostMoveSettlingDelayMs"]));
            }
        }
        /// <summary>
        /// Profile name stored as text. Every axis defaults to the same one.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string DichroicProfileType {
            get {
                return ((string)(this["DichroicProfileType"]));
            }
        }
        /// <summary>
        /// A short with no unit in its name, unlike the Ms settings. The default of 10 matches the
        /// settling window.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short DichroicSettlingTime {
            get {
                return ((short)(this["DichroicSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double DichroicSettlingWindow {
            get {
                return ((double)(this["DichroicSettlingWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double DichroicVelocity {
            get {
                return ((double)(this["DichroicVelocity"]));
            }
        }
        /// <summary>
        /// No unit suffix, unlike the Um position settings.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DrawerMagnetToParkOffset {
            get {
                return ((double)(this["DrawerMagnetToParkOffset"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double FilterWheelAcceleration {
            get {
                return ((double)(this["FilterWheelAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public short FilterWheelCanNode {
            get {
                return ((short)(this["FilterWheelCanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double FilterWheelDeceleration {
            get {
                return ((double)(this["FilterWheelDeceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double FilterWheelHomeAcceleration {
            get {
                return ((double)(this["FilterWheelHomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string FilterWheelHomeMethod {
            get {
                return ((string)(this["FilterWheelHomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int FilterWheelHomeTimeoutMs {
            get {
                return ((int)(this["FilterWheelHomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double FilterWheelHomeVelocityFast {
            get {
                return ((double)(this["FilterWheelHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double FilterWheelHomeVelocitySlow {
            get {
                return ((double)(this["FilterWheelHomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double FilterWheelJerk {
            get {
                return ((double)(this["FilterWheelJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double FilterWheelLead {
            get {
                return ((double)(this["FilterWheelLead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int FilterWheelMoveTimeoutMs {
            get {
                return ((int)(this["FilterWheelMoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FilterWheelNegativeSoftwareLimitUm {
            get {
                return ((double)(this["FilterWheelNegativeSoftwareLimitUm"]));
            }
        }
        /// <summary>
        /// Wheel positions are given as a start and a step (0 and 1000), not as a list like the
        /// dichroic positions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FilterWheelPosition0 {
            get {
                return ((double)(this["FilterWheelPosition0"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double FilterWheelPositionDelta {
            get {
                return ((double)(this["FilterWheelPositionDelta"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double FilterWheelPositionErrorWindow {
            get {
                return ((double)(this["FilterWheelPositionErrorWindow"]));
            }
        }
        /// <summary>
        /// The default indices Clear 0, Blue 1, Green 2, Red 3, Yellow 4 and ND 5 cover 0 to 5 with
        /// no repeats.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int FilterWheelPositionIndexBlue {
            get {
                return ((int)(this["FilterWheelPositionIndexBlue"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FilterWheelPositionIndexClear {
            get {
                return ((int)(this["FilterWheelPositionIndexClear"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int FilterWheelPositionIndexGreen {
            get {
                return ((int)(this["FilterWheelPositionIndexGreen"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int FilterWheelPositionIndexND {
            get {
                return ((int)(this["FilterWheelPositionIndexND"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int FilterWheelPositionIndexRed {
            get {
                return ((int)(this["FilterWheelPositionIndexRed"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int FilterWheelPositionIndexYellow {
            get {
                return ((int)(this["FilterWheelPositionIndexYellow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double FilterWheelPositionWarnWindow {
            get {
                return ((double)(this["FilterWheelPositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FilterWheelPositiveSoftwareLimitUm {
            get {
                return ((double)(this["FilterWheelPositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string FilterWheelProfileType {
            get {
                return ((string)(this["FilterWheelProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short FilterWheelSettlingTime {
            get {
                return ((short)(this["FilterWheelSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double FilterWheelSettlingWindow {
            get {
                return ((double)(this["FilterWheelSettlingWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double FilterWheelVelocity {
            get {
                return ((double)(this["FilterWheelVelocity"]));
            }
        }
        /// <summary>
        /// A plain int with no unit suffix. Delta1 and Delta2 default to 100 and 200.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int FilterWheelWaitAfterDelta1 {
            get {
                return ((int)(this["FilterWheelWaitAfterDelta1"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int FilterWheelWaitAfterDelta2 {
            get {
                return ((int)(this["FilterWheelWaitAfterDelta2"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int InitializeChannelTimeoutMs {
            get {
                return ((int)(this["InitializeChannelTimeoutMs"]));
            }
        }
        /// <summary>
        /// A bare file name with no directory part.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LedUsage.xml")]
        public string LedUsageDataFileName {
            get {
                return ((string)(this["LedUsageDataFileName"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LoadJogXUm {
            get {
                return ((double)(this["LoadJogXUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int NPointDetectionRetries {
            get {
                return ((int)(this["NPointDetectionRetries"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double OpenPositionXUm {
            get {
                return ((double)(this["OpenPositionXUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double OpenPositionYUm {
            get {
                return ((double)(this["OpenPositionYUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double OpenPositionZUm {
            get {
                return ((double)(this["OpenPositionZUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ParkPositionXUm {
            get {
                return ((double)(this["ParkPositionXUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ParkPositionYUm {
            get {
                return ((double)(this["ParkPositionYUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ParkPositionZUm {
            get {
                return ((double)(this["ParkPositionZUm"]));
            }
        }
        /// <summary>
        /// The pre- and post-acquire timeouts both default to 1000 ms.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int PostAcquireTimeoutMs {
            get {
                return ((int)(this["PostAcquireTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int PreAcquireTimeoutMs {
            get {
                return ((int)(this["PreAcquireTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SafePositionXUm {
            get {
                return ((double)(this["SafePositionXUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SafePositionYUm {
            get {
                return ((double)(this["SafePositionYUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SafePositionZUm {
            get {
                return ((double)(this["SafePositionZUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int StagePostMoveTimeoutMs {
            get {
                return ((int)(this["StagePostMoveTimeoutMs"]));
            }
        }
        /// <summary>
        /// Only the negative X side has a separate functional limit; there is no positive or Y
        /// counterpart.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XNegativeFunctionalSoftwareLimitUm {
            get {
                return ((double)(this["XNegativeFunctionalSoftwareLimitUm"]));
            }
        }
        /// <summary>
        /// Both X limits default to 0 µm, as do both Y limits.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XNegativeSoftwareLimitUm {
            get {
                return ((double)(this["XNegativeSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XPositiveSoftwareLimitUm {
            get {
                return ((double)(this["XPositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double XStageAcceleration {
            get {
                return ((double)(this["XStageAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public short XStageCanNode {
            get {
                return ((short)(this["XStageCanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double XStageDeceleration {
            get {
                return ((double)(this["XStageDeceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double XStageHomeAcceleration {
            get {
                return ((double)(this["XStageHomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string XStageHomeMethod {
            get {
                return ((string)(this["XStageHomeMethod"]));
            }
        }
        /// <summary>
        /// The suffix here is UM in capitals, unlike the Um used elsewhere. The indexer key must
        /// keep this exact spelling.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XStageHomeNominalDistance2ndLegUM {
            get {
                return ((double)(this["XStageHomeNominalDistance2ndLegUM"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XStageHomeNominalDistanceFullUm {
            get {
                return ((double)(this["XStageHomeNominalDistanceFullUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int XStageHomeTimeoutMs {
            get {
                return ((int)(this["XStageHomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double XStageHomeVelocityFast {
            get {
                return ((double)(this["XStageHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double XStageHomeVelocitySlow {
            get {
                return ((double)(this["XStageHomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double XStageJerk {
            get {
                return ((double)(this["XStageJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double XStageLead {
            get {
                return ((double)(this["XStageLead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int XStageMoveTimeoutMs {
            get {
                return ((int)(this["XStageMoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double XStagePositionErrorWindow {
            get {
                return ((double)(this["XStagePositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double XStagePositionWarnWindow {
            get {
                return ((double)(this["XStagePositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int XStagePostMoveSettlingDelayMs {
            get {
                return ((int)(this["XStagePostMoveSettlingDelayMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string XStageProfileType {
            get {
                return ((string)(this["XStageProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short XStageSettlingTime {
            get {
                return ((short)(this["XStageSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double XStageSettlingWindow {
            get {
                return ((double)(this["XStageSettlingWindow"]));
            }
        }
        /// <summary>
        /// The start and stop scan positions both default to 0, so the default scan span is empty.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XStageStartScanPositionUm {
            get {
                return ((double)(this["XStageStartScanPositionUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XStageStopScanPositionUm {
            get {
                return ((double)(this["XStageStopScanPositionUm"]));
            }
        }
        /// <summary>
        /// X has two velocities, drawer and functional, both 1000 by default; Y has a single
        /// velocity.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double XStageVelocityDrawer {
            get {
                return ((double)(this["XStageVelocityDrawer"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double XStageVelocityFunctional {
            get {
                return ((double)(this["XStageVelocityFunctional"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double YNegativeSoftwareLimitUm {
            get {
                return ((double)(this["YNegativeSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double YPositiveSoftwareLimitUm {
            get {
                return ((double)(this["YPositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double YStageAcceleration {
            get {
                return ((double)(this["YStageAcceleration"]));
            }
        }
        /// <summary>
        /// Loaded from the text "False"; only a string that parses as a boolean loads.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool YStageAxisOrientationFlipped {
            get {
                return ((bool)(this["YStageAxisOrientationFlipped"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public short YStageCanNode {
            get {
                return ((short)(this["YStageCanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double YStageDeceleration {
            get {
                return ((double)(this["YStageDeceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double YStageHomeAcceleration {
            get {
                return ((double)(this["YStageHomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string YStageHomeMethod {
            get {
                return ((string)(this["YStageHomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double YStageHomeNominalDistance2ndLegUM {
            get {
                return ((double)(this["YStageHomeNominalDistance2ndLegUM"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double YStageHomeNominalDistanceFullUm {
            get {
                return ((double)(this["YStageHomeNominalDistanceFullUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int YStageHomeTimeoutMs {
            get {
                return ((int)(this["YStageHomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double YStageHomeVelocityFast {
            get {
                return ((double)(this["YStageHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double YStageHomeVelocitySlow {
            get {
                return ((double)(this["YStageHomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double YStageJerk {
            get {
                return ((double)(this["YStageJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double YStageLead {
            get {
                return ((double)(this["YStageLead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int YStageMoveTimeoutMs {
            get {
                return ((int)(this["YStageMoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double YStagePositionErrorWindow {
            get {
                return ((double)(this["YStagePositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double YStagePositionWarnWindow {
            get {
                return ((double)(this["YStagePositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int YStagePostMoveSettlingDelayMs {
            get {
                return ((int)(this["YStagePostMoveSettlingDelayMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string YStageProfileType {
            get {
                return ((string)(this["YStageProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short YStageSettlingTime {
            get {
                return ((short)(this["YStageSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double YStageSettlingWindow {
            get {
                return ((double)(this["YStageSettlingWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double YStageVelocity {
            get {
                return ((double)(this["YStageVelocity"]));
            }
        }
        /// <summary>
        /// The control loop and moves each have a retry count and a retry timeout, defaulting to 3
        /// and 1000 ms.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int ZStageControlLoopMaxRetries {
            get {
                return ((int)(this["ZStageControlLoopMaxRetries"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStageControlLoopRetryTimeoutMs {
            get {
                return ((int)(this["ZStageControlLoopRetryTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStageDeviceBufferPurgeMs {
            get {
                return ((int)(this["ZStageDeviceBufferPurgeMs"]));
            }
        }
        /// <summary>
        /// A byte, so the largest expressible latency is 255 ms.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public byte ZStageDeviceLatencyMs {
            get {
                return ((byte)(this["ZStageDeviceLatencyMs"]));
            }
        }
        /// <summary>
        /// Search text kept as a string; loading does not check it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("nPoint")]
        public string ZStageDeviceSearchKey {
            get {
                return ((string)(this["ZStageDeviceSearchKey"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStageDeviceSpinUpMs {
            get {
                return ((int)(this["ZStageDeviceSpinUpMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ZStageHomePositionUm {
            get {
                return ((double)(this["ZStageHomePositionUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int ZStageMoveMaxRetries {
            get {
                return ((int)(this["ZStageMoveMaxRetries"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStageMoveRetryTimeoutMs {
            get {
                return ((int)(this["ZStageMoveRetryTimeoutMs"]));
            }
        }
        /// <summary>
        /// In nanometres, unlike the micrometre Z settings: 1 µm is 1000 nm.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ZStageMoveToleranceNm {
            get {
                return ((double)(this["ZStageMoveToleranceNm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStagePostMoveSettlingDelayMs {
            // The X, Y, Z and dichroic post-move settling delays all default to 1000 ms.
            get {
                return ((int)(this["ZStagePostMoveSettlingDelayMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ZStageReadTimeoutMs {
            get {
                return ((int)(this["ZStageReadTimeoutMs"]));
            }
        }
    }
}
