/*
 * Measures the optical background of four sensor channels and reports it against expected limits.
 * DoMeasureBackground binds the workflow's BackgroundOptions and calls MeasureBias, which averages
 * repeated single-channel captures. It then loads the configured exposure times into the camera
 * parameters through ObdavoFovMolder and captures multi-channel images at successive positions.
 * The per-channel averages have the bias subtracted and are scaled by Gain over exposure time,
 * then stored in NanoBackgroundResults. NanoBackgroundOptions formats those results, and a channel
 * passes when its value is strictly below its ExpectedBkg entry.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	/// <summary>
	/// Container class for holding the results of background measurement operation
	/// </summary>
	public class NanoBackgroundResults
	{
		/// <summary>
		/// Clear resets only BkgFinal, so BiasAverage keeps its last value until a new run assigns
		/// it.
		/// </summary>
		private double m_BiasAverage;
		private NanoChannelValues m_BkgFinal;

		public NanoBackgroundResults()
		{
			m_BiasAverage = 0;
			m_BkgFinal = new NanoChannelValues();
		}

		#region Properties

		public double BiasAverage
		{
			get { return m_BiasAverage; }
			set	{ m_BiasAverage = value; }
		}

		public NanoChannelValues BkgFinal
		{
			get { return m_BkgFinal; }
			set { m_BkgFinal = value; }
		}

		#endregion

		/// <summary>
		/// reset the results container and start over
		/// </summary>
		public void Clear()
		{
			m_BkgFinal.Clear();
		}

	}

	/// <summary>
	/// container class to hold configuration of background measurement operation
	/// </summary>
	public class NanoBackgroundConfig
	{
		protected NanoCoordinate m_InitialPosition;
		protected NanoCoordinate m_DeltaPosition;
		protected NanoIntValues m_ExposureTimes;
		protected NanoChannelValues m_ExpectedBkg;
		protected int m_BiasCount;
		protected int m_BiasExposureTime;
		protected int m_NumberOfPositions;
		protected double m_Gain;
		protected int m_PromptAcceptImage;

		public NanoBackgroundConfig()
		{
			m_InitialPosition = new NanoCoordinate(0,0,0);
			m_DeltaPosition = new NanoCoordinate(5,5,0);
			// These per-channel exposure times become the divisor in the final scaling step, so
			// each entry must be non-zero. They are indexed in the Fov channel order.
			m_ExposureTimes = new NanoIntValues(new int[] { /* Sensor channel count = 4 */ 999, 999, 999, 999});
			m_ExpectedBkg = new NanoChannelValues(new double[] {0.09, 0.09, 0.09, 0.09});
			m_BiasCount = 6;
			m_BiasExposureTime = 1;
			// With the default delta of (5,5,0) and no rejected images, three accepted captures
			// land at (0,0,0), (5,5,0) and (10,10,0).
			m_NumberOfPositions = 3;
			m_Gain = 3.75;
			// Any value above zero asks the user to accept each captured image before it is
			// counted.
			m_PromptAcceptImage = 1;
		}

		#region Properties

		[XmlNanoUserHidden()]
		public NanoChannelValues ExpectedBkg
		{
			get { return m_ExpectedBkg; }
			set { m_ExpectedBkg = value; }
		}

		public int NumberOfPositions
		{
			get { return m_NumberOfPositions; }
			set { m_NumberOfPositions = value; }
		}

		public NanoCoordinate InitialPosition
		{
			get { return m_InitialPosition; }
			set { m_InitialPosition = value; }
		}

		public NanoCoordinate DeltaPosition
		{
			get { return m_DeltaPosition; }
			set { m_DeltaPosition = value; }
		}

		public NanoIntValues ExposureTimes
		{
			get { return m_ExposureTimes; }
			set { m_ExposureTimes = value; }
		}

		[XmlNanoUserHidden()]
		public int BiasCount
		{
			get { return m_BiasCount; }
			set { m_BiasCount = value; }
		}

		[XmlNanoUserHidden()]
		public int BiasExposureTime
		{
			get { return m_BiasExposureTime; }
			set { m_BiasExposureTime = value; }
		}

		[XmlNanoUserHidden()]
		public double Gain
		{
			get { return m_Gain; }
			set { m_Gain = value; }
		}

		[XmlNanoUserHidden()]
		public int PromptAcceptImage
		{
			get { return m_PromptAcceptImage; }
			set { m_PromptAcceptImage = value; }
		}

		#endregion

	}

	public class NanoBackgroundOptions
	{

		private NanoBackgroundConfig m_Config;
		private string m_Error;
		private NanoBackgroundResults m_Results;

		public NanoBackgroundOptions()
		{
			m_Config = new NanoBackgroundConfig();
			m_Results = new NanoBackgroundResults();
		}

		#region Properties

		/// <summary>
		/// Only GetResultsForDisplay sets this, when there is nothing to report.
		/// </summary>
		public string Error
		{
			get { return m_Error; }
		}
		public NanoBackgroundConfig Config
		{
			get { return m_Config; }
			set { m_Config = value; }
		}

		public NanoBackgroundResults Results
		{
			get { return m_Results; }
			set { m_Results = value; }
		}

		#endregion

		public void Clear()
		{
			ClearResults();
		}

		public void ClearResults()
		{
			m_Results.Clear();
		}

		/// <summary>
		/// Returns null and sets Error when results or expected values are missing. Otherwise it
		/// builds one NanoWorkflowResult per channel index 0..3, casting the index to ChannelColor
		/// to form the key, such as "Background" plus the color name.
		/// </summary>
		public ArrayList GetResultsForDisplay()
		{
			ArrayList l = new ArrayList();

			string resultKey = "";
			double value;
			double expected;
			NanoWorkflowResult wr = null;

			if (m_Results == null || m_Config.ExpectedBkg == null || m_Config.ExpectedBkg.Count == 0)
			{
				m_Error = String.Format("No results to report");
				return null;
			}

			for (int ch = 0; ch < 4; ch++)
			{
				//fill in the workflow result
				TalviTo.IO.Constants.ChannelColor color = (TalviTo.IO.Constants.ChannelColor)ch;
				resultKey = String.Format("Background{0}", color);
				value = m_Results.BkgFinal[ch];
				expected = m_Config.ExpectedBkg[ch];

				wr = new NanoWorkflowResult(resultKey);
				wr.ValueComputed = value.ToString("0.000");
				wr.ValueExpected = expected.ToString("0.000");
				// The comparison is strict: a computed 0.085 against an expected 0.090 passes,
				// while exactly 0.090 fails.
				wr.PassSpecification = (value < expected);		//evaluate against the spec

				l.Add(wr);
			}

			return l;
		}

		/// <summary>
		/// Produces one comma-separated line in Blue, Green, Yellow, Red order, each value with
		/// three decimals.
		/// </summary>
		public string GetResults()
		{
			return String.Format("{0:0.000},{1:0.000},{2:0.000},{3:0.000}",
				m_Results.BkgFinal.Blue, m_Results.BkgFinal.Green, m_Results.BkgFinal.Yellow, m_Results.BkgFinal.Red);
		}

	}

	/// <summary>
	/// Holds the AcquireParams the converter derives for one FovKey. Init must return true before
	/// the setters or GetParams are used, and Init returns false when the converter yields null.
	/// </summary>
	public class ObdavoFovMolder
	{
        private FovKey m_Fov;
		private AcquireParams m_Params;
		private ObdavoParamsConverter m_Converter;

		public ObdavoFovMolder()
		{
			m_Converter = new ObdavoParamsConverter();
			m_Fov = null;
			m_Params = null;
		}

        public bool Init(FovKey fov)
		{
			m_Fov = fov;
			m_Params = m_Converter.GetAcquire(fov);
			return !(null == m_Params);
		}

		/// <summary>
		/// Each overload reads its input by the channel's position in Fov.Channels and writes it to
		/// the channelParams slot named by that channel's Order. Input order therefore follows the
		/// Fov's channel list, not the parameter list.
		/// </summary>
		public void SetExposureTimes(List<int> times)
		{
            for (int i = 0; i < m_Fov.Channels.Length; i++)
            {
                int time = times[i];
                m_Params.channelParams[m_Fov.Channels[i].Order].exposureTime = time;
            }
		}

		public void SetExposureTimes(NanoIntArray times)
		{
            for (int i = 0; i < m_Fov.Channels.Length; i++)
			{
				int time = times[i];
                m_Params.channelParams[m_Fov.Channels[i].Order].exposureTime = time;
			}
		}

		public void SetExposureTimes(int[] times)
		{
			for (int i = 0; i < m_Fov.Channels.Length; i++)
			{
				int time = times[i];
				m_Params.channelParams[m_Fov.Channels[i].Order].exposureTime = time;
			}
		}

		public void SetExposureTimes(SortedList times)
		{
			for (int i = 0; i < m_Fov.Channels.Length; i++)
			{
				TalviTo.IO.Constants.ChannelColor color = m_Fov.Channels[i].Color;
				// The value is looked up by ChannelColor key and unboxed. A missing color yields
				// null, and the cast to int then throws.
				int time = (int)times[color];
				m_Params.channelParams[m_Fov.Channels[i].Order].exposureTime = time;
			}
		}

		public void SetIntensity(byte intensity)
		{
            // Sets every entry in channelParams, not only those referenced by the Fov's channels.
            for (int i = 0; i < m_Params.channelParams.Count; i++)
			{
				m_Params.channelParams[i].ledIntensity = intensity;
			}
		}

		public AcquireParams GetParams()
		{
			return m_Params;
		}

	}

	/// <summary>
	/// logic to perform the background measurement operation
	/// </summary>
	public class NanoBackgroundLogic : NanoWorkflowLogicBase
	{
		//for internal calcs
		private double m_BiasAvg;
		/// <summary>
		/// Accumulates per-channel sums during a run and then holds the final values. After a run,
		/// Results.BkgFinal refers to this same object, so a later ClearResults on those options
		/// clears it too.
		/// </summary>
		private NanoChannelValues m_Background;
		private NanoBackgroundOptions m_Options;

		public NanoBackgroundLogic(NanoWorkflowHelper helper) : base (helper)
		{
			m_Type = NanoWorkflowType.MeasureBackground;
			m_BiasAvg = 0;
			m_Background = new NanoChannelValues();
			m_Options = null;
		}

		#region Background Measurement

		/// <summary>
		/// execute the background measurement operation
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public NanoReturnState DoMeasureBackground(NanoWorkflow options)
		{
			//bind
			m_Options = options.BackgroundOptions;
			string msg = null;

			try
			{
				Apply(options);

				// The header's first four fields match GetLogLineBase; the four intensity columns
				// follow.
				CreateLog("4Channel");
				//create the log header
				m_WorkflowLog.Append("Type,X,Y,Z,BlueAvgInt,GreenAvgInt,YellowAvgInt,RedAvgInt,");

				//clear previous results
				options.BackgroundOptions.ClearResults();

				//get the bias value for bias correction
                if (!MeasureBias())
                {
                    return NanoReturnState.Failure;
                }

				//set up exposure times
				//get current fov keys from the active configuration here
                FovKey fov = m_Helper.Controller.Config.Fov;

                //copy the parameters
                ObdavoFovMolder molder = new ObdavoFovMolder();
				molder.Init(fov);
				molder.SetExposureTimes(m_Options.Config.ExposureTimes);
				m_Helper.Controller.ImageController.Obdavo.SetParams(molder.GetParams());

				//move to the initial position
                NanoCoordinate POS = (NanoCoordinate)m_Options.Config.InitialPosition.Clone();
				m_Helper.Controller.MoveSafeTo(POS, true);

				//measure background optical intensity at the expected cartridge locations
				int attempt = 0;
				int measure = 0;
                while (measure < m_Options.Config.NumberOfPositions)
                {
                    NanoCoordinate curpos = new NanoCoordinate(POS);
                    m_WorkflowStatus.Value = String.Format("Attempt={0}, Acquiring background at position {1}", attempt + 1,
                        NanoWorkflowHelper.ToCoordStr(curpos));
                    Post(m_WorkflowStatus.Value);

                    attempt++;
                    // Advancing before the capture means a rejected image still moves the next
                    // attempt to a new position.
                    POS.Add(m_Options.Config.DeltaPosition);

                    NanoAcquireResults results = m_Helper.Controller.ImageController.CaptureMultiChannel(curpos);
					if (null == results)
					{
						m_Error = m_Helper.Controller.ImageController.Error;
						return NanoReturnState.Failure;
					}

					if (m_Options.Config.PromptAcceptImage > 0)
					{
						//prompt user to accept image
						InputRequestedEventArgs iargs = new InputRequestedEventArgs();
						iargs.Buttons = MessageBoxButtons.YesNoCancel;
						iargs.Message = String.Format("Accept background image?");
						NanoInputResponse response = m_Helper.WaitForResponse(iargs);
						if (response == NanoInputResponse.Cancel)
						{
							return NanoReturnState.Cancel;
						}
						else if (response == NanoInputResponse.No)
						{
							// A "No" answer skips accumulation and the measure count, and also
							// skips the cancellation check below.
							continue;
						}
					}

					//create a result
					NanoImageResults imageScore = new NanoImageResults();
					msg = GetLogLineBase("Measurement", curpos);
					for (int ch = 0; ch < fov.Channels.Length; ch++)
					{
						// The average is read by the channel's Order in the results but added into
						// m_Background by position ch, matching how exposure times were loaded.
						double val = NanoWorkflowHelper.GetAverage(results, fov.Channels[ch].Order);
						m_Background[ch] += val;
						msg += String.Format(",{0:0.0}", val);
						
						//log our every image score
						imageScore.LogAvgInt(val, (TalviTo.IO.Constants.ChannelCode)ch);
					}
					Poster.PostImageScored(null, imageScore);

					m_WorkflowLog.Append(msg);
					Post(msg);
					measure++;

					// Cancellation is checked only after an accepted measurement has been logged.
					if (Poster.CancellationPending)
					{
						return NanoReturnState.Cancel;
					}
				} //while

				//compute
				for (int i = 0; i < fov.Channels.Length; i++)
				{
					// Divides by the configured count, which equals the number of accepted images.
					// With NumberOfPositions of 0 no capture happens, and 0/0 gives NaN for each
					// channel.
					m_Background[i] /= m_Options.Config.NumberOfPositions;
				}

				Post(String.Format("Computing {0} workflow results...", m_Type));
                msg = "BkgDN,NA,NA,NA";
                for (int i = 0; i < fov.Channels.Length; i++)
				{
                    // The single bias average, taken from channel 0 captures, is subtracted from
                    // every channel.
                    m_Background[i] = m_Background[i] - m_BiasAvg;
                    msg += String.Format(",{0:0.0}", m_Background[i]);
                }
                m_WorkflowLog.Append(msg);
                Post(msg);

                msg = "BkgEPMS,NA,NA,NA";
                for (int i = 0; i < fov.Channels.Length; i++)
				{
                    int expTime = m_Options.Config.ExposureTimes[i];
                    // Gain is a double, so the division is floating point. For example, an average
                    // of 1200 with a bias of 1000 leaves 200, and 200 × 3.75 / 999 ≈ 0.751. An
                    // exposure time of 0 gives infinity.
                    m_Background[i] = m_Background[i] * (m_Options.Config.Gain / expTime);
                    msg += String.Format(",{0:0.000}", m_Background[i]);
                }
                m_WorkflowLog.Append(msg);
                Post(msg);        

				m_Options.Results.BiasAverage = m_BiasAvg;
				// The results take the m_Background reference itself rather than a separate set of
				// values.
				m_Options.Results.BkgFinal = m_Background;

                Post(String.Format("Completed computing {0} workflow results", m_Type));
            }
			catch (Exception ex)
			{
				// Any exception during the run is logged against the workflow status and reported
				// as Exception rather than propagated.
				LogDoException(ex, options.Status);
				return NanoReturnState.Exception;
			}
			finally
			{
				// Runs on every exit, including the early Failure and Cancel returns, so the log
				// is always closed.
				CloseLog();
			}
            
            return NanoReturnState.Success;
		}

		private string GetLogLineBase(string lineType, NanoCoordinate pos)
		{
			// Builds the "Type,X,Y,Z" prefix with one decimal per coordinate; callers append the
			// intensity columns.
			return String.Format("{0},{1:0.0},{2:0.0},{3:0.0}", lineType, pos.X, pos.Y, pos.Z);
		}

		/// <summary>
		/// compute the camera readout bias
		/// </summary>
		/// <returns></returns>
		private bool MeasureBias()
		{
			//measure the bias
			NanoCoordinate biasPos = m_Options.Config.InitialPosition;
			// Bias uses the configured InitialPosition directly and does not step. It captures
			// BiasCount single-channel images after SetDarkMod accepts a Blue channel set with bin
			// size 1 and BiasExposureTime.
			Post(String.Format("Acquiring bias at position {0}", NanoWorkflowHelper.ToCoordStr(biasPos)));

			AcquireSet set = new AcquireSet();
			set.BinSize = 1;
			set.Color = TalviTo.IO.Constants.ChannelColor.Blue;
			set.ExpTime = m_Options.Config.BiasExposureTime;
			if (!m_Helper.Controller.ImageController.SetDarkMod(set))
			{
				m_Error = m_Helper.Controller.ImageController.Error;
				return false;
			}

			//start sweepin
			m_BiasAvg = 0;
			for (int a = 0; a < m_Options.Config.BiasCount; a++)
			{
				NanoAcquireResults results = m_Helper.Controller.ImageController.CaptureChannel(biasPos);
				if (null == results) 
				{ 
					m_Error = m_Helper.Controller.ImageController.Error;
					return false;
				}
				double val = NanoWorkflowHelper.GetAverage(results, 0);
				m_BiasAvg += val;
				string msg = String.Format("{0:0.0}", val);
                // Bias lines fill only the first intensity column, with NA in the other three, to
                // keep the column count of the header.
                m_WorkflowLog.Append(GetLogLineBase("Bias", biasPos) + "," + msg + ",NA,NA,NA");
				Post(String.Format("Bias intensity {0} = {1}", a + 1, msg));

				//log our every image score
				NanoImageResults imageScore = new NanoImageResults();
				imageScore.LogAvgInt(val);
				Poster.PostImageScored(null, imageScore);
			}
			// For example, six captures averaging 1000, 1002, 998, 1001, 999 and 1000 give a bias
			// of 1000.0. A BiasCount of 0 skips the loop, and 0/0 gives NaN.
			m_BiasAvg /= m_Options.Config.BiasCount;
			Post(String.Format("Bias average = {0:0.0}", m_BiasAvg));

			return true;
		}

		#endregion
	}
}
