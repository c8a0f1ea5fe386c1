using System;
using System.Activities;
using TalviTo.DeviceFactory;
using TalviTo.DeviceInterfaces;
using TalviTo.IO;


namespace EvnoLiaActivities.Thermal
{
    /// <summary>
    /// ThermalCheckTemp class
    /// </summary>
    public sealed class ThermalCheckTemp : EvnoLiaNativeActivity
    {
        #region Constructor
        /// <summary>
        /// Constructor - Set defaults values:
        ///  DeviceIndex = "1"
        ///  DeviceIndexRequired = true
        /// </summary>
        public ThermalCheckTemp()
        {
            DeviceIndex = "1";
            DeviceIndexRequired = true;
        }
        #endregion  // Constructor


        #region Properties
        public Nullable<float> TempC { get; set; }
        public Nullable<float> DeltaC { get; set; }
        #endregion  // Properties


        #region Overrides
        /// <summary>
        /// Perform local data validation.
        /// </summary>
        /// <param name="metadata"></param>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Rejects null or negative values, and zero passes. Because these checks run at
            // validation, Execute casts TempC and DeltaC to float without a null test.
            if (this.TempC == null || this.TempC < 0) { metadata.AddValidationError("TempC is required and must be greater than 0."); }
            if (this.DeltaC == null || this.DeltaC < 0.0f) { metadata.AddValidationError("DeltaC is required and must be greater than 0."); }
        }

        /// <summary>
        /// Perform ThermalCheckTemp mechanics
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // Check to see if simulation is configured.
                ThermalFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
                
                // Construct Thermal cfg object
                IThermal thermal = ThermalFactory.ConfigFactory();

                 // Add handler to receive DeviceBase status messages.
                thermal.DeviceIndex = this.DeviceIndex;
                // Subscribed before the device command so that command's status messages reach
                // OutputStatus.
                thermal.baseObj.OnStatusMsg += new StatusMsg(this.OutputStatus);


