// Settings of TalviTo.MicroFluidicsLib: the generated Settings.Designer.cs is missing from the first commit.
// Only the settings the code reads; the defaults stand until DllAppConfigFile.Update loads the
// instrument's configuration (ConfigurationPath in the exe's app.config) over them.
namespace TalviTo.MicroFluidicsLib.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Synchronized wraps the instance so that reads from several threads share one lock.
        /// Default always returns this single wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped settings have no setter and cannot be saved from code. Each getter
        /// casts the stored value to the property type, so a configured value must convert to that
        /// type or the read fails.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double BufferPumpAcceleration {
            get {
                return ((double)(this["BufferPumpAcceleration"]));
            }
        }
        /// <summary>
        /// The CAN nodes default to 1, 2, 3 and 4 for the buffer pump, immobilize pump, Magnet1 and
        /// Magnet2. Node IDs on one CAN network must differ, so change them together. As a short,
        /// the value must lie in -32768..32767.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public short BufferPumpCanNode {
            get {
                return ((short)(this["BufferPumpCanNode"]));
            }
        }
        /// <summary>
        /// The defaults are boost 1.5, run 1 and hold 0.5, so boost is three times hold.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.5")]
        public double BufferPumpCurrentLoopBoost {
            get {
                return ((double)(this["BufferPumpCurrentLoopBoost"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double BufferPumpCurrentLoopHold {
            get {
                return ((double)(this["BufferPumpCurrentLoopHold"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double BufferPumpCurrentLoopRun {
            get {
                return ((double)(this["BufferPumpCurrentLoopRun"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double BufferPumpDeceleration {
            get {
                return ((double)(this["BufferPumpDeceleration"]));
            }
        }
        /// <summary>
        /// Kept as text with no check in this class; the default is "Positive".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Positive")]
        public string BufferPumpDispenseMotorDirection {
            get {
                return ((string)(this["BufferPumpDispenseMotorDirection"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double BufferPumpHomeAcceleration {
            get {
                return ((double)(this["BufferPumpHomeAcceleration"]));
            }
        }
        /// <summary>
        /// Kept as a literal name; nothing in this class validates the spelling.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string BufferPumpHomeMethod {
            get {
                return ((string)(this["BufferPumpHomeMethod"]));
            }
        }
        /// <summary>
        /// The homing and move timeouts both default to 30000 ms, i.e. 30 s.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int BufferPumpHomeTimeoutMs {
            get {
                return ((int)(this["BufferPumpHomeTimeoutMs"]));
            }
        }
        /// <summary>
        /// The fast homing speed of 1000 is ten times the slow speed of 100.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double BufferPumpHomeVelocityFast {
            get {
                return ((double)(this["BufferPumpHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double BufferPumpHomeVelocitySlow {
            get {
                return ((double)(this["BufferPumpHomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double BufferPumpJerk {
            get {
                return ((double)(this["BufferPumpJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double BufferPumpLead {
            get {
                return ((double)(this["BufferPumpLead"]));
            }
        }
        /// <summary>
        /// The unit range defaults to 0..100000, held as long.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100000")]
        public long BufferPumpMaxUnits {
            get {
                return ((long)(this["BufferPumpMaxUnits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long BufferPumpMaxVolume {
            get {
                return ((long)(this["BufferPumpMaxVolume"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long BufferPumpMinUnits {
            get {
                return ((long)(this["BufferPumpMinUnits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int BufferPumpMoveTimeoutMs {
            get {
                return ((int)(this["BufferPumpMoveTimeoutMs"]));
            }
        }
        /// <summary>
        /// The negative and positive software limits both default to 0 for every axis.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double BufferPumpNegativeSoftwareLimitUm {
            get {
                return ((double)(this["BufferPumpNegativeSoftwareLimitUm"]));
            }
        }
        /// <summary>
        /// The warn window of 50 is half the error window of 100, the same for every axis.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double BufferPumpPositionErrorWindow {
            get {
                return ((double)(this["BufferPumpPositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double BufferPumpPositionWarnWindow {
            get {
                return ((double)(this["BufferPumpPositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double BufferPumpPositiveSoftwareLimitUm {
            get {
                return ((double)(this["BufferPumpPositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string BufferPumpProfileType {
            get {
                return ((string)(this["BufferPumpProfileType"]));
            }
        }
        /// <summary>
        /// The settling time (a short) and the settling window (a double) both default to 10.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short BufferPumpSettlingTime {
            get {
                return ((short)(this["BufferPumpSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double BufferPumpSettlingWindow {
            get {
                return ((double)(this["BufferPumpSettlingWindow"]));
            }
        }
        /// <summary>
        /// These two CAN settings are shared by all four axes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_BITRATE_1_Mbit_per_sec")]
        public string CanNetworkBitRate {
            get {
                return ((string)(this["CanNetworkBitRate"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("copley0")]
        public string CanNetworkPort {
            get {
                return ((string)(this["CanNetworkPort"]));
            }
        }
        /// <summary>
        /// The immobilize pump settings mirror the buffer pump ones one for one, with the same
        /// defaults except CanNode 2.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double ImmobilizePumpAcceleration {
            get {
                return ((double)(this["ImmobilizePumpAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public short ImmobilizePumpCanNode {
            get {
                return ((short)(this["ImmobilizePumpCanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.5")]
        public double ImmobilizePumpCurrentLoopBoost {
            get {
                return ((double)(this["ImmobilizePumpCurrentLoopBoost"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double ImmobilizePumpCurrentLoopHold {
            get {
                return ((double)(this["ImmobilizePumpCurrentLoopHold"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double ImmobilizePumpCurrentLoopRun {
            get {
                return ((double)(this["ImmobilizePumpCurrentLoopRun"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double ImmobilizePumpDeceleration {
            get {
                return ((double)(this["ImmobilizePumpDeceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Positive")]
        public string ImmobilizePumpDispenseMotorDirection {
            get {
                return ((string)(this["ImmobilizePumpDispenseMotorDirection"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double ImmobilizePumpHomeAcceleration {
            get {
                return ((double)(this["ImmobilizePumpHomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string ImmobilizePumpHomeMethod {
            get {
                return ((string)(this["ImmobilizePumpHomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int ImmobilizePumpHomeTimeoutMs {
            get {
                return ((int)(this["ImmobilizePumpHomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double ImmobilizePumpHomeVelocityFast {
            get {
                return ((double)(this["ImmobilizePumpHomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double ImmobilizePumpHomeVelocitySlow {
            get {
                return ((double)(this["ImmobilizePumpHomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double ImmobilizePumpJerk {
            get {
                return ((double)(this["ImmobilizePumpJerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double ImmobilizePumpLead {
            get {
                return ((double)(this["ImmobilizePumpLead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100000")]
        public long ImmobilizePumpMaxUnits {
            get {
                return ((long)(this["ImmobilizePumpMaxUnits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long ImmobilizePumpMaxVolume {
            get {
                return ((long)(this["ImmobilizePumpMaxVolume"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long ImmobilizePumpMinUnits {
            get {
                return ((long)(this["ImmobilizePumpMinUnits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int ImmobilizePumpMoveTimeoutMs {
            get {
                return ((int)(this["ImmobilizePumpMoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ImmobilizePumpNegativeSoftwareLimitUm {
            get {
                return ((double)(this["ImmobilizePumpNegativeSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double ImmobilizePumpPositionErrorWindow {
            get {
                return ((double)(this["ImmobilizePumpPositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double ImmobilizePumpPositionWarnWindow {
            get {
                return ((double)(this["ImmobilizePumpPositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ImmobilizePumpPositiveSoftwareLimitUm {
            get {
                return ((double)(this["ImmobilizePumpPositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string ImmobilizePumpProfileType {
            get {
                return ((string)(this["ImmobilizePumpProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short ImmobilizePumpSettlingTime {
            get {
                return ((short)(this["ImmobilizePumpSettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double ImmobilizePumpSettlingWindow {
            get {
                return ((double)(this["ImmobilizePumpSettlingWindow"]));
            }
        }
        /// <summary>
        /// Shared by both liquid pumps; the default is 100 ms.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int LiquidPumpMoveWaitDelayMs {
            get {
                return ((int)(this["LiquidPumpMoveWaitDelayMs"]));
            }
        }
        /// <summary>
        /// The magnet axes have a Velocity setting but no current-loop, dispense-direction, unit or
        /// volume settings.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet1Acceleration {
            get {
                return ((double)(this["Magnet1Acceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public short Magnet1CanNode {
            get {
                return ((short)(this["Magnet1CanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet1Deceleration {
            get {
                return ((double)(this["Magnet1Deceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet1HomeAcceleration {
            get {
                return ((double)(this["Magnet1HomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string Magnet1HomeMethod {
            get {
                return ((string)(this["Magnet1HomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int Magnet1HomeTimeoutMs {
            get {
                return ((int)(this["Magnet1HomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double Magnet1HomeVelocityFast {
            get {
                return ((double)(this["Magnet1HomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Magnet1HomeVelocitySlow {
            get {
                return ((double)(this["Magnet1HomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double Magnet1Jerk {
            get {
                return ((double)(this["Magnet1Jerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Magnet1Lead {
            get {
                return ((double)(this["Magnet1Lead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int Magnet1MoveTimeoutMs {
            get {
                return ((int)(this["Magnet1MoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Magnet1NegativeSoftwareLimitUm {
            get {
                return ((double)(this["Magnet1NegativeSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Magnet1PositionErrorWindow {
            get {
                return ((double)(this["Magnet1PositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double Magnet1PositionWarnWindow {
            get {
                return ((double)(this["Magnet1PositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Magnet1PositiveSoftwareLimitUm {
            get {
                return ((double)(this["Magnet1PositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string Magnet1ProfileType {
            get {
                return ((string)(this["Magnet1ProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short Magnet1SettlingTime {
            get {
                return ((short)(this["Magnet1SettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double Magnet1SettlingWindow {
            get {
                return ((double)(this["Magnet1SettlingWindow"]));
            }
        }
        /// <summary>
        /// The default of 1000 equals the fast homing speed.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double Magnet1Velocity {
            get {
                return ((double)(this["Magnet1Velocity"]));
            }
        }
        /// <summary>
        /// Magnet2 mirrors Magnet1 one for one, with the same defaults except CanNode 4.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet2Acceleration {
            get {
                return ((double)(this["Magnet2Acceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public short Magnet2CanNode {
            get {
                return ((short)(this["Magnet2CanNode"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet2Deceleration {
            get {
                return ((double)(this["Magnet2Deceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public double Magnet2HomeAcceleration {
            get {
                return ((double)(this["Magnet2HomeAcceleration"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_HOME_NEG_INDEX_FAST")]
        public string Magnet2HomeMethod {
            get {
                return ((string)(this["Magnet2HomeMethod"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int Magnet2HomeTimeoutMs {
            get {
                return ((int)(this["Magnet2HomeTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double Magnet2HomeVelocityFast {
            get {
                return ((double)(this["Magnet2HomeVelocityFast"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Magnet2HomeVelocitySlow {
            get {
                return ((double)(this["Magnet2HomeVelocitySlow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public double Magnet2Jerk {
            get {
                return ((double)(this["Magnet2Jerk"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Magnet2Lead {
            get {
                return ((double)(this["Magnet2Lead"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int Magnet2MoveTimeoutMs {
            get {
                return ((int)(this["Magnet2MoveTimeoutMs"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Magnet2NegativeSoftwareLimitUm {
            get {
                return ((double)(this["Magnet2NegativeSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Magnet2PositionErrorWindow {
            get {
                return ((double)(this["Magnet2PositionErrorWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public double Magnet2PositionWarnWindow {
            get {
                return ((double)(this["Magnet2PositionWarnWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Magnet2PositiveSoftwareLimitUm {
            get {
                return ((double)(this["Magnet2PositiveSoftwareLimitUm"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CML_PROFILE_TRAP")]
        public string Magnet2ProfileType {
            get {
                return ((string)(this["Magnet2ProfileType"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public short Magnet2SettlingTime {
            get {
                return ((short)(this["Magnet2SettlingTime"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double Magnet2SettlingWindow {
            get {
                return ((double)(this["Magnet2SettlingWindow"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double Magnet2Velocity {
            get {
                return ((double)(this["Magnet2Velocity"]));
            }
        }
    }
}
