namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using TalviTo.IO;

	// --------------------------------------------------------------------------------
	/// <summary>
	/// Configuration settings for the Find Lane Centers workflow
	/// </summary>
	/// <returns>
	/// None
	/// </returns>
	// --------------------------------------------------------------------------------
	public class NanoLaneCentersConfig
	{
		private NanoCoordinate		m_SlotPosition1;

		/// <summary>
		/// The prompt settings are ints rather than bools. Each one reads 0 until it is assigned.
		/// </summary>
		private int					m_PromptAcceptInitialLaneCenter;
		private int					m_PromptAcceptLaneCenter;
		private int					m_PromptUpdateConfiguration;
		
		private bool				m_GlossySurface;
		/// <summary>
		/// Defaults to 0, and GlossySurface defaults to false. Both keep these values until a
		/// caller sets them.
		/// </summary>
		private int					m_GlossyExpTime;

		// ---------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// <returns></returns>
		// ---------------------------------------
		public NanoLaneCentersConfig()
		{
			// Created here so SlotPosition1 is non-null on a new instance. The setter can still
			// replace it with null.
			m_SlotPosition1 = new NanoCoordinate();
		}

		// ------------------------------------
		/// <summary>
		/// Should the user be prompted before saving the initial lane center
		/// positions
		/// </summary>
		// ------------------------------------
		[XmlNanoUserHidden]
		public int PromptAcceptInitialLaneCenter
		{
			get { return m_PromptAcceptInitialLaneCenter; }
			set { m_PromptAcceptInitialLaneCenter = value; }
		}

		// ------------------------------------
		/// <summary>
		/// Should the user be prompted before saving the lane center
		/// positions
		/// </summary>
		// ------------------------------------
		[XmlNanoUserHidden]
		public int PromptAcceptLaneCenter
		{
			get { return m_PromptAcceptLaneCenter; }
			set { m_PromptAcceptLaneCenter = value; }
		}

		// ------------------------------------
		/// <summary>
		/// Should the user be prompted before updating the lane center
		/// configuration file on the SD card
		/// </summary>
		// ------------------------------------
		[XmlNanoUserHidden]
		public int PromptUpdateConfiguration
		{
			get { return m_PromptUpdateConfiguration; }
			set { m_PromptUpdateConfiguration = value; }
		}


		// ------------------------------------
		/// <summary>
		/// X and Y values for slot position 1 (fallback position)
		/// </summary>
		// ------------------------------------
		public NanoCoordinate SlotPosition1
		{
			get { return m_SlotPosition1; }
			set { m_SlotPosition1 = value; }
		}


		// ------------------------------------
		/// <summary>
		/// Is this a glossy SD card
		/// </summary>
		// ------------------------------------
		public bool GlossySurface
		{
			get { return m_GlossySurface; }
			set { m_GlossySurface = value; }
		}
		
		// ------------------------------------
		/// <summary>
		/// Exposure time used for a glossy surface
		/// </summary>
		// ------------------------------------
		public int GlossyExpTime
		{
			get { return m_GlossyExpTime; }
			set { m_GlossyExpTime = value; }
		}
	} // class
} // namespace
