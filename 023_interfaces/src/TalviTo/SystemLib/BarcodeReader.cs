/*
 * Drives a serial barcode scanner: Start builds and opens a SerialPort from BarcodeReaderSettings
 * and sends five setup commands, Read sends the start-capture command and waits for a reply ending
 * in CR LF, and Stop or Exit close or dispose the port. Every command goes through SendCommand,
 * which clears pending input, writes the bytes and, when a reply is wanted, polls the port through
 * ReadDevice. The port field is shared state: it is null before Start and after Exit, and in those
 * states commands send nothing and return an empty string. Start must run before Read for a
 * barcode to come back.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using static TalviTo.SystemLib.Properties.Settings;

namespace TalviTo.SystemLib
{
    internal class BarcodeReader
	{
		#region FIELDS
		private readonly ILog _logger = LogManager.GetLogger(typeof(BarcodeReader));
		private SerialPort _barcodeReaderSerialPort;
		/// <summary>
		/// Gap limit in milliseconds for ReadDevice; SetupBarcodeReader overwrites it with
		/// settings.SerialPortTimeoutMs before any reply is awaited.
		/// </summary>
		private int _serialPortTimeoutMs = 1000;

		#region Message constants.

		private const string BarcodeReaderStartCaptureCommand ="<S>";//S for start.
		private const string BarcodeReaderSetupCommand1 = "<K200,4>";//set scan mode to 4
        private const string BarcodeReaderSetupCommand2 = "<K201,S>";//set trigger mode for manual (software controls)
		/// <summary>
		/// Has no closing bracket: ResetBarcodeSettings appends the timeout and "&gt;", so a
		/// timeout of 500 gives "&lt;K220,0,500&gt;".
		/// </summary>
		private const string BarcodeReaderSetupCommand3 = "<K220,0,";//set decode timeout 
		private const string BarcodeReaderSetupCommand4 = "<K222,1>";//set trailing to CR.
		private const string BarcodeReaderDisableCommand = "<I>";   //Make scanner idle
        private const string BarcodeReaderSetupCommand5 = "<K474,1,0,0,1,1,0,>"; //turns off the laser light and buzzer and turns on the led lights
        private const string BarcodeDataTerminator = "\r\n";
		private const Byte BarcodeCommandTerminator = 13; // 13==CR
		/// <summary>
		/// Sentinel that ReadDevice returns when no byte arrives in time; Read compares against it
		/// to report RESULT_BARCODE_READ_TIMEOUT, so a scanned code with exactly this text would
		/// also be reported as a timeout.
		/// </summary>
		public const string ReadTimeout = "READ TIMEOUT";

		#endregion
		protected bool _simulate;
		#endregion
		#region PUBLIC METHODS/FUNCTIONS.
		internal virtual RESULT Init()
		{
			return RESULT.RESULT_SUCCESS;
		}

		/// <summary>
		/// Any exception from opening the port or sending the setup commands is logged and returned
		/// as RESULT_BARCODE_READ_ERROR rather than thrown.
		/// </summary>
		internal virtual RESULT Start(string readerName, BarcodeReaderSettings settings)
		{
			try
			{
				SetupBarcodeReader(readerName, settings);
			}
			catch (Exception ex)
			{
				_logger.Error(ex.Message);
				return RESULT.RESULT_BARCODE_READ_ERROR;
			}
			return RESULT.RESULT_SUCCESS;
		}

		/// <summary>
		/// Closes the port but keeps the object, unlike Dispose, which also disposes it and sets
		/// the field to null.
		/// </summary>
		internal virtual RESULT Stop()
		{
			if (_barcodeReaderSerialPort != null)
			{
				_barcodeReaderSerialPort.Close();				
			}
			return RESULT.RESULT_SUCCESS;
		}

		internal virtual void Exit()
		{
			try
			{
				Dispose();
			}
			catch (Exception ex)
			{
				_logger.Error(ex.Message);
			}
		}

		/// <summary>
		/// barcodeData holds the raw reply, including the CR LF terminator and anything that
		/// arrived after it in the same chunk. A cancelled read yields an empty string with
		/// RESULT_SUCCESS, and so does a missing or closed port, because SendCommand then sends
		/// nothing.
		/// </summary>
		internal virtual RESULT Read(out string barcodeData, CancellationToken ct)
		{
			try
			{
				//Obtaining the barcode response may take some time because the barcode
				//scanner may take some time to decode the barcode target.
				barcodeData = SendCommand(BarcodeReaderStartCaptureCommand, false, true, ct);
				if (barcodeData == ReadTimeout)
				{
					return RESULT.RESULT_BARCODE_READ_TIMEOUT;
				}
			}
			catch (Exception ex)
			{
				barcodeData = "Barcode Reader Error!";
				_logger.Error(ex.Message);
				return RESULT.RESULT_BARCODE_READ_ERROR;
			}
			return RESULT.RESULT_SUCCESS;
		}
		#endregion
		#region NON_PUBLIC METHODS/FUNCTIONS
		/// <summary>
		/// Builds a fresh SerialPort on each call, opens it and purges both buffers, then stores
		/// the reply timeout before configuring the scanner; an exception from Open propagates to
		/// Start.
		/// </summary>
		private void SetupBarcodeReader(string readerName, BarcodeReaderSettings settings)
		{
			_logger.Debug("Setting up Barcode Reader: " + readerName);
			_barcodeReaderSerialPort = new SerialPort
			{
				PortName = settings.PortName,
				BaudRate = settings.BaudRate,
				Parity = settings.Parity,
				DataBits = settings.DataBits,
				StopBits = settings.StopBits
			};
			_logger.DebugFormat("Port settings as follows: COM Port={0}, Baud Rate={1}, Parity={2}, DataBits={3}, StopBits={4}", settings.PortName, settings.BaudRate,
				settings.Parity, settings.DataBits, settings.StopBits);
			if (!_barcodeReaderSerialPort.IsOpen)
			{
				_barcodeReaderSerialPort.Open();
				_barcodeReaderSerialPort.DiscardInBuffer(); // Clears the buffer commands hw controller sends on power-up.
				_barcodeReaderSerialPort.DiscardOutBuffer();
				_logger.Debug("Opened/purged Barcode Reader Board serial port.");
			}		
			_serialPortTimeoutMs = settings.SerialPortTimeoutMs;
			ResetBarcodeSettings(settings.NoDecodeTimeout);			
			_logger.Debug("Finished Barcode Reader initialization.");
		}

        /// <summary>
        /// Sends the five setup commands in order without waiting for replies, using an
        /// uncancellable default token, so a command the scanner does not accept produces no error
        /// here.
        /// </summary>
        internal virtual void ResetBarcodeSettings(int timeout)
		{
            var ct = default(CancellationToken);
            var barcodeSetupCommand3 = BarcodeReaderSetupCommand3 + timeout + ">"; //set decode timeout.because we're in manual mode.
            SendCommand(BarcodeReaderSetupCommand1, false, false, ct);
            SendCommand(BarcodeReaderSetupCommand2, false, false, ct);
			SendCommand(barcodeSetupCommand3, false, false, ct);
			SendCommand(BarcodeReaderSetupCommand4, false, false, ct);
            SendCommand(BarcodeReaderSetupCommand5, false, false, ct);
		}

		/// <summary>
		/// Encodes the command as UTF-8; when sendTerminator is true, a copy one byte longer gets
		/// CR (13) appended, so "&lt;S&gt;" becomes four bytes. If the port is null or closed,
		/// nothing is written and an empty string returns. Any failure during the write or the read
		/// is logged and replaced by a generic exception, so callers see only that message.
		/// </summary>
		private string SendCommand(string command, bool sendTerminator, bool responseRequired, CancellationToken ct)
		{
			var stream = Encoding.UTF8.GetBytes(command);
			var streamLength = stream.Length;
            var countTxBytes = 0;
			byte[] messageByteArray;
			if (sendTerminator)
			{		
				var tempbytes = new byte[streamLength + 1];
				Array.Copy(stream, tempbytes, streamLength);
				tempbytes[streamLength] = BarcodeCommandTerminator ;
				messageByteArray = tempbytes;
			}
			else
			{
				messageByteArray = stream;
			}
			countTxBytes = messageByteArray.Count();
			var barcodeReply = string.Empty;
			try
			{
				if ((_barcodeReaderSerialPort != null) && (_barcodeReaderSerialPort.IsOpen))
				{
					for (var i = 0; i < countTxBytes; i++)
					{
						_logger.DebugFormat("Barcode Reader Tx Byte {0} = {1}", i, messageByteArray[i]);
					}
					// Drops bytes already waiting so that an earlier or unsolicited reply is not
					// taken as the answer to this command.
					_barcodeReaderSerialPort.DiscardInBuffer();
					_barcodeReaderSerialPort.Write(messageByteArray, 0, countTxBytes);
					_logger.DebugFormat("Sending command to Barcode Reader hardware: {0}", command);
					if (responseRequired)
					{
						barcodeReply = ReadDevice(_barcodeReaderSerialPort, _serialPortTimeoutMs, BarcodeDataTerminator,ct);
						_logger.DebugFormat("Received response from Barcode Reader hardware: '{0}'.", barcodeReply);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex.Message);
				throw new Exception("Unable to write to the Barcode Reader serial port");
			}
			return barcodeReply;
		}

        /// <summary>
        /// Polls rather than blocking: the inner loop spins until bytes arrive, cancellation is
        /// requested or the stopwatch passes readTimeoutMs, and the outer loop appends each chunk
        /// until the accumulated text contains the terminator. The stopwatch restarts on every
        /// outer pass, so the limit applies to each silent gap, not to the whole reply: with 1000
        /// ms, a reply arriving in pieces every 800 ms never times out.
        /// </summary>
        private string ReadDevice(SerialPort device, int readTimeoutMs, string terminator, CancellationToken ct)
        {
            Stopwatch sw = new Stopwatch();
            string received = string.Empty;

            for (; ; )
            {
                sw.Reset();
                sw.Start();

                while (true)
                {
                    if (ct.IsCancellationRequested)
                    {
                        _logger.Debug("Barcode Read Cancellation Received!");
                        // To prevent the Bottle Reader from Malfunctioning, a final disable command is required
                        _logger.Debug("Sending Barcode Reader Disable command");
                        // responseRequired is false, so this nested call does not re-enter
                        // ReadDevice, and the default token keeps it from being cancelled itself.
                        SendCommand(BarcodeReaderDisableCommand, false, false, default(CancellationToken));
                        return string.Empty;
                    }

                    if (sw.ElapsedMilliseconds > readTimeoutMs)
                    {
                        sw.Stop();
                        var logReadTimeout = String.Format("{0}", device);
                        _logger.Debug("Serial Device read timeout: " + logReadTimeout);
                        return ReadTimeout;
                    }

                    if (device.BytesToRead > 0)
                    {
                        break;
                    }

                    // Yields the rest of the time slice; the loop still spins at full speed while
                    // nothing is pending.
                    Thread.Sleep(0);
                }

                if (sw.IsRunning)
                {
                    sw.Stop();
                }

                // Reads only what is buffered at this moment; a reply split across several chunks
                // is joined by the outer loop.
                var len = device.BytesToRead;
                var bts = new byte[len];

                if (device.Read(bts, 0, len) > 0)
                {
                    // Decodes with Encoding.Default, not the UTF-8 used for sending.
                    var decoded = Encoding.Default.GetString(bts);
                    received += decoded;
                    _logger.DebugFormat("Serial Port Read (device= {0}), current rx buffer = {1}", device, received);
                    if (received.Length >= terminator.Length)
                    {
                        // Searches the whole accumulated text, so a CR and LF that arrive in
                        // separate chunks are still found.
                        var receivedTerminator = received.Contains(terminator);
                        if (receivedTerminator)
                        {
                            _logger.Debug("Terminator found!");
                            break;
                        }
                        else
                        {
                            _logger.Debug("Still waiting for complete Terminator.");
                        }
                    }
                }
            }

            return received;
        }
		#endregion // NON_PUBLIC METHODS/FUNCTIONS

		#region Dispose Pattern
		/// <summary>
		/// After this the field is null, so later Stop calls do nothing and SendCommand sends
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			// Calling Dispose(true) suppresses finalization
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_barcodeReaderSerialPort != null)
				{
					_barcodeReaderSerialPort.Close();
					_barcodeReaderSerialPort.Dispose();
					_barcodeReaderSerialPort = null;
				}
			}
		}
		#endregion
		/// <summary>
		/// Plain holder passed to Start: the first five values configure the SerialPort,
		/// SerialPortTimeoutMs becomes the per-gap reply limit, and NoDecodeTimeout is sent to the
		/// scanner inside the K220 command.
		/// </summary>
		internal class BarcodeReaderSettings
		{
			public BarcodeReaderSettings(Parity parity, StopBits stopBits, string portName, int baudRate, int dataBits, int serialPortTimeoutMs, int noDecodeTimeout)
			{
				Parity = parity;
				StopBits = stopBits;
				PortName = portName;
				BaudRate = baudRate;
				DataBits = dataBits;
				SerialPortTimeoutMs = serialPortTimeoutMs;
				NoDecodeTimeout = noDecodeTimeout;
			}

			public Parity Parity;
			public StopBits StopBits;
			public string PortName;
			public int BaudRate;
			public int DataBits;
			public int SerialPortTimeoutMs;
			public int NoDecodeTimeout;
		}
	}
}
