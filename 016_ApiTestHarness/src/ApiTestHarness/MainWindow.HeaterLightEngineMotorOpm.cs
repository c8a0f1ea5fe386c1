/*
 * Handles the events of the heater, light engine, magnet motor and optical power meter tabs in the
 * test harness window, turning each click into a device call and reporting the outcome through
 * UpdateStatus and, for the timing tests, the log4net logger. Heater and magnet handlers follow a
 * lifecycle. Create sets a static factory, builds the device, subscribes NewStatusMessage to its
 * status events and enables the other buttons. Delete drops the device and returns the buttons to
 * a Create-only state. Light engine handlers act on _analyzerLib.lightEngine and the LED usage
 * handlers act on _ledUsageTracker; neither field is assigned in these methods.
 */
using System;
using System.Diagnostics;
using System.Threading;
using log4net;
using log4net.Config;
using TalviTo.AnalyzerLib;
using TalviTo.DeviceFactory;
using TalviTo.DeviceInterfaces;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using MessageBox = System.Windows.MessageBox;
using System.Windows;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads pressure and temperature from the immobilize pump in one call. The status line
        /// shows the result every time, but the two labels change only on Success, so after a
        /// failed read they keep the last good values.
        /// </summary>
        private void ImmobilizePumpInfoButton_Click(object sender, RoutedEventArgs e)
        {
            double psi;
            double tempC;
            var result = _immobilizePump.GetPumpInfo(out psi, out tempC);

            UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Info Retrieval: " + result);

            if (result == DEVICE_RESULT.Success)
            {
                ImmobilizeTempCLabel.Content = tempC;
                ImmobilizePsiLabel.Content = psi;
            }
        }

        /// <summary>
        /// Puts the heater tab in its pre-Create state. Every heater button except Create is
        /// disabled because each of their handlers calls a method on a heater field without a null
        /// check, and only Create assigns that field. The spinners hold tenths of a degree: 290 is
        /// read by the Set and Check handlers as 29.0, and 1 as a tolerance of 0.1.
        /// </summary>
        private void InitializeHeaterTab()
        {
            Heater1DeleteButton.IsEnabled = false;
            Heater2DeleteButton.IsEnabled = false;
            Heater1InitButton.IsEnabled = false;
            Heater1CloseButton.IsEnabled = false;
            Heater1SetTempButton.IsEnabled = false;
            Heater1GetTempButton.IsEnabled = false;
            Heater1CheckTempButton.IsEnabled = false;

            Heater2InitButton.IsEnabled = false;
            Heater2CloseButton.IsEnabled = false;
            Heater2SetTempButton.IsEnabled = false;
            Heater2GetTempButton.IsEnabled = false;
            Heater2CheckTempButton.IsEnabled = false;

            Heater1SetTempSpinner.Value = 290;
            Heater2SetTempSpinner.Value = 290;
            Heater1CheckTempSpinner.Value = 1;
            Heater2CheckTempSpinner.Value = 1;
        }

        /// <summary>
        /// Builds heater 1 from ThermalFactory. ClassType and Simulate are static, and heater 2's
        /// Create assigns them too, so each Create sets them right before its own ConfigFactory
        /// call.
        /// </summary>
        private void Heater1CreateButton_Click(object sender, RoutedEventArgs e)
        {
            _heater1Simulated = false;
            _heater1Prepend = "";
            ThermalFactory.ClassType = "COTS";
            // IsChecked is a nullable bool. When it is null, _heater1Simulated stays false, the
            // prefix stays empty, and ThermalFactory.Simulate keeps whatever value it last held.
            if (Heater1CreateCheckBox.IsChecked != null)
            {
                _heater1Simulated = (bool) Heater1CreateCheckBox.IsChecked;
                ThermalFactory.Simulate = _heater1Simulated;
                if (_heater1Simulated)
                {
                    _heater1Prepend = "Simulated ";
                }
            }
            _heater1 = ThermalFactory.ConfigFactory();

            // A null return leaves every button unchanged, so Create stays enabled for another
            // try.
            if (_heater1 != null)
            {
                // This subscription is what makes Init and Close visible in the status area,
                // because their handlers discard the returned result.
                _heater1.baseObj.OnStatusMsg += NewStatusMessage;
                _heater1.DeviceIndex = "1";
                UpdateStatus(_heater1Prepend + "Heater 1 Create - SUCCESS");
                Heater1CreateButton.IsEnabled = false;
                Heater1InitButton.IsEnabled = true;
                Heater1CloseButton.IsEnabled = true;
                Heater1DeleteButton.IsEnabled = true;
                Heater1SetTempButton.IsEnabled = true;
                Heater1GetTempButton.IsEnabled = true;
                Heater1CheckTempButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_heater1Prepend + "Heater 1 Create - FAILURE");
            }
        }

        /// <summary>
        /// Closes heater 1, reports the Close result, clears the field and leaves only Create
        /// enabled. Close has to run before the field is cleared. There is no null check, so the
        /// handler relies on Delete being enabled only after a successful Create.
        /// </summary>
        private void Heater1DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var result = _heater1.Close();
            UpdateStatus("Heater 1 Delete - " + result);
            _heater1 = null;
            Heater1CreateButton.IsEnabled = true;
            Heater1DeleteButton.IsEnabled = false;
            Heater1InitButton.IsEnabled = false;
            Heater1CloseButton.IsEnabled = false;
            Heater1SetTempButton.IsEnabled = false;
            Heater1GetTempButton.IsEnabled = false;
            Heater1CheckTempButton.IsEnabled = false;
        }

        private void Heater1InitButton_Click(object sender, RoutedEventArgs e)
        {
            _heater1.Init(); // status message will let us know
        }

        private void Heater1CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _heater1.Close(); // status message will let us know
        }

        /// <summary>
        /// The spinner works in tenths of a degree. A value of 372 becomes 37.2f before it reaches
        /// SetTemp, and the status line formats it back to one decimal place with {0:f1}.
        /// </summary>
        private void Heater1SetTempButton_Click(object sender, RoutedEventArgs e)
        {
            var temp = (float) Heater1SetTempSpinner.Value/10.0f;
            var result = _heater1.SetTemp(temp);
            UpdateStatus(_heater1Prepend + "Heater 1 Set Temp = " + string.Format("{0:f1}", temp) + " - " + result);
        }

        /// <summary>
        /// GetTemp fills temp through an out parameter. The status line prints that value with the
        /// result even when the result is not Success.
        /// </summary>
        private void Heater1GetTempButton_Click(object sender, RoutedEventArgs e)
        {
            float temp;
            var result = _heater1.GetTemp(out temp);
            UpdateStatus(_heater1Prepend + "Heater 1 Get Temp = " + string.Format("{0:f1}", temp) + " - " + result);
        }

        /// <summary>
        /// Uses the same set-point spinner as Set Temp and a tolerance from the check spinner, both
        /// divided by 10. For example, set 290 and check 5 pass 29.0 and 0.5, shown as "Set = 29.0
        /// Range = +/- 0.5". Only CheckTemp is wrapped in try/catch here, so an exception is
        /// reported as DEVICE_RESULT.Exception instead of leaving the click handler.
        /// </summary>
        private void Heater1CheckTempButton_Click(object sender, RoutedEventArgs e)
        {
            var temp = (float) Heater1SetTempSpinner.Value/10.0f;
            var tempRange = (float) Heater1CheckTempSpinner.Value/10.0f;
            DEVICE_RESULT result;
            try
            {
                result = _heater1.CheckTemp(temp, tempRange);
            }
            catch (Exception)
            {
                result = DEVICE_RESULT.Exception;
            }

            UpdateStatus(_heater1Prepend + "Heater 1 Check Temp - Set = " + string.Format("{0:f1}", temp) + " Range = +/- " +
                         string.Format("{0:f1}", tempRange) + " - " + result);
        }

        /// <summary>
        /// Same sequence as heater 1's Create, but it fills the heater 2 fields and sets
        /// DeviceIndex to "2". It writes the same static ThermalFactory settings that heater 1
        /// uses.
        /// </summary>
        private void Heater2CreateButton_Click(object sender, RoutedEventArgs e)
        {
            _heater2Simulated = false;
            _heater2Prepend = "";
            ThermalFactory.ClassType = "COTS";
            if (Heater2CreateCheckBox.IsChecked != null)
            {
                _heater2Simulated = (bool) Heater2CreateCheckBox.IsChecked;
                ThermalFactory.Simulate = _heater2Simulated;
                if (_heater2Simulated)
                {
                    _heater2Prepend = "Simulated ";
                }
            }

            _heater2 = ThermalFactory.ConfigFactory();

            if (_heater2 != null)
            {
                _heater2.baseObj.OnStatusMsg += NewStatusMessage;
                _heater2.DeviceIndex = "2";
                UpdateStatus(_heater2Prepend + "Heater 2 Create - SUCCESS");
                Heater2CreateButton.IsEnabled = false;
                Heater2InitButton.IsEnabled = true;
                Heater2CloseButton.IsEnabled = true;
                Heater2DeleteButton.IsEnabled = true;
                Heater2SetTempButton.IsEnabled = true;
                Heater2GetTempButton.IsEnabled = true;
                Heater2CheckTempButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_heater2Prepend + "Heater 2 Create - FAILURE");
            }
        }

        /// <summary>
        /// Mirrors heater 1's Delete: it calls Close first, then clears the field, then leaves only
        /// Create enabled.
        /// </summary>
        private void Heater2DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var result = _heater2.Close();
            UpdateStatus("Heater 2 Delete - " + result);
            _heater2 = null;
            Heater2CreateButton.IsEnabled = true;
            Heater2DeleteButton.IsEnabled = false;
            Heater2InitButton.IsEnabled = false;
            Heater2CloseButton.IsEnabled = false;
            Heater2SetTempButton.IsEnabled = false;
            Heater2GetTempButton.IsEnabled = false;
            Heater2CheckTempButton.IsEnabled = false;
        }

        private void Heater2InitButton_Click(object sender, RoutedEventArgs e)
        {
            _heater2.Init(); // status message will let us know
        }

        private void Heater2CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _heater2.Close(); // status message will let us know
        }

        /// <summary>
        /// Uses the same tenths-of-a-degree conversion as heater 1, so spinner 290 sends 29.0f to
        /// SetTemp.
        /// </summary>
        private void Heater2SetTempButton_Click(object sender, RoutedEventArgs e)
        {
            var temp = (float)Heater2SetTempSpinner.Value / 10.0f;
            var result = _heater2.SetTemp(temp);
            UpdateStatus(_heater2Prepend + "Heater 2 Set Temp = " + string.Format("{0:f1}", temp) + " - " + result);
        }

        /// <summary>
        /// As with heater 1, the printed temperature is whatever GetTemp left in the out parameter,
        /// whatever the result.
        /// </summary>
        private void Heater2GetTempButton_Click(object sender, RoutedEventArgs e)
        {
            float temp;
            var result = _heater2.GetTemp(out temp);
            UpdateStatus(_heater2Prepend + "Heater 2 Get Temp = " + string.Format("{0:f1}", temp) + " - " + result);
        }

        /// <summary>
        /// Same as heater 1's Check Temp but with heater 2's spinners. An exception from CheckTemp
        /// is reported as DEVICE_RESULT.Exception.
        /// </summary>
        private void Heater2CheckTempButton_Click(object sender, RoutedEventArgs e)
        {
            var temp = (float)Heater2SetTempSpinner.Value / 10.0f;
            var tempRange = (float)Heater2CheckTempSpinner.Value / 10.0f;
            DEVICE_RESULT result;
            try
            {
                result = _heater2.CheckTemp(temp, tempRange);
            }
            catch (Exception)
            {
                result = DEVICE_RESULT.Exception;
            }
            UpdateStatus(_heater2Prepend + "Heater 2 Check Temp - Set = " + string.Format("{0:f1}", temp) + " Range = +/- " +
                         string.Format("{0:f1}", tempRange) + " - " + result);
        }

        /// <summary>
        /// Binds the filter combo box to EmissionColors and selects the first entry. It also sets
        /// the default counts: 30 filter wheel passes of 8 moves each, and 50 LED on/off cycles.
        /// Setting LEDsOffRadioButton.IsChecked raises WPF's Checked event, and the LED handlers
        /// test _analyzerLib for null before they use the light engine.
        /// </summary>
        private void InitializeLightEngineTab()
        {
            FilterColorComboBox.ItemsSource = EmissionColors;
            FilterColorComboBox.SelectedIndex = 0;

            LEDsOffRadioButton.IsChecked = true;
            FwIterationSpinner.Value = 30;
            LEDIterationSpinner.Value = 50;

            RedRadioButton.IsChecked = true;
        }

        /// <summary>
        /// Maps the selected combo box text to an EMISSION_FILTER_COLOR value by switching on the
        /// EmissionFilterColor* constants, so a case matches only when its constant equals the
        /// displayed string exactly. result starts as Success and is overwritten by the
        /// SetFilterColor call of the matching case.
        /// </summary>
        private void SetColor_Click(object sender, RoutedEventArgs e)
        {
            var result = RESULT.Success;
            var  radioButtonChoice = FilterColorComboBox.SelectedValue.ToString();

            switch (radioButtonChoice)
            {
                case EmissionFilterColorCalibration:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.CALIBRATION);
                    break;
                case EmissionFilterColorShutter1:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.SHUTTER_1);
                    break;
                case EmissionFilterColorShutter2:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.SHUTTER_2);
                    break;
                case EmissionFilterColorShutter3:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.SHUTTER_3);
                    break;
                case EmissionFilterColorBlue:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.BLUE);
                    break;
                case EmissionFilterColorGreen:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.GREEN);
                    break;
                case EmissionFilterColorYellow:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.YELLOW);
                    break;
                case EmissionFilterColorRed:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.RED);
                    break;
                case EmissionFilterColorClear:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.CLEAR);
                    break;
                case EmissionFilterColorIndeterminate:
                    result = _analyzerLib.lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.INDETERMINATE);
                    break;
            }
            UpdateStatus("Filter Wheel set to " + radioButtonChoice + ": " + result);
        }

        private void GetColor_Click(object sender, RoutedEventArgs e)
        {
            var result = RESULT.Success;
            LightEngine.EMISSION_FILTER_COLOR filterColor;
            // The initial Success is overwritten here, and only this call's result decides whether
            // the combo box selection is changed.
            result = _analyzerLib.lightEngine.GetEmissionFilterColor(out filterColor);
            if (result == RESULT.Success)
            {
                // Each enum value maps back to the same constant that SetColor switches on, so the
                // combo box shows the entry that would resend this color.
                if (filterColor == LightEngine.EMISSION_FILTER_COLOR.BLUE)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorBlue;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.GREEN)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorGreen;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.YELLOW)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorYellow;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.RED)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorRed;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.CLEAR)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorClear;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.CALIBRATION)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorCalibration;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.INDETERMINATE)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorIndeterminate;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.SHUTTER_1)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorShutter1;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.SHUTTER_2)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorShutter2;
                }
                else if (filterColor == LightEngine.EMISSION_FILTER_COLOR.SHUTTER_3)
                {
                    FilterColorComboBox.SelectedValue = EmissionFilterColorShutter3;
                }
            }
            // if the result is not a success, leave the Filter Wheel color as it was
            UpdateStatus("Filter Wheel color is currently at " + filterColor);
        }

        /// <summary>
        /// Checking Off calls TurnOff on the light engine. The handler acts only when IsChecked is
        /// true, so a null IsChecked fails the first test. The _analyzerLib check covers Checked
        /// events raised while that field is still null.
        /// </summary>
        private void LEDsOffRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (LEDsOffRadioButton.IsChecked != null && LEDsOffRadioButton.IsChecked == true)
            {
                if (_analyzerLib != null)
                {
                    _analyzerLib.lightEngine.TurnOff();
                }
            }
        }

        /// <summary>
        /// Uses the same guards as the Off handler and calls TurnOn with BLUE. The red and green
        /// handlers below differ only in the color.
        /// </summary>
        private void BlueLedEnableRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (BlueLedEnableRadioButton.IsChecked != null && BlueLedEnableRadioButton.IsChecked == true)
            {
                if (_analyzerLib != null)
                {
                    _analyzerLib.lightEngine.TurnOn(LightEngine.LED_COLOR.BLUE);
                }
            }
        }

        private void RedLedEnableRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (RedLedEnableRadioButton.IsChecked != null && RedLedEnableRadioButton.IsChecked == true)
            {
                if (_analyzerLib != null)
                {
                    _analyzerLib.lightEngine.TurnOn(LightEngine.LED_COLOR.RED);
                }
            }
        }

        private void GreenLedEnableRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (GreenLedEnableRadioButton.IsChecked != null && GreenLedEnableRadioButton.IsChecked == true)
            {
                if (_analyzerLib != null)
                {
                    _analyzerLib.lightEngine.TurnOn(LightEngine.LED_COLOR.GREEN);
                }
            }
        }

        /// <summary>
        /// Times the filter wheel. Each iteration moves it through positions 0 to 7 in order, which
        /// is 8 moves, and sleeps MotorTimingDelayBetweenMoves after each move. The sleeps are
        /// summed in moveDelay and subtracted from the stopwatch total. Everything runs
        /// synchronously inside the click handler. For example, 30 iterations make 240 moves. With
        /// a 50 ms delay, moveDelay is 12000; a stopwatch reading of 60000 ms then reports 48000 ms
        /// overall and an average of 48000 / 30 / 8 = 200 ms.
        /// </summary>
        private void StartFwUnitTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting Filter Wheel test...");
            int moveDelay = 0;
            var stopwatch = new Stopwatch();
            stopwatch.Restart();
            // A count of 0 or less skips the loop, and the average line then reports 0 rather than
            // dividing by zero.
            long iterations = FwIterationSpinner.Value;

            if (iterations > 0)
            {
                for (int i = 0; i < iterations; i++)
                {
                    for (int k = 0; k <= 7; k++)
                    {
                        MoveFilterWheelWithTimingAnalysis(k);
                        Thread.Sleep(MotorTimingDelayBetweenMoves);
                        // moveDelay adds the requested sleep, not the measured one. Any extra time
                        // Thread.Sleep takes stays in the reported figures.
                        moveDelay = moveDelay + MotorTimingDelayBetweenMoves;
                    }
                }
            }
            
            stopwatch.Stop();

            // The overall figure excludes the summed sleeps but includes the Debug log write made
            // for every move.
            var message = string.Format("Filter Wheel unit test overall time: {0} milliseconds, for {1} iterations.", stopwatch.ElapsedMilliseconds - moveDelay, iterations);
            _logger.Debug(message);
            UpdateStatus(message);

            // Uses long division twice, truncating at each step. First (elapsed − moveDelay) /
            // iterations gives the time per pass, then / 8 gives the time per move. For example,
            // 1001 ms over 2 iterations gives 500, then 62.
            message = string.Format("Filter Wheel unit test average (pos-to-pos) time: {0} milliseconds.",
                                    iterations > 0 ? ((stopwatch.ElapsedMilliseconds-moveDelay) / iterations)/8 : 0);
            _logger.Debug(message);
            UpdateStatus(message);

            UpdateStatus("Completed Filter Wheel test...");
        }

        /// <summary>
        /// Times one SetFilterWheelEmissionPosition call and logs the elapsed milliseconds at Debug
        /// level. The move's result is not used, so the caller's loop continues whatever it
        /// returns.
        /// </summary>
        private void MoveFilterWheelWithTimingAnalysis(int position)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Restart();
            _analyzerLib.lightEngine.SetFilterWheelEmissionPosition(position);
            stopwatch.Stop();
            _logger.DebugFormat("Filter Wheel unit test move to position:" + position +
                                " time: {0} milliseconds", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Each iteration turns the green LED on and straight off through
        /// CycleLEDWithTimingAnalysis, with no pause. The overall time is the total of those call
        /// pairs plus the per-cycle logging. The average is that total divided by iterations with
        /// long division; for example, 1234 ms over 50 iterations gives 24. A count of 0 or less
        /// skips the loop and reports an average of 0.
        /// </summary>
        private void StartLedUnitTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting LED test...");
            var stopwatch = new Stopwatch();
            stopwatch.Restart();
            long iterations = LEDIterationSpinner.Value;

            if (iterations > 0)
            {
                for (int i = 0; i < iterations; i++)
                {
                    CycleLEDWithTimingAnalysis(LightEngine.LED_COLOR.GREEN);
                }
            }

            stopwatch.Stop();

            var message = string.Format("LED unit test overall time: {0} milliseconds, for {1} iterations.", stopwatch.ElapsedMilliseconds, iterations);
            _logger.Debug(message);
            UpdateStatus(message);

            message = string.Format("LED unit test average time: {0} milliseconds.",
                                    iterations > 0 ? ((stopwatch.ElapsedMilliseconds)/iterations) : 0);
            _logger.Debug(message);
            UpdateStatus(message);

            UpdateStatus("Completed LED test...");
        }

        /// <summary>
        /// Measures a TurnOn followed immediately by a TurnOff for one color and logs the elapsed
        /// milliseconds. TurnOff is the last call made, whatever color was passed.
        /// </summary>
        private void CycleLEDWithTimingAnalysis(LightEngine.LED_COLOR color)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Restart();
            _analyzerLib.lightEngine.TurnOn(color);
            _analyzerLib.lightEngine.TurnOff();
            stopwatch.Stop();
            _logger.DebugFormat("LED On/Off test - color:" + color +
            " time: {0} milliseconds", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// The tracking handlers act on whichever of the Red, Green and Blue radio buttons is
        /// checked, testing them in that order; if none is checked, nothing happens. They call only
        /// _ledUsageTracker, not lightEngine.
        /// </summary>
        private void StartTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            if (RedRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOn(LightEngine.LED_COLOR.RED);
            }
            else if (GreenRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOn(LightEngine.LED_COLOR.GREEN);
            }
            else if (BlueRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOn(LightEngine.LED_COLOR.BLUE);
            }
        }

        private void StopTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            if (RedRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOff(LightEngine.LED_COLOR.RED);
            }
            else if (GreenRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOff(LightEngine.LED_COLOR.GREEN);
            }
            else if (BlueRadioButton.IsChecked == true)
            {
                _ledUsageTracker.LedOff(LightEngine.LED_COLOR.BLUE);
            }
            // SaveLedUsageData runs after LedOff, and it also runs when no color radio button is
            // checked.
            _ledUsageTracker.SaveLedUsageData();
        }

        /// <summary>
        /// Shows the tracker's hour count for the selected color. If no color is selected, the
        /// label keeps its previous content.
        /// </summary>
        private void GetTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            if (RedRadioButton.IsChecked == true)
            {
                TrackingDataLabel.Content = _ledUsageTracker.GetLedHours(LightEngine.LED_COLOR.RED);
            }
            else if (GreenRadioButton.IsChecked == true)
            {
                TrackingDataLabel.Content = _ledUsageTracker.GetLedHours(LightEngine.LED_COLOR.GREEN);
            }
            else if (BlueRadioButton.IsChecked == true)
            {
                TrackingDataLabel.Content = _ledUsageTracker.GetLedHours(LightEngine.LED_COLOR.BLUE);
            }
        }

        /// <summary>
        /// Resets the stored usage for the first checked color, tested in the same Red, Green, Blue
        /// order as the other tracking handlers.
        /// </summary>
        private void ResetTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            if (RedRadioButton.IsChecked == true)
            {
                _ledUsageTracker.ResetLedUsageData(LightEngine.LED_COLOR.RED);
            }
            else if (GreenRadioButton.IsChecked == true)
            {
                _ledUsageTracker.ResetLedUsageData(LightEngine.LED_COLOR.GREEN);
            }
            else if (BlueRadioButton.IsChecked == true)
            {
                _ledUsageTracker.ResetLedUsageData(LightEngine.LED_COLOR.BLUE);
            }
        }

        /// <summary>
        /// Puts both magnet rows in their pre-Create state using the same reset helpers that the
        /// Delete handlers call.
        /// </summary>
        private void InitializeMotorTab()
        {
            ResetMagnet1Buttons();
            ResetMagnet2Buttons();
        }

        /// <summary>
        /// Builds magnet 1 from SingleAxisMotorFactory in the same way heater Create works. It
        /// assigns the static ClassType and Simulate, calls ConfigFactory, and on success
        /// subscribes NewStatusMessage and enables Init, Delete and Motion. One
        /// MagnetsSimulateCheckBox feeds both magnets, so its state at each Create click decides
        /// that magnet's mode.
        /// </summary>
        private void Magnet1CreateButton_Click(object sender, RoutedEventArgs e)
        {
            _magnet1Simulated = false;
            _magnet1Prepend = "";
            SingleAxisMotorFactory.ClassType = "CopleyMotor";
            if (MagnetsSimulateCheckBox.IsChecked != null)
            {
                _magnet1Simulated = (bool) MagnetsSimulateCheckBox.IsChecked;
                SingleAxisMotorFactory.Simulate = _magnet1Simulated;
                if (_magnet1Simulated)
                {
                    _magnet1Prepend = "Simulated ";
                }
            }
            _magnet1 = SingleAxisMotorFactory.ConfigFactory();

            if (_magnet1 != null)
            {
                _magnet1.baseObj.OnStatusMsg += NewStatusMessage;
                _magnet1.DeviceIndex = "1";
                UpdateStatus(_magnet1Prepend + "Magnet 1 Create - SUCCESS");
                Magnet1CreateButton.IsEnabled = false;
                Magnet1InitButton.IsEnabled = true;
                Magnet1DeleteButton.IsEnabled = true;
                Magnet1MotionButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_magnet1Prepend + "Magnet 1 Create - FAILURE");
            }
        }

        /// <summary>
        /// Drops the magnet 1 reference without calling any method on the motor, and always reports
        /// SUCCESS. ResetMagnet1Buttons then leaves only Create enabled.
        /// </summary>
        private void Magnet1DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            _magnet1 = null;
            UpdateStatus("Magnet 1 Delete - SUCCESS");
            ResetMagnet1Buttons();
        }

        /// <summary>
        /// Called by both InitializeMotorTab and Delete. Magnet1VelocityButton is not among the
        /// controls toggled here, which is why its handler checks _magnet1 for null.
        /// </summary>
        private void ResetMagnet1Buttons()
        {
            Magnet1CreateButton.IsEnabled = true;
            Magnet1DeleteButton.IsEnabled = false;
            Magnet1InitButton.IsEnabled = false;
            Magnet1MotionButton.IsEnabled = false;
        }

        /// <summary>
        /// Init's result is reported directly here, whereas heater Init relies on status events.
        /// </summary>
        private void Magnet1InitButton_Click(object sender, RoutedEventArgs e)
        {
            if (_magnet1.Init() == DEVICE_RESULT.Success)
            {
                UpdateStatus(_magnet1Prepend + "Magnet 1 Init - SUCCESS");
            }
            else
            {
                UpdateStatus(_magnet1Prepend + "Magnet 1 Init - FAILED");
            }
        }

        /// <summary>
        /// Reads the position from a text box and the delay from a spinner. double.TryParse uses
        /// the current culture, and text it cannot parse, such as an empty box, passes 0 as the
        /// position. An indeterminate absolute check box counts as false, and the fourth Motion
        /// argument is always false.
        /// </summary>
        private void Magnet1MotionButton_Click(object sender, RoutedEventArgs e)
        {
            double pos;
            double.TryParse(Magnet1Position.Text, out pos);
            int delay = (int) Magnet1DelaySpinner.Value;
            bool absMove = Magnet1AbsoluteMotionCheckBox.IsChecked != null
                               ? (bool) Magnet1AbsoluteMotionCheckBox.IsChecked
                               : false;
            if (_magnet1.Motion(pos, delay, absMove, false) == DEVICE_RESULT.Success)
            {
                UpdateStatus(_magnet1Prepend + "Magnet 1 Motion - SUCCESS");
            }
            else
            {
                UpdateStatus(_magnet1Prepend + "Magnet 1 Motion - FAILED");
            }
        }

        /// <summary>
        /// Sets MaxVelocity from the text box only when magnet 1 exists, and unparsable text
        /// assigns 0. The value is set on the current instance, so after a Delete and re-Create the
        /// new object has not had this handler's value applied.
        /// </summary>
        private void Magnet1VelocityButton_Click(object sender, RoutedEventArgs e)
        {
            double vel;
            double.TryParse(Magnet1Velocity.Text, out vel);
            if (_magnet1 != null) _magnet1.MaxVelocity = vel;
        }

        /// <summary>
        /// Same as magnet 1's Create but with the magnet 2 fields and DeviceIndex "2". It reads the
        /// same MagnetsSimulateCheckBox and writes the same static factory settings.
        /// </summary>
        private void Magnet2CreateButton_Click(object sender, RoutedEventArgs e)
        {
            _magnet2Simulated = false;
            _magnet2Prepend = "";
            SingleAxisMotorFactory.ClassType = "CopleyMotor";
            if (MagnetsSimulateCheckBox.IsChecked != null)
            {
                _magnet2Simulated = (bool) MagnetsSimulateCheckBox.IsChecked;
                SingleAxisMotorFactory.Simulate = _magnet2Simulated;
                if (_magnet2Simulated)
                {
                    _magnet2Prepend = "Simulated ";
                }
            }
            _magnet2 = SingleAxisMotorFactory.ConfigFactory();

            if (_magnet2 != null)
            {
                _magnet2.baseObj.OnStatusMsg += NewStatusMessage;
                _magnet2.DeviceIndex = "2";
                UpdateStatus(_magnet2Prepend + "Magnet 2 Create - SUCCESS");
                Magnet2CreateButton.IsEnabled = false;
                Magnet2InitButton.IsEnabled = true;
                Magnet2DeleteButton.IsEnabled = true;
                Magnet2MotionButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_magnet2Prepend + "Magnet 2 Create - FAILURE");
            }
        }

        /// <summary>
        /// Like magnet 1's Delete, it clears the reference without calling any motor method and
        /// leaves only Create enabled.
        /// </summary>
        private void Magnet2DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            _magnet2 = null;
            UpdateStatus("Magnet 2 Delete - SUCCESS");
            ResetMagnet2Buttons();
        }

        private void ResetMagnet2Buttons()
        {
            Magnet2CreateButton.IsEnabled = true;
            Magnet2DeleteButton.IsEnabled = false;
            Magnet2InitButton.IsEnabled = false;
            Magnet2MotionButton.IsEnabled = false;
        }

        private void Magnet2InitButton_Click(object sender, RoutedEventArgs e)
        {
            if (_magnet2.Init() == DEVICE_RESULT.Success)
            {
                UpdateStatus(_magnet2Prepend + "Magnet 2 Init - SUCCESS");
            }
            else
            {
                UpdateStatus(_magnet2Prepend + "Magnet 2 Init - FAILED");
            }
        }

        /// <summary>
        /// Follows the same parsing rules as magnet 1: position text that does not parse becomes 0,
        /// and an indeterminate absolute check box counts as false.
        /// </summary>
        private void Magnet2MotionButton_Click(object sender, RoutedEventArgs e)
        {
            double pos;
            double.TryParse(Magnet2Position.Text, out pos);
            int delay = (int) Magnet2DelaySpinner.Value;
            bool absMove = Magnet2AbsoluteMotionCheckBox.IsChecked != null
                               ? (bool) Magnet2AbsoluteMotionCheckBox.IsChecked
                               : false;
            if (_magnet2.Motion(pos, delay, absMove, false) == DEVICE_RESULT.Success)
            {
                UpdateStatus(_magnet2Prepend + "Magnet 2 Motion - SUCCESS");
            }
            else
            {
                UpdateStatus(_magnet2Prepend + "Magnet 2 Motion - FAILED");
            }
        }

        /// <summary>
        /// Sets magnet 2's MaxVelocity only if the motor exists. This button is not disabled by
        /// ResetMagnet2Buttons, so the field can be null when it is clicked.
        /// </summary>
        private void Magnet2VelocityButton_Click(object sender, RoutedEventArgs e)
        {
            double vel;
            double.TryParse(Magnet2Velocity.Text, out vel);
            if (_magnet2 != null) _magnet2.MaxVelocity = vel;
        }

        /// <summary>
        /// Resets the optical power meter tab's readouts and entry boxes to 0, selects the red-low
        /// radio button, and sets the configuration date picker to the current local time.
        /// </summary>
        private void InitializeOpmTab()
        {
            OpmMeasuredWavelengthLabel.Content = 0;
            OpmMeasuredPowerLabel.Content = 0;
            OpmWavelengthConfigTextBox.Text = "0";
            OpmResponsivityConfigTextBox.Text = "0";
            OpmRedLowRadioButton.IsChecked = true;
            OpmConfigDatePicker.SelectedDate = DateTime.Now;
            OpmSerialNumberConfigTextBox.Text = "0";
            OpmCalRefWavelengthTextBox.Text = "0";
            OpmCalRefPowerTextBox.Text = "0";
            OpmCalMeasuredPowerTextBox.Text = "0";
        }
    }
}
