/*
 * Drives the system and analyzer sections of the harness window: click handlers call into the
 * system library (_systemLib) and the analyzer library (_analyzerLib), then enable or disable
 * tabs, buttons and simulation checkboxes to match the stage the hardware has reached. The
 * expected order is Activate (builds a SystemLibrary from the system simulation checkboxes), then
 * Initialize (builds analyzer options, image buffers and acquire results, then calls
 * _systemLib.Init), then Start, Stop and Exit, with Deactivate tearing the system library down and
 * returning the UI to its starting layout. State shared across handlers includes _systemLib,
 * _analyzerLib, _initialized, _imageBufferPtrs, _acquireResults and _simulatingPowerManager.
 * Sensor, bottle, drawer and door queries read their answer through return values or out
 * parameters and show it on a label plus the status line.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using TalviTo.AnalyzerLib;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using log4net;
using Color = System.Windows.Media.Color;
using System.Diagnostics;

namespace ApiTestHarness
{
    /// <summary>
    /// This class is the "MainWindow" for the ApitTestHarness application.
    /// Analyzer functionality is tested from the "Analyzer" tab.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Asks the system library whether the nest is parked and shows the answer on the label.
        /// The "Simulated " prefix only changes the status message and comes from the analyzer
        /// sensor simulation checkbox, not from the options the system library was built with.
        /// Requires an activated system, since _systemLib is created only by the Activate handler.
        /// </summary>
        private void GetNestInParkPosition_Click(object sender, RoutedEventArgs e)
        {
            _getNestInParkSimulated = false;
            _getNestInParkPrepend = "";

            // IsChecked is a nullable bool; a null (indeterminate) checkbox leaves the flag false
            // and the prefix empty.
            if (simSensorCheckBox.IsChecked != null)
            {
                _getNestInParkSimulated = simSensorCheckBox.IsChecked.Value;

                if (_getNestInParkSimulated)
                {
                    _getNestInParkPrepend = "Simulated ";
                }
            }

            NestInParkStatusLabel.Content = _systemLib.IsNestInParkPosition()
                ? "Nest Parked"
                : "Nest NOT Parked";

            UpdateStatus(_getNestInParkPrepend + "Successfully retrieved the Nest in Park Position Status.");
        }

        /// <summary>
        /// Same pattern as the nest-in-park query, applied to whether the drawer is in place for
        /// the clamp; the prefix again follows the sensor simulation checkbox.
        /// </summary>
        private void GetDrawerToClampStatus_Click(object sender, RoutedEventArgs e)
        {
            _drawerToClampSimulated = false;
            _drawerToClampPrepend = "";

            if (simSensorCheckBox.IsChecked != null)
            {
                _drawerToClampSimulated = simSensorCheckBox.IsChecked.Value;

                if (_drawerToClampSimulated)
                {
                    _drawerToClampPrepend = "Simulated ";
                }
            }

            DrawerToClampStatusLabel.Content = _systemLib.IsDrawerToClamp()
                ? "OK to activate Clamp"
                : "NOT ready to activate Clamp";

            UpdateStatus(_drawerToClampPrepend + "Successfully retrieved the Drawer to Clamp Status.");
        }

        /// <summary>
        /// Reads the card jam sensor through the analyzer library's sensors object. The first
        /// argument false asks only for a reading, whereas the tare handler passes true; the RESULT
        /// is not checked here, so the label reflects only the out value.
        /// </summary>
        private void JamSensorRead_Click(object sender, RoutedEventArgs e)
        {
            // _analyzerLib is null until Initialize runs and is set back to null by Exit, so both
            // jam sensor handlers report this instead of calling into the library.
            if (_analyzerLib == null)
            {
                UpdateStatus("Analyzer library not initialized.");
                return;
            }

            UpdateStatus("Checking card jam sensor status.");

            bool status;
            _analyzerLib.sensors.IsCardJammed(false, out status);

            JamSensorStatusLabel.Content = status ? "Jammed" : "Not Jammed";
        }

        private void JamSensorTare_Click(object sender, RoutedEventArgs e)
        {
            if (_analyzerLib == null)
            {
                UpdateStatus("Analyzer library not initialized.");
                return;
            }

            UpdateStatus("Resetting (taring) card jam sensor.");

            bool status;
            // Passing true makes the same call reset (tare) the sensor; the out status is not
            // shown, and the label instead reports whether the tare itself returned SUCCESS.
            RESULT result = _analyzerLib.sensors.IsCardJammed(true, out status);
            UpdateStatus($"Card jam sensor reset: {result}");

            String statusString = result == RESULT.SUCCESS ? "Tared OK" : "Not Tared";
            JamSensorStatusLabel.Content = JamSensorStatusLabel.Content = statusString;
        }

        /// <summary>
        /// Resets every status label when another bottle is chosen, so a reading taken for the
        /// previous bottle is never shown next to the new selection; the jam sensor label is reset
        /// too.
        /// </summary>
        private void BottleComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BottleLowStatusLabel.Content = "--------------";
            BottlePresentStatusLabel.Content = "--------------";
            WasteBottleFullStatusLabel.Content = "--------------";
            JamSensorStatusLabel.Content = "--------------";
        }

        private void GetBottleLowStatus_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Retrieving Bottle Low status for " + BottleComboBox.SelectedItem);

            bool state;
            // SelectedItem is cast straight to BOTTLE_TYPE, so the combo box items must be
            // BOTTLE_TYPE values and one must be selected; the returned RESULT is not checked, so
            // the label shows whatever the out parameter holds.
            _systemLib.IsBottleLow((BOTTLE_TYPE)BottleComboBox.SelectedItem, out state);

            BottleLowStatusLabel.Content = state ? "Low" : "Not Low";
        }

        private void GetWasteBottleFullStatus_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Retrieving Waste Bottle Full status");

            bool state;
            // Takes no bottle type, so this result does not depend on the combo box selection.
            _systemLib.IsWasteBottleFull(out state);

            WasteBottleFullStatusLabel.Content = state ? "Full" : "Not Full";
        }

        private void GetBottlePresentStatus_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Retrieving Bottle Present status for " + BottleComboBox.SelectedItem);

            bool state;
            _systemLib.IsBottlePresent((BOTTLE_TYPE)BottleComboBox.SelectedItem, out state);

            BottlePresentStatusLabel.Content = state ? "Present" : "Not Present";
        }

        /// <summary>
        /// Returns the window to its pre-activation layout: every device tab is disabled, the
        /// system simulation checkboxes are enabled and checked so a new activation defaults to
        /// full simulation, and only the Activate button is usable. Deactivate calls this after
        /// shutting the library down.
        /// </summary>
        private void InitializeSystemTab()
        {
            DisableAnalyzerLibraryUi();

            SystemMethodsGroupBox.IsEnabled = false;
            powerTab.IsEnabled = false;
            analyzerTab.IsEnabled = false;
            cameraTab.IsEnabled = false;
            sensorsTab.IsEnabled = false;
            fluidicsTab.IsEnabled = false;
            heaterTab.IsEnabled = false;
            barcodeTab.IsEnabled = false;
            pumpsTab.IsEnabled = false;
            magnetsTab.IsEnabled = false;

            // enable sim buttons
            simSystemAllCheckBox.IsEnabled = true;
            simDrawerCheckBox.IsEnabled = true;
            simPowerManagerCheckBox.IsEnabled = true;
            simBottleManagerCheckBox.IsEnabled = true;
            simCardReaderCheckBox.IsEnabled = true;
            simFanControlCheckBox.IsEnabled = true;
            simBottleReaderCheckBox.IsEnabled = true;

            // check sim checkboxes
            simSystemAllCheckBox.IsChecked = true;
            simDrawerCheckBox.IsChecked = true;
            simPowerManagerCheckBox.IsChecked = true;
            simBottleManagerCheckBox.IsChecked = true;
            simBottleReaderCheckBox.IsChecked = true;
            simCardReaderCheckBox.IsChecked = true;
            simFanControlCheckBox.IsChecked = true;

            ActivateSystemButton.IsEnabled = true;
            DeactivateSystemButton.IsEnabled = false;
            SystemResetButton.IsEnabled = false;
            GetFWVersionButton.IsEnabled = false;
            versionLabel.Content = string.Empty;

            EnableGroupBox.IsEnabled = false;
            EStopButton.IsEnabled = false;
        }

        /// <summary>
        /// Activation enables the device tabs, runs each tab's initializer, then builds the
        /// SystemLibrary from the simulation checkboxes and locks those checkboxes. The checked
        /// values are copied into the options object here, so changing a checkbox afterwards would
        /// not reach this library instance.
        /// </summary>
        private void activateSystemButton_Click(object sender, RoutedEventArgs e)
        {
            powerTab.IsEnabled = false;
            sensorsTab.IsEnabled = true;
            fluidicsTab.IsEnabled = true;
            heaterTab.IsEnabled = true;
            pumpsTab.IsEnabled = true;
            barcodeTab.IsEnabled = true;
            magnetsTab.IsEnabled = true;
            SystemMethodsGroupBox.IsEnabled = true;

            // load Analyzer library controls, as well
            InitializeAnalyzerTab();
            InitializeCameraTab();
            InitializePowerTab();

            InitializeXyzTableTab();
            InitializeLightEngineTab();
            InitializeDichroicTab();
            InitializeSensorsTab();
            InitializeFluidicsTab();
            InitializeHeaterTab();
            InitializeBarcodeTab();
            InitializePumpsTab();
            InitializeMotorTab();
            InitializeTemperatureTab();
            InitializeOpmTab();

            analyzerTab.IsEnabled = true;

            // An indeterminate checkbox counts as simulating. The value is kept in a field because
            // the reset handler later decides from it whether to clear the power checkboxes.
            _simulatingPowerManager = simPowerManagerCheckBox.IsChecked ?? true;

            SystemLibrary.LibraryOptions librarySimulatingParams = new SystemLibrary.LibraryOptions
            {
                simulatingBottleReader   = simBottleReaderCheckBox.IsChecked ?? true,
                simulatingBottleManager  = simBottleManagerCheckBox.IsChecked ?? true,
                simulatingCardReader     = simCardReaderCheckBox.IsChecked ?? true,
                simulatingFanControl     = simFanControlCheckBox.IsChecked ?? true,
                simulatingDrawer         = simDrawerCheckBox.IsChecked ?? true,
                simulatingPowerManager   = _simulatingPowerManager
            };

            // The only place _systemLib is created; every other system handler depends on this
            // having run.
            _systemLib = new SystemLibrary(librarySimulatingParams);
            _ledUsageTracker = LedUsageTracker.Instance;

            // Locked because the library has already been built from these values; Deactivate
            // re-enables them through InitializeSystemTab.
            simSystemAllCheckBox.IsEnabled = false;
            simDrawerCheckBox.IsEnabled = false;
            simPowerManagerCheckBox.IsEnabled = false;
            simBottleManagerCheckBox.IsEnabled = false;
            simCardReaderCheckBox.IsEnabled = false;
            simFanControlCheckBox.IsEnabled = false;
            simBottleReaderCheckBox.IsEnabled = false;

            UpdateStatus("System Library started.  ** Enable Device Power NOW (if needed) **");

            ActivateSystemButton.IsEnabled = false;
            DeactivateSystemButton.IsEnabled = true;
            SystemResetButton.IsEnabled = true;
            GetFWVersionButton.IsEnabled = true;

            EnableGroupBox.IsEnabled = true;
            EStopButton.IsEnabled = true;

            // The analyzer simulation checkboxes become editable only now, so they can be adjusted
            // before Initialize reads them into the analyzer options.
            simAnalyzerAllCheckBox.IsEnabled = true;
            simCamCheckBox.IsEnabled = true;
            simLightEngineCheckBox.IsEnabled = true;
            simFilterWheelCheckBox.IsEnabled = true;
            simXyCheckBox.IsEnabled = true;
            simZCheckBox.IsEnabled = true;
            simDichroicCheckBox.IsEnabled = true;
            simSensorCheckBox.IsEnabled = true;
            simClampCheckBox.IsEnabled = true;
            simOpmBox.IsEnabled = true;
        }

        /// <summary>
        /// Stops and exits the system library, then restores the pre-activation UI. An exception is
        /// logged at debug level and swallowed; if Stop or Exit throws, InitializeSystemTab is
        /// skipped and the tabs keep their current state. The finally block always disables the
        /// enable group and clears _systemLib, so the next Activate creates a new library.
        /// </summary>
        private void deactivateSystemButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _systemLib.Stop();
                _systemLib.Exit();

                UpdateStatus("System Library shut down.");
                InitializeSystemTab();
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
            }
            finally
            {
                EnableGroupBox.IsEnabled = false;
                _systemLib = null;
            }
        }

        /// <summary>
        /// Does nothing unless the system is active. With a simulated power manager the power
        /// checkboxes are first cleared, then UpdatePowerCheckboxes refreshes them, and only after
        /// both is the hardware reset issued.
        /// </summary>
        private void resetSystemButton_Click(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                UpdateStatus("Resetting hardware system interface.");

                if (_simulatingPowerManager)
                {
                    SetPowerCheckboxes(false);
                }

                UpdatePowerCheckboxes();

                _systemLib.PerformSystemReset();
            }
        }

        private void getVersionButton_Click(object sender, RoutedEventArgs e)
        {
            if (_systemLib != null)
            {
                string firmwareVersion;
                // Reports a failure on the status line but still writes the out value to the
                // label, so the label shows whatever GetFirmwareVersion assigned even when the
                // call failed.
                RESULT result = _systemLib.GetFirmwareVersion(out firmwareVersion);

                if (result != RESULT.SUCCESS)
                {
                    UpdateStatus($"Failed trying to get firmware version: {result}");
                }

                versionLabel.Content = firmwareVersion;
            }
        }

        /// <summary>
        /// Copies the master checkbox onto the six system simulation checkboxes. Only a true
        /// IsChecked yields true; unchecked and indeterminate both clear every child, so a null
        /// state is never passed on.
        /// </summary>
        private void SimSystemAllCheckBox_OnCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            bool check = simSystemAllCheckBox.IsChecked == true && simSystemAllCheckBox != null && simSystemAllCheckBox.IsChecked.Value;

            simDrawerCheckBox.IsChecked = check;
            simPowerManagerCheckBox.IsChecked = check;
            simBottleManagerCheckBox.IsChecked = check;
            simCardReaderCheckBox.IsChecked = check;
            simFanControlCheckBox.IsChecked = check;
            simBottleReaderCheckBox.IsChecked = check;
        }

        /// <summary>
        /// Inits the Analyzer Tab.
        /// </summary>
        private void InitializeAnalyzerTab()
        {
            DisableAnalyzerLibraryUi();
            initializeButton.IsEnabled = true;

            moveCheckBox.IsChecked = false;

            // default analyzer simulation state for new runs
            simAnalyzerAllCheckBox.IsChecked = true;
            simCamCheckBox.IsChecked = true;
            simLightEngineCheckBox.IsChecked = true;
            simFilterWheelCheckBox.IsChecked = true;
            simXyCheckBox.IsChecked = true;
            simZCheckBox.IsChecked = true;
            simDichroicCheckBox.IsChecked = true;
            simSensorCheckBox.IsChecked = true;
            simClampCheckBox.IsChecked = true;
            simOpmBox.IsChecked = true;

            cameraTab.IsEnabled = true;
            loadButton.IsEnabled = false;
            unloadButton.IsEnabled = false;
            doorStateButton.IsEnabled = false;
            functionalStateCheckButton.IsEnabled = false;
            readCardBarcodeCheckBox.IsEnabled = false;
            cardBarcodeLabel.IsEnabled = false;
            doorStateLabel.IsEnabled = false;
        }

        /// <summary>
        /// Same master-to-children pattern as the system checkbox, applied to the nine analyzer
        /// simulation checkboxes.
        /// </summary>
        private void SimAnalyzerAllCheckBox_OnCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            bool check = simAnalyzerAllCheckBox.IsChecked == true && simAnalyzerAllCheckBox != null && simAnalyzerAllCheckBox.IsChecked.Value;

            simCamCheckBox.IsChecked = check;
            simLightEngineCheckBox.IsChecked = check;
            simFilterWheelCheckBox.IsChecked = check;
            simXyCheckBox.IsChecked = check;
            simZCheckBox.IsChecked = check;
            simDichroicCheckBox.IsChecked = check;
            simSensorCheckBox.IsChecked = check;
            simClampCheckBox.IsChecked = check;
            simOpmBox.IsChecked = check;
        }

        /// <summary>
        /// Disable Analyzer Library UI.
        /// </summary>
        private void DisableAnalyzerLibraryUi()
        {
            xyzTableTab.IsEnabled = false;
            lightEngineTab.IsEnabled = false;
            clampTab.IsEnabled = false;
            dichroicTab.IsEnabled = false;
            opmTab.IsEnabled = false;
            initializeButton.IsEnabled = false;
            startButton.IsEnabled = false;
            stopButton.IsEnabled = false;
            exitButton.IsEnabled = false;
            minMaxAutofocusGroupBox.IsEnabled = false;
            rangeAutofocusGroupBox.IsEnabled = false;
            imagingGroupBox.IsEnabled = false;
            temperatureTab.IsEnabled = false;

            SaveImagesButton.Visibility = Visibility.Hidden;

            loadButton.IsEnabled = false;
            unloadButton.IsEnabled = false;
            doorStateButton.IsEnabled = false;
        }

        /// <summary>
        /// Provide action for the analyzer tab.
        /// </summary>
        /// <param name="sender">The Button object active when initialize button is pressed - used by WPF framework.</param>
        /// <param name="e">The event received when the initialize button is pressed - used by WPF framework</param>
        private void initializeButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Initializing...");
            DisableAnalyzerLibraryUi();

            simAnalyzerAllCheckBox.IsEnabled = false;
            simCamCheckBox.IsEnabled = false;
            simLightEngineCheckBox.IsEnabled = false;
            simFilterWheelCheckBox.IsEnabled = false;
            simXyCheckBox.IsEnabled = false;
            simZCheckBox.IsEnabled = false;
            simDichroicCheckBox.IsEnabled = false;
            simSensorCheckBox.IsEnabled = false;
            simClampCheckBox.IsEnabled = false;
            simOpmBox.IsEnabled = false;

            // Library Options
            AnalyzerLibrary.LibraryOptions options = new AnalyzerLibrary.LibraryOptions
            {
                enableTimingAnalysis     = true,
                clientName               = String.Empty,
                logDir                   = String.Empty,
                dataDir                  = String.Empty,
                suppressErrorDialogs     = true,
                suppressSimulateWarning  = true,
                simulatingBarcodeReader  = true,
                simulatingLightengine    = simLightEngineCheckBox.IsChecked.Value,
                simulatingFilterWheel    = simFilterWheelCheckBox.IsChecked.Value,
                simulatingXYMotion       = simXyCheckBox.IsChecked.Value,
                simulatingZMotion        = simZCheckBox.IsChecked.Value,
                simulatingCamera         = simCamCheckBox.IsChecked.Value,
                simulatingDichroic       = simDichroicCheckBox.IsChecked.Value,
                simulatingSensors        = simSensorCheckBox.IsChecked.Value,
                simulatingClamp          = simClampCheckBox.IsChecked.Value,
                simulatingOPM            = simOpmBox.IsChecked.Value
            };

            // Buffers are allocated only on the first Initialize and reused by later Exit and
            // Initialize cycles. Each holds 2560 * 2160 = 5,529,600 bytes of unmanaged memory from
            // AllocHGlobal, which the garbage collector does not reclaim.
            if (_imageBufferPtrs == null)
            {
                _imageBufferPtrs = new List<IntPtr>();
                for (int i = 0; i < NumChannels; i++)
                {
                    IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(2560 * 2160);
                    _imageBufferPtrs.Add(ptr);
                }
            }

            // The four ChannelResults point at buffers 0 to 3 by index, so NumChannels must be at
            // least 4. Exit clears this list, and each Initialize builds a new AcquireResults over
            // the same buffers.
            _acquireResults = new AcquireResults
            {
                channelResultsList =
                {
                    new ChannelResults { destination = _imageBufferPtrs[0] },
                    new ChannelResults { destination = _imageBufferPtrs[1] },
                    new ChannelResults { destination = _imageBufferPtrs[2] },
                    new ChannelResults { destination = _imageBufferPtrs[3] }
                }
            };

            _microFluidicsLib = MicroFluidicsLibrary.Instance;
            _microFluidicsLib.Init();

            _analyzerLib = AnalyzerLibrary.Instance;
            _analyzerLib.libraryOptions = options;

            // On success, camera parameters are loaded and Start, Exit and the functional state
            // check become usable, and _initialized is set only here. On failure the Initialize
            // button and simulation checkboxes are re-enabled so the options can be changed and
            // Initialize tried again.
            RESULT result = _systemLib.Init();

            if (result == RESULT.SUCCESS)
            {
                LoadCameraParameters(_analyzerLib.camera);
                startButton.IsEnabled = true;
                exitButton.IsEnabled = true;
                functionalStateCheckButton.IsEnabled = true;

                UpdateStatus(result.ToString());

                _initialized = true;
            }
            else
            {
                cameraTab.IsEnabled = true;
                initializeButton.IsEnabled = true;
                simAnalyzerAllCheckBox.IsEnabled = true;
                simCamCheckBox.IsEnabled = true;
                simLightEngineCheckBox.IsEnabled = true;
                simFilterWheelCheckBox.IsEnabled = true;
                simXyCheckBox.IsEnabled = true;
                simZCheckBox.IsEnabled = true;
                simDichroicCheckBox.IsEnabled = true;
                simSensorCheckBox.IsEnabled = true;
                simClampCheckBox.IsEnabled = true;
                simOpmBox.IsEnabled = true;
                UpdateStatus(result.ToString());
            }
        }

        /// <summary>
        /// Starts the system library with false as its argument. On success every analyzer control,
        /// tab and drawer control is enabled; on failure only Start comes back, so Exit stays
        /// disabled after DisableAnalyzerLibraryUi.
        /// </summary>
        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Starting...");

            DisableAnalyzerLibraryUi();

            RESULT result = _systemLib.Start(false);

            if (result == RESULT.SUCCESS)
            {
                stopButton.IsEnabled = true;
                exitButton.IsEnabled = true;
                minMaxAutofocusGroupBox.IsEnabled = true;
                rangeAutofocusGroupBox.IsEnabled = true;
                imagingGroupBox.IsEnabled = true;
                xyzTableTab.IsEnabled = true;
                lightEngineTab.IsEnabled = true;
                clampTab.IsEnabled = true;
                sensorsTab.IsEnabled = true;
                fluidicsTab.IsEnabled = true;
                dichroicTab.IsEnabled = true;
                opmTab.IsEnabled = true;
                barcodeTab.IsEnabled = true;
                temperatureTab.IsEnabled = true;
                loadButton.IsEnabled = true;
                unloadButton.IsEnabled = true;
                doorStateButton.IsEnabled = true;
                functionalStateCheckButton.IsEnabled = true;
                readCardBarcodeCheckBox.IsEnabled = true;
                cardBarcodeLabel.IsEnabled = true;
                doorStateLabel.IsEnabled = true;
            }
            else
            {
                startButton.IsEnabled = true;
            }

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// On success the user can Start again or Exit, and drawer, door and barcode controls are
        /// switched off; on failure only Stop is re-enabled so the stop can be retried.
        /// </summary>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Stopping...");

            DisableAnalyzerLibraryUi();

            RESULT result = _systemLib.Stop();

            if (result == RESULT.SUCCESS)
            {
                startButton.IsEnabled = true;
                exitButton.IsEnabled = true;
                loadButton.IsEnabled = false;
                unloadButton.IsEnabled = false;
                doorStateButton.IsEnabled = false;
                readCardBarcodeCheckBox.IsEnabled = false;
                cardBarcodeLabel.IsEnabled = false;
                doorStateLabel.IsEnabled = false;
            }
            else
            {
                stopButton.IsEnabled = true;
            }

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Calls Exit without checking its result and always reports SUCCESS. Clearing _analyzerLib
        /// makes the jam sensor handlers report the library as uninitialized, and the motion text
        /// boxes return to "?" or "0". Clearing the channel list drops its buffer pointers, while
        /// the buffers themselves stay in _imageBufferPtrs for the next Initialize.
        /// </summary>
        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Exiting...");

            DisableAnalyzerLibraryUi();

            _systemLib.Exit();

            _initialized = false;
            initializeButton.IsEnabled = true;
            loadButton.IsEnabled = false;
            unloadButton.IsEnabled = false;
            doorStateButton.IsEnabled = false;
            functionalStateCheckButton.IsEnabled = false;
            readCardBarcodeCheckBox.IsEnabled = false;
            cardBarcodeLabel.IsEnabled = false;
            doorStateLabel.IsEnabled = false;
            versionLabel.Content = "?";

            _analyzerLib = null;

            simAnalyzerAllCheckBox.IsEnabled = true;
            simCamCheckBox.IsEnabled = true;
            simLightEngineCheckBox.IsEnabled = true;
            simFilterWheelCheckBox.IsEnabled = true;
            simXyCheckBox.IsEnabled = true;
            simZCheckBox.IsEnabled = true;
            simDichroicCheckBox.IsEnabled = true;
            simSensorCheckBox.IsEnabled = true;
            simClampCheckBox.IsEnabled = true;
            simOpmBox.IsEnabled = true;

            xWhereTextBox.Text = "?";
            xWhereNowTextBox.Text = "?";
            xIsEnabledTextBox.Text = "?";
            xPositionTextBox.Text = "0";
            yWhereTextBox.Text = "?";
            yWhereNowTextBox.Text = "?";
            yIsEnabledTextBox.Text = "?";
            yPositionTextBox.Text = "0";
            zWhereTextBox.Text = "?";
            zWhereNowTextBox.Text = "?";
            zIsEnabledTextBox.Text = "?";
            zPositionTextBox.Text = "0";
            zNegLimitTextBox.Text = "?";
            zPosLimitTextBox.Text = "?";
            cameraTab.IsEnabled = true;

            UpdateStatus(RESULT.SUCCESS.ToString());

            _acquireResults.channelResultsList.Clear();
        }

        /// <summary>
        /// Reports the camera reset outcome, for example "Reset Camera - SUCCESS".
        /// </summary>
        private void resetCameraButton_Click(object sender, RoutedEventArgs e)
        {
            RESULT result = _systemLib.ResetCamera();

            string s = result.ToString();
            UpdateStatus("Reset Camera - " + s);
        }

        /// <summary>
        /// Enables the same controls a successful Start does, except Stop and Exit, without calling
        /// Start, so the hardware tabs can be used even when Start has not succeeded.
        /// </summary>
        private void overrideButton_Click(object sender, RoutedEventArgs e)
        {
            minMaxAutofocusGroupBox.IsEnabled = true;
            rangeAutofocusGroupBox.IsEnabled = true;
            imagingGroupBox.IsEnabled = true;
            xyzTableTab.IsEnabled = true;
            lightEngineTab.IsEnabled = true;
            clampTab.IsEnabled = true;
            sensorsTab.IsEnabled = true;
            fluidicsTab.IsEnabled = true;
            dichroicTab.IsEnabled = true;
            opmTab.IsEnabled = true;
            loadButton.IsEnabled = true;
            unloadButton.IsEnabled = true;
            doorStateButton.IsEnabled = true;
            functionalStateCheckButton.IsEnabled = true;
            readCardBarcodeCheckBox.IsEnabled = true;
            cardBarcodeLabel.IsEnabled = true;
            doorStateLabel.IsEnabled = true;
            barcodeTab.IsEnabled = true;
            temperatureTab.IsEnabled = true;
        }

        /// <summary>
        /// Loading a card closes the drawer, optionally reading the card barcode. The label shows
        /// the returned barcode only when a read was requested, whatever the RESULT; an
        /// indeterminate checkbox counts as no read.
        /// </summary>
        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            bool readBarcode = readCardBarcodeCheckBox.IsChecked != null && readCardBarcodeCheckBox.IsChecked.Value;
            string status = readBarcode ? "Closing Drawer AND Reading Card Barcode" : "Closing Drawer (NO Card Barcode Read)";

            UpdateStatus(status);
            
            string barcode;
            RESULT result = _systemLib.CloseDrawer(readBarcode, out barcode);

            if(readBarcode == true)
            {
                cardBarcodeLabel.Content = barcode;
            }
            else
            {
                cardBarcodeLabel.Content = "--------";
            }
            
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Opening the drawer clears the barcode label regardless of the RESULT, since the card is
        /// being removed.
        /// </summary>
        private void unloadButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Opening Drawer");

            RESULT result = _systemLib.OpenDrawer();
            cardBarcodeLabel.Content = "------------------";

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Uses _analyzerLib without a guard; the button is enabled only after a successful
        /// Initialize and is disabled again by Exit, the span in which _analyzerLib is set.
        /// </summary>
        private void functionalStateCheckButton_Click(object sender, RoutedEventArgs e)
        {
            RESULT result = _analyzerLib.ReadyForUse();

            if (result == RESULT.SUCCESS)
            {
                UpdateStatus("Analyzer ready for use.");
            }
            else
            {
                UpdateStatus($"Analyzer NOT ready for use: {result}");
            }
        }

        private void doorStateButton_Click(object sender, RoutedEventArgs e)
        {
            bool doorIsLocked = _systemLib.IsDoorLocked();
            string result = doorIsLocked ? "Door locked." : "Door unlocked.";

            doorStateLabel.Content = result;
            UpdateStatus(result);
        }

        /// <summary>
        /// Runs on a separate thread, started by the emergency stop button handler.
        /// </summary>
        private void DoEmergencyStop()
        {
            _systemLib.EmergencyStop();
        }

        /// <summary>
        /// Starting a new thread keeps the UI thread free during the emergency stop call, and the
        /// checkboxes below are cleared at once without waiting for it to finish. Setting IsChecked
        /// from code does not raise Click, so the OnClick handlers that send enable or disable
        /// commands do not run.
        /// </summary>
        private void EmergencyStopClickButtonClick(object sender, RoutedEventArgs e)
        {
            var thread = new Thread(DoEmergencyStop);
            thread.Start();

            UpdateStatus("Performing Emergency Stop");
            StageXEnableCheckBox.IsChecked = false;
            StageYEnableCheckBox.IsChecked = false;
            Magnet1EnableCheckBox.IsChecked = false;
            Magnet2EnableCheckBox.IsChecked = false;
            BufferEnableCheckBox.IsChecked = false;
            ImmobilizeEnableCheckBox.IsChecked = false;
            FilterWheelEnableCheckBox.IsChecked = false;
            DichroicEnableCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Each enable checkbox sends its own checked state to EnableCopleyController for one
        /// device, and indeterminate counts as disable. The status text joins the label, action and
        /// RESULT, for example "Stage X Enable SUCCESS".
        /// </summary>
        private void StageXEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = StageXEnableCheckBox.IsChecked != null && StageXEnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.STAGEX, enable);
            UpdateStatus("Stage X " + (enable ? "Enable " : "Disable ") + res);
        }

        private void StageYEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = StageYEnableCheckBox.IsChecked != null && StageYEnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.STAGEY, enable);
            UpdateStatus("Stage Y " + (enable ? "Enable " : "Disable ") + res);
        }

        /// <summary>
        /// Same pattern for the first magnet, using the MAGNET1 device value.
        /// </summary>
        private void Magnet1EnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = Magnet1EnableCheckBox.IsChecked != null && Magnet1EnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.MAGNET1, enable);
            UpdateStatus("Magnet 1 " + (enable ? "Enable " : "Disable ") + res);
        }

        private void Magnet2EnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = Magnet2EnableCheckBox.IsChecked != null && Magnet2EnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.MAGNET2, enable);
            UpdateStatus("Magnet 2 " + (enable ? "Enable " : "Disable ") + res);
        }

        /// <summary>
        /// Same pattern for the buffer pump, using the PUMPBUFFER device value.
        /// </summary>
        private void BufferEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = BufferEnableCheckBox.IsChecked != null && BufferEnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.PUMPBUFFER, enable);
            UpdateStatus("Buffer Pump " + (enable ? "Enable " : "Disable ") + res);
        }

        /// <summary>
        /// Same pattern for the immobilize pump, using the PUMPIMMOBILIZE device value.
        /// </summary>
        private void ImmobilizeEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            bool enable = ImmobilizeEnableCheckBox.IsChecked != null && ImmobilizeEnableCheckBox.IsChecked.Value;
            RESULT res = _systemLib.EnableCopleyController(CopleyDevice.PUMPIMMOBILIZE, enable);
            UpdateStatus("Immobilize " + (enable ? "Enable " : "Disable ") + res);
        }
    }
}
