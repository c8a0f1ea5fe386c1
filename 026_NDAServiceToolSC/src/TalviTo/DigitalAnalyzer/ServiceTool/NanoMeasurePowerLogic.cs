/*
 * Measures light-engine output with an attached power meter. DoMeasurePower reads the meter's
 * serial number and calibration date and asks the operator whether to continue if the calibration
 * is too old. It then moves the stage to the sensor, checks one reading and sets the ambient
 * level. For each iteration it measures three colors in a fixed order: set the dichroic, turn the
 * LED on, optionally wait, read, turn it off. Fully completed iterations are posted and logged,
 * followed by per-color averages.
 */
using System;
using TalviTo.NanoCore;
using TalviTo.Utilities;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

using System.Windows.Forms;
using System.Xml.XPath;
using System.Drawing.Imaging;
using System.Threading;

using TalviTo.IO.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO;

using TalviTo.AnalyzerLib;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoMeasurePowerLogic : NanoWorkflowLogicBase
    {
        NanoMeasurePowerConfig m_Options;
        public NanoMeasurePowerLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = NanoWorkflowType.MeasurePower;
        }
        MainController Controller
        {
            get { return m_Helper.Controller; }
        }
        /// <summary>
        /// Reads the year from characters 0 to 3, the month from 4 to 5 and the day from 6 to 7,
        /// then compares whole elapsed days to CalDateDaysToExpire with a strict greater-than: 331
        /// days against 330 is expired, 330 is not. A short string, non-digits or an invalid date
        /// is posted and counted as not expired. m_Options must be set first.
        /// </summary>
        bool IsCalDateExpired(string sCalDate)
        {
            bool ret;
            try
            {
                int yyyy = Convert.ToInt32(sCalDate.Substring(0, 4));
                int mm = Convert.ToInt32(sCalDate.Substring(4, 2));
                int dd = Convert.ToInt32(sCalDate.Substring(6, 2));
                DateTime dt0 = new DateTime(yyyy, mm, dd);
                DateTime dtNow = DateTime.Now;
                int days = (dtNow - dt0).Days;
                Post(String.Format("{0} days have elapsed since calibration of this power meter.", days));
                ret = (days > m_Options.CalDateDaysToExpire) ? true : false;
            }
            catch (Exception e)
            {
                Post("Failed to parse calibration date: " + e.Message);
                ret = false;
            }
            return ret;
        }
        public NanoReturnState DoMeasurePower(NanoWorkflow options)
        {
            m_Options = options.MeasurePowerOptions;
            try
            {
                Apply(options);                
                CreateLog("MeasurePower");
                // This check runs after the log is opened, so the finally block still closes it.
                if (m_Options.Iterations < 1)
                {
                    Post("Please specify at least one iteration.");
                    return NanoReturnState.Failure;
                }
                // The order is fixed: the column index in power matches this array, and
                // allColors[0] also serves the ambient check reading.
                LightEngine.LED_COLOR[] allColors = new LightEngine.LED_COLOR[] {LightEngine.LED_COLOR.BACKGROUND, LightEngine.LED_COLOR.GREEN, LightEngine.LED_COLOR.YELLOW};
                IRESULT ir;
                string sPoweMeterSN = "";
                Post("Retrieving serial number from power meter...");
                ir = Controller.Scanner.GetPowerMeterSerialNumber(out sPoweMeterSN);
                if (0 != ir)
                {
                    Post("Please check if power meter is connected. Failed to get serial number.");
                    return NanoReturnState.Failure;
                }
                Post("Power meter serial number = " + sPoweMeterSN);
                string sCalDate = "";
                Post("Retrieving calibration date from power meter...");
                ir = Controller.Scanner.GetPowerMeterCalDate(out sCalDate);
                if (0 != ir)
                {
                    return NanoReturnState.Failure;
                }
                Post("Power meter calibration date = " + sCalDate);
                if (IsCalDateExpired(sCalDate))
                {
                    string sDetails = "Power meter calibration date is beyond expiration.";
                    Post(sDetails);
                    InputRequestedEventArgs e = new InputRequestedEventArgs();
                    e.Buttons = MessageBoxButtons.YesNo;
                    e.Message = "Continue with expired calibration?";
                    e.Details = sDetails;
                    // Blocks until the operator answers; anything other than Yes ends the run as
                    // Failure.
                    NanoInputResponse response = m_Helper.WaitForResponse(e);
                    if (response != NanoInputResponse.Yes)
                    {
                        return NanoReturnState.Failure;
                    }
                }

                Post("Moving to sensor position (based on specified offset from lane 1)...");
                NanoCoordinate slot1 = Controller.Config.Stage.Slot1;
                // The sensor position is Slot1 plus OffsetFromL1, reached with one absolute move
                // on all axes.
                NanoCoordinate sensorPos = NanoCoordinate.Add(slot1, m_Options.OffsetFromL1);
                ir = Controller.Scanner.MoveAbsolute(MoveAxisType.ALL, sensorPos.X, sensorPos.Y, sensorPos.Z);
                if (0 != ir)
                {
                    return NanoReturnState.Failure;
                }
                int val = 0;
                Post("Checking for abliity to read with current calibration settings...");
                ir = Controller.Scanner.GetPowerMeterReading(allColors[0], out val);
                if (ir != 0)
                {
                    Post("Please check calibration state of power meter. Failed to get power reading.");
                    return NanoReturnState.Failure;
                }
                // The raw reading is divided by 1e6 for the value posted as milliWatts; a reading
                // of 2500000 posts 2.50.
                double dVal = (double)(val) / 1e6;
                Post(string.Format("Ambient Power {0} = {1:0.00} milliWatts", allColors[0], dVal));
                Post("Setting ambient using current physical state...");
                // Ambient is set only after a reading has succeeded with the current calibration
                // settings.
                ir = Controller.Scanner.SetPowerMeterAmbient();
                if (ir != 0)
                {
                    return NanoReturnState.Failure;
                }
                // One row per iteration and one column per color, in allColors order.
                double[,] power = new double[m_Options.Iterations, 3];
                int done = 0;
                for (int it = 0; it < m_Options.Iterations; ++it)
                {
                    Post(String.Format("Starting iteration {0}/{1}...", it + 1, m_Options.Iterations));
                    for (int i = 0; i < allColors.Length; ++i)
                    {
                        Post(String.Format("Preparing to measure power of {0} LED...", allColors[i]));
                        Post("Setting dichroic...");
                        ir = Controller.Scanner.LightEngineSetDichroic(allColors[i]);
                        if (0 != ir)
                        {
                            return NanoReturnState.Failure;
                        }

                        Post("Turning on LED...");
                        ir = Controller.Scanner.LightEngineTurnOnLed(allColors[i]);
                        if (0 != ir)
                        {
                            return NanoReturnState.Failure;
                        }

                        if (m_Options.DelayMS > 0)
                        {
                            Post(String.Format("Waiting {0}ms...", m_Options.DelayMS));
                            Thread.Sleep(m_Options.DelayMS);
                        }

                        Post("Measuring power...");
                        ir = Controller.Scanner.GetPowerMeterReading(allColors[i],out val);
                        if (0 != ir)
                        {
                            return NanoReturnState.Failure;
                        }

                        Post("Turning off LED...");
                        // A failed turn-off returns before this reading is stored.
                        ir = Controller.Scanner.LightEngineTurnOff();
                        if (0 != ir)
                        {
                            return NanoReturnState.Failure;
                        }

                        dVal = (double)(val) / 1e6;
                        Post(String.Format("Power = {0:0.00} milliWatts", dVal));

                        power[it, i] = dVal;
                        // done counts only fully measured iterations. Cancelling after the first
                        // color of the second iteration leaves done at 1, so that partial row is
                        // neither printed nor averaged.
                        if (i == allColors.Length - 1)
                        {
                            done = it + 1;
                        }

                        // The inner break stops the colors and the outer check stops the
                        // iterations; the LED has already been turned off at both points.
                        if (true == Poster.CancellationPending)
                        {
                            break;
                        }
                    }
                    if (true == Poster.CancellationPending)
                    {
                        break;
                    }
                }
                for (int it = 0; it < done; ++it)
                {
                    string iterationLine = String.Format("Iteration {0}: {1} = {2:0.00} mW, {3} = {4:0.00} mW, {5} = {6:0.00} mW",
                        it+1,allColors[0], power[it,0], allColors[1],power[it,1], allColors[2],power[it,2]);
                    Post(iterationLine);
                    LogResults(iterationLine);
                }
                // One running statistic per color, fed only with the done iterations.
                IncStat[] avg = new IncStat[3]
                {
                    new IncStat(), new IncStat(), new IncStat()
                };
                for (int it = 0; it < done; ++it)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        avg[i].Include(power[it, i]);
                    }
                }
                String averagesLine = String.Format("Averages: {0} = {1:0.00} mW, {2} = {3:0.00} mW, {4} = {5:0.00} mW",
                        allColors[0], avg[0].ToAvg(), allColors[1],avg[1].ToAvg(), allColors[2],avg[2].ToAvg());
                Post(averagesLine);
                LogResults(averagesLine);
                // A cancelled run still posts and logs its completed results before returning
                // Cancel.
                if (true == Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }
                else
                {
                    return NanoReturnState.Success;
                }
            }
            catch (Exception e)
            {
                LogDoException(e, options.Status);
                return NanoReturnState.Exception;
            }
            finally 
            {
                CloseLog();
            }
        }
    }
}
