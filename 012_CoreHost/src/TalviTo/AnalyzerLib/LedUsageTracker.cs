/*
 * Keeps a process-wide running total of how long each of the red, blue and green-yellow LEDs has
 * been on, and stores it as XML in the file named by settings. On first access the single instance
 * loads earlier totals, or starts at zero if the file is missing or unreadable. LedOn starts a
 * per-colour stopwatch, and LedOff adds its elapsed ticks to the in-memory LedUsage totals. Totals
 * reach disk only when SaveLedUsageData runs, either directly or through ResetLedUsageData.
 * GetLedHours turns the stored ticks into hours.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using log4net;

namespace TalviTo.AnalyzerLib
{
    public class LedUsageTracker
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LedUsageTracker));

        private Stopwatch _redStopwatch;
        private Stopwatch _blueStopwatch;
        private Stopwatch _greenStopwatch;

        /// <summary>
        /// These flags make a repeated LedOn leave the running stopwatch alone, and make a LedOff
        /// with no earlier LedOn add nothing.
        /// </summary>
        private bool _redLedOn = false;
        private bool _blueLedOn = false;
        private bool _greenLedOn = false;
        
        private readonly string _ledUsageFileName;
        private readonly LedUsage _ledUsage;
        
        private static LedUsageTracker instance = null;
        private static readonly object LockObject = new object();
        /// <summary>
        /// Gets an Instance of the LedUsageTracker Singleton
        /// </summary>
        public static LedUsageTracker Instance
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops two threads that both saw null from each building an
                // instance.
                if (instance == null)
                {
                    lock (LockObject)
                    {
                        if (instance == null)
                        {
                            instance = new LedUsageTracker();
                        }
                    }
                }
                return instance;
            }
        }

        private LedUsageTracker()
        {
            try
            {
                _ledUsage = null;
                _ledUsageFileName = Properties.Settings.Default.LedUsageDataFileName;
                // A missing file is not treated as an error: _ledUsage stays null and the finally
                // block supplies zero totals.
                if (!File.Exists(_ledUsageFileName))
                {
                    Logger.Info("No LED Usage Data file exists. Starting a new file.");
                }
                else
                {
                    using (TextReader textReader = new StreamReader(_ledUsageFileName))
                    using (XmlReader xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(LedUsage));
                        var linkedData = (LedUsage)deserializer.Deserialize(xmlReader);
                        _ledUsage = linkedData;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or deserialize failure, such as malformed XML, is only logged.
                // Construction still finishes with zero totals.
                Logger.Warn("Failed to setup LED Usage Data file: " + ex.Message);
            }
            finally
            {
                // Finally runs on every path, so after construction _ledUsage is never null and
                // all three stopwatches exist.
                if (_ledUsage == null)
                {
                    _ledUsage = new LedUsage
                    {
                        BlueLedTicks = 0,
                        GreenLedTicks = 0,
                        RedLedTicks = 0
                    };
                }

                _blueStopwatch = new Stopwatch();
                _greenStopwatch = new Stopwatch();
                _redStopwatch = new Stopwatch();
            }
        }

        public void LedOn(LightEngine.LED_COLOR color)
        {
            switch (color)
            {
                case LightEngine.LED_COLOR.RED:
                    if (!_redLedOn)
                    {
                        // Restart resets the elapsed time to zero, so each on-period is measured
                        // on its own before LedOff adds it.
                        _redStopwatch.Restart();
                        _redLedOn = true;
                    }
                    break;
                case LightEngine.LED_COLOR.BLUE:
                    if (!_blueLedOn)
                    {
                        _blueStopwatch.Restart();
                        _blueLedOn = true;
                    }
                    break;
                // GREENYELLOW is counted in the green fields. Colours not listed here are ignored.
                case LightEngine.LED_COLOR.GREENYELLOW:
                    if (!_greenLedOn)
                    {
                        _greenStopwatch.Restart();
                        _greenLedOn = true;
                    }
                    break;
            }
        }

        public void LedOff(LightEngine.LED_COLOR color)
        {
            // If no matching LED was on, this stays zero and nothing is added.
            TimeSpan elapsedTime = new TimeSpan(0);
            bool turnedLedOff = false;
            switch (color)
            {
                case LightEngine.LED_COLOR.RED:
                    if (_redLedOn)
                    {
                        _redLedOn = false;
                        _redStopwatch.Stop();
                        elapsedTime = _redStopwatch.Elapsed;
                        // TimeSpan ticks are 100 ns each, so an LED left on for 1.5 s adds
                        // 15,000,000 ticks.
                        _ledUsage.RedLedTicks += elapsedTime.Ticks;
                        turnedLedOff = true;
                    }
                    break;
                    
                case LightEngine.LED_COLOR.BLUE:
                    if (_blueLedOn)
                    {
                        _blueLedOn = false;
                        _blueStopwatch.Stop();
                        elapsedTime = _blueStopwatch.Elapsed;
                        _ledUsage.BlueLedTicks += elapsedTime.Ticks;
                        turnedLedOff = true;
                    }
                    break;
                    
                case LightEngine.LED_COLOR.GREENYELLOW:
                    if (_greenLedOn)
                    {
                        _greenLedOn = false;
                        _greenStopwatch.Stop();
                        elapsedTime = _greenStopwatch.Elapsed;
                        _ledUsage.GreenLedTicks += elapsedTime.Ticks;
                        turnedLedOff = true;
                    }
                    break;
            }

            // The warning fires only when an LED really was on but no time was measured between
            // LedOn and LedOff.
            if (turnedLedOff && elapsedTime.Ticks == 0)
            {
                Logger.WarnFormat("No time difference recorded for {0} LED!", color);
            }
        }

        public void SaveLedUsageData()
        {
            try
            {
                // StreamWriter replaces the whole file on each save, writing the three current
                // totals.
                using (TextWriter textWriter = new StreamWriter(_ledUsageFileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LedUsage));
                    serializer.Serialize(textWriter, _ledUsage);
                }
            }
            catch (Exception)
            {
                // This is only a data collection exercise. Do not cause exceptions to the user
                // if this functionality fails.
                Logger.Info("Unable to create/write LED Usage Data file.");
            }
        }

        public double GetLedHours(LightEngine.LED_COLOR color)
        {    
            // A colour not matched below leaves ticks at 0, so it reports 0 hours.
            long ticks = 0;
            switch (color)
            {
                    case LightEngine.LED_COLOR.RED:
                        ticks = _ledUsage.RedLedTicks;
                        break;
                        
                    case LightEngine.LED_COLOR.BLUE:
                        ticks = _ledUsage.BlueLedTicks;
                        break;
                        
                    case LightEngine.LED_COLOR.GREENYELLOW:
                        ticks = _ledUsage.GreenLedTicks;
                        break;
            }
            // For example, 36,000,000,000 ticks convert to exactly 1.0 hour.
            return TimeSpan.FromTicks(ticks).TotalHours;
        }

        public void ResetLedUsageData(LightEngine.LED_COLOR channel)
        {
            switch(channel)
            {
                case LightEngine.LED_COLOR.RED:
                    _ledUsage.RedLedTicks = 0;
                    break;

                case LightEngine.LED_COLOR.BLUE:
                    _ledUsage.BlueLedTicks = 0;
                    break;

                case LightEngine.LED_COLOR.GREENYELLOW:
                    _ledUsage.GreenLedTicks = 0;
                    break;
            }
            
            // The reset is written to disk at once, and this also saves the other channels' totals
            // accumulated so far.
            SaveLedUsageData();
        }

        /// <summary>
        /// XmlSerializer needs this type public with public read/write properties. Its element
        /// names come from the property names, so renaming a property stops existing files from
        /// loading that value.
        /// </summary>
        public class LedUsage
        {
            public long RedLedTicks { get; set; }
            public long BlueLedTicks { get; set; }
            public long GreenLedTicks { get; set; }
        }
    }
}
