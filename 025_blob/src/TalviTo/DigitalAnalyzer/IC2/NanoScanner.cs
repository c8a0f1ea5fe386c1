/*
 * Declares the contract that scanner implementations fulfil for the analyzer: connection and
 * camera checks, configuration, power meter, light engine, XYZ stage motion, and image acquisition
 * and focus, together with the enums these calls exchange. Commands report through IRESULT and
 * yes/no queries through ISTATE. Error details are read back afterwards through the Error,
 * ErrorDescHW, ErrorCode and ErrorLevel properties. Several enums carry alias names that share a
 * base member's value, so any alias compares equal to that member.
 */
using nCounterHW.Shared.Types;

using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;

namespace TalviTo.DigitalAnalyzer.IC2
{
    public enum ErrorRecoveryLevel
    {
        None,
        Cmd,
        HW,
        SW,
        OS,
        /// <summary>
        /// Each alias shares its value with a short name above, so CommandRetry == Cmd is true, and
        /// ToString on such a value may return either name.
        /// </summary>
        CommandRetry = Cmd,
        HardwareRestart = HW,
        SoftwareRestart = SW,
        ComputerRestart = OS
    }                                                                                                               // ErrorRecoveryLevel

	public interface NanoScanner
	{
		string							Error		{ get; }
        string                          ErrorDescHW { get; }
        nCounterHW.Shared.Types.RESULT  ErrorCode   { get; }
        ErrorRecoveryLevel              ErrorLevel  { get; }

		// Query Interface
		bool
		IsConnected();
		
		bool
		IsCameraAlive();
		
		IRESULT
		ResetCamera();
		
		void 
		Apply(NanoScannerConfig config);

		// Configuration and Observable services Interface
		IRESULT
		UpdateMetaDataCache();
		
		void
		ApplySystemErrorCode(RESULT result);
		
		string
		GetVersion();
		
		NanoScannerIC.ConnectPersistance
		GetConnectPersistance();
		
		void
		Apply(NanoScannerIC.ConnectPersistance persistance);

		// Power Meter Services Interface
		IRESULT
		SetPowerMeterAmbient();

		IRESULT
		GetPowerMeterCalDate(out string sCalDate);

		IRESULT
		GetPowerMeterSerialNumber(out string sSerialNumber);

		IRESULT
		GetPowerMeterReading(LED_COLOR ledColor, out int powerInNanowatts);
		
		// Light Engine Service Interface
		IRESULT
		LightEngineIsReady();

		double
		LightEngineGetAge();

		IRESULT
		LightEngineAgeReset();

		IRESULT
		LightEngineTurnOff();
		
		IRESULT
		LightEngineBleach(ChannelParams channel);

		IRESULT
		LightEngineTurnOnLed(LED_COLOR ledColor);

		double
		LightEngineGetTemperature();
		
		double
		LightEngineGetTemperature(LED_COLOR ledColor);

		IRESULT
		LightEngineGetTemperature(out double tempBlueC, out double tempGreenC, out double tempRedC);

		IRESULT
		LightEngineSetIntensityLed(LED_COLOR ledColor, byte ledIntensity);

		IRESULT
		LightEngineGetExcitationFilterColor(out EXCITATION_FILTER_COLOR	color);
		IRESULT
		LightEngineGetEmissionFilterColor(out EMISSION_FILTER_COLOR	color);
		IRESULT
		LightEngineSetFilterColors(EXCITATION_FILTER_COLOR exColor, EMISSION_FILTER_COLOR emColor);
		IRESULT
		LightEngineSetDichroic(LED_COLOR ledColor);

		// Stage Command/Query Interface
		NanoStageLimits					GetStageLimits					();
		IRESULT							EnableAxis						(StageAxisType nAxisType);
		ISTATE		 					IsAxisEnabled					(StageAxisType nAxisType);
		double							GetAxisPosition					(StageAxisType nAxisType);
        NanoCoordinate					GetEncoderPosition				();
		NanoCoordinate					GetStagePosition				();
		NanoCoordinate					GetSafePosition					();
		NanoCoordinate					GetParkingPosition				();
		ISTATE							IsStageSafe						();
		IRESULT							MoveToSafePosition				();
		IRESULT							MoveHome						();
		IRESULT							MoveAbsolute					(StageAxisType axisType, double axisPosition);
		IRESULT							MoveAbsolute					(MoveAxisType nDirType, double x, double y, double z);
		IRESULT							MWait							(StageAxisType axisType);

        // NDA Commands
		IRESULT							CartridgeIsDetected				();

		IRESULT							SetupCamera						(CameraParams input);
		IRESULT							SetupAcquire					(AcquireParams input);
		IRESULT							SetupFocus						(AutoFocusParams input);
		IRESULT							Acquire							(double x, double y, double z, AcquireResults results);
		IRESULT							Focus							(double zMin, double zMax, AutoFocusResults results);
	}



	public enum MoveType
	{
		Absolute	= 1,
		Relative	= 2
	}
	/// <summary>
	/// Values are plain codes, not bit flags: XY is 3, which equals X|Y, but XYZ is 5, which equals
	/// X|Z, so combinations must be compared with == and never tested bitwise.
	/// </summary>
	public enum MoveAxisType
	{
		X			= 1,
		Y			= 2,
		XY			= 3,
		Z			= 4,
		XYZ			= 5,
		ALL_AXES	= XYZ,
		All = XYZ,
		MoveBOTHAxes = XY,
		Focus = Z,
		ALL = XYZ // the service tool's (026) name
	}
	/// <summary>
	/// Z here is 3 while MoveAxisType.Z is 4, so casting a value from one axis enum to the other
	/// misaligns Z.
	/// </summary>
	public enum StageAxisType
	{
		X			= 1,
		Y			= 2,
		Z			= 3
	}
	/// <summary>
	/// Zero is OK, so default(IRESULT) reads as success. Negative values are failures, with the
	/// per-axis bounds errors from -7 to -5, and positive values report a state other than success,
	/// such as no cartridge.
	/// </summary>
	public enum IRESULT
	{
		OutOfBoundsError		= -8,
		XOutOfBoundsError		= -7,
		YOutOfBoundsError		= -6,
		ZOutOfBoundsError		= -5,
		DoorSensorError			= -4,
		DoorLockError			= -3,
		EncoderError			= -2,
		FAIL					= -1,
		OK						= 0,
		CartridgeNotDetected	= 1,
		BarcodeNotRead			= 2,
		NO						= 3,
		INTERNAL_ERROR			= FAIL,
		IRESULT_OK				= OK,
		Ok = OK,
		IR_OK = OK,
		IRES_OK = OK,
		ERROR_OK = OK,
		R_OK = OK,
		R_ERROR = FAIL,
		FAILED = FAIL,
		SUCCESS = OK, NOERROR = OK, ERR_INVALID_PARAM = OutOfBoundsError // the service tool's (026, 035) names
	}
	/// <summary>
	/// Follows the IRESULT sign convention: -1 for a failed query, 0 for no and 1 for yes;
	/// default(ISTATE) is NO.
	/// </summary>
	public enum ISTATE
	{
		FAIL			= -1,
		NO				= 0,
		YES				= 1,
		FAILED = FAIL,
		OFF = NO,
		ON = YES,
		TRUE = YES
	}
}
