/*
 * Handles the window's controls for the motor controller enables, temperature readouts, fan speeds
 * and the three-axis stage. Each handler makes one or a few calls into _systemLib, _analyzerLib or
 * a device object, reports the returned status through UpdateStatus and, for reads, writes the
 * value or a "?" or "???" placeholder into its display control. The X, Y and Z handlers repeat one
 * pattern against xyzTable.xAxis, yAxis and zAxis, while homing, safe positioning and stage
 * initialization go through xyzTable itself. The travel tests run repeated synchronous moves
 * inside the click handler, time them with a Stopwatch, and take their positions from the software
 * limits read from the axis.
 */
using TalviTo.AnalyzerLib;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using nCounterHW.Shared.Types;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void FilterWheelEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) check box counts as
            // disabled rather than throwing on the cast.
            bool enable = FilterWheelEnableCheckBox.IsChecked != null && (bool) FilterWheelEnableCheckBox.IsChecked;
            // The same checked state drives both enable and disable, so one handler covers both
            // directions of the toggle; the returned RESULT is only reported, not acted on.
            RESULT result = _systemLib.EnableCopleyController(CopleyDevice.FilterWheel, enable);

            UpdateStatus("Filter Wheel " + (enable ? "Enable " : "Disable ") + result);

        }

        private void DichroicEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // Same nullable handling as the filter wheel toggle: null means disable.
            bool enable = DichroicEnableCheckBox.IsChecked != null && (bool)DichroicEnableCheckBox.IsChecked;
            RESULT result = _systemLib.EnableCopleyController(CopleyDevice.Dichroic, enable);

            UpdateStatus("Dichroic " + (enable ? "Enable " : "Disable ") + result);
        }

        #region Temperature Read Methods

        /// <summary>
        /// Sets the default fan selections on the temperature tab: fan 1 high, fan 2 on, fan 3
        /// high.
        /// </summary>
        private void InitializeTemperatureTab()
        {
            Fan1High.IsChecked = true;
            Fan2On.IsChecked = true;
            Fan3High.IsChecked = true;
        }

        /// <summary>
        /// Reads six temperatures in a fixed order and fills one label per sensor, showing "???"
        /// for any read that fails. The first four reads run only when _analyzerLib exists, and
        /// their labels otherwise keep their previous content. The heater board and pump manifold
        /// reads run on every click.
        /// </summary>
        private void GetTemperatureButtonClick(object sender, RoutedEventArgs e)
        {
            double temp;
            // Starts from a failure code so the variable holds a non-success value until a read
            // assigns it.
            RESULT status = RESULT.E_API_ERROR_MESSAGE_SEND_FAILED;

            if (_analyzerLib != null)
            {
                // Each of the following reads reuses status; every result is checked before the
                // next call overwrites it.
                status = _analyzerLib.lightEngine.ReadTemperature(out temp);
                if (status == RESULT.E_SUCCESS)
                {
                    IlluminationTemperatureLabel.Content = temp + " °C";
                    UpdateStatus("Light Engine Temperature: " + temp);
                }
                else
                {
                    IlluminationTemperatureLabel.Content = "???";
                    UpdateStatus("Unable to read Light Engine Temperature.");
                }

                double yTemp;
                status = _analyzerLib.xyzTable.GetYMotionTemperature(out yTemp);
                if (status == RESULT.E_SUCCESS)
                {
                    YMotionTemperatureLabel.Content = yTemp + " °C";
                    UpdateStatus("Y Motion Temperature: " + yTemp);
                }
                else
                {
                    YMotionTemperatureLabel.Content = "???";
                    UpdateStatus("Unable to read Y MotionTemperature.");
                }

                double cardTemp;
                // The card and system interface reads go through _systemLib, though they sit
                // inside the _analyzerLib check.
                status = _systemLib.GetCardTemperature(out cardTemp);
                if (status == RESULT.E_SUCCESS)
                {
                    CardManifoldTemperatureLabel.Content = cardTemp + " °C";
                    UpdateStatus("Card Manifold Temperature: " + cardTemp);
                }
                else
                {
                    CardManifoldTemperatureLabel.Content = "???";
                    UpdateStatus("Unable to read Card manifold Temperature.");
                }

                double sysInterfaceTemp;
                status = _systemLib.GetSystemInterfaceTemperature(out sysInterfaceTemp);
                if (status == RESULT.E_SUCCESS)
                {
                    SystemInterfaceTemperatureLabel.Content = sysInterfaceTemp + " °C";
                    UpdateStatus("Sytem Interface Temperature: " + sysInterfaceTemp);
                }
                else
                {
                    SystemInterfaceTemperatureLabel.Content = "???";
                    UpdateStatus("Unable to read Sytem Interface Temperature.");
                }
            }

            // The heater counts as simulated only when both heater flags are set; if only one is
            // simulated, a real Heater is created.
            bool heaterSimulated = _heater1Simulated && _heater2Simulated;
            string simulatedString = "";
            if (heaterSimulated)
            {
                simulatedString = "Simulated ";
            }
            // A new Heater is built on each click, and its status messages are forwarded to
            // NewStatusMessage so they reach the same status output as the rest of the tab.
            Heater hmx = new Heater(heaterSimulated);
            if (hmx != null)
            {
                hmx.baseObj.OnStatusMsg += NewStatusMessage;
            }
            double hmxTemp = 0;
            // hmxTemp is set to 0 beforehand, but the label is written only when the call reports
            // SUCCESS.
            DEVICE_RESULT devResult = hmx.GetHeaterBoardTemperature(out hmxTemp);
            if (devResult == DEVICE_RESULT.SUCCESS)
            {
                HmxTemperatureLabel.Content = hmxTemp + " °C";
                UpdateStatus(simulatedString + "Hmx Temperature: " + hmxTemp);
            }
            else
            {
                HmxTemperatureLabel.Content = "???";
                UpdateStatus(simulatedString + "Unable to read Hmx Temperature.");
            }

            double pumpTemp = 0;
            // Cleared so the heater's "Simulated " prefix does not carry over into the pump
            // messages.
            simulatedString = ""; // reset to empty string
            // The prefix is added only when both the vacuum and pressure pumps are simulated.
            if (_vacuumSimulated && _pressureSimulated)
            {
                simulatedString = "Simulated ";
            }
            // Source selection: the vacuum pump is read when it is not simulated and exists;
            // otherwise the pressure pump is read if present; otherwise no device is read and a
            // fixed value is used with the simulated prefix.
            if (!_vacuumSimulated && _vacuumPump != null)
            {
                devResult = _vacuumPump.GetPumpManifoldTemperature(out pumpTemp);
            }
            else if (_pressurePump != null)
            {
                devResult = _pressurePump.GetPumpManifoldTemperature(out pumpTemp);
            }
            else
            {
                simulatedString = "Simulated ";
                pumpTemp = -274; // absolute 0
            }
            if (devResult == DEVICE_RESULT.SUCCESS)
            {
                PumpManifoldTemperatureLabel.Content = pumpTemp + " °C";
                UpdateStatus(simulatedString + "Pump Manifold Temperature: " + pumpTemp);
            }
            else
            {
                PumpManifoldTemperatureLabel.Content = "???";
                UpdateStatus(simulatedString + "Unable to read Pump Manifold Temperature.");
            }
        }

        /// <summary>
        /// Sets fan 1 to MAX; the message tells the user whether ChangeFanState succeeded, and
        /// nothing happens when _systemLib is null.
        /// </summary>
        private void Fan1High_Checked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.MAX, FanControl.Fans.FAN_1);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 1 High.");
                }
                else
                {
                    UpdateStatus("Fan 1 High Failed.");
                }
            }
        }

        /// <summary>
        /// Sets fan 1 to HALF, with the same null guard and success message pattern as the other
        /// fan handlers.
        /// </summary>
        private void Fan1Low_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.HALF, FanControl.Fans.FAN_1);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 1 Low.");
                }
                else
                {
                    UpdateStatus("Fan 1 Low Failed.");
                }
            }
        }

        /// <summary>
        /// Fan 2 has only MAX (here) and OFF states, unlike fans 1 and 3, which switch between MAX
        /// and HALF.
        /// </summary>
        private void Fan2On_Checked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.MAX, FanControl.Fans.FAN_2);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 2 On.");
                }
                else
                {
                    UpdateStatus("Fan 2 On Failed.");
                }
            }
        }

        /// <summary>
        /// Turns fan 2 fully OFF rather than HALF.
        /// </summary>
        private void Fan2Off_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.OFF, FanControl.Fans.FAN_2);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 2 Off.");
                }
                else
                {
                    UpdateStatus("Fan 2 Off Failed.");
                }
            }
        }

        /// <summary>
        /// Sets fan 3 to MAX.
        /// </summary>
        private void Fan3High_Checked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.MAX, FanControl.Fans.FAN_3);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 3 High.");
                }
                else
                {
                    UpdateStatus("Fan 3 High Failed.");
                }
            }
        }

        /// <summary>
        /// Sets fan 3 to HALF.
        /// </summary>
        private void Fan3Low_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                RESULT status = _systemLib.ChangeFanState(FanControl.FanState.HALF, FanControl.Fans.FAN_3);
                if (status == RESULT.E_SUCCESS)
                {
                    UpdateStatus("Fan 3 Low.");
                }
                else
                {
                    UpdateStatus("Fan 3 Low Failed.");
                }
            }
        }

        #endregion

        #region XYZ Table Methods

        /// <summary>
        /// Default iteration counts for the travel tests. The Z default of 100 at 0.1 steps gives a
        /// planned end position of 10.0, which must not exceed the Z positive software limit.
        /// </summary>
        private void InitializeXyzTableTab()
        {
            XAxisIterationSpinner.Value = 50;
            YAxisIterationSpinner.Value = 50;
            ZAxisIterationSpinner.Value = 100;
        }

        #region X-axis Methods
        /// <summary>
        /// Enables the X axis and reports the status; this handler does not check _analyzerLib for
        /// null.
        /// </summary>
        private void xEnableButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Enable X...");
            RESULT result = _analyzerLib.xyzTable.xAxis.Enable();
            UpdateStatus("Result: " + result);
        }

        private void xIsEnabledButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Checking X enabled state...");
            bool enabled;
            // enabled is shown only on success; on failure the box shows "?" so an earlier value
            // is not left standing.
            RESULT result = _analyzerLib.xyzTable.xAxis.IsEnabled(out enabled);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                xIsEnabledTextBox.Text = enabled.ToString();
            }
            else
            {
                xIsEnabledTextBox.Text = "?";
            }
        }

        /// <summary>
        /// Synchronous move: MoveTo is expected to return after the move, and its status is
        /// reported.
        /// </summary>
        private void xMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move X synchronously...");
            double position = Double.NaN;
            // Double.TryParse without a culture argument uses the current culture, so the accepted
            // decimal separator follows the system settings.
            if (Double.TryParse(xPositionTextBox.Text, out position) == false)
            {
                MessageBox.Show("Invalid position.", "API Test Harness");
                return;
            }
            RESULT result = _analyzerLib.xyzTable.xAxis.MoveTo(position);
            UpdateStatus("Result: " + result);
        }

        /// <summary>
        /// Asynchronous X move with an interlock prompt. Unlike the Y and Z start-move handlers,
        /// this one checks whether the stage is ready to unload before it moves.
        /// </summary>
        private void xStartMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move X asynchronously...");
            double position = Double.NaN;
            if (Double.TryParse(xPositionTextBox.Text, out position) == false)
            {
                MessageBox.Show("Invalid position.", "API Test Harness");
                return;
            }
            MessageBoxResult messageBoxResult = MessageBoxResult.No;
            // When ReadyToUnload is false the user must confirm explicitly. Answering No, or
            // closing the dialog, leaves the result at No and skips the move.
            if (!_analyzerLib.xyzTable.ReadyToUnload())
            {
                messageBoxResult = MessageBox.Show("The Drawer may NOT be in a safe position to move the X-axis motor! Do you still want the move to occur? \n\nDo NOT press 'Yes' unless you are certain that the move is safe.", "!! PHYSICAL DAMAGE DANGER !!", MessageBoxButton.YesNo);
            }
            else
            {
                messageBoxResult = MessageBoxResult.Yes;
            }
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // The stage mode is switched to STAGE_INTEREST only around the StartMoveTo call
                // and set back to STAGE_SAFE as soon as that call returns, which may be before the
                // motion ends.
                _analyzerLib.xyzTable.SetStageMode(XYZTable.StageMode.STAGE_INTEREST);
                RESULT result = _analyzerLib.xyzTable.xAxis.StartMoveTo(position);
                _analyzerLib.xyzTable.SetStageMode(XYZTable.StageMode.STAGE_SAFE);
                UpdateStatus("Result: " + result);
            }
        }

        /// <summary>
        /// Waits for a move started by a StartMoveTo handler and reports its final status.
        /// </summary>
        private void xMoveWaitButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Wait for X move...");
            RESULT result = _analyzerLib.xyzTable.xAxis.Mwait();
            UpdateStatus("Result: " + result);
        }

        private void xWhereButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is X...");
            double position = Double.NaN;
            // position starts as NaN and is shown only when the call succeeds.
            RESULT result = _analyzerLib.xyzTable.xAxis.Where(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                xWhereTextBox.Text = position.ToString();
            }
            else
            {
                xWhereTextBox.Text = "?";
            }
        }

        private void xWhereNowButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is X now...");
            double position = Double.NaN;
            RESULT result = _analyzerLib.xyzTable.xAxis.WhereNow(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                xWhereNowTextBox.Text = position.ToString();
            }
            else
            {
                xWhereNowTextBox.Text = "?";
            }
        }

        /// <summary>
        /// Reads the X software limits and writes both out values straight into the text boxes; the
        /// call's status is not shown.
        /// </summary>
        private void xLimitsButton_Click(object sender, RoutedEventArgs e)
        {
            double negLimit = Double.NaN;
            double posLimit = Double.NaN;
            UpdateStatus("Getting X Limits...");
            _analyzerLib.xyzTable.xAxis.GetSWLimits(out negLimit, out posLimit);
            xNegLimitTextBox.Text = negLimit.ToString();
            xPosLimitTextBox.Text = posLimit.ToString();
        }

        private void xHomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Homing goes through xyzTable.HomeX rather than the axis object.
            RESULT status = _analyzerLib.xyzTable.HomeX();
            UpdateStatus("X Motor Homing: " + status);
        }
        #endregion X-axis Methods

        #region Y-axis Methods
        /// <summary>
        /// Y handlers mirror the X ones against xyzTable.yAxis.
        /// </summary>
        private void yEnableButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Enable Y...");
            RESULT result = _analyzerLib.xyzTable.yAxis.Enable();
            UpdateStatus("Result: " + result);
        }

        private void yIsEnabledButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Checking Y enabled state...");
            bool enabled;
            RESULT result = _analyzerLib.xyzTable.yAxis.IsEnabled(out enabled);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                yIsEnabledTextBox.Text = enabled.ToString();
            }
            else
            {
                yIsEnabledTextBox.Text = "?";
            }
        }

        private void yMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move Y synchronously...");
            double position = Double.NaN;
            if (Double.TryParse(yPositionTextBox.Text, out position) == false)
            {
                MessageBox.Show("Invalid position.", "API Test Harness");
                return;
            }
            RESULT result = _analyzerLib.xyzTable.yAxis.MoveTo(position);
            UpdateStatus("Result: " + result);
        }

        /// <summary>
        /// The Y asynchronous move has no unload-position prompt and no stage mode switch; it
        /// starts the move directly after parsing.
        /// </summary>
        private void yStartMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move Y asynchronously...");
            double position = Double.NaN;
            if (Double.TryParse(yPositionTextBox.Text, out position) == false)
            {
                // This message box has no caption, unlike the synchronous move's.
                MessageBox.Show("Invalid position.");
                return;
            }
            RESULT result = _analyzerLib.xyzTable.yAxis.StartMoveTo(position);
            UpdateStatus("Result: " + result);
        }

        private void yMoveWaitButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Wait for Y move...");
            RESULT result = _analyzerLib.xyzTable.yAxis.Mwait();
            UpdateStatus("Result: " + result);
        }

        private void yWhereButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is Y...");
            double position = Double.NaN;
            RESULT result = _analyzerLib.xyzTable.yAxis.Where(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                yWhereTextBox.Text = position.ToString();
            }
            else
            {
                yWhereTextBox.Text = "?";
            }
        }

        private void yWhereNowButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is Y now...");
            double position = Double.NaN;
            RESULT result = _analyzerLib.xyzTable.yAxis.WhereNow(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                yWhereNowTextBox.Text = position.ToString();
            }
            else
            {
                yWhereNowTextBox.Text = "?";
            }
        }

        private void yLimitsButton_Click(object sender, RoutedEventArgs e)
        {
            double negLimit = Double.NaN;
            double posLimit = Double.NaN;
            UpdateStatus("Getting Y Limits...");
            // The Y software limits are written to the text boxes as returned, with no status
            // check.
            _analyzerLib.xyzTable.yAxis.GetSWLimits(out negLimit, out posLimit);
            yNegLimitTextBox.Text = negLimit.ToString();
            yPosLimitTextBox.Text = posLimit.ToString();
        }

        private void yHomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Homes Y through xyzTable and reports the status.
            RESULT status = _analyzerLib.xyzTable.HomeY();
            UpdateStatus("Y Motor Homing: " + status);
        }
        #endregion Y-axis Methods

        #region Z-axis Methods
        /// <summary>
        /// Z handlers mirror the X ones against xyzTable.zAxis.
        /// </summary>
        private void zEnableButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Enable Z...");
            RESULT result = _analyzerLib.xyzTable.zAxis.Enable();
            UpdateStatus("Result: " + result);
        }

        private void zIsEnabledButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Checking Z enabled state...");
            bool enabled;
            RESULT result = _analyzerLib.xyzTable.zAxis.IsEnabled(out enabled);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                zIsEnabledTextBox.Text = enabled.ToString();
            }
            else
            {
                zIsEnabledTextBox.Text = "?";
            }
        }

        private void zMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move Z synchronously...");
            double position = Double.NaN;
            if (Double.TryParse(zPositionTextBox.Text, out position) == false)
            {
                MessageBox.Show("Invalid position.", "API Test Harness");
                return;
            }
            RESULT result = _analyzerLib.xyzTable.zAxis.MoveTo(position);
            UpdateStatus("Result: " + result);
        }

        /// <summary>
        /// Like Y, the Z asynchronous move starts without the drawer check or stage mode change
        /// used for X.
        /// </summary>
        private void zStartMoveToButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Move Z asynchronously...");
            double position = Double.NaN;
            if (Double.TryParse(zPositionTextBox.Text, out position) == false)
            {
                MessageBox.Show("Invalid position.");
                return;
            }
            RESULT result = _analyzerLib.xyzTable.zAxis.StartMoveTo(position);
            UpdateStatus("Result: " + result);
        }

        private void zMoveWaitButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Wait for Z move...");
            RESULT result = _analyzerLib.xyzTable.zAxis.Mwait();
            UpdateStatus("Result: " + result);
        }

        private void zWhereButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is Z...");
            double position = Double.NaN;
            RESULT result = _analyzerLib.xyzTable.zAxis.Where(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                zWhereTextBox.Text = position.ToString();
            }
            else
            {
                zWhereTextBox.Text = "?";
            }
        }

        private void zWhereNowButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Where is Z now...");
            double position = Double.NaN;
            RESULT result = _analyzerLib.xyzTable.zAxis.WhereNow(out position);
            UpdateStatus("Result: " + result);
            if (result == RESULT.E_SUCCESS)
            {
                zWhereNowTextBox.Text = position.ToString();
            }
            else
            {
                zWhereNowTextBox.Text = "?";
            }
        }

        private void zLimitsButton_Click(object sender, RoutedEventArgs e)
        {
            double negLimit = Double.NaN;
            double posLimit = Double.NaN;
            UpdateStatus("Getting Z Limits...");
            // The Z limits from this call are also used by the Z travel test to bound its
            // iteration count.
            _analyzerLib.xyzTable.zAxis.GetSWLimits(out negLimit, out posLimit);
            zNegLimitTextBox.Text = negLimit.ToString();
            zPosLimitTextBox.Text = posLimit.ToString();
        }

        private void zHomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Homes Z through xyzTable and reports the status.
            RESULT status = _analyzerLib.xyzTable.HomeZ();
            UpdateStatus("Z Motor Homing: " + status);
        }
        #endregion Z-axis Methods

        #region Safe Position Methods

        private void safePositionButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Moving Stage to Safe Position.");
            // The move to the safe position is handled entirely by xyzTable; only its status is
            // reported here.
            RESULT result = _analyzerLib.xyzTable.MoveToSafePosition();
            UpdateStatus("Result: " + result);
        }

        private void initializeStageButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Initializing Stage (includes error recovery, if needed).");
            // Stage initialization, including any error recovery, is done by
            // xyzTable.InitializeStage.
            RESULT result = _analyzerLib.xyzTable.InitializeStage();
            UpdateStatus("Result: " + result);
        }

        #endregion

        #region Stage Travel Tests

        /// <summary>
        /// Moves X back and forth between two points 250 units apart around the middle of its
        /// software limits, then reports the average move time per iteration with the sleep time
        /// removed.
        /// </summary>
        private void StartXAxisTravelTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting X-axis Travel Test...");

            // The centerpoint has changed a bit, so now to be safe for this test the stage will move until
            // its destination is near the center point.
            double negXLimit, posXLimit;
            _analyzerLib.xyzTable.xAxis.GetSWLimits(out negXLimit, out posXLimit);
            // Midpoint of the limits, for example negXLimit -1000 and posXLimit 3000 give
            // centerXPoint 1000.
            double centerXPoint = (posXLimit + negXLimit) / 2;

            // 250 / 2 is integer division giving exactly 125, so the two targets are center+125
            // and center-125; with a center of 1000 that is 1125 and 875.
            double moveToCenterXPosition = centerXPoint + 250 / 2;
            double moveAwayFromCenterXPosition = centerXPoint - 250 / 2;

            UpdateStatus("Moving to initial X position (near center point): " + moveToCenterXPosition);
            RESULT result = _analyzerLib.xyzTable.xAxis.MoveTo(moveToCenterXPosition);
            UpdateStatus("Result: " + result);
            // If the first move fails, the test stops before the timer starts.
            if (result != RESULT.E_SUCCESS)
            {
                UpdateStatus("X-axis test aborted.");
                return;
            }
            UpdateStatus("Starting X-axis move test (250 um steps) around center point...");
            int totalDelayTimeInLoop = 0; // cumulative time after move returns to sleep
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            // Each iteration makes two synchronous moves (away, then back) and sleeps after each
            // one, all within the click handler.
            for (int i = 0; i < XAxisIterationSpinner.Value; i++)
            {
                result = _analyzerLib.xyzTable.xAxis.MoveTo(moveAwayFromCenterXPosition);
                // A failed move reports its status and leaves the loop, and the completion message
                // below is still posted.
                if (result != RESULT.E_SUCCESS)
                {
                    UpdateStatus("Result: " + result);
                    break;
                }
                Thread.Sleep(MotorTimingDelayBetweenMoves);
                // Sleep time is added up so it can be subtracted from the stopwatch total; for
                // example 50 iterations with a 100 ms delay add 10,000 ms.
                totalDelayTimeInLoop += MotorTimingDelayBetweenMoves;

                result = _analyzerLib.xyzTable.xAxis.MoveTo(moveToCenterXPosition);
                if (result != RESULT.E_SUCCESS)
                {
                    UpdateStatus("Result: " + result);
                    break;
                }
                Thread.Sleep(MotorTimingDelayBetweenMoves);
                totalDelayTimeInLoop += MotorTimingDelayBetweenMoves;
            }
            // Stop internal timer.
            watch.Stop();
            // Average = (elapsed - total sleep) / iteration count. For example 60,000 ms elapsed,
            // 10,000 ms slept and 50 iterations give 1000 ms per iteration, which covers both
            // moves.
            UpdateStatus("Completed X-axis move test. Average time per iteration = " + (watch.ElapsedMilliseconds - totalDelayTimeInLoop) / XAxisIterationSpinner.Value + " ms.");
        }

        /// <summary>
        /// Same as the X test but on Y: 250-unit back-and-forth moves around the center of the Y
        /// software limits.
        /// </summary>
        private void StartYAxisTravelTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting Y-axis Travel Test...");

            // The Y centerpoint has changed a bit, so now to be safe for this test the stage will move until
            // its destination is near the center point.
            double negYLimit, posYLimit;
            _analyzerLib.xyzTable.yAxis.GetSWLimits(out negYLimit, out posYLimit);
            // For example limits of 0 and 2000 give a center of 1000, so the targets are 1125 and
            // 875.
            double centerYPoint = (posYLimit + negYLimit) / 2;

            double moveToCenterYPosition = centerYPoint + 250 / 2;
            double moveAwayFromCenterYPosition = centerYPoint - 250 / 2;

            UpdateStatus("Moving to initial Y position (near center point): " + moveToCenterYPosition);
            RESULT result = _analyzerLib.xyzTable.yAxis.MoveTo(moveToCenterYPosition);
            UpdateStatus("Result: " + result);
            // Aborts before timing if Y cannot reach the starting point.
            if (result != RESULT.E_SUCCESS)
            {
                UpdateStatus("Y-axis test aborted.");
                return;
            }
            UpdateStatus("Starting Y-axis move test (250 um steps) around center point...");
            int totalDelayTimeInLoop = 0; // cumulative time after move returns to sleep
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            // Two synchronous moves and two sleeps per iteration; any failed move ends the loop
            // early.
            for (int i = 0; i < YAxisIterationSpinner.Value; i++)
            {
                result = _analyzerLib.xyzTable.yAxis.MoveTo(moveAwayFromCenterYPosition);
                if (result != RESULT.E_SUCCESS)
                {
                    UpdateStatus("Result: " + result);
                    break;
                }
                Thread.Sleep(MotorTimingDelayBetweenMoves);
                totalDelayTimeInLoop += MotorTimingDelayBetweenMoves;

                result = _analyzerLib.xyzTable.yAxis.MoveTo(moveToCenterYPosition);
                if (result != RESULT.E_SUCCESS)
                {
                    UpdateStatus("Result: " + result);
                    break;
                }
                Thread.Sleep(MotorTimingDelayBetweenMoves);
                totalDelayTimeInLoop += MotorTimingDelayBetweenMoves;
            }
            // Stop internal timer.
            watch.Stop();
            // Sleep time is subtracted before dividing, the same way as in the X test.
            UpdateStatus("Completed Y-axis move test. Average time per iteration = " + (watch.ElapsedMilliseconds - totalDelayTimeInLoop) / YAxisIterationSpinner.Value + " ms.");
        }

        /// <summary>
        /// Steps Z upward from 0 in 0.1 increments, one synchronous move per iteration, and reports
        /// the average time per step. The iteration count is first checked against the Z positive
        /// software limit.
        /// </summary>
        private void StartZAxisTravelTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting Z Travel Test...");

            // Set up for the Z travel test.
            double negZLimit, posZLimit;
            _analyzerLib.xyzTable.zAxis.GetSWLimits(out negZLimit, out posZLimit);
            double pos = 0;
            // Planned end position is iterations x 0.1; the default 100 iterations give 10.0.
            double endposition = 0 + ZAxisIterationSpinner.Value * 0.1;
            if (endposition > posZLimit)
            {
                // Reports the largest allowed count, for example a positive limit of 8 gives 80
                // iterations.
                double largestZIteration = posZLimit / 0.1;
                UpdateStatus("Invalid # of iterations. Max: " + largestZIteration);
                return;
            }
            UpdateStatus("Moving to initial Z position: " + 0);
            // The move to 0 is reported, but unlike the X and Y tests a failure here does not
            // abort the test.
            RESULT result = _analyzerLib.xyzTable.zAxis.MoveTo(0);

            UpdateStatus("Result: " + result);
            UpdateStatus("Starting incremental Z-axis move test (0.1 um steps)...");

            // Centrex_Stage_Test.rszp actually uses a synchronous move and starts the timer before the move.
            // If comparing timing results, re-test this one with an asynchronous move and/or a stopwatch around that move.
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            // The first iteration moves to 0 again, so with 100 iterations the last target is 9.9,
            // not 10.0.
            for (int i = 0; i < ZAxisIterationSpinner.Value; i++)
            {
                result = _analyzerLib.xyzTable.zAxis.MoveTo(pos);
                if (result != RESULT.E_SUCCESS)
                {
                    UpdateStatus("Result: " + result);
                    break;
                }
                // Repeated += .1 builds up binary rounding, so targets can come out as values such
                // as 0.30000000000000004 rather than exact tenths.
                pos += .1;
            }
            watch.Stop();
            // No sleeps run in this loop, so the full elapsed time is divided by the iteration
            // count.
            UpdateStatus("Completed Z-axis move test. Average time per iteration = " + watch.ElapsedMilliseconds / ZAxisIterationSpinner.Value + " ms.");
        }
        #endregion
        #endregion XYZ Table Methods
    }
}