                // Check the temperature against the target and tolerance
                DEVICE_RESULT deviceResult = thermal.CheckTemp((float)this.TempC, (float)this.DeltaC);
                // Any result other than SUCCESS becomes an exception, which the catch logs and
                // rethrows.
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Thermal Check Temp: " + deviceResult);
                }
            }// try
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
        #endregion  // Overrides
    }



    /// <summary>
    /// ThermalClose class
    /// </summary>
    public sealed class ThermalClose : EvnoLiaNativeActivity
    {
        #region Constructor
        /// <summary>
        /// Constructor - Set defaults values:
        ///  DeviceIndex = "1"
        ///  DeviceIndexRequired = true
        /// </summary>
        public ThermalClose()
        {
            DeviceIndex = "1";
            DeviceIndexRequired = true;
        }
        #endregion  // Constructor


        #region Overrides
        /// <summary>
        /// Perform ThermalClose mechanics
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;

                // Check to see if simulation is configured.
                ThermalFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

                this.OutputStatus(this.ActivityInfo());

                // Construct Thermal cfg object
                IThermal thermal = ThermalFactory.ConfigFactory();

                // Add handler to receive DeviceBase status messages.
                thermal.DeviceIndex = this.DeviceIndex;
                thermal.baseObj.OnStatusMsg += new StatusMsg(this.OutputStatus);


                // Execute the close command.
                DEVICE_RESULT deviceResult = thermal.Close();
                // Any result other than SUCCESS becomes an exception, which the catch logs and
                // rethrows.
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Thermal Close: " + deviceResult);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
        #endregion  // Overrides
    }



    /// <summary>
    /// ThermalInit class
    /// </summary>
    public sealed class ThermalInit : EvnoLiaNativeActivity
    {
        #region Constructor
        /// <summary>
        /// Constructor - Set defaults values:
        ///  DeviceIndex = "1"
        ///  DeviceIndexRequired = true
        /// </summary>
        public ThermalInit()
        {
            DeviceIndex = "1";
            DeviceIndexRequired = true;
        }
        #endregion  // Constructor

        #region Overrides
        /// <summary>
        /// Initializes the Thermal Controller
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // Check to see if simulation is configured.
                ThermalFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

                // Construct Thermal cfg object
                IThermal thermal = ThermalFactory.ConfigFactory();

                // Add handler to receive DeviceBase status messages.
                thermal.DeviceIndex = this.DeviceIndex;
                thermal.baseObj.OnStatusMsg += new StatusMsg(this.OutputStatus);


                // Execute the Init command.
                DEVICE_RESULT deviceResult = thermal.Init();
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Thermal Init: " + deviceResult);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
        #endregion  // Overrides
    }


    /// <summary>
    /// ThermalSensor class
    /// </summary>
    public class ThermalSensor : EvnoLiaNativeActivity
    {

        #region Private variables
        /// <summary>
        /// Default monitor interval in milliseconds, passed to StartThermalMonitor only when OnOff
        /// is true.
        /// </summary>
        private int _Interval = 250;    // Default
        #endregion  // Private variables


        #region Properties
        public bool OnOff { get; set; }
        public int IntervalMS
        {
            get { return this._Interval; }
            set { this._Interval = value; }
        }
        #endregion  // Properties


        #region Overrides
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // Without a MonitorExtension, the activity completes without starting or stopping
                // anything.
                if (this._Context.GetExtension<MonitorExtension>() != null)
                {
                    // Start or stop the thermal monitor.
                    if (this.OnOff)
                    {
                        this._Context.GetExtension<MonitorExtension>().StartThermalMonitor(this.IntervalMS);
                    }
                    else
                    {
                        // IntervalMS is ignored when stopping.
                        this._Context.GetExtension<MonitorExtension>().EndThermalMonitor();
                    }
                }

            }// try
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }

        }
        #endregion  // Overrides

    }


    /// <summary>
    /// ThermalSetTemp class
    /// </summary>
    public class ThermalSetTemp : EvnoLiaNativeActivity
    {
        #region Constructor
        /// <summary>
        /// Constructor - Set defaults values:
        ///  DeviceIndex = "1"
        ///  DeviceIndexRequired = true
        /// </summary>
        public ThermalSetTemp()
        {
            DeviceIndex = "1";
            DeviceIndexRequired = true;
            // The default of 0 fails validation, so TempC must be set explicitly.
            TempC = 0;
        }
        #endregion  // Constructor


        #region Properties
        public float TempC { get; set; }
        #endregion  // Properties


        #region Overrides
        /// <summary>
        /// Perform local data validation.
        /// </summary>
        /// <param name="metadata"></param>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Zero and negative values are rejected here, while ThermalCheckTemp lets zero
            // through.
            if (this.TempC <= 0) { metadata.AddValidationError("TempC is required and must be greater than 0."); }
        }


        /// <summary>
        /// Performs thermal controller activities
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            this._Context = context;
            // Delegates to the float overload so ThermalSetTempCorrected can apply an adjusted
            // value through the same device sequence.
            this.Execute(TempC);
        }


        /// <summary>
        /// Performs thermal controller activities
        /// </summary>
        /// <param name="appliedTemp"></param>
        protected void Execute(float appliedTemp)
        {
            // This overload never sets _Context. Callers must assign it first, because
            // OutputStatus runs immediately.
            try
            {
                this.OutputStatus(this.ActivityInfo());

                // Check to see if simulation is configured.
                ThermalFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

                // Construct Thermal cfg object
                IThermal thermal = ThermalFactory.ConfigFactory();

                 // Add handler to receive DeviceBase status messages.
                thermal.DeviceIndex = this.DeviceIndex;
                thermal.baseObj.OnStatusMsg += new StatusMsg(this.OutputStatus);


                DEVICE_RESULT deviceResult = thermal.SetTemp(appliedTemp);
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Thermal Set Temp: " + deviceResult);
                }
            }// try
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
        #endregion  // Overrides
    }

    
    /// <summary>
    /// ThermalSetTempCorrected class
    /// </summary>
    public class ThermalSetTempCorrected : ThermalSetTemp
    {
        #region Overrides
        /// <summary>
        /// Thermal Set Temp Corrected: Add any empirically determined DeviceIndex correction to TempC before setting. 
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            // Every path below either assigns corr or throws, so the value 0 never reaches the
            // heater by default.
            float corr = 0.0f;
            try
            {
                this._Context = context;

                NanoScannerConfigFile cfgFile = NanoScannerConfigFile.NewInstance;
                NanoScannerConfig scannerCfg = cfgFile.ScannerConfig;
                if (scannerCfg == null)
                {
                    throw new Exception("Unable to read config file: " + cfgFile.Error);
                }

                if (scannerCfg.Fluidics == null)
                {
                    throw new Exception("Unable to read 'Fluidics' section of config file.");
                }

                // Only indices "1" and "2" have drift values; any other index faults the activity
                // before the heater is touched.
                if (this.DeviceIndex == "1")
                {
                    corr = scannerCfg.Fluidics.Heater1Drift;
                }
                else if (this.DeviceIndex == "2")
                {
                    corr = scannerCfg.Fluidics.Heater2Drift;
                }
                else
                {
                    throw new Exception("Unsupported DeviceIndex: " + this.DeviceIndex);
                }

            }// try
            catch (Exception ex)
            {
                // Config errors are logged and rethrown here, so the device overload never runs
                // with an uncorrected value.
                UnhandledError(ex);
                throw;
            }

            // Drift is subtracted. Example: TempC 60 with Heater1Drift 1.5 sets the heater to
            // 58.5. Validation checked only TempC, so the corrected value itself is not tested
            // against zero.
            float correctedTemp = this.TempC - corr;
            this.OutputStatus(string.Format("Setting heater {0} to a corrected temperature of {1:0.0} C", DeviceIndex, correctedTemp));
            // Calls the float overload directly, skipping ThermalSetTemp's context overload, which
            // would send the uncorrected TempC.
            this.Execute(correctedTemp);
        }
        #endregion  // Overrides
    }

}// namespace
