/*
 * Wraps the base barcode reader for the bottle reader: it loads serial settings, starts, stops and
 * reads. Before each real read it asks the system interface board for its error list. An
 * overcurrent code makes it switch the reader's power off. In simulation mode every operation
 * returns success without touching hardware. Power state and the interface object are static, so
 * all instances share them.
 */
using System;
using System.IO.Ports;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using static TalviTo.SystemLib.Properties.Settings;

namespace TalviTo.SystemLib
{
	internal class BottleReader : BarcodeReader
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(BottleReader));
		/// <summary>
		/// Shared by all instances and reported by IsPowered.
		/// </summary>
		private static bool _powered;
        private static ISystemInterface _systemInterface;
		internal BottleReader(bool simulate)
		{
            // A simulated reader counts as powered from construction; a real one stays unpowered
            // until EnablePower(true) succeeds.
            _powered = _simulate = simulate;
            _systemInterface = (_simulate) ? (ISystemInterface)new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
		}
        
		internal static RESULT EnablePower(bool enable)
		{
            // Always builds a real (non-mock) interface and stores it in the shared field, so
            // later operational checks use it.
            _systemInterface = new SystemInterfaceCreator().Create();
            var ret = _systemInterface.EnablePower(SystemInterfaceBoardDriver.DEVICES.BOTTLE_READER, enable);
			if (ret == RESULT.RESULT_SUCCESS)
			{
				// The power state changes only on success; a failed call keeps the previous value.
				_powered = enable;
			}
			return ret;
		}

		internal RESULT Start()
		{
			if (_simulate)
			{
				return RESULT.RESULT_SUCCESS;
			}
			var parity = Default.BottleReaderSerialPortParity;
			// The names are matched without regard to case, so "none" gives Parity.None; an
			// unknown name makes Enum.Parse throw.
			var barcodeParity = (Parity)Enum.Parse(typeof(Parity), parity, true);
			var stopBits = Default.BottleReaderSerialPortStopBits;
			var barcodeStopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits, true);
			var portName = Default.BottleReaderSerialPortName;
			var baudRate = Default.BottleReaderSerialPortBaudRate;
			var dataBits = Default.BottleReaderSerialPortDataBits;
			var serialPortTimeoutMs = Default.BottleReaderSerialPortTimeoutMs;
			var decodeTimeout = Default.BottleReaderDecodeTimeoutSeconds;
			var settings = new BarcodeReaderSettings(barcodeParity, barcodeStopBits, portName, baudRate, dataBits, serialPortTimeoutMs, decodeTimeout);
			return base.Start("Bottle Reader",settings);
		}

		internal override RESULT Stop()
		{
			if (_simulate)
			{
				return RESULT.RESULT_SUCCESS;
			}
			return base.Stop();
		}

		internal override RESULT Read(out string barcodeData, CancellationToken ct)
		{
			// On every early return the output is empty, including a simulated success.
			barcodeData = String.Empty;
			if (_simulate)
			{
				return RESULT.RESULT_SUCCESS;
			}
			// A failed board query or a failed power-off returns its error here, so base.Read is
			// not reached.
			var ret = BottleReaderOperationalCheck();
			if (ret != RESULT.RESULT_SUCCESS)
			{
				return ret;
			}
			return base.Read(out barcodeData, ct);
		}

        internal static bool IsPowered()
        {
            return _powered;
        }

        private RESULT BottleReaderOperationalCheck()
		{
			try
			{
				// The callback sets these flags. SUCCESS sets the first; INTERRUPTED or FAILURE
				// sets the second; any other state leaves both clear, so polling continues.
				var completedSuccessfully = false;
				var completedFailed = false;
                var errors = new System.Collections.Generic.List<int>();
				// Make the call
                _systemInterface.GetSystemInterfaceBoardDriverInfo
					(

						delegate(SystemInterfaceBoardDriver.Response.SystemInterfaceBoardDriverInfoResponse response)
						{
							errors = response.Errors;
							switch (response.CurrentState)
							{
								case AsyncResponse.State.SUCCESS:
									completedSuccessfully = true;
									break;
								case AsyncResponse.State.INTERRUPTED:
								case AsyncResponse.State.FAILURE:
									completedFailed = true;
									break;
							}
						}
					);

				// Wait for the call to complete
				while (completedSuccessfully == false
					&&
					completedFailed == false)
				{
					Thread.Sleep(1);
				}

				// The thrown exception is caught below, logged, and turned into
				// RESULT_BOTTLE_READER_NOT_INITIALIZED.
				return completedSuccessfully ? HandleBottleReaderOvercurrentError(errors) 
					: throw new Exception("Unsuccessful Firmware Version "
												+ "retrieval while attempting to check for Bottle Reader Errors."); ;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				return RESULT.RESULT_BOTTLE_READER_NOT_INITIALIZED;
			}
		}

		private RESULT HandleBottleReaderOvercurrentError(System.Collections.Generic.List<int> sibErrors)
		{
			// A null list counts as no errors and gives success.
			if (sibErrors != null
				&& sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.Barcode2OverCurrent))
			{
				// Log any SIB issues
				Logger.Error(SystemInterfaceErrors.ErrorCode.Barcode2OverCurrent);
				// Turn off power (and document that the reader is no longer powered on)
				var ret = EnablePower(false);
				if (ret != RESULT.RESULT_SUCCESS)
				{
					return RESULT.RESULT_BOTTLE_READER_POWER_ERROR;
				}

			}
			return RESULT.RESULT_SUCCESS;
		}
	}
}
