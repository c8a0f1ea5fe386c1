/*
 * Partial MainWindow code for a WPF test window that operates lab hardware by hand. It covers two
 * air pumps made through a shared device factory, analyzer autofocus and multi-channel image
 * acquisition, and bottle and card barcode readers. Each click handler makes one device call,
 * reports the outcome through UpdateStatus as a timestamped line, and toggles buttons so most pump
 * operations are reachable only after a pump has been created. Acquired channel images sit in
 * unmanaged buffers held by _acquireResults: they are shown as gray bitmaps via ToBitmap then
 * ToBitmapSource, written to TIFF files by SaveImages_Click, and freed when the window closes.
 * Camera settings flow from the controls set up in InitializeCameraTab into the camera's parameter
 * objects through LoadCameraParameters, which runs only once _initialized is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FlyCapture2Managed;
using log4net;
using log4net.Core;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using TaskStatus = System.Threading.Tasks.TaskStatus;
using Point = System.Drawing.Point;
using RESULT = nCounterHW.Shared.Types.RESULT;
using nCounterHW.Shared.Types;
using TalviTo.AnalyzerLib;
using TalviTo.SystemLib;

namespace ApiTestHarness
{
    /// <summary>
    ///   Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Counter Test Support

        private readonly byte[] _managedArray = new byte[2764800];

        #endregion

        #region Private Data

        /// <summary>
        /// log4net logger named after MainWindow. It records startup and camera-parameter messages;
        /// device status messages instead go through NewStatusMessage to Logger.
        /// </summary>
        private ILog _logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Make sure we do not call virtual methods in the constructor.
        /// </summary>
        private bool _loaded = true;

        /// <summary>
        /// Text that BottleBarcodeShowButton_Click copies into BottleReaderText. It stays empty
        /// until a bottle read stores data here.
        /// </summary>
        private string _bottleData = "";


        #endregion

        #region Public Interface

        /// <summary>
        ///   Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Logged before InitializeComponent, so the entry appears even if building the XAML
            // controls fails.
            _logger.Info("Starting test harness.");

            // Must run before any tab setup, because the setup methods write to the controls this
            // call creates.
            InitializeComponent();

            InitializeSystemTab();
        }

        #endregion

        #region GUI Implementation

        /// <summary>
        /// Appends one line of the form "&lt;local long time&gt;: message" and scrolls so the
        /// newest line stays visible. The time format follows the current culture.
        /// </summary>
        private void UpdateStatus(string message)
        {
            StatusTextBox.AppendText(DateTime.Now.ToLongTimeString()+": "+message+Environment.NewLine);
            StatusTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Close handler that shuts down the system library and releases unmanaged image memory.
        /// </summary>
        private void OnWindowClose(object sender, CancelEventArgs e)
        {
            // Exit is called only when both library references are set. If only one exists,
            // nothing is shut down here.
            if (_analyzerLib != null)
            {
                if (_systemLib != null)
                {
                    _systemLib.Exit();
                }
            }

            // Make sure all allocated memory is released.
            if (_acquireResults != null && _acquireResults.channelResultsList != null && _acquireResults.channelResultsList.Count>0)
            {
                // Each destination buffer is released with FreeHGlobal, so every buffer stored in
                // channelResultsList must have come from Marshal.AllocHGlobal and must not be
                // freed anywhere else.
                foreach (ChannelResults channelResults in _acquireResults.channelResultsList)
                {
                    Marshal.FreeHGlobal(channelResults.destination);
                }
            }
        }

		/// <summary>
		/// Subscribed to each pump's OnStatusMsg in the create handlers. Device messages go to
		/// Logger, not to the on-screen status box.
		/// </summary>
		private void NewStatusMessage ( string Message )
		{
			Logger.Info( Message );
		}

		#endregion

		#region Tabs

		#region Pumps

		/// <summary>
		/// Start state: the vacuum pump has Create and Init enabled, while the pressure pump has
		/// only Create. Enable, Disable and State stay off until a pump object exists.
		/// </summary>
		private void InitializePumpsTab()
		{
            VacuumPumpCreateButton.IsEnabled = true;
			VacuumPumpDeleteButton.IsEnabled = false;
			VacuumPumpInitButton.IsEnabled = true;
			VacuumPumpEnableButton.IsEnabled = false;
			VacuumPumpDisableButton.IsEnabled = false;
			VacuumPumpStateButton.IsEnabled = false;

            PressurePumpCreateButton.IsEnabled = true;
			PressurePumpDeleteButton.IsEnabled = false;
			PressurePumpInitButton.IsEnabled = false;
			PressurePumpEnableButton.IsEnabled = false;
			PressurePumpDisableButton.IsEnabled = false;
			PressurePumpStateButton.IsEnabled = false;

		}


		/// <summary>
		///   Handles the Click event of the VacuumPumpCreateButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void VacuumPumpCreateButton_Click(object sender, RoutedEventArgs e)
        {
			// Reset on every create, so a simulated flag or "Simulated " prefix from an earlier
			// create does not carry over when the checkbox is cleared.
			_vacuumSimulated = false;
			_vacuumPrepend = "";

			// ClassType and Simulate are set on the factory type itself and read by ConfigFactory.
			// They must be assigned before that call, and they are shared with the pressure pump's
			// create handler.
			TalviTo.DeviceFactory.AirPumpFactory.ClassType = "LATHROP";

			// When the checkbox is indeterminate (null), the factory's Simulate value is left
			// untouched and keeps whatever the last create set.
			bool? ret = VacuumPumpSimulateCheckBox.IsChecked;
			if (ret != null && ret.HasValue)
			{
				_vacuumSimulated = VacuumPumpSimulateCheckBox.IsChecked.Value;
				TalviTo.DeviceFactory.AirPumpFactory.Simulate = _vacuumSimulated;
				if (_vacuumSimulated)
				{
					_vacuumPrepend = "Simulated ";
				}
			}

            // A null return means the factory could not build a pump. Only the failure message is
            // shown and the buttons keep their state.
            _vacuumPump = TalviTo.DeviceFactory.AirPumpFactory.ConfigFactory();
            if (_vacuumPump != null)
            {
                // Forwards the device's status messages to NewStatusMessage so they reach Logger.
                _vacuumPump.baseObj.OnStatusMsg += new TalviTo.DeviceInterfaces.StatusMsg(NewStatusMessage);
                // Index "0" marks this pump as the vacuum pump; the pressure pump uses "1".
                _vacuumPump.DeviceIndex = "0";
                UpdateStatus(_vacuumPrepend + "Vacuum Pump Create - SUCCESS");

                // Create is disabled so a second pump cannot replace this one until Delete is
                // pressed.
                VacuumPumpCreateButton.IsEnabled = false;
                VacuumPumpInitButton.IsEnabled = true;
                VacuumPumpDeleteButton.IsEnabled = true;
                VacuumPumpEnableButton.IsEnabled = true;
                VacuumPumpDisableButton.IsEnabled = true;
                VacuumPumpStateButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_vacuumPrepend + "Vacuum Pump Create - FAILURE");
            }
        }

		/// <summary>
		///   Handles the Click event of the VacuumPumpDeleteButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void VacuumPumpDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			// Only the window's reference is dropped, so later calls on _vacuumPump see null. Init
			// is left enabled, matching the start state.
			_vacuumPump = null;
			UpdateStatus("Vacuum Pump Delete - SUCCESS");

			VacuumPumpCreateButton.IsEnabled = true;
			VacuumPumpDeleteButton.IsEnabled = false;
			VacuumPumpInitButton.IsEnabled = true;
			VacuumPumpEnableButton.IsEnabled = false;
			VacuumPumpDisableButton.IsEnabled = false;
			VacuumPumpStateButton.IsEnabled = false;
		}

		/// <summary>
		///   Handles the Click event of the VacuumPumpInitButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void VacuumPumpInitButton_Click(object sender, RoutedEventArgs e)
		{
			// Exceptions from Init, including one raised when no pump has been created, are shown
			// in the status box instead of escaping the click handler.
			try
			{
                _vacuumPump.Init();
			}
			catch (Exception exception)
			{
				UpdateStatus(exception.Message);
			}
		}

        /// <summary>
        ///   Handles the Click event of the VacuumPumpEnableButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void VacuumPumpEnableButton_Click(object sender, RoutedEventArgs e)
        {
            // Unguarded call that relies on the button being enabled only while a pump exists. The
            // status prefix tells simulated and real pumps apart.
            _vacuumPump.Set(true);
            UpdateStatus(_vacuumPrepend + "Vacuum Pump Enabled.");
        }

        /// <summary>
        ///   Handles the Click event of the VacuumPumpDisableButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void VacuumPumpDisableButton_Click(object sender, RoutedEventArgs e)
        {
            _vacuumPump.Set(false);
            UpdateStatus(_vacuumPrepend + "Vacuum Pump Disabled.");
        }

        /// <summary>
        ///   Handles the Click event of the VacuumPumpStateButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void VacuumPumpStateButton_Click(object sender, RoutedEventArgs e)
        {
            double pressure;
            bool enabled;

            // Both values come back as out parameters. The pressure double is placed in the label
            // as-is, without formatting.
            _vacuumPump.State(out pressure, out enabled);
            VacuumPumpPressureLabel.Content = pressure;
            VacuumPumpEnableLabel.Content = enabled ? "Enabled" : "Disabled";
            // The message reuses the label text, so it reads "Enabled" or "Disabled" exactly as
            // shown on screen.
            UpdateStatus(_vacuumPrepend + "Vacuum Pump State obtained. Pressure: " + pressure + 
                ' ' + VacuumPumpEnableLabel.Content);
        }

        /// <summary>
        ///   Handles the Click event of the PressurePumpCreateButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void PressurePumpCreateButton_Click(object sender, RoutedEventArgs e)
        {
			// Same flow as the vacuum create handler. Because the factory settings are shared,
			// this overwrites the ClassType and Simulate values the vacuum create left behind.
			TalviTo.DeviceFactory.AirPumpFactory.ClassType = "LATHROP";

			_pressureSimulated = false;
			_pressurePrepend = "";
			bool? ret = PressurePumpSimulateCheckBox.IsChecked;
			if (ret != null && ret.HasValue)
			{
				_pressureSimulated = PressurePumpSimulateCheckBox.IsChecked.Value;
				TalviTo.DeviceFactory.AirPumpFactory.Simulate = _pressureSimulated;
				if (_pressureSimulated)
				{
					_pressurePrepend = "Simulated ";
				}
			}
		
            _pressurePump = TalviTo.DeviceFactory.AirPumpFactory.ConfigFactory();
            if (_pressurePump != null)
            {
                _pressurePump.baseObj.OnStatusMsg += new TalviTo.DeviceInterfaces.StatusMsg(NewStatusMessage);
                // Index "1" distinguishes this pump from the vacuum pump at index "0".
                _pressurePump.DeviceIndex = "1";
                UpdateStatus(_pressurePrepend + "Pressure Pump Create - SUCCESS");
                PressurePumpCreateButton.IsEnabled = false;

                PressurePumpInitButton.IsEnabled = true;
                PressurePumpDeleteButton.IsEnabled = true;
                PressurePumpEnableButton.IsEnabled = true;
                PressurePumpDisableButton.IsEnabled = true;
                PressurePumpStateButton.IsEnabled = true;
            }
            else
            {
                UpdateStatus(_pressurePrepend + "Pressure Pump Create - FAILURE");
            }
        }

        /// <summary>
        ///   Handles the Click event of the PressurePumpDeleteButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void PressurePumpDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Drops the reference only. Unlike the vacuum delete, Init is disabled here as well,
            // returning to the start state.
            _pressurePump = null;
            UpdateStatus("Pressure Pump Delete - SUCCESS");
            PressurePumpCreateButton.IsEnabled = true;

			PressurePumpDeleteButton.IsEnabled = false;
			PressurePumpInitButton.IsEnabled = false;
			PressurePumpEnableButton.IsEnabled = false;
			PressurePumpDisableButton.IsEnabled = false;
			PressurePumpStateButton.IsEnabled = false;
		}

		/// <summary>
		///   Handles the Click event of the PressurePumpInitButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void PressurePumpInitButton_Click(object sender, RoutedEventArgs e)
		{
			// Init failures, including a call with no pump, are reported in the status box.
			try
			{
                _pressurePump.Init();
			}
			catch (Exception exception)
			{
				UpdateStatus(exception.Message);
			}
        }

        /// <summary>
        ///   Handles the Click event of the PressurePumpEnableButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void PressurePumpEnableButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the button being enabled only after a successful create.
            _pressurePump.Set(true);
            UpdateStatus(_pressurePrepend + "Pressure Pump Enabled.");
        }

        /// <summary>
        ///   Handles the Click event of the PressurePumpDisableButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void PressurePumpDisableButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the button being enabled only after a successful create.
            _pressurePump.Set(false);
            UpdateStatus(_pressurePrepend + "Pressure Pump Disabled.");
        }

        /// <summary>
        ///   Handles the Click event of the PressurePumpStateButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void PressurePumpStateButton_Click(object sender, RoutedEventArgs e)
        {
            double pressure;
            bool enabled;

            // Pressure and enabled state come back as out parameters and are copied to the labels
            // and the status line.
            _pressurePump.State(out pressure, out enabled);
            PressurePumpPressureLabel.Content = pressure;
            PressurePumpEnableLabel.Content = enabled ? "Enabled" : "Disabled";
            UpdateStatus(_pressurePrepend + "Pressure Pump State obtained. Pressure: " + pressure +
                ' ' + PressurePumpEnableLabel.Content);
        }

		#endregion

		#region ICamera

		/// <summary>
		///   Converts the image data into a Bitmap.
		/// </summary>
		/// <param name="bufferIntPtr">The unmanaged image buffer.</param>
		/// <param name="binning">The binning factor.</param>
		/// <returns></returns>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
		public Bitmap ToBitmap(IntPtr bufferIntPtr, int binning)
		{
			// A binning below 1 would mean dividing by zero or a negative size, so null is
			// returned instead. Callers must handle a null bitmap.
			if (binning < 1)
			{
				return null;
			}

			// Integer division drops any remainder. For example, a width of 1000 with binning 3
			// gives 333 columns.
			int newWidth = ImageWidth / binning;
			int newHeight = ImageHeight / binning;
			int rawDataLength = newWidth * newHeight;

			// Reads newWidth*newHeight 16-bit values, so the buffer must hold at least twice that
			// many bytes in row-major order with no row padding.
			var pixels = new short[rawDataLength];
			Marshal.Copy(bufferIntPtr, pixels, 0, rawDataLength);

			var bitmap = new Bitmap(newWidth, newHeight, PixelFormat.Format24bppRgb);

			// The rectangle is one pixel tall. Each row is locked, filled and unlocked separately,
			// so only one row is locked at a time.
			var rect = new Rectangle(0, 0, newWidth, 1);
			byte[] line = null;
			for (int h = 0; h < newHeight; h++)
			{
				rect.Y = h;
				// The lock is always 24 bits per pixel, matching the bitmap's format, so each
				// pixel takes three bytes and Stride covers the row plus any padding.
				var destData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

				// The row buffer is sized from the first row's Stride and reused. Every row of one
				// bitmap has the same stride.
				if (line == null)
				{
					line = new byte[destData.Stride];
				}
				else
				{
					// Clearing keeps the padding bytes past the last pixel at zero for every row.
					Array.Clear(line, 0, line.Length);
				}


				int w = 0;
				int d = 0;
				while (w < newWidth)
				{
					// The short is reinterpreted as unsigned, so raw values above 32767 keep their
					// size: a stored -1 becomes 65535.
					UInt16 val = (UInt16)pixels[h * newWidth + w];

					// Linear scaling to 8 bits with rounding. A value equal to MaxValue16Bit maps
					// to MaxValue8Bit, and half of it maps to half of MaxValue8Bit, rounded.
					double pixelValue = (double)val / MaxValue16Bit;
					double ret = pixelValue * MaxValue8Bit;
					ret = Math.Round(ret);
					byte gray = Convert.ToByte(ret);

					// All three bytes get the same value, so the pixel is gray whatever the
					// channel order.
					int index = (d * 3);
					line[index + 0] = gray;
					line[index + 1] = gray;
					line[index + 2] = gray;
					++w;
					++d;
				}
				// Copies the whole stride, padding included, then unlocks before the next row is
				// locked.
				System.Runtime.InteropServices.Marshal.Copy(line, 0, destData.Scan0, line.Length);
				bitmap.UnlockBits(destData);
			}

			// The caller owns the returned System.Drawing bitmap.
			return bitmap;
		}

		/// <summary>
		///   Creates a BitmapSource (for WPF rendering) from a bitmap (of some other sort).
		/// </summary>
		/// <param name="bitmap">The System.Drawing.Bitmap.</param>
		/// <returns>
		///   Returns the analogous System.Windows.Media.Imaging.BitmapSource.
		/// </returns>
		public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
		{
			// Converts a GDI+ bitmap into a frozen WPF image by reading its locked pixel memory
			// directly.
			int width = bitmap.Width;
			int height = bitmap.Height;
			var rect = new System.Drawing.Rectangle(0, 0, width, height);
			// The bitmap is locked in its own pixel format, but the data is labelled Rgb24 below.
			// The bitmap must therefore already use three bytes per pixel, as ToBitmap's output
			// does.
			System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
			// The buffer size is Stride times height, so row padding is included and Stride tells
			// WPF where each row starts.
			BitmapSource image = BitmapSource.Create(width, height,
				bitmap.HorizontalResolution, bitmap.VerticalResolution,
				System.Windows.Media.PixelFormats.Rgb24,
				null,
				bitmapData.Scan0, bitmapData.Stride * height, bitmapData.Stride);
			// Unlocked only after Create has consumed the pixel pointer.
			bitmap.UnlockBits(bitmapData);
			// A frozen BitmapSource is read-only and can be used from any thread.
			image.Freeze();
			return image;
		}

		/// <summary>
		///   Handles the Click event of the SaveImages control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private unsafe void SaveImages_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens, not even a status message, until an acquisition results object
			// exists.
			if (_acquireResults != null)
			{
				// Numbering starts at 1 and advances only for saved channels, so skipped channels
				// leave no gaps in the file names.
				int i=1;
				foreach (ChannelResults channelResults in _acquireResults.channelResultsList)
				{
					// Channels without a buffer are skipped.
					if (channelResults != null && channelResults.destination != IntPtr.Zero)
					{
						var managedImage = new ManagedImage();
						// Fixed dimensions and a 16-bit mono format are applied to every buffer,
						// whatever binning produced it.
						managedImage.SetDimensions(1440u, 1920u, 3840u, FlyCapture2Managed.PixelFormat.PixelFormatMono16, BayerTileFormat.None);
						managedImage.SetData((byte*)channelResults.destination, 2764800u);
						// The relative name resolves against the process's current directory, and
						// an existing file of the same name is overwritten on each save.
						managedImage.Save(string.Format("Image{0}.tif", i), ImageFileFormat.Tiff);
						// Called after Save, before the next channel gets a new ManagedImage.
						managedImage.ReleaseBuffer();
						i++;
					}
				}
				UpdateStatus("Images saved (to application root folder).");
			}
		}

		#endregion

		#region System

		/// <summary>
		///   Min-Max autofocus.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void minMaxAutofocusButton_Click(object sender, RoutedEventArgs e)
		{
			// A fresh results object is passed to every AutoFocus call.
			var results=new AutoFocusResults();

			// Posted before validation, so it appears even when the input is then rejected.
			UpdateStatus("Running Min/Max Autofocus...");

			double min;
			// Parsed with the current culture. A failed parse shows a message box and aborts
			// before the hardware is touched.
			if (double.TryParse(afMinTextBox.Text, out min) == false)
			{
				System.Windows.MessageBox.Show("Invalid range (MIN).", "API Test Harness");
				return;
			}
			double max;
			if (double.TryParse(afMaxTextBox.Text, out max) == false)
			{
				System.Windows.MessageBox.Show("Invalid range (MAX).", "API Test Harness");
				return;
			}
			// Equal bounds are rejected too. For example, min 10 and max 10 stops here.
			if (min >= max)
			{
				System.Windows.MessageBox.Show("Invalid range.", "API Test Harness");
				return;
			}

			// Called synchronously from the click handler. Only the RESULT value is reported; the
			// contents of results are not shown.
			RESULT ret = _analyzerLib.AutoFocus(min, max, results);
			UpdateStatus(ret.ToString());
			UpdateStatus("Autofocus finished.");
		}

		/// <summary>
		///   Range autofocus.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void rangeAutofocusButton_Click(object sender, RoutedEventArgs e)
		{
			// A fresh results object is passed to every AutoFocus call.
			var results = new AutoFocusResults();

			UpdateStatus("Running Range Autofocus...");

			double range;
			// Zero, negative and unparsable ranges are all rejected. For example, "0" fails the
			// range<=0 test.
			if (double.TryParse(afRangeTextBox.Text, out range) == false || range<=0)
			{
				System.Windows.MessageBox.Show("Invalid range.", "API Test Harness");
				return;
			}

			// This overload takes a single range value instead of a min/max pair.
			RESULT ret = _analyzerLib.AutoFocus(range, results);
			UpdateStatus(ret.ToString());
			UpdateStatus("Autofocus finished.");
		}

		/// <summary>
		///   Acquire images.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void acquireButton_Click(object sender, RoutedEventArgs e)
		{
			// Runs the acquisition with an optional stage move, then shows up to four channel
			// images.
			UpdateStatus("Acquiring Images...");

			double nextXm;
			double nextYm;
			double nextZm;
			// Both checks test the same thing: the checkbox must be definitely checked.
			if (moveCheckBox.IsChecked == true && moveCheckBox.IsChecked.Value)
			{
				// The TryParse results are ignored. A field that fails to parse passes 0 for that
				// axis.
				double.TryParse(nextXTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out nextXm);
				double.TryParse(nextYTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out nextYm);
				double.TryParse(nextZTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out nextZm);
			}
			else
			{
				// NaN is passed on all three axes when the move box is not checked.
				nextXm = nextYm = nextZm = double.NaN;
			}

			// Results are written into the shared _acquireResults, whose buffers are later
			// displayed, saved and freed.
			RESULT result = _analyzerLib.Acquire(nextXm, nextYm, nextZm, _acquireResults);
			// A failed acquisition is reported, but the display step below still runs.
			if (result != RESULT.RESULT_SUCCESS)
			{
				UpdateStatus("Error during image acquisition!");
			}

			// Display images...
            var simCam = simCamCheckBox.IsChecked;
            // Images are shown only when the simulated-camera box is definitely unchecked. An
            // indeterminate box takes the simulated path.
            if( simCam.HasValue && !simCamCheckBox.IsChecked.Value )
            {
                var i = 1;
                // Channels are shown in list order. Positions 1 to 4 map to the blue, yellow,
                // green and red panels.
                foreach (ChannelResults result2 in _acquireResults.channelResultsList)
                {
                    // The count uses the whole list, so a fifth channel would be announced but has
                    // no panel to appear in.
                    string resultMsg = string.Format ( "Displaying Image {0} of {1}", i, _acquireResults.channelResultsList.Count );
			        UpdateStatus ( resultMsg );
                    // Binning 1 reads a full ImageWidth by ImageHeight buffer from each channel.
                    var bmp = ToBitmap ( result2.destination, 1 );
                    // A channel after the fourth falls through without a case and is not shown.
                    switch ( i )
                    {
                        case 1:
                            AcquiredImageBlueLabel.Visibility =  Visibility.Visible;
                            AcquiredImage1.Source = ToBitmapSource ( bmp );
                            break;
                        case 2:
                            AcquiredImageYellowLabel.Visibility =  Visibility.Visible;
                            AcquiredImage2.Source = ToBitmapSource ( bmp );
                            break;
                        case 3:
                            AcquiredImageGreenLabel.Visibility =  Visibility.Visible;
                            AcquiredImage3.Source = ToBitmapSource ( bmp );
                            break;
                        case 4:
                            AcquiredImageRedLabel.Visibility =  Visibility.Visible;
                            AcquiredImage4.Source = ToBitmapSource ( bmp );
                            break;
                    }
                    // Save is offered once any image has been displayed.
                    SaveImagesButton.Visibility = Visibility.Visible;
                    ++i;
                }
			}
            else
            {
                UpdateStatus("Image Acquisition complete (simulated).");
            }
        }

        #endregion

		#region Bottle and card barcode readers.

        /// <summary>
        /// Initializes the barcode tab.
        /// </summary>
        private void InitializeBarcodeTab ()
        {
        }

        /// <summary>
        /// Handles the Click event of the BottleReadButton button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void BottleBarcodeReadButton_Click ( object sender, RoutedEventArgs e )
        {
            // Starts ReadBottleBarcode on a thread-pool task and returns at once, without waiting
            // or observing the result. The outcome is read later through the Show button.
            Task<RESULT>.Factory.StartNew( ReadBottleBarcode );
        }

        private void BottleBarcodeShowButton_Click ( object sender, RoutedEventArgs e )
        {
            // Only a successful last read is shown. Any other result leaves the label and status
            // unchanged, with no message.
            if ( _lastBottleReadResult == RESULT.RESULT_SUCCESS )
            {
                UpdateStatus ( "Bottle Barcode Read: " + _lastBottleReadResult );
                BottleReaderText.Content = _bottleData;
            }
        }

        private void CancelBottleBarcodeButton_Click ( object sender, RoutedEventArgs e )
        {
            // Asks the system library to stop a bottle read in progress and reports its RESULT.
            RESULT result = _systemLib.CancelBottleBarcodeRead ();
            UpdateStatus ( "Bottle Barcode Read Cancellation: " + result.ToString () );
        }

        /// <summary>
        /// Handles the Click event of the CardReadButton button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void CardBarcodeReadButton_Click ( object sender, RoutedEventArgs e )
        {
            string barcodeString;
            // A default CancellationToken can never be cancelled, so this blocking read runs on
            // the UI thread until the library returns.
            RESULT result = _systemLib.ReadCardBarcode ( out barcodeString, default ( CancellationToken ) );
            UpdateStatus ( "Card Barcode Read: " + result );
            CardReaderText.Content = barcodeString;
        }

        /// <summary>
        /// Resets the barcode scanner.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ResetCardBarcodeButton_Click ( object sender, RoutedEventArgs e )
        {
            // The label is cleared before the reset, so old text is gone even if the reset call
            // throws.
            CardReaderText.Content = "";
            _systemLib.ResetCardBarcodeScanner ();
        }

        #endregion

		#region Camera

		/// <summary>
		///   Initializes the camera tab.
		/// </summary>
		private void InitializeCameraTab()
		{
			// Sets each combo's items and initial selection and each spinner's range and start
			// value. LoadCameraParameters later reads these same controls.
			cameraBinningCombo.ItemsSource = BinningValues;
			cameraBinningCombo.SelectedIndex = 0;
			AcquisitionIterationSpinner.MinValue = 1;
			AcquisitionIterationSpinner.MaxValue = 100;
			AcquisitionIterationSpinner.Value = 50;
			AutofocusIterationSpinner.MinValue = 1;
			AutofocusIterationSpinner.MaxValue = 100;
			AutofocusIterationSpinner.Value = 50;

			#region AutoFocus

			afBinningCombo.ItemsSource = BinningValues;
			// Selecting by value only works if BinningValues holds an item equal to the string
			// "2"; otherwise nothing is selected.
			afBinningCombo.SelectedValue = "2";

			// An exposure of 0 is allowed for autofocus, while the Z step starts at 1.
			afExposureSpinner.MinValue = 0;
			afExposureSpinner.MaxValue = 100;
			afExposureSpinner.Value = 25;

			afZStepSpinner.MinValue = 1;
			afZStepSpinner.MaxValue = 10;
			afZStepSpinner.Value = 2;

			// Items for the color combos must be enum member names, because LoadCameraParameters
			// converts the selections with Enum.Parse.
			afLedColorCombo.ItemsSource = LedColors;
			afLedColorCombo.SelectedIndex = 0;
			afLedIntensitySpinner.MinValue = 0;
			afLedIntensitySpinner.MaxValue = 255;
			afLedIntensitySpinner.Value = 255;
			afExColorCombo.ItemsSource = ExcitationColors;
			afExColorCombo.SelectedIndex = 0;
			afEmColorCombo.ItemsSource = EmissionColors;
			afEmColorCombo.SelectedIndex = 0;

			afScoringMethodCombo.ItemsSource = ScoringMethods;
			afScoringMethodCombo.SelectedIndex = 0;


			#endregion

			#region Channel 1, Blue

			// Each channel's exposure range is 0 to 2000. The defaults are 12, 20, 80 and 30 for
			// channels 1 to 4.
			ch1ExposureSpinner.MinValue = 0;
			ch1ExposureSpinner.MaxValue = 2000;
			ch1ExposureSpinner.Value = 12;

			// The Z offsets default to 1, 2, 3 and 4, one step higher for each channel.
			ch1ZOffsetSpinner.MinValue = 1;
			ch1ZOffsetSpinner.MaxValue = 10;
			ch1ZOffsetSpinner.Value = 1;

			ch1LedColorCombo.ItemsSource = LedColors;
			// The LED combo is selected using an emission-filter constant, so that constant's
			// value must also appear in LedColors.
			ch1LedColorCombo.SelectedValue = EmissionFilterColorBlue;
			ch1LedIntensitySpinner.MinValue = 0;
			ch1LedIntensitySpinner.MaxValue = 255;
			ch1LedIntensitySpinner.Value = 255;
			ch1ExColorCombo.ItemsSource = ExcitationColors;
			ch1ExColorCombo.SelectedIndex = 0;
			ch1EmColorCombo.ItemsSource = EmissionColors;
            ch1EmColorCombo.SelectedValue = EmissionFilterColorBlue;


			#endregion

			#region Channel 2, Yellow

			ch2ExposureSpinner.MinValue = 0;
			ch2ExposureSpinner.MaxValue = 2000;
			ch2ExposureSpinner.Value = 20;

			ch2ZOffsetSpinner.MinValue = 1;
			ch2ZOffsetSpinner.MaxValue = 10;
			ch2ZOffsetSpinner.Value = 2;

			ch2LedColorCombo.ItemsSource = LedColors;
			// Channels 2 and 3 both default to the same LED color.
			ch2LedColorCombo.SelectedValue = "GREENYELLOW";
			ch2LedIntensitySpinner.MinValue = 0;
			ch2LedIntensitySpinner.MaxValue = 255;
			ch2LedIntensitySpinner.Value = 255;
			ch2ExColorCombo.ItemsSource = ExcitationColors;
			ch2ExColorCombo.SelectedIndex = 0;
			ch2EmColorCombo.ItemsSource = EmissionColors;
            ch2EmColorCombo.SelectedValue = EmissionFilterColorYellow;


			#endregion

			#region Channel 3, Green

			ch3ExposureSpinner.MinValue = 0;
			ch3ExposureSpinner.MaxValue = 2000;
			ch3ExposureSpinner.Value = 80;

			ch3ZOffsetSpinner.MinValue = 1;
			ch3ZOffsetSpinner.MaxValue = 10;
			ch3ZOffsetSpinner.Value = 3;

			ch3LedColorCombo.ItemsSource = LedColors;
			ch3LedColorCombo.SelectedValue = "GREENYELLOW";
			ch3LedIntensitySpinner.MinValue = 0;
			ch3LedIntensitySpinner.MaxValue = 255;
			ch3LedIntensitySpinner.Value = 255;
			ch3ExColorCombo.ItemsSource = ExcitationColors;
			ch3ExColorCombo.SelectedIndex = 0;
			ch3EmColorCombo.ItemsSource = EmissionColors;
			ch3EmColorCombo.SelectedValue = EmissionFilterColorGreen;

			#endregion

			#region Channel 4, Red

			ch4ExposureSpinner.MinValue = 0;
			ch4ExposureSpinner.MaxValue = 2000;
			ch4ExposureSpinner.Value = 30;

			ch4ZOffsetSpinner.MinValue = 1;
			ch4ZOffsetSpinner.MaxValue = 10;
			ch4ZOffsetSpinner.Value = 4;

			ch4LedColorCombo.ItemsSource = LedColors;
			ch4LedColorCombo.SelectedValue = EmissionFilterColorRed;
			ch4LedIntensitySpinner.MinValue = 0;
			ch4LedIntensitySpinner.MaxValue = 255;
			ch4LedIntensitySpinner.Value = 255;
			ch4ExColorCombo.ItemsSource = ExcitationColors;
			ch4ExColorCombo.SelectedIndex = 0;
			ch4EmColorCombo.ItemsSource = EmissionColors;
			ch4EmColorCombo.SelectedValue = EmissionFilterColorRed;


			#endregion
		}

		/// <summary>
		/// Builds fresh CameraParams, AutoFocusParams and AcquireParams objects from the UI
		/// controls and replaces the camera's objects with them.
		/// </summary>
		private void LoadCameraParameters ( Camera camera )
		{
			var cameraParams = new CameraParams ();
			// short.Parse needs the selected binning text to be an integer. A null selection
			// throws when ToString is called.
			cameraParams.binning =
			    short.Parse ( cameraBinningCombo.SelectedValue.ToString () );
			camera.cameraParams = cameraParams;

			var afParams = new AutoFocusParams ();
			afParams.binning = short.Parse ( afBinningCombo.SelectedValue.ToString () );
            // Spinner values are narrowed by casts. Their 0-255 ranges keep the byte casts for LED
            // intensity in range.
            afParams.exposureTime = (float)afExposureSpinner.Value;
			// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
			// member, so every color combo must hold a valid selection.
			afParams.excitationColor =
			    ( LightEngine.EXCITATION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EXCITATION_FILTER_COLOR ),
			        afExColorCombo.SelectedValue.ToString () );
			afParams.emissionColor =
			    ( LightEngine.EMISSION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EMISSION_FILTER_COLOR ),
			        afEmColorCombo.SelectedValue.ToString () );
			afParams.ledColor =
			    ( LightEngine.LED_COLOR )
			    Enum.Parse ( typeof ( LightEngine.LED_COLOR ),
			                 afLedColorCombo.SelectedValue.ToString () );
			afParams.ledIntensity =
			    ( byte ) afLedIntensitySpinner.Value;
			// ScoringMethods items must parse as integers.
			afParams.scoringMethod =
			    int.Parse ( afScoringMethodCombo.SelectedValue.ToString () );
			afParams.stepSize =
			    ( double ) afZStepSpinner.Value;
			camera.autoFocusParams = afParams;

			// Order matters: channels are added as 1, 2, 3, 4, and this list order is what reaches
			// acquireParams.
			var channelParams =
			    new List<ChannelParams> ();

			// Channel 1
			ChannelParams channelParams_ = new ChannelParams ();
			channelParams_.exposureTime =
			    ( float ) ch1ExposureSpinner.Value;
			channelParams_.zOffset =
			    ( double ) ch1ZOffsetSpinner.Value;
			channelParams_.ledColor =
			    ( LightEngine.LED_COLOR )
			    Enum.Parse ( typeof ( LightEngine.LED_COLOR ),
			                 ch1LedColorCombo.SelectedValue.ToString () );
			channelParams_.ledIntensity =
			    ( byte ) ch1LedIntensitySpinner.Value;
			channelParams_.excitationColor =
			    ( LightEngine.EXCITATION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EXCITATION_FILTER_COLOR ),
			        ch1ExColorCombo.SelectedValue.ToString () );
			channelParams_.emissionColor =
			    ( LightEngine.EMISSION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EMISSION_FILTER_COLOR ),
			        ch1EmColorCombo.SelectedValue.ToString () );
			// Each channel gets a new ChannelParams, so no settings are shared between list
			// entries.
			channelParams.Add ( channelParams_ );

			// Channel 2
			channelParams_ = new ChannelParams ();
			channelParams_.exposureTime =
			    ( float ) ch2ExposureSpinner.Value;
			channelParams_.zOffset =
			    ( double ) ch2ZOffsetSpinner.Value;
			channelParams_.ledColor =
			    ( LightEngine.LED_COLOR )
			    Enum.Parse ( typeof ( LightEngine.LED_COLOR ),
			                 ch2LedColorCombo.SelectedValue.ToString () );
			channelParams_.ledIntensity =
			    ( byte ) ch2LedIntensitySpinner.Value;
			channelParams_.excitationColor =
			    ( LightEngine.EXCITATION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EXCITATION_FILTER_COLOR ),
			        ch2ExColorCombo.SelectedValue.ToString () );
			channelParams_.emissionColor =
			    ( LightEngine.EMISSION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EMISSION_FILTER_COLOR ),
			        ch2EmColorCombo.SelectedValue.ToString () );
			channelParams.Add ( channelParams_ );

			// Channel 3
			channelParams_ = new ChannelParams ();
			channelParams_.exposureTime =
			    ( float ) ch3ExposureSpinner.Value;
			channelParams_.zOffset =
			    ( double ) ch3ZOffsetSpinner.Value;
			channelParams_.ledColor =
			    ( LightEngine.LED_COLOR )
			    Enum.Parse ( typeof ( LightEngine.LED_COLOR ),
			                 ch3LedColorCombo.SelectedValue.ToString () );
			channelParams_.ledIntensity =
			    ( byte ) ch3LedIntensitySpinner.Value;
			channelParams_.excitationColor =
			    ( LightEngine.EXCITATION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EXCITATION_FILTER_COLOR ),
			        ch3ExColorCombo.SelectedValue.ToString () );
			channelParams_.emissionColor =
			    ( LightEngine.EMISSION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EMISSION_FILTER_COLOR ),
			        ch3EmColorCombo.SelectedValue.ToString () );
			channelParams.Add ( channelParams_ );

			// Channel 4
			channelParams_ = new ChannelParams ();
			channelParams_.exposureTime =
			    ( float ) ch4ExposureSpinner.Value;
			channelParams_.zOffset =
			    ( double ) ch4ZOffsetSpinner.Value;
			channelParams_.ledColor =
			    ( LightEngine.LED_COLOR )
			    Enum.Parse ( typeof ( LightEngine.LED_COLOR ),
			                 ch4LedColorCombo.SelectedValue.ToString () );
			channelParams_.ledIntensity =
			    ( byte ) ch4LedIntensitySpinner.Value;
			channelParams_.excitationColor =
			    ( LightEngine.EXCITATION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EXCITATION_FILTER_COLOR ),
			        ch4ExColorCombo.SelectedValue.ToString () );
			channelParams_.emissionColor =
			    ( LightEngine.EMISSION_FILTER_COLOR )
			    Enum.Parse (
			        typeof ( LightEngine.EMISSION_FILTER_COLOR ),
			        ch4EmColorCombo.SelectedValue.ToString () );
			channelParams.Add ( channelParams_ );

			// A new AcquireParams replaces the old one, discarding any other fields it held.
			camera.acquireParams = new AcquireParams ();
			camera.acquireParams.channelParams = channelParams;
		}

		/// <summary>
		///   Handles the Click event of the UpdateChannelParameters control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void UpdateChannelParameters_Click ( object sender, RoutedEventArgs e )
		{
			// Before initialization there is no usable camera, so the controls are not read.
			if (_initialized)
			{
				LoadCameraParameters ( _analyzerLib.camera );
				_logger.Info ( "Camera AcquireParams updated." );
			}
			else
			{
				// Only a log line is written. No parameters are changed here.
				_logger.Info("Camera AcquireParams update is deferred until initialization.");
			}
		}

		/// <summary>
		///   Handles the Click event of the StartAcquisitionIterations control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void StartAcquisitionIterations_Click(object sender, RoutedEventArgs e)
		{
			// Needs both the results object and a completed initialization.
			if (_acquireResults != null && _initialized)
			{
				float exposure;
				// Exposure is parsed as a float with the current culture from the 1x1 exposure
				// box.
				if (float.TryParse(Exposure1X1TextBox.Text, out exposure))
				{
					UpdateStatus("Starting Acquisition capture...");
					// Runs a timed capture loop. The iteration count comes from the spinner (1 to
					// 100) and binning is fixed at 1.
					_analyzerLib.camera.TestImageCaptureTiming(
						(int)AcquisitionIterationSpinner.Value,
						exposure,
						1, // binning
						_acquireResults);
					UpdateStatus("Acquisition (1x1) captures complete...");
				}
				else
				{
					UpdateStatus("Bad exposure value.");
				}
			}
			else
			{
				UpdateStatus("Unable to start Acquisition capture, system initialization required...");
			}
		}

		#endregion

		#endregion

	}
}
