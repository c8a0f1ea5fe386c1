/*
 * Simulates the scanner without hardware: connection, power meter and light engine calls return OK
 * with constant readings, while stage position, camera geometry and acquisition are modelled in
 * memory. The stage position lives in the shared NanoStageSim, which MoveAbsolute, Acquire and
 * Focus write and the position getters read. Acquire fills each channel's caller-owned 16-bit
 * buffer with a synthetic striped noise image whose brightness peaks when Z is at the cartridge
 * surface, or, once after TriggerImageReuse, with copies of supplied images. SetupCamera,
 * SetupAcquire and SetupFocus should precede Acquire and Focus, since they supply binning,
 * per-channel exposure times and the focus step. Every simulated delay goes through
 * NanoStageSim.SimulateHardwareTime, so the SimulationKey can shorten or skip it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using nCounterHW.Shared.Types;

using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;

namespace TalviTo.DigitalAnalyzer.IC2
{
	public class NanoScannerSim : NanoScanner
	{
		private NanoStageSim		m_StageSim;
		private NanoStageLimits		m_StageLimits;
		private int					m_Binning;
		private int					m_CameraH;
		private int					m_CameraW;
		private double				m_CartSurfZ;
		/// <summary>
		/// Last non-NaN Z passed to Acquire; AcquireSim uses it as the image Z when a later Acquire
		/// passes NaN.
		/// </summary>
		private double				m_LastAcqZ;
		private AcquireParams		m_AcquireParams;
		/// <summary>
		/// Source of pixel values for the synthetic image; AcquireSim resets its range for each
		/// channel.
		/// </summary>
		private NanoRandom			m_AcquireRnd;
		/// <summary>
		/// Six barcode slots filled by SimBarcodes, slot n-1 for the number n given in the file.
		/// </summary>
		private string[]			m_Barcodes;
		private string				m_SimFolderBase;
		private string				m_LogFolder;
		private SimulationKey		m_SimKey;
		private NanoErrorHelper		m_ErrorHelper;
		private ReuseImageTrigger	m_ReuseImageTrigger;

		// Constructor
		public NanoScannerSim(string sDataPath, string sLogPath)
		{
			// The key created here is replaced by Apply(config), which also hands the new key to
			// the stage simulation so both share it.
			m_SimKey				= new SimulationKey();
			m_StageSim				= new NanoStageSim(m_SimKey);
			m_StageLimits			= new NanoStageLimits();
			// These limits are only reported through GetStageLimits; the move methods below do not
			// check them.
			m_StageLimits.XLimit.Lower = 0.0;
			m_StageLimits.XLimit.Upper = 500100.0;
			m_StageLimits.YLimit.Lower = 0.0;
			m_StageLimits.YLimit.Upper = 500200.0;
			m_StageLimits.ZLimit.Lower = 0.0;
			m_StageLimits.ZLimit.Upper = 5300.0;
			m_StageSim.Now			= new NanoCoordinate();
			m_Binning				= 1;
			// Default frame of 1344 x 1024 pixels, used until Apply copies the configured
			// field-of-view size.
			m_CameraH				= 1024;
			m_CameraW				= 1344;
			m_CartSurfZ				= 2100.0;
			// Starting at the surface means a first Acquire with NaN Z renders the brightest
			// image, since zDist is 0 in AcquireSim.
			m_LastAcqZ				= m_CartSurfZ;
			m_AcquireParams			= null;
			m_AcquireRnd			= new NanoRandom();
			m_Barcodes				= new string[6];
			m_SimFolderBase			= sDataPath;
			m_LogFolder				= sLogPath;
			m_ErrorHelper			= new NanoErrorHelper();
			m_ErrorHelper.InitError();

			m_ReuseImageTrigger		= new ReuseImageTrigger();
			
		}

		#region (*) Helper Methods

		public string					Error				{ get { return m_ErrorHelper.Error; } }
		public string					ErrorDescHW			{ get { return m_ErrorHelper.ErrorDescHW; } }
		public nCounterHW.Shared.Types.RESULT
										ErrorCode			{ get { return m_ErrorHelper.ErrorCode; } }
		public ErrorRecoveryLevel		ErrorLevel			{ get { return m_ErrorHelper.ErrorLevel; } }
		
		public NanoStageSim				StageSim			{ get { return m_StageSim; } }

		/// <summary>
		/// Appends a timestamped line to a daily file named month-day-year.txt, opening and closing
		/// the file on each call. The folder string is concatenated directly, so it needs a
		/// trailing separator. A failure is recorded in Error and returned as FAIL instead of
		/// thrown.
		/// </summary>
		private IRESULT
		Log(string sMessage)
		{
			System.DateTime currentTime		= System.DateTime.Now;
			string sLogName					= string.Format("{0}{1}-{2}-{3}.txt", m_LogFolder,
															 currentTime.Month, currentTime.Day,
															 currentTime.Year);
			try
			{
				using (StreamWriter sw = new StreamWriter(sLogName, append: true))
				{
					sw.WriteLine(string.Format("{0}, {1}", currentTime, sMessage));			// Log buffered
				}																			//   to file
			}
			catch (Exception ex)
			{
				m_ErrorHelper.Error			= "Failed log message: " + ex.Message;
				return IRESULT.FAIL;
			}

			return IRESULT.OK;
		}																						// Log
		
		#endregion (*) Helper Methods


		#region (*) Interface Methods

		// Query Interface
		public bool
		IsConnected()
		{
			return true;
		}
		
		public bool
		IsCameraAlive()
		{
			return true;
		}

		public IRESULT
		ResetCamera()
		{
			return IRESULT.OK;
		}

		public void
		Apply(NanoScannerConfig config)
		{
			m_CameraH					= config.Fov.Image.Height;
			m_CameraW					= config.Fov.Image.Width;
			m_SimKey					= config.Simulation;
			m_StageSim.Apply(config.Simulation);
		}							//Apply

		// Configuration and Observable Services Interface
		public IRESULT
		UpdateMetaDataCache()
		{
			return IRESULT.OK;
		}

		/// <summary>
		/// The Error, ErrorDescHW, ErrorCode and ErrorLevel properties read from the same helper,
		/// so whatever the mapping stores is what callers see afterwards.
		/// </summary>
		public void
		ApplySystemErrorCode(RESULT result)
		{
			m_ErrorHelper.MapErrorToRecovery(result);
		}																						// ApplySystemErrorCode

		public string
		GetVersion()
		{
			return "EmptyShell";
		}						// GetVersion
		
		/// <summary>
		/// Hands out the simulator's own instance, so a caller's edits change the limits later
		/// callers see; Clone gives a separate instance.
		/// </summary>
		public NanoStageLimits
		GetStageLimits()
		{
			return m_StageLimits;
		}																						// GetStageLimits

		public NanoScannerIC.ConnectPersistance
		GetConnectPersistance()
		{
			return new NanoScannerIC.ConnectPersistance();
		}																						// GetConnectPersistance

		public void
		Apply(NanoScannerIC.ConnectPersistance persistance)
		{
		}				// Apply

		// Power Meter Services Interface
		#region Power Meter Services Interface

		public IRESULT
		SetPowerMeterAmbient()
		{
			return IRESULT.OK;
		}


		public IRESULT
		GetPowerMeterCalDate(out string sCalDate)
		{
			sCalDate						= "20150225";
			return IRESULT.OK;
		}

		public IRESULT
		GetPowerMeterSerialNumber(out string sSerialNumber)
		{
			sSerialNumber					= "1234";
			return IRESULT.OK;
		}

		public IRESULT
		GetPowerMeterReading(LED_COLOR ledColor, out int powerInNanowatts)
		{
			powerInNanowatts				= 1;
			return IRESULT.OK;
		}

		#endregion Power Meter Services Interface

		// Light Engine Service Interface
		#region Light Engine Service Interface

		public IRESULT
		LightEngineIsPowerOn()
		{
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineIsPowerOff()
		{
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineIsReady()
		{
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineEnable(bool bOn)
		{
			return IRESULT.OK;
		}

		public double
		LightEngineGetAge()
		{
			return 0.0;
		}

		public IRESULT
		LightEngineAgeReset()
		{
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineTurnOff()
		{
			return IRESULT.OK;
		}

		/// <summary>
		/// Blocks for the channel's exposure time, truncated to whole milliseconds, shortened or
		/// skipped by the simulation key's scan speed settings.
		/// </summary>
		public IRESULT
		LightEngineBleach(ChannelParams channel)
		{
			// Simulate the acquisition time
			m_StageSim.SimulateHardwareTime((int)(channel.exposureTime));
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineTurnOnLed(LED_COLOR ledColor)
		{
			return IRESULT.OK;
		}

		public double
		LightEngineGetTemperature()
		{
			return 0.0;
		}

		public double
		LightEngineGetTemperature(LED_COLOR ledColor)
		{
			return 0.0;
		}

		/// <summary>
		/// Each LED gets its own constant, so the three outputs can be told apart.
		/// </summary>
		public IRESULT
		LightEngineGetTemperature(out double tempBlueC, out double tempGreenC, out double tempRedC)
		{
			tempBlueC						= 20.1;
			tempGreenC						= 20.2;
			tempRedC						= 20.3;
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineSetIntensityLed(LED_COLOR ledColor, byte ledIntensity)
		{
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineGetExcitationFilterColor(out EXCITATION_FILTER_COLOR	color)
		{
			color							= (EXCITATION_FILTER_COLOR)0;
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineGetEmissionFilterColor(out EMISSION_FILTER_COLOR color)
		{
			color							= (EMISSION_FILTER_COLOR)0;
			return IRESULT.OK;
		}

		public IRESULT
		LightEngineSetFilterColors(EXCITATION_FILTER_COLOR excitationColor, EMISSION_FILTER_COLOR emissionColor)
		{
			return IRESULT.OK;
		}                                                                     

		public IRESULT
		LightEngineSetDichroic(LED_COLOR ledColor)
		{
			return IRESULT.OK;
		}
		#endregion Light Engine Service Interface

		// Stage Command/Query Interface
		#region (*) Stage Interface

		private NanoMotorLimit
		AxisGetLimits(StageAxisType nAxisType)
		{
			// Returns the limit object held by m_StageLimits itself; an axis value other than X, Y
			// or Z gives null.
			if (nAxisType == StageAxisType.X)				return m_StageLimits.XLimit;
			else if (nAxisType == StageAxisType.Y)			return m_StageLimits.YLimit;
			else if (nAxisType == StageAxisType.Z)			return m_StageLimits.ZLimit;
			else																			return null;
		}																						// AxisGetLimits

		private IRESULT
		AxisQueryLimits()
		{
			return IRESULT.OK;
		}																						// AxisQueryLimits

		public IRESULT
		EnableAxis(StageAxisType nAxisType)
		{
			return IRESULT.OK;
		}

		public double
		GetAxisPosition(StageAxisType nAxisType)
		{
			// Reads the shared stage position; axis values other than X, Y or Z give 0.0 rather
			// than an error.
			if (nAxisType == StageAxisType.X)				return m_StageSim.Now.X;
			else if (nAxisType == StageAxisType.Y)			return m_StageSim.Now.Y;
			else if (nAxisType == StageAxisType.Z)			return m_StageSim.Now.Z;
			else																			return 0.0;
		}
        
        public NanoCoordinate
        GetEncoderPosition()
        {
            // Returns a new default coordinate on each call, independent of the simulated
            // position.
            return new NanoCoordinate();
        }                                                  

        public NanoCoordinate
		GetSafePosition()
		{
			return new NanoCoordinate(5000, 5000, -2000);
		}
		
		public NanoCoordinate
		GetParkingPosition()
		{
			return new NanoCoordinate(0, 0, 0);
		}

		public NanoCoordinate
		GetStagePosition()
		{
			return new NanoCoordinate(m_StageSim.Now);
		}

		public ISTATE
		IsAxisEnabled(StageAxisType nAxisType)
		{
			return ISTATE.YES;
		}

		public ISTATE
		IsStageSafe()
		{
			// Reports not safe whatever the position, and MoveToSafePosition leaves the stage
			// where it is.
			return ISTATE.NO;
		}

		public IRESULT
		MoveToSafePosition()
		{
			return IRESULT.OK;
		}

		public IRESULT
		MoveHome()
		{
			return IRESULT.OK;
		}

		public IRESULT
		MoveAbsolute(StageAxisType axisType, double axisPosition)
		{
			// Positions change at once, with no limit check or travel time, so MWait has nothing
			// to wait for.
			if (axisType == StageAxisType.X)			m_StageSim.Now.X = axisPosition;
			else if (axisType == StageAxisType.Y)		m_StageSim.Now.Y = axisPosition;
			else if (axisType == StageAxisType.Z)		m_StageSim.Now.Z = axisPosition;
			else														return IRESULT.FAIL;

			return IRESULT.OK;
		}

		public IRESULT
		MoveAbsolute(MoveAxisType nDirType, double x, double y, double z)
		{
			// Alias names land in these branches by value: ALL, All and ALL_AXES take the XYZ
			// branch, MoveBOTHAxes the XY branch and Focus the Z branch. Any other value returns
			// FAIL without moving.
			if (nDirType == MoveAxisType.XYZ)			{ m_StageSim.Now.X = x; m_StageSim.Now.Y = y; m_StageSim.Now.Z = z; }
			else if (nDirType == MoveAxisType.XY)		{ m_StageSim.Now.X = x; m_StageSim.Now.Y = y; }
			else if (nDirType == MoveAxisType.X)		  m_StageSim.Now.X = x;
			else if (nDirType == MoveAxisType.Y)		  m_StageSim.Now.Y = y;
			else if (nDirType == MoveAxisType.Z)		  m_StageSim.Now.Z = z;
			else														return IRESULT.FAIL;

			return IRESULT.OK;
		}

		public IRESULT
		MWait(StageAxisType axisType)
		{
			return IRESULT.OK;
		}

		#endregion (*) Stage Interface		


		// NDA commands
		private void
		SimBarcodes()
		{
			string sBarcodeFile		= m_SimFolderBase + "SimBarcodes.txt";

			for (int i = 0; i < 6; i++)
			{
				// All slots are cleared first, so a missing file leaves six empty strings.
				m_Barcodes[i]		= "";
			}

			// A bad number, an n outside 1 to 6 or a line without a comma throws, and the catch
			// ends reading there: slots filled by earlier lines stay, and later lines are skipped.
			try
			{
				if (File.Exists(sBarcodeFile))
				{
					StreamReader sr = new StreamReader(sBarcodeFile);
					string sLine	= null;
					while ((sLine = sr.ReadLine()) != null)
					{
						string[] ss	= sLine.Split(',');
						int n		= Convert.ToInt32(ss[0]);
						m_Barcodes[n-1] = ss[1];
					}
					sr.Close();
				}
			}
			catch
			{
                // ignore - use default barcodes
            }
		}																						// SimBarcodes
		
		public IRESULT
		CartridgeIsDetected()
		{
			return IRESULT.OK;
		}


					
		public IRESULT
		SetupCamera(CameraParams input)
		{
			m_Binning				= input.binning;
			return IRESULT.OK;
		}
		
		public IRESULT
		SetupAcquire(AcquireParams input)
		{
			m_AcquireParams			= input;
			return IRESULT.OK;
		}
		
		public IRESULT
		SetupFocus(AutoFocusParams input)
		{
			m_StageSim.FocusParams	= input;
			return IRESULT.OK;
		}

		public IRESULT
		Acquire(double x, double y, double z, AcquireResults results)
		{
			// A pending reuse trigger takes precedence over the synthetic image, and AcquireSimFov
			// consumes it.
			if (m_ReuseImageTrigger.Triggered)
			{
				AcquireSimFov(results);
			}
				
			else
			{
				AcquireSim(results, z);
			}
			
			// NaN Z means keep the current Z: neither m_LastAcqZ nor the stage Z changes, and the
			// synthetic image uses the previous Z.
			if (!Double.IsNaN(z))
			{
				m_LastAcqZ			= z;
			}
			
			// The stage moves only after the images are filled, so during AcquireSim it still
			// reports the old position; image results are not checked and the call returns OK.
			m_StageSim.Now.X		= x;
			m_StageSim.Now.Y		= y;
			m_StageSim.Now.Z		= Double.IsNaN(z) ? m_StageSim.Now.Z : z;
			
			return IRESULT.OK;
		}

		/// <summary>
		/// Arms a one-shot copy for the next Acquire. The list needs an entry per result channel,
		/// in the same order, each pointing at a full frame of 16-bit pixels that stays valid until
		/// that Acquire runs.
		/// </summary>
		public void
		TriggerImageReuse(List<IntPtr> channelImageData)
		{
			m_ReuseImageTrigger.Triggered		= true;
			m_ReuseImageTrigger.ChannelImageData = channelImageData;
		}
		
		private unsafe void
		AcquireSimFov(AcquireResults results)
		{
			Stopwatch watch			= new Stopwatch();

			for (int iChn = 0; iChn < results.channelResultsList.Count; iChn++)
			{
				watch.Reset();

				ChannelResults cRes			= results.channelResultsList[iChn];
				UInt16* pPsn0				= (UInt16*)cRes.destination.ToPointer();
				UInt16* pPsn1				= (UInt16*)(m_ReuseImageTrigger.ChannelImageData[iChn]).ToPointer();

				int width					= m_CameraW;
				int height					= m_CameraH;
				int iCol, iRow;

				bool bDiff					= false;
				UInt16* pPsn0c				= pPsn0;
				UInt16* pPsn1c				= pPsn1;
				// Compares only the first width/2 pixels, e.g. 672 for a 1344-wide frame. The full
				// frame is copied only when one of them differs, so a destination already matching
				// in that span is left as it is.
				for (iCol = width/2; iCol > 0; iCol--)
				{
					if (*pPsn0c++ != *pPsn1c++)
					{
						bDiff				= true;
						break;
					}
				}
				if (bDiff)
				{
					// Copies m_CameraW * m_CameraH pixels with no binning division, so the
					// destination must hold the full unbinned frame.
					for (iRow = height*width; iRow > 0; iRow--)
					{
						*pPsn0++		= *pPsn1++;
					}
				}

				SimulateExposureTime(watch, iChn);
			}

			watch.Stop();
			// Clearing the flag here makes the reuse apply to one Acquire only.
			m_ReuseImageTrigger.Triggered			= false;
		}
		
		private unsafe void
		AcquireSim(AcquireResults results, double z)
		{
			Stopwatch watch			= new Stopwatch();

			int minScore			= 200;
			int minNoise			= 50;
			int maxScore			= minScore + 1;
			int pixelStripeW		= 2;

			// Compute best F(z), a Guassian function which depends upon the stage's current Z-position
			// relative to the cartridge surface.

			double tz				= Double.IsNaN(z) ? m_LastAcqZ : z;
			// Worked numbers: at zDist 0, minScore becomes 300 and maxScore 450. At zDist 1 the
			// wide curve still gives 98 but the narrow one only 4, so the range is 298 to 352. Far
			// from the surface it falls to 200 to 250.
			double zDist			= tz - m_CartSurfZ;
			double zSigmaS			= 5.0;			// curve shape for background signal
			double zBgSig			= 100.0;		// max background signal
			minScore				+= (int)(zBgSig*Math.Exp(-0.5*zDist*zDist/zSigmaS/zSigmaS));

			double zSigmaN			= 0.4;			// curve shape for target signal
			double zBgNoise			= 100.0;		// max target signal
			maxScore				= minScore + minNoise + (int)(zBgNoise*Math.Exp(-0.5*zDist*zDist/zSigmaN/zSigmaN));
			// The caps keep both bounds within 12-bit pixel values and keep minScore below
			// maxScore.
			if (maxScore > 4095)
			{
				maxScore			= 4095;
			}
			if (minScore > 4095)
			{
				minScore			= 4094;
			}					

			int iChn				= 0;

			foreach (ChannelResults cRes in results.channelResultsList)
			{
				watch.Reset();

				// Binning divides the frame; e.g. binning 2 turns 1344 x 1024 into 672 x 512
				// pixels, which is what the destination buffer must hold.
				int width			= m_CameraW/m_Binning;
				int height			= m_CameraH/m_Binning;
				UInt16* pPsn		= (UInt16*)cRes.destination.ToPointer();
				// Each channel starts from the midpoint of the range, 375 at zDist 0.
				UInt16 val			= (UInt16)((minScore + maxScore) / 2);
				m_AcquireRnd.SetRange(minScore, maxScore);

				for (int iPsn = height*width; iPsn > 0; iPsn--)
				{
					// A new random value is drawn only when iPsn + val is even, and otherwise the
					// previous value is written again, so values repeat in short runs and form the
					// stripes.
					if ((iPsn + val)%pixelStripeW == 0)
					{
						val				= (UInt16)m_AcquireRnd.GetUniformBounded();
					}
					*pPsn++				= val;
				}

				SimulateExposureTime(watch, iChn);
				iChn++;
			}

			watch.Stop();
		}

		/// <summary>
		/// Waits for the channel's exposure time minus the milliseconds the stopwatch reports, and
		/// skips the wait when that is zero or less. With no AcquireParams, no channelParams or a
		/// null entry, it returns without waiting. channelParams is indexed by channel position, so
		/// it needs at least as many entries as the results list.
		/// </summary>
		private void
		SimulateExposureTime(Stopwatch watch, int iChn)
		{
			if (m_AcquireParams != null)
			{
				if (m_AcquireParams.channelParams != null)
				{
					ChannelParams cp	= m_AcquireParams.channelParams[iChn];
					if (cp != null)
					{
						int srcTimeMS		= (int)cp.exposureTime;
						int waitMS			= srcTimeMS - (int)watch.ElapsedMilliseconds;
						if (waitMS > 0)
						{
							m_StageSim.SimulateHardwareTime(waitMS);
						}
					}
				}
			}
		}

		public IRESULT
		Focus(double zMin, double zMax, AutoFocusResults results)
		{
			// The sweep needs SetupFocus to have set the step size and exposure; on success the
			// stage Z moves to the best slice's Z, and on FAIL it stays where it was.
			IRESULT iRes		= m_StageSim.Focus(zMin, zMax, results);
			if (iRes == IRESULT.OK)
			{
				m_StageSim.Now.Z		= results.sliceArray[results.bestScoreIndex].z;
			}

			return iRes;
		}

		#endregion (*) Interface Methods
	}
}
