/*
 * Samples liquid and air pump pressures and two heater temperatures, either on System.Timers
 * timers or on demand, and writes them as comma-separated lines to per-run log files. SetLoggers
 * creates the four loggers and must run before either Start method. Each Start method writes a
 * header, then starts a timer whose tick reads the devices, logs a line and stores the snapshot in
 * LastPressureRead or LastThermalRead. Every pressure read, whether from a tick or a public call,
 * also records its values into PressureHistories. EndMonitor stops both timers, then disposes and
 * clears the loggers.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.IO;
using TalviTo.Gen3.Core;
using TalviTo.DeviceInterfaces;
using TalviTo.DeviceFactory;
using EvnoLiaActivities.Base;

namespace EvnoLiaActivities
{
    public class MonitorExtension : IDisposable
    {
        private const string TIME_FORMAT = "yyyyMMdd HH:mm:ss.fff";
        public Logger PressureLog;
        public Logger LanePressureLog;
        public Logger ThermalLog;
        public Logger ValveStateLog;
        public System.Timers.Timer PressureTimer;
        public System.Timers.Timer ThermalTimer;
        /// <summary>
        /// Snapshot from the last timed pressure tick. LogLanePressureReadings reuses it while the
        /// timer runs.
        /// </summary>
        public Dictionary<PressureSensorEnum, double> LastPressureRead;
        /// <summary>
        /// Stays at DateTime.MinValue, the value of new DateTime(), until the first pressure tick
        /// completes.
        /// </summary>
        public DateTime LastPressureReadTime;
        public Dictionary<ThermalSensorEnum, double> LastThermalRead;
        public DateTime LastThermalReadTime;

        // Sensor Histories
        public SensorHistoryManager<PressureSensorEnum> PressureHistories = new SensorHistoryManager<PressureSensorEnum>();

        public enum PressureSensorEnum { BUFFER, IMMOBILIZATION, VACUUM, AIR }

        /// <summary>
        /// Requires SetLoggers to have run, because each logger is disposed directly. Afterwards
        /// all four logger fields are null, so SetLoggers must be called again before monitoring
        /// restarts.
        /// </summary>
        public void EndMonitor()
        {
            EndPressureMonitor();
            EndThermalMonitor();

            PressureLog.Dispose();
            PressureLog = null;

            ThermalLog.Dispose();
            ThermalLog = null;

            LanePressureLog.Dispose();
            LanePressureLog = null;

            ValveStateLog.Dispose();
            ValveStateLog = null;
        }

        #region PRESSURE MONITORING

        public void StartPressureMonitor(int IntervalMS)
        {
            // A second call while a timer exists is ignored, so the interval from the first call
            // stays in force.
            if (PressureTimer == null)
            {
                LastPressureRead = new Dictionary<PressureSensorEnum, double>();
                LastPressureReadTime = new DateTime();

                // Setup timer
                PressureTimer = new System.Timers.Timer(IntervalMS);
                // The column order matches the order in which GetPressureReadings inserts keys:
                // buffer, immobilization, air, vacuum.
                string Header = "Time,Buffer,Immobilization,Air,Vacuum";
                PressureLog.LogMessage(Header, false);
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so PressureTick runs
                // alongside whatever thread calls the other methods.
                PressureTimer.Elapsed += PressureTick;
                PressureTimer.Start();
                // Blocks the calling thread for one full interval, by which time the first tick
                // has become due.
                Thread.Sleep(IntervalMS);
            }
        }


        /// <summary>
        /// Exceptions are caught and logged so that a failed read does not escape the timer
        /// callback. In that case LastPressureRead keeps its previous snapshot.
        /// </summary>
        private void PressureTick(object source, ElapsedEventArgs e)
        {
            try
            {
                LastPressureRead = LogPressureReadings();
            }
            catch (Exception ex)
            {
                PressureLog.LogMessage("Exception: " + ex.ToString(), true);
            }
        }

        /// <summary>
        /// Reads only the pump that holds the requested sensor: buffer and immobilization come from
        /// the liquid pump, and air and vacuum from the air pump. The chosen group always contains
        /// the requested key, so the lookup succeeds for all four enum values. Both values of that
        /// group are still recorded into PressureHistories.
        /// </summary>
        public double AddSummaryReading(PressureSensorEnum sensor)
        {
            // Read for type of sensor and avoid needless work.
            bool bReadFluid = false;
            if (sensor == PressureSensorEnum.BUFFER || sensor == PressureSensorEnum.IMMOBILIZATION)
                bReadFluid = true;
            bool bReadAir = false;
            if (sensor == PressureSensorEnum.AIR || sensor == PressureSensorEnum.VACUUM)
                bReadAir = true;
           
            // Logging occurs within this method.
            var reading = GetPressureReadings(bReadFluid, bReadAir);
            return reading[sensor];
        }

        private Dictionary<PressureSensorEnum, double> LogPressureReadings()
        {
            Dictionary<PressureSensorEnum, double> values = GetPressureReadings();
            // The timestamp is taken after the device reads, so it marks when the snapshot was
            // complete.
            LastPressureReadTime = DateTime.Now;

            // Report
            string logLine = LastPressureReadTime.ToString(TIME_FORMAT);
            // Values use default double formatting, whereas thermal lines are fixed to two
            // decimals.
            foreach (PressureSensorEnum key in values.Keys)
            {
                double val = 0.0;
                values.TryGetValue(key, out val);
                logLine += "," + val;
            }

            if (PressureLog != null)
                PressureLog.LogMessage(logLine, false);

            return values;
        }

        public Dictionary<PressureSensorEnum, double> LogLanePressureReadings(int Lane)
        {
            Dictionary<PressureSensorEnum, double> values = null;

            // While the timer is enabled and has produced a snapshot, that snapshot is reused and
            // the devices are not read. A stopped timer or an empty snapshot forces a fresh read,
            // which also adds to PressureHistories.
            if (PressureTimer != null && PressureTimer.Enabled)
            {
                if (LastPressureRead.Count > 0)
                    values = LastPressureRead;
                else
                    values = GetPressureReadings();
            }
            else
                values = GetPressureReadings();

            // Build Header
            FileInfo fi = new FileInfo(LanePressureLog.FilePath);
            // FileInfo.Length throws FileNotFoundException for a missing file, so the lane log
            // file must already exist. A length of zero means nothing has been written yet, so the
            // header goes in first.
            if (fi.Length <= 0)
            {
                string header = "Time,Valve,Buffer,Immobilization,Air,Vacuum";
                LanePressureLog.LogMessage(header, false);
            }

            // Report
            string logLine = DateTime.Now.ToString(TIME_FORMAT);
            // The Lane argument fills the Valve column named in the header.
            logLine += "," + Lane;
            foreach (PressureSensorEnum key in values.Keys)
            {
                double val = 0.0;
                values.TryGetValue(key, out val);
                logLine += "," + val;
            }

            if (LanePressureLog != null)
                LanePressureLog.LogMessage(logLine, false);

            return values;
        }

        private Dictionary<PressureSensorEnum, double> GetPressureReadings()
        {
            return GetPressureReadings(true, true);
        }

        private Dictionary<PressureSensorEnum, double> GetPressureReadings(bool bLiquid, bool bAir)
        {
            // Only the requested groups fill this dictionary, and only those keys are recorded
            // into histories. A read from AddSummaryReading therefore adds to two histories, not
            // four.
            Dictionary<PressureSensorEnum, double> values = new Dictionary<PressureSensorEnum, double>();

            // The Simulate flag is read again on every call and pushed into the static factory
            // setting before each device object is created.
            bool bSim = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

            if (bLiquid)
            {
                // Buffer and Immobilization
                LiquidPumpFactory.Simulate = bSim;
                ILiquidPump pump = LiquidPumpFactory.ConfigFactory();
                pump.DeviceIndex = "1";
                double pressureBP, pressureIP;
                GetPumpReadings(pump, out pressureBP, out pressureIP);
                values[PressureSensorEnum.BUFFER] = pressureBP;
                values[PressureSensorEnum.IMMOBILIZATION] = pressureIP;
            }

            if (bAir)
            {
                //Get the air pump
                AirPumpFactory.Simulate = bSim;
                IAirPump airPump = AirPumpFactory.ConfigFactory();
                airPump.DeviceIndex = "1";
                double pressureAir, pressureVacuum;
                GetAirPumpReadings(airPump, out pressureAir, out pressureVacuum);
                values[PressureSensorEnum.AIR] = pressureAir;
                values[PressureSensorEnum.VACUUM] = pressureVacuum;

            }
            // Record Histories for the readings.
            foreach (KeyValuePair<PressureSensorEnum, double> item in values)
                PressureHistories.GetHistory(item.Key).Record(item.Value);

            return values;
        }

        private void GetPumpReadings(ILiquidPump pump, out double pressureBP, out double pressureIP)
        {
            double pressureFPGA = 0;
            double pressurePP = 0;
            // The FPGA and PP pressures are read but discarded. On a non-success result the code
            // is logged, and the out values are returned as the device left them.
            DEVICE_RESULT result = pump.GetPumpInfoAll(out pressureBP, out pressureFPGA, out pressureIP, out pressurePP);
            if (result != DEVICE_RESULT.SUCCESS)
                PressureLog.LogMessage("Exception: " + result, true);
        }

        private void GetAirPumpReadings(IAirPump pump, out double pressureAir, out double pressureVacuum)
        {
            DEVICE_RESULT result = pump.GetPumpInfoAll(out pressureAir, out pressureVacuum);
            if (result != DEVICE_RESULT.SUCCESS)
                PressureLog.LogMessage("Exception: " + result, true);
        }

        public void EndPressureMonitor()
        {
            // Clean up
            if (PressureTimer != null && PressureTimer.Enabled)
            {
                // Only an enabled timer is stopped and cleared. Clearing the field lets a later
                // Start call create a new timer.
                PressureTimer.Stop();
                PressureTimer = null;
            }
        }
        #endregion // PRESSURE MONITORING


        #region THERMAL MONITORING

        public enum ThermalSensorEnum { HEATER1, HEATER2 }

        public void StartThermalMonitor(int IntervalMS)
        {
            if (ThermalTimer == null)
            {
                // Setup timer
                LastThermalRead = new Dictionary<ThermalSensorEnum, double>();
                LastThermalReadTime = new DateTime();

                // Setup timer
                ThermalTimer = new System.Timers.Timer(IntervalMS);
                string Header = "Time,Heater1,Heater2";
                ThermalLog.LogMessage(Header, false);
                ThermalTimer.Elapsed += ThermalTick;
                ThermalTimer.Start();
                Thread.Sleep(IntervalMS);
            }
        }

        private void ThermalTick(object source, ElapsedEventArgs e)
        {
            try
            {
                LastThermalRead = LogThermalReadings();
            }
            catch (Exception ex)
            {
                ThermalLog.LogMessage("Exception: " + ex.ToString(), true);
            }
        }

        public Dictionary<ThermalSensorEnum, double> LogThermalReadings()
        {
            Dictionary<ThermalSensorEnum, double> values = GetThermalReadings();
            LastThermalReadTime = DateTime.Now;

            // Report
            string logLine = LastThermalReadTime.ToString(TIME_FORMAT);
            foreach (ThermalSensorEnum key in values.Keys)
            {
                double val = 0.0;
                values.TryGetValue(key, out val);
                // Temperatures are fixed to two decimals; for example, 37.456 becomes 37.46.
                logLine += "," + val.ToString("0.00");
            }

            if (ThermalLog != null)
                ThermalLog.LogMessage(logLine, false);

            return values;
        }

        private Dictionary<ThermalSensorEnum, double> GetThermalReadings()
        {
            Dictionary<ThermalSensorEnum, double> values = new Dictionary<ThermalSensorEnum, double>();

            // If Simulation Run...
            ThermalFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);

            // One heater object serves both sensors. DeviceIndex is switched before each GetTemp,
            // so each read must follow its own index assignment.
            IThermal heater = ThermalFactory.ConfigFactory();

            // Heater 1
            heater.DeviceIndex = "1";
            values[ThermalSensorEnum.HEATER1] = GetThermalReading(heater);

            // Heater 2
            heater.DeviceIndex = "2";
            values[ThermalSensorEnum.HEATER2] = GetThermalReading(heater);

            return values;
        }

        private double GetThermalReading(IThermal heater)
        {
            float reading = 0;
            // The float temperature widens to double on return. Failures are written to
            // PressureLog, and the returned value is whatever GetTemp left in reading.
            DEVICE_RESULT result = heater.GetTemp(out reading);
            if (result != DEVICE_RESULT.SUCCESS)
                PressureLog.LogMessage("Exception: " + result, true);
            return reading;
        }

        public void EndThermalMonitor()
        {
            // Clean up
            if (ThermalTimer != null && ThermalTimer.Enabled)
            {
                ThermalTimer.Stop();
                ThermalTimer = null;
            }
        }

        #endregion THERMAL MONITORING


        public void LogValveState(string Message)
        {
            ValveStateLog.LogMessage(Message, true);
        }

        public void SetLoggers(TalviTo.Gen3.Core.Logger Prototype)
        {
            // A prototype file inside a RunLogs folder yields that folder's parent as ParentPath.
            // Replace removes every occurrence of the \RunLogs text in the path, not only the last
            // segment.
            string ParentPath = Path.GetDirectoryName(Prototype.FilePath);
            // If the needed sub directory has already been added, remove it and portray it as a "file" instead.
            ParentPath = ParentPath.Replace("\\RunLogs", "");

            // Each logger is named with the prototype's RunName plus its own suffix, so all four
            // files share one run prefix and one directory.
            PressureLog = new Logger();
            PressureLog.InitializeRunLog(ParentPath, Prototype.RunName + "_PressureLog");

            LanePressureLog = new Logger();
            LanePressureLog.InitializeRunLog(ParentPath, Prototype.RunName + "_LanePressureLog");

            ThermalLog = new Logger();
            ThermalLog.InitializeRunLog(ParentPath, Prototype.RunName + "_ThermalLog");

            ValveStateLog = new Logger();
            ValveStateLog.InitializeRunLog(ParentPath, Prototype.RunName + "_ValveStateLog");
        }

        public void Dispose()
        {
            // Any exception, such as a null logger after EndMonitor has run, is swallowed, and the
            // loggers after the failing one are skipped.
            try
            {
                PressureLog.Dispose();
                PressureLog = null;
                LanePressureLog.Dispose();
                LanePressureLog = null;
                ThermalLog.Dispose();
                ThermalLog = null;
                ValveStateLog.Dispose();
                ValveStateLog = null;
            }
            catch
            {
            }
        }
    }
}
