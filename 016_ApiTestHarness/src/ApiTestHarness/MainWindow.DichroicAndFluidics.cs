/*
 * Event handlers for a WPF test-harness window that drive hardware one control at a time: an
 * autofocus capture-timing run, the camera temperature, the clamp, the dichroic motor, a bank of
 * 34 binary valves, and two liquid pumps. Each handler reads its inputs from controls on the
 * window, makes one or a few device calls, and reports the returned result code through
 * UpdateStatus. The analyzer and system library objects, the two pump references, and the
 * per-device simulated flags and message prefixes are fields shared across these handlers. Pump
 * handlers depend on Create having run first, and button enabling enforces that order. Valve
 * handlers instead build a fresh assembly from the factory on every click.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using log4net;
using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine;
using ClampState = TalviTo.AnalyzerLib.Clamp;
using nCounterHW.Shared.Types;
using TalviTo.DeviceInterfaces;
using TalviTo.SystemLib;
using TalviTo.MicroFluidicsLib;
using TalviTo.DeviceFactory;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Units Tests

        

        /// <summary>
        /// Runs only when a results object exists and the window reports initialization done. The
        /// iteration count comes from the spinner and the exposure from the text box, and the
        /// literal 4 matches the "(4x4)" in the status text. The completion message is posted once
        /// TestImageCaptureTiming returns.
        /// </summary>
        private void StartAutofocusIterations_Click(object sender, RoutedEventArgs e)
        {
            if (_acquireResults != null && _initialized)
            {
                float exposure;
                // TryParse uses the current culture, so text such as "12.5" parses while
                // non-numeric text produces "Bad exposure value." and no capture is attempted.
                if (float.TryParse(Exposure4X4TextBox.Text, out exposure))
                {
                    UpdateStatus("Starting Autofocus capture...");
                    // The spinner value is cast to int before it is passed as the number of
                    // captures.
                    _analyzerLib.camera.TestImageCaptureTiming((int) AutofocusIterationSpinner.Value, exposure, 4, _acquireResults);
                    UpdateStatus("Autofocus (4x4) captures complete...");
                }
                else 
                    UpdateStatus("Bad exposure value.");
            }
            else
            {
                UpdateStatus("Unable to start Autofocus capture, system initialization required...");
            }
        }

        #endregion

        #region Camera Tab


        private void GetCameraTemperatureButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard only checks that the analyzer library exists, so the call below may still
            // return a non-success code if the hardware is not ready.
            if (_analyzerLib == null)
            {
                UpdateStatus("Unable to retrieve Camera Temperature - AnalyzerLib not started yet.");
                return;
            }
            Double temperature;
            RESULT result = _analyzerLib.GetCameraTemperature(out temperature);
            if(result == RESULT.SUCCESS)
            {
                // The "F1" format keeps one decimal, so a reading of 23.456 appears as "23.5" on
                // both the label and the status line.
                string strTemp = temperature.ToString("F1");
                CameraTemperatureLabel.Content = strTemp;
                UpdateStatus("Camera Temperature: " + strTemp);
            }
            else
            {
                // On failure the label shows a placeholder instead of the previous reading, so a
                // stale value is never left on screen; the result code goes to the status line.
                CameraTemperatureLabel.Content = "????";
                UpdateStatus("Unable to read Camera Temperature - " + result);
            }
        }

        #endregion

        #region Clamp Tab

        /// <summary>
        /// Translates the integer clamp state returned by the system library into the name of the
        /// matching Clamp enum member. The enum members are cast to int so they can be compared
        /// with the raw value. If the call does not succeed, the method returns before the label is
        /// touched, so the label keeps its previous text.
        /// </summary>
        private void getClampStatus_Click(object sender, RoutedEventArgs e)
        {
            Int32 status;
            var result = _systemLib.GetClampStatus(out status);
            if (result != RESULT.SUCCESS)
            {
                UpdateStatus("Get Clamp Status Failed!");
                return;
            }
            var statusString = "";
            switch (status)
            {
                case (int)ClampState.StateDisengaged:
                    statusString = "StateDisengaged";
                    break;
                case (int) ClampState.StateEngaged:
                    statusString = "StateEngaged";
                    break;
                case (int) ClampState.StateMovingUp:
                    statusString = "StateMovingUp";
                    break;
                case (int)ClampState.StateMovingDown:
                    statusString = "StateMovingDown";
                    break;
                case (int) ClampState.StateUnknown:
                    statusString = "StateUnknown";
                    break;
                //Error 
                case (int) ClampState.StateError:
                    statusString = "StateError";
                    break;
                //how did we get here?
                default:
                    // Reached for any integer that matches none of the six enum members listed
                    // above.
                    statusString = "!! Unknown Clamp State!!";
                    break;
            }
            clampStatusLabel.Content = statusString;
            UpdateStatus(statusString);
        }

        /// <summary>
        /// Posts a message before the call and the result after it. Because the call runs on the
        /// window thread, both messages are queued before the window redraws. The result's ToString
        /// gives the result name.
        /// </summary>
        private void openClampButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Opening Clamp...");
            var result = _systemLib.OpenClamp();
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Same pattern as the open handler, using the OpenClampWithMove variant of the call.
        /// </summary>
        private void openClampWithMoveButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Opening Clamp with Move...");
            var result = _systemLib.OpenClampWithMove();
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Same pattern, closing the clamp and reporting the result name.
        /// </summary>
        private void closeClampButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Closing Clamp...");
            var result = _systemLib.CloseClamp();
            UpdateStatus(result.ToString());
        }


        #endregion

        #region Dichroic Tab

        private void InitializeDichroicTab()
        {
            // Gives the dichroic unit test a default of 30 iterations, each of which makes three
            // moves.
            DichroicIterationSpinner.Value = 30;
        }

        private void homeDichroicButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Homing Dichroic motor");
            // Only the result of Home is shown; no position read follows, unlike the three
            // position buttons.
            var result = _analyzerLib.dichroicMotor.Home();
            UpdateStatus(result.ToString());

        }

        private void position1DichroicButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Moving Dichroic motor to position for RED channel acquisition.");
            // Uses the LED_COLOR overload of MoveTo. The position is read back even if the move
            // failed, and the status line shows both result codes side by side.
            var result = _analyzerLib.dichroicMotor.MoveTo(LED_COLOR.RED);

            Int32 posRead;
            var resultRead = _analyzerLib.dichroicMotor.Read(out posRead);

            UpdateStatus("Move Result: " + result + ", Read Result: " + resultRead + ", Position: " + posRead);
        }

        private void position2DichroicButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Moving Dichroic motor to position for BLUE channel acquisition.");
            // Same move-then-read pattern as the RED button, targeting the BLUE position.
            var result = _analyzerLib.dichroicMotor.MoveTo(LED_COLOR.BLUE);

            Int32 posRead;
            var resultRead = _analyzerLib.dichroicMotor.Read(out posRead);

            UpdateStatus("Move Result: " + result + ", Read Result: " + resultRead + ", Position: " + posRead);
        }

        private void position3DichroicButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Moving Dichroic motor to position for GREEN/YELLOW channel acquisition.");
            // EXT1 is the position this button uses for the channel named in its status text.
            var result = _analyzerLib.dichroicMotor.MoveTo(LED_COLOR.EXT1);

            Int32 posRead;
            var resultRead = _analyzerLib.dichroicMotor.Read(out posRead);

            UpdateStatus("Move Result: " + result + ", Read Result: " + resultRead + ", Position: " + posRead);
        }

        /// <summary>
        /// Homes the motor, then cycles it through positions 1, 2 and 3 for the chosen number of
        /// iterations, sleeping MotorTimingDelayBetweenMoves after every move. The accumulated
        /// sleep time is subtracted from the stopwatch so that the reported figures cover motion
        /// and call overhead only. The whole loop runs on the window thread, so the window is
        /// blocked until the test finishes.
        /// </summary>
        private void StartDichroicUnitTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting Dichroic test...");

            var result = _analyzerLib.dichroicMotor.Home();
            // A failed home aborts the test before any timing starts.
            if (result != RESULT.SUCCESS)
            {
                UpdateStatus("Result: " + result);
                return;
            }

            // This variable holds the sum of the deliberate sleeps, not measured motor time; it is
            // subtracted from the total at the end.
            int totalMotorMovingTime = 0;

            var overallStopWatch = new System.Diagnostics.Stopwatch();
            // The stopwatch starts after homing, so the home move is excluded from the timing.
            overallStopWatch.Restart();

           

            long iterations = DichroicIterationSpinner.Value;

            // Zero or a negative count skips the loop entirely, but the overall message is still
            // logged with the near-zero elapsed time.
            if (iterations > 0)
            {
                for (int iterationCount = 0; iterationCount < iterations; iterationCount++)
                {
                    // Uses the integer overload of MoveTo with positions 1 to 3, unlike the
                    // LED_COLOR overload used by the buttons.
                    for (int pos = 1; pos <= 3; pos++)
                    {
                        MoveDichroicWithTimingAnalysis(pos);
                        System.Threading.Thread.Sleep(MotorTimingDelayBetweenMoves);
                        // Example: with 30 iterations and a delay of 100 ms, 90 moves add 9000 ms
                        // here, and that amount is removed from the elapsed time.
                        totalMotorMovingTime += MotorTimingDelayBetweenMoves;
                    }
                }
            }
            overallStopWatch.Stop();

            var logMessage = string.Format("Dichroic unit test overall time: {0} milliseconds, for {1} iterations.",(overallStopWatch.ElapsedMilliseconds - totalMotorMovingTime), iterations);
            _logger.Debug(logMessage);
            UpdateStatus(logMessage);

            // The guard prevents division by zero in the average below.
            if (iterations > 0)
            {
                // This is integer division on long values, so the result truncates. For example,
                // 12000 ms elapsed minus 9000 ms of sleep over 30 iterations gives 3000 / 30 / 3 =
                // 33 ms per move.
                logMessage = string.Format("Dichroic unit test average (pos-to-pos) time: {0} milliseconds.",(overallStopWatch.ElapsedMilliseconds - totalMotorMovingTime)/iterations/3);
                _logger.Debug(logMessage);
                UpdateStatus(logMessage);
            }

            UpdateStatus("Completed Dichroic test...");
        }

        /// <summary>
        /// Times a single MoveTo call and writes it to the debug log. The move's result is not
        /// examined, so a failed move is logged with whatever time the call took.
        /// </summary>
        private void MoveDichroicWithTimingAnalysis(int position)
        {
            var moveTime = new System.Diagnostics.Stopwatch();
            moveTime.Restart();
            _analyzerLib.dichroicMotor.MoveTo(position);
            moveTime.Stop();

            //write to log
            _logger.DebugFormat("Dichroic unit test move to position:" + position + " time: {0} milliseconds", moveTime.ElapsedMilliseconds);
        }
        #endregion

        #region Fluidics Tab
        #region HOLD states

        private void InitializeFluidicsTab()
        {
            // Puts both pump panels into their no-pump state: only Create is enabled.
            ResetBufferButtons();
            ResetImmobilizeButtons();
        }

        #endregion

        #endregion

        #region Valves and Manifolds Hold

        /// <summary>
        /// Copies the master checkbox's nullable IsChecked value onto all 34 valve checkboxes, so
        /// an indeterminate master state also becomes indeterminate on each box.
        /// </summary>
        private void ValvesAllCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            Valves1CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves2CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves3CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves4CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves5CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves6CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves7CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves8CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves9CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves10CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves11CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves12CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves13CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves14CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves15CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves16CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves17CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves18CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves19CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves20CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves21CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves22CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves23CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves24CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves25CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves26CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves27CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves28CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves29CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves30CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves31CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves32CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves33CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
            Valves34CheckBox.IsChecked = ValvesAllCheckBox.IsChecked;
        }

        /// <summary>
        /// Builds a valve assembly from the factory and sorts valves 1 to 34 into an active list
        /// and an inactive list based on their checkboxes. It activates the first list and
        /// deactivates the second, then reports the requested lists on the status line. If the
        /// factory returns null, the method returns without any message.
        /// </summary>
        private void SetValves_Click(object sender, RoutedEventArgs e)
        {
            // The flag and prefix are reset on every click, so an unchecked box means real
            // hardware with no "Simulated " prefix.
            _valvesSimulated = false;
            _valvesPrepend = "";
            BinaryValveFactory.ClassType = "EVLELOR";
            // When IsChecked is null, the factory's Simulate property is left at whatever value it
            // already had.
            if (ValvesCreateCheckBox.IsChecked != null)
            {
                _valvesSimulated = ValvesCreateCheckBox.IsChecked.Value;
                BinaryValveFactory.Simulate = _valvesSimulated;
                if (_valvesSimulated)
                    _valvesPrepend = "Simulated ";
            }
            // A new assembly object is created on every click; no assembly is kept between calls.
            var mValveAssembly = BinaryValveFactory.ConfigFactory();
            //wire up any event listeners
            if (mValveAssembly == null) return;
            // The status message handler is attached to this new object, so its messages reach the
            // window.
            mValveAssembly.baseObj.OnStatusMsg += NewStatusMessage;
            var activeValvesList = new List<int>();
            var inactiveValvesList = new List<int>();
            // Comparing with true means an unchecked or indeterminate box counts as inactive.
            // Every valve number therefore lands in exactly one of the two lists.
            if (Valves1CheckBox.IsChecked == true)
                activeValvesList.Add(1);
            else
                inactiveValvesList.Add(1);

            if (Valves2CheckBox.IsChecked == true)
                activeValvesList.Add(2);
            else
                inactiveValvesList.Add(2);

            if (Valves3CheckBox.IsChecked == true)
                activeValvesList.Add(3);
            else
                inactiveValvesList.Add(3);

            if (Valves4CheckBox.IsChecked == true)
                activeValvesList.Add(4);
            else
                inactiveValvesList.Add(4);

            if (Valves5CheckBox.IsChecked == true)
                activeValvesList.Add(5);
            else
                inactiveValvesList.Add(5);

            if (Valves6CheckBox.IsChecked == true)
                activeValvesList.Add(6);
            else
                inactiveValvesList.Add(6);

            if (Valves7CheckBox.IsChecked == true)
                activeValvesList.Add(7);
            else
                inactiveValvesList.Add(7);

            if (Valves8CheckBox.IsChecked == true)
                activeValvesList.Add(8);
            else
                inactiveValvesList.Add(8);

            if (Valves9CheckBox.IsChecked == true)
                activeValvesList.Add(9);
            else
                inactiveValvesList.Add(9);

            if (Valves10CheckBox.IsChecked == true)
                activeValvesList.Add(10);
            else
                inactiveValvesList.Add(10);

            if (Valves11CheckBox.IsChecked == true)
                activeValvesList.Add(11);
            else
                inactiveValvesList.Add(11);

            if (Valves12CheckBox.IsChecked == true)
                activeValvesList.Add(12);
            else
                inactiveValvesList.Add(12);

            if (Valves13CheckBox.IsChecked == true)
                activeValvesList.Add(13);
            else
                inactiveValvesList.Add(13);

            if (Valves14CheckBox.IsChecked == true)
                activeValvesList.Add(14);
            else
                inactiveValvesList.Add(14);

            if (Valves15CheckBox.IsChecked == true)
                activeValvesList.Add(15);
            else
                inactiveValvesList.Add(15);

            if (Valves16CheckBox.IsChecked == true)
                activeValvesList.Add(16);
            else
                inactiveValvesList.Add(16);

            if (Valves17CheckBox.IsChecked == true)
                activeValvesList.Add(17);
            else
                inactiveValvesList.Add(17);

            if (Valves18CheckBox.IsChecked == true)
                activeValvesList.Add(18);
            else
                inactiveValvesList.Add(18);

            if (Valves19CheckBox.IsChecked == true)
                activeValvesList.Add(19);
            else
                inactiveValvesList.Add(19);

            if (Valves20CheckBox.IsChecked == true)
                activeValvesList.Add(20);
            else
                inactiveValvesList.Add(20);

            if (Valves21CheckBox.IsChecked == true)
                activeValvesList.Add(21);
            else
                inactiveValvesList.Add(21);

            if (Valves22CheckBox.IsChecked == true)
                activeValvesList.Add(22);
            else
                inactiveValvesList.Add(22);

            if (Valves23CheckBox.IsChecked == true)
                activeValvesList.Add(23);
            else
                inactiveValvesList.Add(23);

            if (Valves24CheckBox.IsChecked == true)
                activeValvesList.Add(24);
            else
                inactiveValvesList.Add(24);

            if (Valves25CheckBox.IsChecked == true)
                activeValvesList.Add(25);
            else
                inactiveValvesList.Add(25);

            if (Valves26CheckBox.IsChecked == true)
                activeValvesList.Add(26);
            else
                inactiveValvesList.Add(26);

            if (Valves27CheckBox.IsChecked == true)
                activeValvesList.Add(27);
            else
                inactiveValvesList.Add(27);

            if (Valves28CheckBox.IsChecked == true)
                activeValvesList.Add(28);
            else
                inactiveValvesList.Add(28);

            if (Valves29CheckBox.IsChecked == true)
                activeValvesList.Add(29);
            else
                inactiveValvesList.Add(29);

            if (Valves30CheckBox.IsChecked == true)
                activeValvesList.Add(30);
            else
                inactiveValvesList.Add(30);

            if (Valves31CheckBox.IsChecked == true)
                activeValvesList.Add(31);
            else
                inactiveValvesList.Add(31);

            if (Valves32CheckBox.IsChecked == true)
                activeValvesList.Add(32);
            else
                inactiveValvesList.Add(32);

            if (Valves33CheckBox.IsChecked == true)
                activeValvesList.Add(33);
            else
                inactiveValvesList.Add(33);

            if (Valves34CheckBox.IsChecked == true)
                activeValvesList.Add(34);
            else
                inactiveValvesList.Add(34);

            // Copies the list into an array of the same length in insertion order, which is
            // ascending valve number.
            var activeValvesArray = new int[activeValvesList.Count];
            var iCount = 0;
            foreach (var item in activeValvesList)
            {
                activeValvesArray[iCount++] = item;
            }
            // Activate is called before Deactivate, each with its own complete set of valve
            // numbers.
            mValveAssembly.Activate(activeValvesArray);

            var inactiveValvesArray = new int[inactiveValvesList.Count];
            iCount = 0;
            foreach (var item in inactiveValvesList)
            {
                inactiveValvesArray[iCount++] = item;
            }
            mValveAssembly.Deactivate(inactiveValvesArray);

            // Check the states
            int[] active = null;
            int[] inactive = null;
            mValveAssembly.GetStatus(out active, out inactive);
            // string.Join returns an empty string for an empty array, so with no boxes checked the
            // active line reads "No active valves". With valves 1 and 3 checked it reads "1,3".
            var activeString = string.Join<int>(",", activeValvesArray);
            var inactiveString = string.Join<int>(",", inactiveValvesArray);
            if (activeString.Trim() == string.Empty)
            {
                activeString = "No active valves";
            }
            if (inactiveString.Trim() == string.Empty)
            {
                inactiveString = "No inactive valves";
            }
            UpdateStatus(_valvesPrepend + "Active Valves: " + activeString);
            UpdateStatus(_valvesPrepend + "Inactive Valves: " + inactiveString);
        }

        /// <summary>
        /// Queries a freshly created assembly and lists the active and inactive valve numbers it
        /// returns. The boxes are cleared first, so if the factory returns null they stay empty.
        /// </summary>
        private void GetValves_Click(object sender, RoutedEventArgs e)
        {
            ActiveValvesTextBox.Text = string.Empty;
            InactiveValvesTextBox.Text = string.Empty;
            BinaryValveFactory.ClassType = "EVLELOR";
            if (ValvesCreateCheckBox.IsChecked != null)
            {
                // Unlike SetValves, this sets the factory's Simulate property but leaves the
                // _valvesSimulated flag and prefix unchanged.
                BinaryValveFactory.Simulate = ValvesCreateCheckBox.IsChecked.Value;
            }
            var mValveAssembly = BinaryValveFactory.ConfigFactory();
            if (mValveAssembly == null) return;
            int[] active = null;
            int[] inactive = null;
            mValveAssembly.GetStatus(out active, out inactive);
            if (active != null)
            {
                foreach (var item in active)
                {
                    // Each number is followed by a space, so valves 2 and 5 appear as "2 5 ".
                    ActiveValvesTextBox.Text += item + " ";
                }
            }
            if (inactive != null)
            {
                foreach (var item in inactive)
                {
                    InactiveValvesTextBox.Text += item + " ";
                }
            }
        }

        #endregion
        #region Buffer Pump Hold
        /// <summary>
        /// Creates the buffer pump through the factory and tags it with device index "1", while the
        /// immobilize pump uses "2". On success it enables the buttons whose handlers use
        /// _bufferPump directly. ResetBufferButtons turns them off again, which keeps those
        /// handlers unreachable while the field is null.
        /// </summary>
        private void BufferPumpCreateButton_Click(object sender, RoutedEventArgs e)
        {
            _bufferPumpSimulated = false;
            _bufferPumpPrepend = "";
            // Uses the same class type string as the valve and immobilize paths. As with the
            // valves, Simulate is left unchanged when the checkbox is indeterminate.
            LiquidPumpFactory.ClassType = "EVLELOR";
            if (BufferPumpCreateCheckBox.IsChecked != null)
            {
                _bufferPumpSimulated = BufferPumpCreateCheckBox.IsChecked.Value;
                LiquidPumpFactory.Simulate = _bufferPumpSimulated;
                if (_bufferPumpSimulated)
                    _bufferPumpPrepend = "Simulated ";
            }
            _bufferPump = LiquidPumpFactory.ConfigFactory();
            if (_bufferPump != null)
            {
                // Add a listener for messages from the daughter classes.
                _bufferPump.baseObj.OnStatusMsg += NewStatusMessage;
                // Which device?
                _bufferPump.DeviceIndex = "1";
                UpdateStatus(_bufferPumpPrepend + "Buffer Pump Create: SUCCESS");
                BufferPumpCreateButton.IsEnabled = false;
                BufferPumpInitButton.IsEnabled = true;
                BufferPumpDeleteButton.IsEnabled = true;
                BufferPumpStateButton.IsEnabled = true;
                BufferPumpInfoButton.IsEnabled = true;
                BufferPumpGoButton.IsEnabled = true;
                BufferPumpWaitButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_bufferPumpPrepend + "Buffer Pump Create: FAILURE");
            }
        }

        private void BufferPumpDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the reference is cleared. The button reset that follows disables every handler
            // that would use it.
            _bufferPump = null;
            UpdateStatus("Buffer Pump Delete: SUCCESS");
            ResetBufferButtons();
        }

        private void ResetBufferButtons()
        {
            // Create is the only enabled button, which sets the order Create, then Init and the
            // rest, then Delete.
            BufferPumpCreateButton.IsEnabled = true;
            BufferPumpDeleteButton.IsEnabled = false;
            BufferPumpInitButton.IsEnabled = false;
            BufferPumpStateButton.IsEnabled = false;
            BufferPumpInfoButton.IsEnabled = false;
            BufferPumpGoButton.IsEnabled = false;
            BufferPumpWaitButton.IsEnabled = false;
        }

        private void BufferPumpInitButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports the pump's own result code; no button states change here, whatever the
            // outcome.
            DEVICE_RESULT result = _bufferPump.InitPump();
            UpdateStatus(_bufferPumpPrepend + "Buffer Pump Init: " + result);
        }

        private void BufferPumpStateButton_Click(object sender, RoutedEventArgs e)
        {
            // Polls the pump once; the label is not refreshed again until the button is pressed.
            bool idle = _bufferPump.PumpIsIdle();
            BufferPumpStateLabel.Content = idle ? "Idle" : "Moving";
        }

        private void BufferPumpWaitButton_Click(object sender, RoutedEventArgs e)
        {
            // The label is set to Idle after WaitForPump returns, without checking the pump a
            // second time.
            _bufferPump.WaitForPump();
            BufferPumpStateLabel.Content = "Idle";
        }

        /// <summary>
        /// Sends a single motion command built from the panel's inputs. TryParse leaves 0 when text
        /// fails to parse, so invalid volume or velocity text is sent as 0 without a message. The
        /// two checkbox expressions both treat an indeterminate box as false, and the delay spinner
        /// value is cast to int.
        /// </summary>
        private void BufferPumpGoButton_Click(object sender, RoutedEventArgs e)
        {
            double dMlVol;
            double dMlSec;
            bool dispense;
            bool wait;
            int waitMilliseconds;
            double.TryParse(BufferPumpVolumeTextBox.Text, out dMlVol);
            double.TryParse(BufferPumpVelocityTextBox.Text, out dMlSec);
            dispense = BufferPumpDispenseCheckBox.IsChecked ?? false;
            wait = (BufferPumpWaitCheckBox.IsChecked != null) && (BufferPumpWaitCheckBox.IsChecked.Value);
            waitMilliseconds = (int)BufferPumpDelaySpinner.Value;

            DEVICE_RESULT result = _bufferPump.Motion(dMlVol, dMlSec, dispense, wait, waitMilliseconds);
            UpdateStatus(_bufferPumpPrepend + "Buffer Pump Move started: " + result);
        }

        private void BufferPumpWhereNowButton_Click(object sender, RoutedEventArgs e)
        {
            double position;
            DEVICE_RESULT result = _bufferPump.WhereNow(out position);
            // Six fixed decimals, so a position of 0.5 shows as "0.500000". The label is updated
            // even when the result is not SUCCESS.
            BufferPumpWhereNowLabel.Content = string.Format("{0:0.000000}", position);
            UpdateStatus(_bufferPumpPrepend + "Buffer Pump WhereNow requested: " + result);
        }

        private void BufferPumpInfoButton_Click(object sender, RoutedEventArgs e)
        {
            double psi;
            double tempC;
            DEVICE_RESULT result = _bufferPump.GetPumpInfo(out psi, out tempC);
            UpdateStatus(_bufferPumpPrepend + "Buffer Pump Info Retrieval: " + result);
            // The pressure and temperature labels change only on SUCCESS; otherwise they keep
            // their previous values.
            if (result == DEVICE_RESULT.SUCCESS)
            {
                BufferTempCLabel.Content = tempC;
                BufferPsiLabel.Content = psi;
            }
        }
        #endregion
        #region Immobilize Pump Hold
        /// <summary>
        /// Same create sequence as the buffer pump, with device index "2" and its own simulated
        /// flag and prefix, so the two pumps can be simulated independently.
        /// </summary>
        private void ImmobilizePumpCreateButton_Click(object sender, RoutedEventArgs e)
        {
            _immobilizePumpSimulated = false;
            _immobilizePumpPrepend = "";
            LiquidPumpFactory.ClassType = "EVLELOR";
            if (ImmobilizePumpCreateCheckBox.IsChecked != null)
            {
                _immobilizePumpSimulated = ImmobilizePumpCreateCheckBox.IsChecked.Value;
                LiquidPumpFactory.Simulate = _immobilizePumpSimulated;
                if (_immobilizePumpSimulated)
                    _immobilizePumpPrepend = "Simulated ";
            }
            _immobilizePump = LiquidPumpFactory.ConfigFactory();
            if (_immobilizePump != null)
            {
                // Add a listener for messages from the daughter classes.
                _immobilizePump.baseObj.OnStatusMsg += NewStatusMessage;
                // Which device?
                _immobilizePump.DeviceIndex = "2";
                UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Create: SUCCESS");
                ImmobilizePumpCreateButton.IsEnabled = false;
                ImmobilizePumpInitButton.IsEnabled = true;
                ImmobilizePumpDeleteButton.IsEnabled = true;
                ImmobilizePumpStateButton.IsEnabled = true;
                ImmobilizePumpInfoButton.IsEnabled = true;
                ImmobilizePumpGoButton.IsEnabled = true;
                ImmobilizePumpWaitButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Create: FAILURE");
            }
        }

        private void ImmobilizePumpDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the reference, then disables the buttons whose handlers use it.
            _immobilizePump = null;
            UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Delete: SUCCESS");
            ResetImmobilizeButtons();
        }

        private void ResetImmobilizeButtons()
        {
            // Restores the no-pump state for the immobilize panel, leaving only Create enabled.
            ImmobilizePumpCreateButton.IsEnabled = true;
            ImmobilizePumpDeleteButton.IsEnabled = false;
            ImmobilizePumpInitButton.IsEnabled = false;
            ImmobilizePumpStateButton.IsEnabled = false;
            ImmobilizePumpGoButton.IsEnabled = false;
            ImmobilizePumpInfoButton.IsEnabled = false;
            ImmobilizePumpGoButton.IsEnabled = false;
            ImmobilizePumpWaitButton.IsEnabled = false;
        }

        private void ImmobilizePumpInitButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports the immobilize pump's initialization result with its simulated prefix.
            DEVICE_RESULT result = _immobilizePump.InitPump();
            UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Init: " + result);
        }

        private void ImmobilizePumpStateButton_Click(object sender, RoutedEventArgs e)
        {
            // A single poll; Moving is shown for any non-idle answer.
            bool idle = _immobilizePump.PumpIsIdle();
            ImmobilizePumpStateLabel.Content = idle ? "Idle" : "Moving"; 
        }

        private void ImmobilizePumpWaitButton_Click(object sender, RoutedEventArgs e)
        {
            // The label is set to Idle once WaitForPump returns, without checking the pump again.
            _immobilizePump.WaitForPump();
            ImmobilizePumpStateLabel.Content = "Idle";
        }

        /// <summary>
        /// Same input handling as the buffer pump's Go handler: unparsable numbers become 0 and an
        /// indeterminate checkbox counts as false.
        /// </summary>
        private void ImmobilizePumpGoButton_Click(object sender, RoutedEventArgs e)
        {
            double dMlVol;
            double dMlSec;
            bool dispense;
            bool wait;
            int waitMilliseconds;

            double.TryParse(ImmobilizePumpVolumeTextBox.Text, out dMlVol);
            double.TryParse(ImmobilizePumpVelocityTextBox.Text, out dMlSec);
            dispense = ImmobilizePumpDispenseCheckBox.IsChecked ?? false;
            wait = (ImmobilizePumpWaitCheckBox.IsChecked != null) && (ImmobilizePumpWaitCheckBox.IsChecked.Value);
            waitMilliseconds = (int)ImmobilizePumpDelaySpinner.Value;

            DEVICE_RESULT result = _immobilizePump.Motion(dMlVol, dMlSec, dispense, wait, waitMilliseconds);
            UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump Move started: " + result);
        }

        private void ImmobilizePumpWhereNowButton_Click(object sender, RoutedEventArgs e)
        {
            double position;
            DEVICE_RESULT result = _immobilizePump.WhereNow(out position);
            // Same six-decimal formatting as the buffer pump; the label is set regardless of the
            // result code.
            ImmobilizePumpWhereNowLabel.Content = string.Format("{0:0.000000}", position);
            UpdateStatus(_immobilizePumpPrepend + "Immobilize Pump WhereNow requested: " + result);
        }
        #endregion
    }
}
