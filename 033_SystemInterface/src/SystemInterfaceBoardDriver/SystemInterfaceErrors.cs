using System.Collections.Generic;
using nCounterHW.Shared.Types;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Local declarations of the SIB error code list
    /// and associated methods. Enums are defined that
    /// match the error codes to aid in readability in
    /// the application.
    /// 
    /// The numeric code itself indicates the board/subsystem
    /// that caused the error.
    /// </summary>
    public class SystemInterfaceErrors
    {
        /// <summary>
        /// Create the error report to be included in the log file.
        /// SIB error 2 (InvalidData)
        /// SIB errors: 10 (IlluminationBoardNotPowerOn), 16 (IlluminationModuleOvertemp)
        /// </summary>
        /// <param name="errorCodes"></param>
        /// <returns></returns>
        public static string GetErrorMessage(List<int> errorCodes)
        {
            // Null and an empty list both return an empty string rather than throwing.
            if ((errorCodes == null) || (errorCodes.Count == 0))
            {
                return string.Empty;
            }

            // A single code uses the singular form, e.g. [2] gives "SIB error 2 (InvalidData)".
            if (errorCodes.Count == 1)
            {
                int code = errorCodes[0];
                string name = GetErrorName(code);
                return $"SIB error {code} ({name})";
            }

            // Two or more codes are listed in input order, duplicates included, e.g. [10, 16]
            // gives "SIB errors: 10 (IlluminationBoardNotPowerOn), 16
            // (IlluminationModuleOvertemp)".
            string[] errorStrings = new string[errorCodes.Count];
            for (int i = 0; i < errorCodes.Count; i++)
            {
                int code = errorCodes[i];
                string name = GetErrorName(code);
                errorStrings[i] = $"{code} ({name})";
            }

            string list = string.Join(", ", errorStrings);
            return $"SIB errors: {list}";
        }

        /// <summary>
        /// Returns the ErrorCode member name, or "Undefined" for a value with no member, e.g. 200
        /// gives "Undefined". The placeholders 48, 49, 78 and 79 are members, so they return their
        /// Unassigned names.
        /// </summary>
        private static string GetErrorName(int iCode)
        {
            string rc = "Undefined";

            // Any exception from the lookup is swallowed and leaves "Undefined", so a name lookup
            // never throws out of this method.
            try
            {
                // IsDefined compares the int against the declared values only, so the cast runs
                // only for codes that have a name.
                if (System.Enum.IsDefined(typeof(ErrorCode), iCode) == true)
                {
                    ErrorCode code = (ErrorCode)iCode;
                    rc = code.ToString();
                }
            }
            catch { }

            return rc;
        }

        /// <summary>
        /// Simple check to see if the command result may indicate an overcurrent.
        /// Used to log a hardware warning after the command completes.
        /// </summary>
        /// <param name="iError"></param>
        /// <returns></returns>
        public static bool IsOverCurrent(int iError)
        {
            // Seven codes count as overcurrent: the illumination, YMC and pump manifold supplies
            // and the n-point, barcode 1, barcode 2 and touch screen supplies. Any other value,
            // including undefined ones, returns false.
            switch (iError)
            {
                case (int)ErrorCode.IlluminationOverCurrent:
                case (int)ErrorCode.YmcOverCurrent:
                case (int)ErrorCode.PumpManifoldOvercurrent:
                case (int)ErrorCode.NPointOverCurrent:
                case (int)ErrorCode.Barcode1OverCurrent:
                case (int)ErrorCode.Barcode2OverCurrent:
                case (int)ErrorCode.TouchScreenOverCurrent:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a SIB error code to the RESULT reported for the command. Every ErrorCode member
        /// from 1 to 106 has an explicit case, so the default only catches values outside the enum.
        /// A new member with no case here falls to CommandHardwareValidationError.
        /// </summary>
        public static RESULT GetRESULT(int iError)
        {
            switch (iError)
            {
                case (int)ErrorCode.InvalidCommand:
                case (int)ErrorCode.InvalidData:
                case (int)ErrorCode.CommandAbortedByEscapeCharacter:
                case (int)ErrorCode.ReceivingBufferOverflow:
                case (int)ErrorCode.UnknownParsingState:
                case (int)ErrorCode.IllegalCommand:
                case (int)ErrorCode.WrongNumberOfArguments:
                case (int)ErrorCode.DataOutOfRange:
                // The placeholder codes 48, 49, 78 and 79 share this group, so they report the
                // same result as command format errors.
                case (int)ErrorCode.Unassigned48:
                case (int)ErrorCode.Unassigned49:
                // The n-point, barcode and touch screen overcurrent codes report a validation
                // error, while the illumination, YMC and pump manifold overcurrents fall in their
                // subsystem groups below; IsOverCurrent treats all seven alike.
                case (int)ErrorCode.NPointOverCurrent:
                case (int)ErrorCode.Barcode1OverCurrent:
                case (int)ErrorCode.Barcode2OverCurrent:
                case (int)ErrorCode.TouchScreenOverCurrent:
                case (int)ErrorCode.Unassigned78:
                case (int)ErrorCode.Unassigned79:
                {
                    return RESULT.CommandHardwareValidationError;
                }
                // Only these two I2C bus codes give CommandHardwareFailed.
                case (int)ErrorCode.I2CcommunicationError:
                case (int)ErrorCode.I2CBusStuckLow:
                { 
                    return RESULT.CommandHardwareFailed;
                }
                // NoI2CcommToIllumination and IllumI2CHwReset join the illumination board codes 10
                // to 29 here, except the LED overtemp codes 13 to 16, which go to the temperature
                // result.
                case (int)ErrorCode.IlluminationBoardNotPowerOn:
                case (int)ErrorCode.PowerFailureIllumination:
                case (int)ErrorCode.IlluminationOverCurrent:
                case (int)ErrorCode.MultipleLedsOn:
                case (int)ErrorCode.RedThermistorOpen:
                case (int)ErrorCode.GreenThermistorOpen:
                case (int)ErrorCode.BlueThermistorOpen:
                case (int)ErrorCode.RedThermistorShort:
                case (int)ErrorCode.GreenThermistorShort:
                case (int)ErrorCode.BlueThermistorShort:
                case (int)ErrorCode.RedLEDOpen:
                case (int)ErrorCode.GreenLEDOpen:
                case (int)ErrorCode.BlueLEDOpen:
                case (int)ErrorCode.RedLEDShort:
                case (int)ErrorCode.GreenLEDShort:
                case (int)ErrorCode.BlueLEDShort:
                case (int)ErrorCode.NoI2CcommToIllumination:
                case (int)ErrorCode.IllumI2CHwReset:
                {
                    return RESULT.CommandHardwareIlluminatorError;
                }
                // The LED overtemp errors 13 to 16 and the temperature warnings 96 to 98 give the
                // same result, so a warning cannot be told from an overtemp by RESULT alone.
                case (int)ErrorCode.LEDRedOvertemp:
                case (int)ErrorCode.LEDGreenOvertemp:
                case (int)ErrorCode.LEDBlueOvertemp:
                case (int)ErrorCode.IlluminationModuleOvertemp:
                case (int)ErrorCode.RedLedTemperatureWarning:
                case (int)ErrorCode.GreenLedTemperatureWarning:
                case (int)ErrorCode.BlueLedTemperatureWarning:
                {
                    return RESULT.CommandHardwareIlluminatorTempError;
                }
                // YMC power faults, including YmcOverCurrent, and loss of I2C to the motion, HMX,
                // card manifold and pump manifold boards all mark the command out of service.
                case (int)ErrorCode.YmcBoardsNotPowerOn:
                case (int)ErrorCode.PowerFailureHmxCard:
                case (int)ErrorCode.YmcOverCurrent:
                case (int)ErrorCode.NoI2CcommToYMotion:
                case (int)ErrorCode.NoI2CcommToHmx:
                case (int)ErrorCode.NoI2CcommToCardManifold:
                case (int)ErrorCode.NoI2CCommToPumpManifold:
                {
                    return RESULT.CommandOutOfService;
                }
                case (int)ErrorCode.Heater1Short:/* YMC heater temperature warning codes */
                case (int)ErrorCode.Heater1Open:
                case (int)ErrorCode.Heater2Short:
                case (int)ErrorCode.Heater2Open:
                case (int)ErrorCode.Heater1ThermistorOpen:
                case (int)ErrorCode.Heater1ThermistorShort:
                case (int)ErrorCode.Heater2ThermistorOpen:
                case (int)ErrorCode.Heater2ThermistorShort:
                {
                    return RESULT.CommandHardwareYmcError;
                }
                case (int)ErrorCode.ClampUpTimeOut:
                case (int)ErrorCode.ClampDownTimeOut:
                {
                    return RESULT.CommandHardwareClampError;
                }
                // Pump manifold power and overcurrent codes 50 to 52 stay separate from
                // NoI2CCommToPumpManifold, which is out of service.
                case (int)ErrorCode.PumpManifoldBoardNotPowerOn:
                case (int)ErrorCode.PowerFailurePumpManifold:
                case (int)ErrorCode.PumpManifoldOvercurrent:
                {
                    return RESULT.CommandHardwarePumpManifoldError;
                }
                case (int)ErrorCode.PressureFailure:
                case (int)ErrorCode.VacuumFailure:
                {
                    return RESULT.CommandHardwarePressureFailure;
                }
                case (int)ErrorCode.ImmobilizeOverPressure:
                case (int)ErrorCode.BufferOverPressure:
                {
                    return RESULT.CommandHardwareOverPressure;
                }
                case (int)ErrorCode.CannotCommunicateWithImmobilizePressureSensor:
                case (int)ErrorCode.CannotCommunicateWithBufferPressureSensor:
                case (int)ErrorCode.BufferBottleSensorFailed:
                case (int)ErrorCode.ImmobilizeBottleSensorFailed:
                case (int)ErrorCode.WasteBottleSensorFailed:
                case (int)ErrorCode.CleaningBottleSensorFailed:
                case (int)ErrorCode.CardTiltSensorFailed:
                case (int)ErrorCode.ParkSensorFailed:
                {
                    return RESULT.CommandHardwareSensorError;
                }
                case (int)ErrorCode.PowerFailureBarcode1:
                case (int)ErrorCode.PowerFailureBarcode2:
                case (int)ErrorCode.PowerFailureTouchScreen:
                case (int)ErrorCode.PowerFailureCamera:
                case (int)ErrorCode.PowerFailurenPoint:
                case (int)ErrorCode.PowerFailurenLogo:
                {
                    return RESULT.CommandHardwarePowerFailure;
                }
                case (int)ErrorCode.Copley1DisableStageXAxis:/* YMC motor driver fatal codes */
                case (int)ErrorCode.Copley2DisableStageYAxis:
                case (int)ErrorCode.Copley3DisableMagnet1Axis:
                case (int)ErrorCode.Copley4DisableMagnet2Axis:
                case (int)ErrorCode.Copley5DisableBufferPump:
                case (int)ErrorCode.Copley6DisableImmobilizePump:
                case (int)ErrorCode.Copley7DisableFilterWheel:
                case (int)ErrorCode.Copley8DisablePolychroicSwitcher:
                {
                    return RESULT.CommandHardwareMotorDriverError;
                }
                case (int)ErrorCode.BottleNotPresent:
                case (int)ErrorCode.BufferBottleNotDetected:
                case (int)ErrorCode.ImmobilizeBottleNotDetected:
                case (int)ErrorCode.WasteBottleNotDetected:
                case (int)ErrorCode.CleaningBottleNotDetected:
                {
                    return RESULT.CommandHardwareBottleError;
                }
                case (int)ErrorCode.CardManifoldOvertemp:
                case (int)ErrorCode.PumpManifoldOvertemp:
                case (int)ErrorCode.ElectronicSectionOvertemp:
                case (int)ErrorCode.YMotionOvertemp:
                case (int)ErrorCode.HmxOvertemp:
                {
                    return RESULT.CommandHardwareOvertemp;
                }
                // All optical power meter and calibration ROM codes 100 to 106 give
                // CmdQxCalTableParseError, including the meter and ROM communication errors.
                case (int)ErrorCode.NoOpticalPowerMeterConnected:
                case (int)ErrorCode.CannotCommunicateWithOpm:
                case (int)ErrorCode.NoCalibrationValuesInRom:
                case (int)ErrorCode.NoResponsivityValuesInRom:
                case (int)ErrorCode.CalTableIsFull:
                case (int)ErrorCode.RomCommError:
                case (int)ErrorCode.OpmAdcCommError:
                {
                    return RESULT.CmdQxCalTableParseError;
                }
                default:
                { 
                    //Unspecified SIB error. Log it and Keep going
                    return RESULT.CommandHardwareValidationError;
                }
            }
        }

        /// <summary>
        /// True for I2C error 5, YMC power codes 30 to 32, I2C loss codes 41 to 45, pump manifold
        /// I2C loss 59 and overtemp codes 92 to 95. The ranges depend on the numeric enum order, so
        /// renumbering members changes the result.
        /// </summary>
        public static bool IsCopleyControl(int iError)
        {
            if (iError == (int)ErrorCode.I2CcommunicationError)
            { 
                return true;
            }
            if (iError >= (int)ErrorCode.YmcBoardsNotPowerOn && iError <= (int)ErrorCode.YmcOverCurrent)
            {
                //YMC power codes
                return true;
            }
            if (iError >= (int)ErrorCode.I2CBusStuckLow && iError <= (int)ErrorCode.NoI2CcommToCardManifold)
            {
                //I2C communication codes
                return true;
            }
            if (iError == (int)ErrorCode.NoI2CCommToPumpManifold)
            { 
                return true;
            }
            // The range starts at 92, so CardManifoldOvertemp (91) returns false, and it includes
            // ElectronicSectionOvertemp (93).
            if (iError >= (int)ErrorCode.PumpManifoldOvertemp && iError <= (int)ErrorCode.HmxOvertemp)
            {
                //Over-temp fatal codes
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for I2C error 5, the YMC power and heater codes 30 to 40, HMX I2C loss 44, and the
        /// electronic section and HMX overtemp codes 93 and 95. Code 5 is also true for
        /// IsCopleyControl and IsLightEngine, so one I2C error counts against all three.
        /// </summary>
        public static bool IsHeater(int iError)
        {
            if (iError == (int)ErrorCode.I2CcommunicationError)
            {
                return true;
            }
            // This single range depends on the power codes 30 to 32 sitting directly before the
            // heater codes 33 to 40.
            if (iError >= (int)ErrorCode.YmcBoardsNotPowerOn && iError <= (int)ErrorCode.Heater2ThermistorShort)
            {
                //YMC power and heater codes
                return true;
            }
           // All three of these codes also fall in IsCopleyControl's ranges, so they count for
           // both checks.
           if ((iError == (int)ErrorCode.NoI2CcommToHmx) || (iError == (int)ErrorCode.ElectronicSectionOvertemp) || (iError == (int)ErrorCode.HmxOvertemp))
           {  
               return true;
            }
            return false;
        }

        /// <summary>
        /// True for I2C error 5, illumination codes 10 to 29 and illumination I2C loss 42. The
        /// range includes the LED overtemp codes 13 to 16, but the LED temperature warnings 96 to
        /// 98 and IllumI2CHwReset 99 are outside it, although GetRESULT maps them to illuminator
        /// results.
        /// </summary>
        public static bool IsLightEngine(int iError)
        {
            if (iError == (int)ErrorCode.I2CcommunicationError)
            {
                return true;
            }
            if (iError >= (int)ErrorCode.IlluminationBoardNotPowerOn && iError <= (int)ErrorCode.BlueLEDShort)
            {
                //Illumination Hardware Error Codes
                return true;
            }
            if (iError == (int)ErrorCode.NoI2CcommToIllumination)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// SIB Error codes as documented in the system interface protocol.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// The command received is one that the SIB does not recognize at all. All commands are defined in this document and shall be implemented if any board controls any accessory to the nCounter system.
            /// </summary>
            InvalidCommand = 1,
            /// <summary>
            /// Cannot identify a value that is passed along in the command as argument to the command.
            /// </summary>
            InvalidData = 2,
            /// <summary>
            /// Any command can be aborted in progress by sending an escape character <ESC>, resulting in this error.
            /// </summary>
            CommandAbortedByEscapeCharacter = 3,
            /// <summary>
            /// The SIB will save up to 32 characters being received while processing; if it receives more characters than that without encountering an end of line or an <esc>, it will send this error.
            /// </summary>
            ReceivingBufferOverflow = 4,
            /// <summary>
            /// Indicates that the SIB has encountered an error transferring signals to a board on the SIB I2C bus.
            /// </summary>
            I2CcommunicationError = 5,
            /// <summary>
            /// Indicates that the SIB has entered an invalid state and should not be relied upon for proper protocol behavior.
            /// </summary>
            UnknownParsingState = 6,
            /// <summary>
            /// The command received is recognized but not supported in the current Hardware configuration. Please check for version updates.
            /// </summary>
            IllegalCommand = 7,
            /// <summary>
            /// The command received has the correct format but has too many or not enough arguments for the command type in question.
            /// </summary>
            WrongNumberOfArguments = 8,
            /// <summary>
            /// One or more of the arguments passed to a command exceeds maximum or minimum values allowed for that command or subsystem.
            /// </summary>
            DataOutOfRange = 9,
            /// <summary>
            /// One or more power supply dc inputs to the illumination board is below a safe threshold.
            /// </summary>
            IlluminationBoardNotPowerOn = 10,
            /// <summary>
            /// The power supply that generates the 24vdc power for the illumination module is below a safe threshold.
            /// </summary>
            PowerFailureIllumination = 11,
            /// <summary>
            /// The power supply that generates the 24vdc power for the illumination module is drawing more current than the safe value.
            /// </summary>
            IlluminationOverCurrent = 12,
            /// <summary>
            /// The red LED temperature exceeded the safe value.
            /// </summary>
            LEDRedOvertemp = 13,
            /// <summary>
            /// The green LED temperature exceeded the safe value.
            /// </summary>
            LEDGreenOvertemp = 14,
            /// <summary>
            /// The blue LED temperature exceeded the safe value.
            /// </summary>
            LEDBlueOvertemp = 15,
            /// <summary>
            /// A measured illumination module temperature exceeded the safe value.
            /// </summary>
            IlluminationModuleOvertemp = 16,
            /// <summary>
            /// More than one LED is commanded on at the same time.
            /// </summary>
            MultipleLedsOn = 17,
            /// <summary>
            /// The red heat sink thermistor is disconnected.
            /// </summary>
            RedThermistorOpen = 18,
            /// <summary>
            /// The green heat sink thermistor is disconnected.
            /// </summary>
            GreenThermistorOpen = 19,
            /// <summary>
            /// The blue heat sink thermistor is disconnected.
            /// </summary>
            BlueThermistorOpen = 20,
            /// <summary>
            /// The red heat sink thermistor is connected improperly.
            /// </summary>
            RedThermistorShort = 21,
            /// <summary>
            /// The green heat sink thermistor is connected improperly.
            /// </summary>
            GreenThermistorShort = 22,
            /// <summary>
            /// The blue heat sink thermistor is connected improperly.
            /// </summary>
            BlueThermistorShort = 23,
            /// <summary>
            /// The red LED electronics connection is not properly secured.
            /// </summary>
            RedLEDOpen = 24,
            /// <summary>
            /// The green LED electronics connection is not properly secured.
            /// </summary>
            GreenLEDOpen = 25,
            /// <summary>
            /// The blue LED electronics connection is not properly secured.
            /// </summary>
            BlueLEDOpen = 26,
            /// <summary>
            /// The red LED electronics have shorted internally.
            /// </summary>
            RedLEDShort = 27,
            /// <summary>
            /// The green LED electronics have shorted internally.
            /// </summary>
            GreenLEDShort = 28,
            /// <summary>
            /// The blue LED electronics have shorted internally.
            /// </summary>
            BlueLEDShort = 29,
            /// <summary>
            /// One or more power supply dc inputs to the YMC board is below a safe threshold.
            /// </summary>
            YmcBoardsNotPowerOn = 30,
            /// <summary>
            /// The power supply that generates the 24vdc power for the YMC board is below a safe threshold.
            /// </summary>
            PowerFailureHmxCard = 31,
            /// <summary>
            /// The power supply that generates the 24vdc power for the YMC board is drawing more current than the safe value.
            /// </summary>
            YmcOverCurrent = 32,
            /// <summary>
            /// The charge plate heater is shorted internally. Consult Field Applications Engineer.
            /// </summary>
            Heater1Short = 33,
            /// <summary>
            /// The charge plate heater is open internally. Consult Field Applications Engineer.
            /// </summary>
            Heater1Open = 34,
            /// <summary>
            /// The cartridge plate heater is shorted internally. Consult Field Applications Engineer.
            /// </summary>
            Heater2Short = 35,
            /// <summary>
            /// Open
            /// </summary>
            Heater2Open = 36,
            /// <summary>
            /// The charge plate heater thermistor is open internally. Consult Field Applications Engineer.
            /// </summary>
            Heater1ThermistorOpen = 37,
            /// <summary>
            /// The charge plate heater thermistor is shorted internally. Consult Field Applications Engineer.
            /// </summary>
            Heater1ThermistorShort = 38,
            /// <summary>
            /// Open
            /// </summary>
            Heater2ThermistorOpen = 39,
            /// <summary>
            /// The cartridge plate heater thermistor is shorted internally. Consult Field Applications Engineer.
            /// </summary>
            Heater2ThermistorShort = 40,
            /// <summary>
            /// The SIB I2C bus has not been fully initialized. Power failure or firmware needs reset.
            /// </summary>
            I2CBusStuckLow = 41,
            /// <summary>
            /// SIB illumination subsystem error. Power failure or incorrect installation of power or communication cable connections
            /// </summary>
            NoI2CcommToIllumination = 42,
            /// <summary>
            /// SIB YMC motion control subsystem not available. Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            NoI2CcommToYMotion = 43,
            /// <summary>
            /// SIB High Torque Motion Driver subsystem not available. Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            NoI2CcommToHmx = 44,
            /// <summary>
            /// SIB Card Manifold subsystem not available. Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            NoI2CcommToCardManifold = 45,
            /// <summary>
            /// The clamp has failed to move to the top of its range in 12.5 seconds.
            /// </summary>
            ClampUpTimeOut = 46,
            /// <summary>
            /// The clamp has failed to move to the bottom of its range in 12.5 seconds.
            /// </summary>
            ClampDownTimeOut = 47,
            /// <summary>
            /// Placeholders keep 48 and 49 defined, so GetErrorName names them and GetRESULT gives
            /// them the validation result.
            /// </summary>
            Unassigned48 = 48,
            Unassigned49 = 49,
            /// <summary>
            /// One or more power supply dc inputs to the sample pack interface board is below a safe threshold.
            /// </summary>
            PumpManifoldBoardNotPowerOn = 50,
            /// <summary>
            /// The power supply that generates the 24vdc power for the sample pack interface board is below a safe threshold.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            PowerFailurePumpManifold = 51,
            /// <summary>
            /// The power supply that generates the 24vdc power for the sample pack interface board is drawing more current than the safe value.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            PumpManifoldOvercurrent = 52,
            /// <summary>
            /// The SIB has detected that the board to board 24v signal was not present when commanded to open the pnuemaitc pump valve.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            PressureFailure = 53,
            /// <summary>
            /// The SIB has detected that the board to board 24v signal was not present when commanded to open the vacuum pump valve.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            VacuumFailure = 54,
            /// <summary>
            /// This error indicates that the immoblization reservoir is at too high pressure and the air pressure pump has been turned off as a result.
            /// </summary>
            ImmobilizeOverPressure = 55,
            /// <summary>
            /// This error indicates that the buffer  reservoir is at too high pressure and the air pressure pump has been turned off as a result.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            BufferOverPressure = 56,
            /// <summary>
            /// The immobilization pressure sensor was unresponsive to the SIB
            /// </summary>
            CannotCommunicateWithImmobilizePressureSensor = 57,
            /// <summary>
            /// The buffer pressure sensor was unresponsive to the SIB
            /// </summary>
            CannotCommunicateWithBufferPressureSensor = 58,
            /// <summary>
            /// SIB Pump Manifold subsystem not available. Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            NoI2CCommToPumpManifold = 59,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply barcode scanner #1 is below a safe threshold.
            /// Power failure or incorrect installation of power or communication cable connections.
            /// </summary>
            PowerFailureBarcode1 = 60,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply barcode scanner #2 is below a safe threshold.
            /// </summary>
            PowerFailureBarcode2 = 61,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply the touch panel is below a safe threshold.
            /// </summary>
            PowerFailureTouchScreen = 62,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply the internal camera is below a safe threshold.
            /// </summary>
            PowerFailureCamera = 63,
            /// <summary>
            /// The dc-to-dc converter that generates the 12vdc power to supply the n-point motion stage adapter is below a safe threshold.
            /// </summary>
            PowerFailurenPoint = 64,
            /// <summary>
            /// The dc-to-dc converter that generates the 12vdc power to supply the internal “n” logo illumination is below a safe threshold.
            /// </summary>
            PowerFailurenLogo = 65,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply the n-point adapter is drawing more current than the safe value.
            /// </summary>
            NPointOverCurrent = 66,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply barcode scanner #1 is drawing more current than the safe value.
            /// </summary>
            Barcode1OverCurrent = 67,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply barcode scanner #2 is drawing more current than the safe value.
            /// </summary>
            Barcode2OverCurrent = 68,
            /// <summary>
            /// The power supply that generates the 12vdc power to supply the touch panel is drawing more current than the safe value.
            /// </summary>
            TouchScreenOverCurrent = 69,
            /// <summary>
            /// The YMC motor driver for the cartridge xy motion stage x axis has been disabled for safety reasons and can not be commanded.
            /// Power down the cartridge xy motion stage and contact TalviTo support.
            /// </summary>
            Copley1DisableStageXAxis = 70,
            /// <summary>
            /// The YMC motor driver for the cartridge xy motion stage y axis has been disabled for safety reasons and can not be commanded. Power down the cartridge xy motion stage and contact TalviTo support.
            /// </summary>
            Copley2DisableStageYAxis = 71,
            /// <summary>
            /// The YMC motor driver for the magnet 1 axis has been disabled for safety reasons and can not be commanded. Power down the magnet servo and contact TalviTo support.
            /// </summary>
            Copley3DisableMagnet1Axis = 72,
            /// <summary>
            /// The YMC motor driver for the magnet 2 axis has been disabled for safety reasons and can not be commanded. Power down the magnet servo and contact TalviTo support.
            /// </summary>
            Copley4DisableMagnet2Axis = 73,
            /// <summary>
            /// The YMC motor driver for the buffer pump has been disabled for safety reasons and can not be commanded. Power down the mostion servo and contact TalviTo support.
            /// </summary>
            Copley5DisableBufferPump = 74,
            /// <summary>
            /// The YMC motor driver for the immobilization pump has been disabled for safety reasons and can not be commanded. Power down the mostion servo and contact TalviTo support.
            /// </summary>
            Copley6DisableImmobilizePump = 75,
            /// <summary>
            /// The YMC motor driver for the buffer filter wheel has been disabled for safety reasons and can not be commanded. Power down the mostion servo and contact TalviTo support.
            /// </summary>
            Copley7DisableFilterWheel = 76,
            /// <summary>
            /// The YMC motor driver for the fluidics polychroic switching module has been disabled for safety reasons and can not be commanded. Power down the mostion servo and contact TalviTo support.
            /// </summary>
            Copley8DisablePolychroicSwitcher = 77,
            /// <summary>
            /// Same placeholder role as 48 and 49.
            /// </summary>
            Unassigned78 = 78,
            Unassigned79 = 79,
            /// <summary>
            /// In examine mode when a bottle answer request is commanded, this response is returned if the bottle type is not present.
            /// </summary>
            BottleNotPresent = 80,
            /// <summary>
            /// In run mode, after a bottle answer request, if the buffer bottle is no longer detected, this warning is issued and the SIB asks for a new answer.
            /// </summary>
            BufferBottleNotDetected = 81,
            /// <summary>
            /// In run mode, after a bottle answer request, if the immobilization bottle is no longer detected, this warning is issued and the SIB asks for a new answer.
            /// </summary>
            ImmobilizeBottleNotDetected = 82,
            /// <summary>
            /// In run mode, after a bottle answer request, if the waste bottle is no longer detected, this warning is issued and the SIB asks for a new answer.
            /// </summary>
            WasteBottleNotDetected = 83,
            /// <summary>
            /// In run mode, after a bottle answer request, if the cleaning bottle is no longer detected, this warning is issued and the SIB asks for a new answer.
            /// </summary>
            CleaningBottleNotDetected = 84,
            /// <summary>
            /// The sensor designated as buffer bottle failed communication test upon reset.
            /// </summary>
            BufferBottleSensorFailed = 85,
            /// <summary>
            /// The sensor designated as immobilization bottle failed communication test upon reset.
            /// </summary>
            ImmobilizeBottleSensorFailed = 86,
            /// <summary>
            /// The sensor designated as waste bottle failed communication test upon reset.
            /// </summary>
            WasteBottleSensorFailed = 87,
            /// <summary>
            /// The sensor designated as cleaning bottle failed communication test upon reset.
            /// </summary>
            CleaningBottleSensorFailed = 88,
            /// <summary>
            /// The card loading deck tilt sensor failed to communicate with the SIB.
            /// Try power cycling this subassembly by removing the AC power cord and reinserting it.
            /// If that doesn’t work, check all cable connections in this subassembly or contact TalviTo support.
            /// </summary>
            CardTiltSensorFailed = 89,
            /// <summary>
            /// ParkSensorFailed maps to the sensor result. The numeric order of 91 to 95 below is
            /// used by the range checks.
            /// </summary>
            ParkSensorFailed = 90,
            CardManifoldOvertemp = 91,
            /// <summary>
            /// 92 to 95 form IsCopleyControl's overtemp range; inserting a member between them or
            /// moving one changes that check.
            /// </summary>
            PumpManifoldOvertemp = 92,
            /// <summary>
            /// Also named directly by IsHeater.
            /// </summary>
            ElectronicSectionOvertemp = 93,
            YMotionOvertemp = 94,
            HmxOvertemp = 95,
            /// <summary>
            /// YMC overtemp warnings
            /// </summary>
            RedLedTemperatureWarning = 96,
            /// <summary>
            /// 96 to 98 map to the illuminator temperature result but lie outside IsLightEngine's
            /// range.
            /// </summary>
            GreenLedTemperatureWarning = 97,
            BlueLedTemperatureWarning = 98,
            /// <summary>
            /// IllumI2CHwReset, This error indicates a reset was performed on the I2C interface to the Illumination Module. This is a resolved error for MIT2 Illumination modules, expected to fixed in MIT2R/MIT3 Illumination modules and not expected to occur on MIT4 and greater Illumination modules.
            /// </summary>
            IllumI2CHwReset = 99,
            /// <summary>
            /// This error indicates that no optical power meter was detected.Verify that the correct calibration cable is inserted into the Parallel Excitation Light Path of the lightengine.
            /// </summary>
            NoOpticalPowerMeterConnected = 100,
            /// <summary>
            /// This error indicates that communication with the Optical Power Meter was not successful.Verify that the correct calibration cable is inserted into the Parallel Excitation Light Path of the lightengine.
            /// </summary>
            CannotCommunicateWithOpm = 101,
            /// <summary>
            /// This error indicates that the ROM does not contain valid values in the optical power calibration tables. A valid calibration must be performed to program these tables into ROM. Ensure that the correct calibration cable is inserted into the Parallel Excitation Light Path of the lightengine and perform a calibration. Refer to the instrument help for the procedure to perform a calibration.
            /// </summary>
            NoCalibrationValuesInRom = 102,
            /// <summary>
            /// This error indicates that the ROM does not contain valid values for the Optical Power Meter responsivity tables. A valid calibration must be performed to program these tables into ROM. Ensure that the correct calibration cable is inserted into the Parallel Excitation Light Path of the lightengine and perform a calibration. Refer to the instrument help for the procedure to perform a calibration.
            /// </summary>
            NoResponsivityValuesInRom = 103,
            /// <summary>
            /// This error indicates that the calibration table is already full and cannot accept more points. Either increment to the next index or recalibrate the table.
            /// </summary>
            CalTableIsFull = 104,
            /// <summary>
            /// This error indicates that a communication error occurred with the external memory device containing the calibration values and responsivities of the photodiodes.
            /// </summary>
            RomCommError = 105,
            /// <summary>
            /// This error indicates that a communication error occurred with the analog to digital converter used to measure the output of the photodiode in the Optical Power Meter.
            /// </summary>
            OpmAdcCommError = 106,
        }
    }
}
