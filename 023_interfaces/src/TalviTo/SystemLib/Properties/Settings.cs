// Settings of TalviTo.SystemLib: the generated Settings.Designer.cs is missing from the first commit.
// Only the settings the code reads; the defaults stand until DllAppConfigFile.Update loads the
// instrument's configuration (ConfigurationPath in the exe's app.config) over them.
namespace TalviTo.SystemLib.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// A single process-wide instance, wrapped by ApplicationSettingsBase.Synchronized so that
        /// indexer access is thread-safe. SystemLibrary.InitializeLibraryConfig hands this instance
        /// to DllAppConfigFile.Update once per process.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// All settings are application-scoped and get-only, so code cannot change them at runtime.
        /// Each indexer key must equal its property name exactly, or ApplicationSettingsBase throws
        /// SettingsPropertyNotFoundException. The decode timeout is in seconds (5 s), while the
        /// serial timeout is in milliseconds (1000 ms = 1 s); the suffix in each name gives the
        /// unit.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int BottleReaderDecodeTimeoutSeconds {
            get {
                return ((int)(this["BottleReaderDecodeTimeoutSeconds"]));
            }
        }
        /// <summary>
        /// With the data bits, parity and stop bits below, the default line setting is 9600 baud, 8
        /// data bits, no parity and one stop bit, the same for both readers.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public int BottleReaderSerialPortBaudRate {
            get {
                return ((int)(this["BottleReaderSerialPortBaudRate"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int BottleReaderSerialPortDataBits {
            get {
                return ((int)(this["BottleReaderSerialPortDataBits"]));
            }
        }
        /// <summary>
        /// The bottle reader defaults to COM5 and the card reader to COM6, so each reader has its
        /// own port.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM5")]
        public string BottleReaderSerialPortName {
            get {
                return ((string)(this["BottleReaderSerialPortName"]));
            }
        }
        /// <summary>
        /// Parity and stop bits are kept as strings naming the setting, here None and One.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string BottleReaderSerialPortParity {
            get {
                return ((string)(this["BottleReaderSerialPortParity"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("One")]
        public string BottleReaderSerialPortStopBits {
            get {
                return ((string)(this["BottleReaderSerialPortStopBits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int BottleReaderSerialPortTimeoutMs {
            get {
                return ((int)(this["BottleReaderSerialPortTimeoutMs"]));
            }
        }
        /// <summary>
        /// The card reader settings mirror the bottle reader ones under their own keys, so each
        /// reader is configured separately.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int CardReaderDecodeTimeoutSeconds {
            get {
                return ((int)(this["CardReaderDecodeTimeoutSeconds"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public int CardReaderSerialPortBaudRate {
            get {
                return ((int)(this["CardReaderSerialPortBaudRate"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int CardReaderSerialPortDataBits {
            get {
                return ((int)(this["CardReaderSerialPortDataBits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM6")]
        public string CardReaderSerialPortName {
            get {
                return ((string)(this["CardReaderSerialPortName"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string CardReaderSerialPortParity {
            get {
                return ((string)(this["CardReaderSerialPortParity"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("One")]
        public string CardReaderSerialPortStopBits {
            get {
                return ((string)(this["CardReaderSerialPortStopBits"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int CardReaderSerialPortTimeoutMs {
            get {
                return ((int)(this["CardReaderSerialPortTimeoutMs"]));
            }
        }
        /// <summary>
        /// Fan temperature thresholds are in °C, and each fan defaults to 30 low and 45 high.
        /// FanControl.Init copies them into its Fan objects, so a changed value takes effect only
        /// at the next Init.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("45")]
        public double Fan1HighTemperatureThresholdC {
            get {
                return ((double)(this["Fan1HighTemperatureThresholdC"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double Fan1LowTemperatureThresholdC {
            get {
                return ((double)(this["Fan1LowTemperatureThresholdC"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("45")]
        public double Fan2HighTemperatureThresholdC {
            get {
                return ((double)(this["Fan2HighTemperatureThresholdC"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double Fan2LowTemperatureThresholdC {
            get {
                return ((double)(this["Fan2LowTemperatureThresholdC"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("45")]
        public double Fan3HighTemperatureThresholdC {
            get {
                return ((double)(this["Fan3HighTemperatureThresholdC"]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double Fan3LowTemperatureThresholdC {
            get {
                return ((double)(this["Fan3LowTemperatureThresholdC"]));
            }
        }
    }
}
