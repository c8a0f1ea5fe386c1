/*
 * Wraps a serial barcode reader as a card reader, adding power control and an overcurrent check
 * through a system interface board. Start builds serial port settings from application settings
 * and hands them to the base reader. Read first asks the board for its error list, and an
 * overcurrent error on that list turns the reader's power off. In simulation mode Start, Stop and
 * Read return SUCCESS without touching the port. Board calls answer through callbacks, and the
 * code blocks by polling flags until a final state arrives.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.SystemLib {
    internal class CardReader : BarcodeReader {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CardReader));
        /// <summary>
        /// Static, so it is shared by all instances; the constructor seeds it with the simulate
        /// flag, so a simulated reader reports as powered.
        /// </summary>
        private static bool _powered;
        /// <summary>
        /// Static and reassigned by the constructor and EnablePower, so the latest assignment is
        /// the board used for every later operational check.
        /// </summary>
        private static ISystemInterface SystemInterface;

        internal CardReader (bool simulate) {
            _powered = _simulate = simulate;

            // Simulation uses the mock board, so board calls still produce callbacks without
            // hardware.
            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
        }

        internal static RESULT EnablePower (bool enable) {
            // Creates the real board interface whatever the simulation setting, and stores it in
            // the shared field.
            SystemInterface = new SystemInterfaceCreator().Create();
            RESULT rs = SystemInterface.EnablePower(DEVICES.CARD_READER, enable);

            // On failure the flag keeps its previous value, so IsPowered reports the last
            // confirmed state.
            if (rs == RESULT.SUCCESS)
                _powered = enable;

            return rs;
        }

        /// <summary>
        /// Declared with new, so it hides the base Start; a call through a BarcodeReader reference
        /// runs the base method instead.
        /// </summary>
        internal new RESULT Start () {
            if (_simulate)
                return RESULT.SUCCESS;

            // Parity and stop bits are stored as text and parsed case-insensitively; an unknown
            // name makes Enum.Parse throw, and nothing here catches it.
            var parity = (Parity)Enum.Parse(typeof(Parity), Properties.Settings.Default.CardReaderSerialPortParity, true);
            var stopbits = (StopBits)Enum.Parse(typeof(StopBits),
                Properties.Settings.Default.CardReaderSerialPortStopBits, true);
            var portname = Properties.Settings.Default.CardReaderSerialPortName;
            var baudrate = Properties.Settings.Default.CardReaderSerialPortBaudRate;
            var databits = Properties.Settings.Default.CardReaderSerialPortDataBits;
            var timeoutms = Properties.Settings.Default.CardReaderSerialPortTimeoutMs;
            var decodetimeoutseconds = Properties.Settings.Default.CardReaderDecodeTimeoutSeconds;

            var settings = new BarcodeReaderSettings(parity, stopbits, portname, baudrate, databits, timeoutms,
                decodetimeoutseconds);

            return Start("Card Reader", settings);
        }

        internal override RESULT Stop () {
            if (_simulate)
                return RESULT.SUCCESS;

            return base.Stop();
        }

        internal override RESULT Read (out string barcodeData, CancellationToken ct) {
            // Set before any early return, so simulation and failed checks both hand back an empty
            // string.
            barcodeData = string.Empty;

            if (_simulate)
                return RESULT.SUCCESS;

            var result = CardReaderOperationalCheck();

            if (result != RESULT.SUCCESS)
                return result;

            return base.Read(out barcodeData, ct);
        }

        internal static bool IsPowered () {
            return _powered;
        }

        private RESULT CardReaderOperationalCheck () {
            try {
                var completedSuccessfully = false;
                var completedFailed = false;

                var errors = new List<int>();
                // Errors are copied from every response, but only Success, InternalError or
                // HardwareError set a flag that ends the wait below.
                SystemInterface.GetSystemInterfaceBoardDriverInfo(response => {
                    errors = response.Errors;
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.InternalError:
                        case AsyncResponse.State.HardwareError:
                            completedFailed = true;
                            break;
                        case AsyncResponse.State.New:
                        case AsyncResponse.State.Pending:
                            break;
                    }
                });

                // There is no timeout, so this returns only once the callback reports one of those
                // final states.
                while (!completedSuccessfully && !completedFailed)
                    Thread.Sleep(1);

                if (completedSuccessfully) {
                    return HandleCardReaderOvercurrentError(errors);
                }
                // Turning the failure into an exception routes it to the catch, which logs it and
                // returns E_CARDREADER_ERROR.
                throw new Exception(
                    "Unsuccessful Firmware Version retrieval while attempting to check for Card Reader Errors.");
            } catch (Exception e) {
                Logger.Error(e.Message);
                return RESULT.E_CARDREADER_ERROR;
            }
        }

        /// <summary>
        /// A null list or one without the overcurrent code gives SUCCESS; otherwise power is
        /// switched off and a failed switch returns E_LOGO_ERROR.
        /// </summary>
        private RESULT HandleCardReaderOvercurrentError (List<int> sibErrors) {
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.Barcode1OverCurrent)) {
                Logger.Error(SystemInterfaceErrors.ErrorCode.Barcode1OverCurrent);
                var powerUpdated = EnablePower(false);

                if (powerUpdated != RESULT.SUCCESS)
                    return RESULT.E_LOGO_ERROR;
            }
            return RESULT.SUCCESS;
        }

        public RESULT GetCardReaderTemperature (out double temperatureInCelsius) {
            // Uses a local board interface instead of the shared field.
            var systemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
            temperatureInCelsius = 0;
            var validTemperature = false;
            double dummyTemperature = 0;

            try {
                var completedSuccessfully = false;
                var completedFailed = false;
                var errors = new List<int>();

                systemInterface.GetModuleTemperature(response => {
                    errors = response.Errors;
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            // Sets the output only when the board marks the reading valid;
                            // otherwise the reported temperature stays 0.
                            response.GetTemperature(SYSTEM_MODULE.CARD_READER, out validTemperature, out dummyTemperature);
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.InternalError:
                        case AsyncResponse.State.HardwareError:
                            completedFailed = true;
                            break;
                        case AsyncResponse.State.New:
                        case AsyncResponse.State.Pending:
                            break;
                    }
                }, SYSTEM_MODULE.CARD_READER);

                while (!completedSuccessfully && !completedFailed)
                    Thread.Sleep(1);

                if (completedFailed)
                    throw new Exception(
                        "Unsuccessful Card Reader Temperature Status retrieval");

                if (validTemperature) {
                    temperatureInCelsius = dummyTemperature;
                }

                // The temperature response's errors pass through the overcurrent handling, so a
                // temperature query can also power the reader down.
                return HandleCardReaderOvercurrentError(errors);
            } catch (Exception e) {
                Logger.Error(e.Message);
                return RESULT.E_TEMP_SENSOR_BARCODE_ERROR;
            }
        }
    }
}
