/*
 * Handles the test harness window's optical power meter, power and sensor controls. Each handler
 * calls `_analyzerLib` (meter measurements and stored meter settings) or `_systemLib` (device
 * power, door state) and posts the returned RESULT through UpdateStatus, usually after a
 * "starting" message. Every power change is followed by UpdatePowerCheckboxes, which reads the
 * actual device power back into the checkboxes. In simulated power mode that read-back is skipped,
 * so the handlers set the checkboxes themselves. Shared state is the `_simulatingPowerManager`
 * flag and the stage door fields set by the door handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using nCounterHW.Shared.Types;
using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine;
using TalviTo.MicroFluidicsLib;
using TalviTo.DeviceFactory;
using TalviTo.SystemLib;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
    	/// <summary>
    	/// Asks the analyzer library to take the current ambient reading as the meter baseline;
    	/// there are no inputs and only the RESULT is shown.
    	/// </summary>
    	private void opmSetAmbientBaselineButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Setting OPM to take ambient as baseline...");
            // Whether later LED readings depend on this baseline is decided inside the library;
            // this call only triggers it.
            var result = _analyzerLib.OpticalPowerMeter_SetToAmbientMeasurement();
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// The three colour handlers are identical except for the LED_COLOR passed in; all three
        /// write to the same two labels, so only the latest reading is visible.
        /// </summary>
        private void opmMeasureRedButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Taking OPM reading of Red LED...");

            int measuredWavelength;
            int measuredPower;

            // The wavelength and power come back as integer out values, and the RESULT is what
            // tells the caller whether they are meaningful.
            var result = _analyzerLib.OpticalPowerMeter_GetLedMeasurement(LED_COLOR.RED, out measuredWavelength, out measuredPower);

            // The labels change only on RESULT.OK; on any other result they keep the previous
            // reading and only the status line shows the failure.
            if (result == RESULT.OK)
            {
                OpmMeasuredWavelengthLabel.Content = measuredWavelength;
                OpmMeasuredPowerLabel.Content = measuredPower;
            }

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Same flow as the red handler, with LED_COLOR.GREEN.
        /// </summary>
        private void opmMeasureGreenButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Taking OPM reading of Green LED...");

            int measuredWavelength;
            int measuredPower;

            // Green LED reading; the out values are shown only if the call returns OK.
            var result = _analyzerLib.OpticalPowerMeter_GetLedMeasurement(LED_COLOR.GREEN, out measuredWavelength, out measuredPower);

            if (result == RESULT.OK)
            {
                OpmMeasuredWavelengthLabel.Content = measuredWavelength;
                OpmMeasuredPowerLabel.Content = measuredPower;
            }
             
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Same flow as the red handler, with LED_COLOR.BLUE.
        /// </summary>
        private void opmMeasureBlueButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Taking OPM reading of Blue LED...");

            int measuredWavelength;
            int measuredPower;

            // Blue LED reading; the out values are shown only if the call returns OK.
            var result = _analyzerLib.OpticalPowerMeter_GetLedMeasurement(LED_COLOR.BLUE, out measuredWavelength, out measuredPower);

            if (result == RESULT.OK)
            {
                OpmMeasuredWavelengthLabel.Content = measuredWavelength;
                OpmMeasuredPowerLabel.Content = measuredPower;
            }
      
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Repeats a measurement without naming a colour and shares the labels and the OK-only
        /// update rule of the colour handlers.
        /// </summary>
        private void opmReMeasureLedButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Re-measuring OPM reading of previous LED...");

            int measuredWavelength;
            int measuredPower;

            // This overload takes no LED_COLOR, so which LED is read is decided inside the
            // library, not by this window.
            var result = _analyzerLib.OpticalPowerMeter_GetLedMeasurement(out measuredWavelength, out measuredPower);

            if (result == RESULT.OK)
            {
                OpmMeasuredWavelengthLabel.Content = measuredWavelength;
                OpmMeasuredPowerLabel.Content = measuredPower;
            }
 
            UpdateStatus(result.ToString());
        }
 
       /// <summary>
       /// Stores one wavelength/responsivity pair typed into the two text boxes, after checking
       /// that the wavelength is an integer within OPM_WAVELENGTH_MIN..OPM_WAVELENGTH_MAX (bounds
       /// inclusive).
       /// </summary>
       private void opmStoreConfigButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Storing OPM Responsivity configuration...");

            // Only the wavelength is validated here; the responsivity box is passed through
            // unchecked, so any format problem there surfaces only as the library's RESULT.
            int wavelength;
            // Validate the data from the UI.
            if (!int.TryParse(OpmWavelengthConfigTextBox.Text, out wavelength))
            {
                UpdateStatus("Unable to store OPM configuration...Bad Wavelength data format (must be integer value ONLY).");
                return;
            }

            // Validate wavelength range...
            if ((wavelength < OPM_WAVELENGTH_MIN) || (wavelength > OPM_WAVELENGTH_MAX))
            {
                // The message quotes a fixed range, but the check itself uses the
                // OPM_WAVELENGTH_MIN/MAX constants, so changing the constants does not change this
                // text.
                UpdateStatus("Unable to store OPM configuration...Requested Wavelength out of range (Valid range = 350-1100).");
                return;
            }
 
            // The raw text is sent, not the parsed int, so input that int.TryParse accepts with
            // surrounding spaces, such as " 405 ", reaches the library unchanged.
            var result = _analyzerLib.OpticalPowerMeter_WriteResponsivityConfigurationValue(OpmWavelengthConfigTextBox.Text, OpmResponsivityConfigTextBox.Text);
            UpdateStatus(result.ToString());
        }
        
        /// <summary>
        /// Allows for the uploading of a file containing OPM responsivity config setting data to be written to EEPROM.
        /// File is expected to be formatted as wavelength,responsivity -> e.g. 405,0.375
        /// </summary>
        private void opmStoreConfigSetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the whole file into memory first and writes nothing until every line has
            // parsed, so a bad wavelength or unparsable value anywhere aborts the import before
            // any value is stored.
            UpdateStatus("Storing OPM Responsivity configuration values...");

            var ofd = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)
            };

            // Cancelling the dialog, or any result other than OK, ends the import with nothing
            // written.
            var dlResult = ofd.ShowDialog();
            if(dlResult != System.Windows.Forms.DialogResult.OK)
            {
                UpdateStatus("No file selected: process aborted.");
                return;
            }

            var fileName = ofd.FileName;
            var dataMap = new SortedList<int, double>();
            StreamReader reader;
            try
            {
                // The reader is created inside the try, so a missing or locked file is reported by
                // the catch below instead of escaping the handler.
                reader = new StreamReader(fileName);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Data is expected to be of the form: <wavelength in nm>, <responsivity>
                    var data = line.Split(',');
                    if ((data != null) && (data.Length == 2))
                    {
                        // The wavelength is parsed as a double and then cast, which truncates
                        // toward zero, so "405.9" is stored as 405 and "1100.5" passes the range
                        // check as 1100.
                        var wavelength = (int)Convert.ToDouble(data[0]);
                        if ((wavelength < OPM_WAVELENGTH_MIN) || (wavelength > OPM_WAVELENGTH_MAX))
                        {
                            // One out-of-range wavelength stops the whole import; entries already
                            // collected in dataMap are discarded.
                            UpdateStatus("Invalid Wavelength requested (Valid range = 350-1100).");
                            reader.Close();
                            return;
                        }

                        var responsivity = Convert.ToDouble(data[1]) * 1e9;
                        
                        // prepare to have a list of all values so we can write contiguously rather than read/write/read in loop
                        dataMap.Add(wavelength, responsivity);
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // This catch also handles duplicate wavelengths: SortedList.Add throws on a
                // repeated key, and the import ends here with the exception message before any
                // write.
                UpdateStatus("Failed to read values from file: " + ex.Message);
                return;
            }

            // Entries are written one at a time in key order; Keys[i] and Values[i] of a
            // SortedList refer to the same entry.
            for (var i = 0; i < dataMap.Count; i++)
            {
                var wavelength = dataMap.Keys[i];
                var responsivity = dataMap.Values[i];

                UpdateStatus(string.Format("Storing at {0} nm: {1}).", wavelength, responsivity));

                // Both numbers go to the library as strings: the int wavelength and the scaled
                // double, formatted with the current culture.
                var result = _analyzerLib.OpticalPowerMeter_WriteResponsivityConfigurationValue(wavelength.ToString(), responsivity.ToString());
                // The first failed write stops the loop, but pairs already written stay stored;
                // with five entries and a failure on the third, the first two remain.
                if (result != RESULT.OK)
                {
                    UpdateStatus("Failed to store values: " + result);
                    return;
                }
            }

            // N is the number of parsed entries, which equals the number written, because any
            // failure returns earlier.
            UpdateStatus(string.Format("Values stored successfully (N={0}).", dataMap.Count));
        }

        /// <summary>
        /// Reads back the stored responsivity for the wavelength typed in the box, after applying
        /// the same integer and range checks as the store handler.
        /// </summary>
        private void opmReadConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate the data from the UI.
            int wavelength;
            // Unlike the store handler, this one posts its "Reading" status only after validation
            // passes, so a rejected input shows only the error message.
            if (!int.TryParse(OpmWavelengthConfigTextBox.Text, out wavelength))
            {
                UpdateStatus("Unable to read OPM configuration...Bad Wavelength data format (must be integer value ONLY).");
                return;
            }

            // Validate wavelength range...
            if ((wavelength < OPM_WAVELENGTH_MIN) || (wavelength > OPM_WAVELENGTH_MAX))
            {
                UpdateStatus("Unable to read OPM configuration...Requested Wavelength out of range (Valid range = 350-1100).");
                return;
            }
 
            UpdateStatus("Reading OPM Responsivity configuration...");

            int reportWavelength;
            int reportResponsivty;
            // The library reports both the wavelength it matched and the responsivity as ints; the
            // reported wavelength is shown separately and may be compared against the requested
            // one.
            var result = _analyzerLib.OpticalPowerMeter_ReadResponsivityConfigurationValue(wavelength, out reportWavelength, out reportResponsivty);

            // Both stored-value labels are updated only on OK; otherwise they keep what was last
            // read.
            if (result == RESULT.OK)
            {
                StoredWavelengthLabel.Content = reportWavelength;
                StoredResponsivityLabel.Content = reportResponsivty;
            }

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Writes the date chosen in the date picker as the meter's calibration date, in the
        /// eight-digit YYYYMMDD form that the read handler parses back.
        /// </summary>
        private void opmWriteDateConfigButton_Click(object sender, RoutedEventArgs e)
        { 
            // SelectedDate is nullable; with nothing picked, the handler stops before touching the
            // library.
            if (OpmConfigDatePicker.SelectedDate == null)
            {
                UpdateStatus("Unable to store OPM date configuration...No date selected!");
                return;
            }
            
            // Format is YYYYMMDD
            var myDate = OpmConfigDatePicker.SelectedDate.Value.Year.ToString("D4")
                         + OpmConfigDatePicker.SelectedDate.Value.Month.ToString("D2")
                         + OpmConfigDatePicker.SelectedDate.Value.Day.ToString("D2");

            UpdateStatus("Storing OPM Date configuration...");
            // Each part is zero-padded by the D4/D2 formats, so month 3 becomes "03" and the
            // string is always eight characters for four-digit years.
            var result = _analyzerLib.OpticalPowerMeter_WriteCalibrationDateConfigurationValue(myDate);
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Stores a serial number after requiring the text box to parse as an int.
        /// </summary>
        private void opmWriteSerialNumberConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate the data from the UI.
            int serialNumber;
            if (!int.TryParse(OpmSerialNumberConfigTextBox.Text, out serialNumber))
            {
                UpdateStatus("Unable to store OPM serial number configuration...(must be integer value ONLY)");
                return;
            }
 
            UpdateStatus("Storing OPM Serial Number configuration...");
            // The parsed int is re-formatted before sending, so the text is normalised; for
            // example, " 0042" is sent as "42", and a negative value keeps its minus sign.
            var result = _analyzerLib.OpticalPowerMeter_WriteSerialNumberConfigurationValue(serialNumber.ToString());
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Reads the stored calibration date and, only when it is a valid YYYYMMDD calendar date,
        /// shows it in the date picker.
        /// </summary>
        private void opmReadDateConfigButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Reading OPM Date configuration...");

            string result;
            // Format is YYYYMMDD
            var res = _analyzerLib.OpticalPowerMeter_ReadCalibrationDateConfigurationValue(out result);

            int year;
            int month;
            int day;
            // The && chain runs left to right and stops at the first false test. That order keeps
            // Substring away from strings shorter than 8 and gives DaysInMonth only years of at
            // least 1 and months 1–12, outside which it throws. A stored month 2 with day 30 fails
            // the last test and is ignored.
            if (result != null && result.Length >= 8 &&
                int.TryParse(result.Substring(0,4), out year) && 
                int.TryParse(result.Substring(4,2), out month) &&
                int.TryParse(result.Substring(6,2), out day) &&
                year >= 1 && month >= 1 && month <= 12 &&
                day >= 1 && day <= DateTime.DaysInMonth(year, month))
            { 
                // If the date is not valid, or the read failed and left the string null, the
                // picker keeps its previous date and only the status shows the RESULT.
                OpmConfigDatePicker.SelectedDate = new DateTime(year,month,day);
            }
 
            // `res` is the library RESULT; `result` is the date string, so the names are the
            // reverse of the other handlers.
            UpdateStatus(res.ToString());
        }

        /// <summary>
        /// Reads the stored serial number back into the same text box used for writing it.
        /// </summary>
        private void opmReadSerialNumberConfigButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Reading OPM Serial Number configuration...");
            string serialNumber;

            var result = _analyzerLib.OpticalPowerMeter_ReadSerialNumberConfigurationValue(out serialNumber);
            // The text box is assigned whatever out value the call left, without checking the
            // RESULT, so after a failed read it shows that value, possibly null, which clears the
            // box.
            OpmSerialNumberConfigTextBox.Text = serialNumber;
             
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Clears every stored responsivity value in one library call; no wavelength is taken from
        /// the UI.
        /// </summary>
        private void opmClearResponsivityButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Clearing all configured OPM responsivity values...");
            var result = _analyzerLib.OpticalPowerMeter_ClearAllResponsivityConfigurationValues();
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Stores one calibration point made of a reference wavelength, a reference power and a
        /// measured power, all taken as integers from the three text boxes.
        /// </summary>
        private void opmWriteCalibrationPointButton_Click(object sender, RoutedEventArgs e)
        {
            int refWave;
            int refPower;
            int measPower;
            // This preset RESULT is what gets reported when any box fails to parse, so bad input
            // shows as ERROR_CALIBRATION_DATA_NOT_COMPLETE and the library is not called.
            var result = RESULT.ERROR_CALIBRATION_DATA_NOT_COMPLETE; // default

            UpdateStatus("Storing the requested OPM calibration data...");

            // The parses short-circuit: if the wavelength box is bad, the two power boxes are not
            // parsed at all.
            if((int.TryParse(OpmCalRefWavelengthTextBox.Text, out refWave)) &&
                (int.TryParse(OpmCalRefPowerTextBox.Text, out refPower)) &&
                (int.TryParse(OpmCalMeasuredPowerTextBox.Text, out measPower)))
            {
                // Which stored point is written is not chosen here; the library receives only the
                // three values.
                result = _analyzerLib.OpticalPowerMeter_WriteCalibrationPointValue(refWave, refPower, measPower);
            }
 
            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Reads one stored calibration point, chosen by the colour/low-high radio buttons, into
        /// the three calibration text boxes.
        /// </summary>
        private void opmReadCalibrationPointButton_Click(object sender, RoutedEventArgs e)
        {
            // If no radio button is checked, the red-low point is read. If several were somehow
            // checked, the first in the order red-low, red-high, green-low, green-high, blue-low,
            // blue-high wins.
            var calPoint = OpticalPowerMeterCalibrationPoint.CAL_RED_LOW_POINT; // default
            if ((OpmRedLowRadioButton.IsChecked != null) &&
                (OpmRedLowRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_RED_LOW_POINT;
            }
            else if ((OpmRedHighRadioButton.IsChecked != null) &&
                (OpmRedHighRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_RED_HIGH_POINT;
            }
            else if ((OpmGreenLowRadioButton.IsChecked != null) &&
                (OpmGreenLowRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_GREEN_LOW_POINT;
            }
            else if ((OpmGreenHighRadioButton.IsChecked != null) &&
                (OpmGreenHighRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_GREEN_HIGH_POINT;
            }
            else if ((OpmBlueLowRadioButton.IsChecked != null) &&
                (OpmBlueLowRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_BLUE_LOW_POINT;
            }
            else if ((OpmBlueHighRadioButton.IsChecked != null) &&
                (OpmBlueHighRadioButton.IsChecked.Value == true))
            {
                calPoint = OpticalPowerMeterCalibrationPoint.CAL_BLUE_HIGH_POINT;
            }

            UpdateStatus("Reading the requested OPM calibration data...");

            int refWave;
            int refPower;
            int measPower;
            // The three values come back as int out parameters.
            var result = _analyzerLib.OpticalPowerMeter_ReadCalibrationPointValue(calPoint, out refWave, out refPower, out measPower);

            // The text boxes are filled from the out values without checking the RESULT, so a
            // failed read still overwrites what was typed, with whatever values the library left.
            OpmCalRefWavelengthTextBox.Text = refWave.ToString();
            OpmCalRefPowerTextBox.Text = refPower.ToString();
            OpmCalMeasuredPowerTextBox.Text = measPower.ToString();

            UpdateStatus(result.ToString());
        }

        /// <summary>
        /// Erases all stored calibration points in one call, independent of the radio button
        /// selection.
        /// </summary>
        private void opmClearCalibrationPointButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStatus("Erasing all OPM calibration point data...");
            var result = _analyzerLib.OpticalPowerMeter_ClearAllCalibrationValues();
            UpdateStatus(result.ToString());
        }
    
        /// <summary>
        /// Enables the power tab unconditionally; no device state is read here.
        /// </summary>
        private void InitializePowerTab()
        {
            powerTab.IsEnabled = true;
        }

        /// <summary>
        /// Switches power on for all devices through one `_systemLib` call and, only if it returns
        /// OK, refreshes the checkboxes.
        /// </summary>
        private void enablePowerButton_Click(object sender, RoutedEventArgs e)
        {
            if (_systemLib.EnablePower(true) == RESULT.OK)
            {
                UpdateStatus("Power *enabled* to all system devices.");

                //if power is simulated, turning on all power
                if (_simulatingPowerManager)
                {
                   // In simulated mode UpdatePowerCheckboxes returns without reading anything, so
                   // the checkboxes are set directly to show the all-on state.
                   SetPowerCheckboxes(true);
                }

                // Outside simulation, this reads real device states back into the checkboxes; in
                // simulation it is a no-op.
                UpdatePowerCheckboxes();
            }
            else
            {
                // On failure the checkboxes are left as they were, with no read-back.
                UpdateStatus("Error enabling power to all system devices.");
            }
        }

        /// <summary>
        /// Mirror of the enable handler: powers everything off and, on OK, clears the checkboxes
        /// (simulated) or re-reads device state (real).
        /// </summary>
        private void disablePowerButton_Click(object sender, RoutedEventArgs e)
        {
            if (_systemLib.EnablePower(false) == RESULT.OK)
            {
                UpdateStatus("Power *disabled* to all system devices.");

               //if power is simulated, turning off all power
                if (_simulatingPowerManager)
                {
                    SetPowerCheckboxes(false);
                }

               UpdatePowerCheckboxes();
            }
            else
            {
                UpdateStatus("Error disabling power to all system devices.");
            }
        }

        /// <summary>
        /// Sets one checkbox from the power map: checked only when the device is present and
        /// reported as powered.
        /// </summary>
        private void UpdateVisualState(System.Windows.Controls.CheckBox checkBox,
            SystemLibrary.SYSTEM_DEVICE deviceEnum,
            Dictionary<SystemLibrary.SYSTEM_DEVICE, Boolean> poweredDevices)
        {
            bool isPowered;
            if (poweredDevices.TryGetValue(deviceEnum, out isPowered))
            {
                checkBox.IsChecked = isPowered;
            }
            else
            {
                // A device missing from the map is shown as off rather than left in its previous
                // state.
                checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Refreshes all seventeen device checkboxes from the power state reported by `_systemLib`.
        /// </summary>
        private void UpdatePowerCheckboxes()
        {
            // In simulated mode the checkboxes are the only power record, so reading back would
            // overwrite them; the method leaves them as the caller set them.
            if (_simulatingPowerManager)
            {
                return;
            }

            // Waits 500 ms on the calling thread, which for these click handlers is the UI thread,
            // before querying power state after a change.
            Thread.Sleep(500);

            Dictionary<SystemLibrary.SYSTEM_DEVICE, Boolean> devicePoweredDictionary;
            // The RESULT of GetPower is not checked; the checkboxes are driven only by the
            // dictionary it fills.
            _systemLib.GetPower(out devicePoweredDictionary);

            // Each row pairs a checkbox with its SYSTEM_DEVICE value; a device added to the enum
            // needs a row here and a line in SetPowerCheckboxes to appear.
            UpdateVisualState(PressurePumpCheckBox, SystemLibrary.SYSTEM_DEVICE.PRESSURE_PUMP, devicePoweredDictionary);
            UpdateVisualState(VacuumPumpCheckBox, SystemLibrary.SYSTEM_DEVICE.VACUUM_PUMP, devicePoweredDictionary);
            UpdateVisualState(PumpManifoldCheckBox, SystemLibrary.SYSTEM_DEVICE.PUMP_MANIFOLD, devicePoweredDictionary);
            UpdateVisualState(ImmobilizePumpCheckBox, SystemLibrary.SYSTEM_DEVICE.IMMOBILIZE_PUMP, devicePoweredDictionary);
            UpdateVisualState(Heater2CheckBox, SystemLibrary.SYSTEM_DEVICE.HEATER_2, devicePoweredDictionary);
            UpdateVisualState(Heater1CheckBox, SystemLibrary.SYSTEM_DEVICE.HEATER_1, devicePoweredDictionary);
            UpdateVisualState(CardManifoldCheckBox, SystemLibrary.SYSTEM_DEVICE.CARD_MANIFOLD, devicePoweredDictionary);
            UpdateVisualState(BufferPumpCheckBox, SystemLibrary.SYSTEM_DEVICE.BUFFER_PUMP, devicePoweredDictionary);
            UpdateVisualState(NPointControllerCheckBox, SystemLibrary.SYSTEM_DEVICE.NPOINT_CONTROLLER, devicePoweredDictionary);
            UpdateVisualState(XYMotorsCheckBox, SystemLibrary.SYSTEM_DEVICE.XY_MOTORS, devicePoweredDictionary);
            UpdateVisualState(IlluminationCheckBox, SystemLibrary.SYSTEM_DEVICE.ILLUMINATION, devicePoweredDictionary);
            UpdateVisualState(DichroicCheckBox, SystemLibrary.SYSTEM_DEVICE.DICHROIC, devicePoweredDictionary);
            UpdateVisualState(CameraCheckBox, SystemLibrary.SYSTEM_DEVICE.CAMERA, devicePoweredDictionary);
            UpdateVisualState(ClampCheckBox, SystemLibrary.SYSTEM_DEVICE.CLAMP, devicePoweredDictionary);
            UpdateVisualState(Barcode2CheckBox, SystemLibrary.SYSTEM_DEVICE.BARCODE_2, devicePoweredDictionary);
            UpdateVisualState(Barcode1CheckBox, SystemLibrary.SYSTEM_DEVICE.BARCODE_1, devicePoweredDictionary);
            UpdateVisualState(LogoCheckBox, SystemLibrary.SYSTEM_DEVICE.LOGO, devicePoweredDictionary);
        }

        /// <summary>
        /// Forces all seventeen device checkboxes to the same state; used only by the all-on and
        /// all-off handlers in simulated mode.
        /// </summary>
        private void SetPowerCheckboxes(bool isChecked )
        {
            Barcode1CheckBox.IsChecked = isChecked;
            Barcode2CheckBox.IsChecked = isChecked;
            NPointControllerCheckBox.IsChecked = isChecked;
            CameraCheckBox.IsChecked = isChecked;
            IlluminationCheckBox.IsChecked = isChecked;
            XYMotorsCheckBox.IsChecked = isChecked;
            CardManifoldCheckBox.IsChecked = isChecked;
            PumpManifoldCheckBox.IsChecked = isChecked;
            ClampCheckBox.IsChecked = isChecked;
            DichroicCheckBox.IsChecked = isChecked;
            BufferPumpCheckBox.IsChecked = isChecked;
            Heater1CheckBox.IsChecked = isChecked;
            Heater2CheckBox.IsChecked = isChecked;
            ImmobilizePumpCheckBox.IsChecked = isChecked;
            PressurePumpCheckBox.IsChecked = isChecked;
            VacuumPumpCheckBox.IsChecked = isChecked;
            LogoCheckBox.IsChecked = isChecked;
        }

        /// <summary>
        /// Each per-device handler follows the same pattern: read the checkbox, switch that one
        /// device, report the RESULT, then re-read every device's state.
        /// </summary>
        private void PressurePumpCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // WPF toggles IsChecked before raising Click, so this value is the state just
            // requested. A null, indeterminate state counts as "off".
            var isChecked = ((PressurePumpCheckBox.IsChecked != null) && (PressurePumpCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.PRESSURE_PUMP, isChecked);
            UpdateStatus("Pressure Pump Power " + (isChecked ? "Enable " : "Disable ") + result);
            // Outside simulation this re-read puts the checkbox back to the device's real state if
            // the power change did not take effect. In simulation it does nothing, so the checkbox
            // keeps the clicked state.
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern as the pressure pump handler, for VACUUM_PUMP.
        /// </summary>
        private void VacuumPumpCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((VacuumPumpCheckBox.IsChecked != null) && (VacuumPumpCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.VACUUM_PUMP, isChecked);
            UpdateStatus("Vacuum Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for PUMP_MANIFOLD.
        /// </summary>
        private void PumpManifoldCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((PumpManifoldCheckBox.IsChecked != null) && (PumpManifoldCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.PUMP_MANIFOLD, isChecked);
            UpdateStatus("Pump Manifold Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for IMMOBILIZE_PUMP.
        /// </summary>
        private void ImmobilizePumpCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((ImmobilizePumpCheckBox.IsChecked != null) && (ImmobilizePumpCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.IMMOBILIZE_PUMP, isChecked);
            UpdateStatus("Immobilize Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for HEATER_2.
        /// </summary>
        private void Heater2CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((Heater2CheckBox.IsChecked != null) && (Heater2CheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.HEATER_2, isChecked);
            UpdateStatus("Heater 2 Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for HEATER_1.
        /// </summary>
        private void Heater1CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((Heater1CheckBox.IsChecked != null) && (Heater1CheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.HEATER_1, isChecked);
            UpdateStatus("Heater 1 Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for CARD_MANIFOLD.
        /// </summary>
        private void CardManifoldCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((CardManifoldCheckBox.IsChecked != null) && (CardManifoldCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.CARD_MANIFOLD, isChecked);
            UpdateStatus("Card Manifold Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for BUFFER_PUMP.
        /// </summary>
        private void BufferPumpCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((BufferPumpCheckBox.IsChecked != null) && (BufferPumpCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.BUFFER_PUMP, isChecked);
            UpdateStatus("Buffer Pump Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for NPOINT_CONTROLLER.
        /// </summary>
        private void NPointControllerCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((NPointControllerCheckBox.IsChecked != null) && (NPointControllerCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.NPOINT_CONTROLLER, isChecked);
            UpdateStatus("n-Point Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for XY_MOTORS.
        /// </summary>
        private void XYMotorsCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((XYMotorsCheckBox.IsChecked != null) && (XYMotorsCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.XY_MOTORS, isChecked);
            UpdateStatus("X-Y Motors Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for ILLUMINATION.
        /// </summary>
        private void IlluminationCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((IlluminationCheckBox.IsChecked != null) && (IlluminationCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.ILLUMINATION, isChecked);
            UpdateStatus("Illumination Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for DICHROIC.
        /// </summary>
        private void DichroicCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((DichroicCheckBox.IsChecked != null) && (DichroicCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.DICHROIC, isChecked);
            UpdateStatus("Dichroic Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for CAMERA.
        /// </summary>
        private void CameraCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((CameraCheckBox.IsChecked != null) && (CameraCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.CAMERA, isChecked);
            UpdateStatus("Camera Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for CLAMP.
        /// </summary>
        private void ClampCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((ClampCheckBox.IsChecked != null) && (ClampCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.CLAMP, isChecked);
            UpdateStatus("Clamp Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for BARCODE_2.
        /// </summary>
        private void Barcode2CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((Barcode2CheckBox.IsChecked != null) && (Barcode2CheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.BARCODE_2, isChecked);
            UpdateStatus("Barcode 2 Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for BARCODE_1.
        /// </summary>
        private void Barcode1CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((Barcode1CheckBox.IsChecked != null) && (Barcode1CheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.BARCODE_1, isChecked);
            UpdateStatus("Barcode 1 Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }

        /// <summary>
        /// Same pattern, for LOGO.
        /// </summary>
        private void LogoCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isChecked = ((LogoCheckBox.IsChecked != null) && (LogoCheckBox.IsChecked.Value));
            var result = _systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.LOGO, isChecked);
            UpdateStatus("Logo Power " + (isChecked ? "Enable " : "Disable ") + result);
            UpdatePowerCheckboxes();
        }
        
    	/// <summary>
    	/// Fills the bottle combo box with every BOTTLE_TYPE value, so the list follows the enum
    	/// with no hand-kept list.
    	/// </summary>
    	private void InitializeSensorsTab()
        {
        	//gets the values of the BOTTLE_TYPE enum and adds them as items
            var bottleTypes = Enum.GetValues(typeof (BOTTLE_TYPE));
            foreach (var bottleType in bottleTypes)
            {
                // The boxed enum values themselves are added, so the combo displays their names
                // and SelectedItem returns a BOTTLE_TYPE.
                BottleComboBox.Items.Add(bottleType);
            }
            // Enum.GetValues orders values by their underlying number, so the lowest-valued member
            // is preselected; an enum with no members would make GetValue(0) throw.
            BottleComboBox.SelectedItem = bottleTypes.GetValue(0);
        }
    	
    	/// <summary>
    	/// Queries the stage door and shows OPEN or CLOSED; the simulation checkbox only sets the
    	/// shared `_stageDoorSimulated` flag and the status prefix.
    	/// </summary>
    	private void GetStageDoorStatus_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are reset on every click, so an unchecked or indeterminate checkbox
            // clears any earlier simulated setting.
            _stageDoorSimulated = false;
            _stageDoorPrepend = "";
            if (simSensorCheckBox.IsChecked != null)
            {
                _stageDoorSimulated = simSensorCheckBox.IsChecked.Value;
                if (_stageDoorSimulated)
                {
                    _stageDoorPrepend = "Simulated ";
                }
            }
            // IsDoorClosed is called the same way whether or not simulation is ticked; the flag
            // set above is not passed to it here.
            StageDoorStatusLabel.Content = _systemLib.IsDoorClosed() ? "Stage Door CLOSED" : "Stage Door OPEN";
            UpdateStatus(_stageDoorPrepend + "Successfully retrieved the Stage Door Status.");
        }
    }
}
