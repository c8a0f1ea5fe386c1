using System;
using System.Reflection;
using System.IO;

using TalviTo.Utilities;
using TalviTo.IO;
using ConfigNDA = TalviTo.IO.ConfigNDA;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// A class to encapsulate nCounter pipeline configuration data; singleton style
	/// </summary>
	public class NanoPipelineConfig
	{
		#region Members
		/// <summary>
		/// Null until Read succeeds; Folders, Settings, Simulation, GetBindingDensity,
		/// GetLogFilePath and DeleteImage's archive path all dereference it, so they throw before a
		/// successful Read.
		/// </summary>
		private NanoScannerConfig	m_Config;
		/// <summary>
		/// Cached date that names dated log and archive folders; only AssertDateIsCurrent and Setup
		/// move it forward.
		/// </summary>
		private NanoDateTime		m_DateTime;
		private string				m_Error;
		private string				m_ComponentName;	//pipeline instance identifier
		private bool				m_DeleteImageData;

		//assembly related data
		private	string				m_RegKeyProduct;	//reg key-HK Local machine\Software\<Company>\<Product>, where Product does not include the version...
		private string				m_SoftwareVersion;
		private bool				m_AutoArchiveResults;
		private string              m_SystemType;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for NanoPipelineConfig
		/// </summary>
		public NanoPipelineConfig()
		{
			m_Config		  = null;
			m_Error			  = null;
			m_ComponentName	  = "nCounterPipeline";
			m_RegKeyProduct	  = null;
			m_SoftwareVersion = null;
			m_SystemType      = null;
			m_DateTime		  = NanoDateTime.Now;
			// Stays true unless Setup finds the Settings DeleteData value matching "Boo" exactly.
			m_DeleteImageData = true;  //default is to delete images; however scanner has key NOT to...
			m_AutoArchiveResults = true;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the last error that occurred
		/// </summary>
		public string Error
		{
			get {return m_Error;}
		}

		/// <summary>
		/// Gets the configured folder paths.
		/// </summary>
		public ConfigNDA.FoldersKey Folders
		{
			get {return m_Config.Folders;}
		}

		/// <summary>
		/// Get the settings key with configuration values.
		/// </summary>
		public ConfigNDA.SettingsKey Settings
		{
			get {return m_Config.Settings;}
		}

		/// <summary>
		/// Gets the simulation settings encapsulated in a SimKey.
		/// </summary>
		public ConfigNDA.SimulationKey Simulation
		{
			get {return m_Config.Simulation;}
		}

		/// <summary>
		/// Gets the name of this pipeline instance
		/// </summary>
		public string ComponentName
		{
			get {return m_ComponentName;}
		}

		/// <summary>
		/// Gets the registry key product value
		/// </summary>
		public string RegKeyProduct
		{
			get {return m_RegKeyProduct;}
		}

		/// <summary>
		/// Gets or sets the software version whose format is:
		/// Major.Minor.32/64/C/V/T 
		///		(C=Cartridge/Student, V=Vulcan/Production,T=Training/Lab)
		/// </summary>
		public string SoftwareVersion
		{
			get {return m_SoftwareVersion;}
			set {m_SoftwareVersion = value;}
		}

		/// <summary>
		/// Gets or sets whether MTX file should be archived to database 
		/// as opposed to left on the scanner
		/// </summary>
		public bool AutoArchiveResults
		{
			get {return m_AutoArchiveResults;}
			set {m_AutoArchiveResults = value;}
		}

		/// <summary>
		/// Gets or sets string which represents type of nCounter instrument
		/// Options are 'nCounter SPRINT Profiler' or 'nCounter Profiler'
		/// Required for instruments using Gen3ServiceClient
		/// </summary>
		public string SystemType
		{
			get { return m_SystemType; }
			set { m_SystemType = value; }
		}
		#endregion

		#region Methods--public
		/// <summary>
		/// Asserts that the stored date is current.
		/// </summary>
		/// <returns>True if the current date is the same as the envoking configuration date</returns>
		public bool AssertDateIsCurrent()
		{
			NanoDateTime dt = NanoDateTime.Now;
			// Compares dates only, so any time within the same day counts as current.
			if (!dt.Date.Equals(m_DateTime.Date))
			{
				// Rolls the cached date forward, so this returns false once per day change and
				// true on the next call; later log and archive paths land in the new day's
				// folders.
				m_DateTime = dt;    //update it...
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets whether image/data files should be deleted; effected by the Settings key/value pair
		/// </summary>
		/// <returns></returns>
		/// <see cref="ConfigNDA.SettingsKey"/>
		public bool DeleteData()
		{
			return m_DeleteImageData;
		}

		/// <summary>
		/// Deletes the given image file from the Scan folder (or moves it to archive).
		/// </summary>
		/// <param name="imageTag">The image FOV metadata file</param>
		/// <returns>True if successful</returns>
		public bool DeleteImage(NanoFovImageTag imageTag)
		{
			// A null tag counts as success and touches no file.
			if (imageTag != null)
			{
				if (DeleteData())
				{
					try
					{
						imageTag.Info.Delete();
					}

					catch(Exception ex)
					{
						m_Error = string.Format("Failed to delete {0}: {1}", imageTag.Info.Name, ex.Message);
						return false;
					}
				}
				else
				{
					try
					{
						// Archived images go under the Scan folder in a subfolder named by the
						// cached date, not the file's own date.
						string filepath = GetScanArchiveFilePath(imageTag.Info);
						imageTag.Info.MoveTo(filepath);
					}

					catch(Exception ex)
					{
						m_Error = string.Format("Failed to archive {0}: {1}", imageTag.Info.Name, ex.Message);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the imaging surface density in spots per square mm (default 150/mm square).
		/// </summary>
		/// <param name="spotsPerFov">The FOV count</param>
		/// <returns>The density as s spots per square mm</returns>
		public double GetBindingDensity(double spotsPerFov)
		{
			// Spots divided by the FOV size from the config, e.g. 300 spots over 2.0 gives 150.
			return spotsPerFov / m_Config.Fov.GetUmPerFov();
		}

		/// <summary>
		/// Gets the path to the log file implied by the given post fix.
		/// </summary>
		/// <param name="filePostfix">The file postfix (e.g. Error.log for DateOfRun_ThisComponent_Error.log</param>
		/// <returns>The path</returns>
		public string GetLogFilePath(string filePostfix)
		{
			string datedFolder;
			// Uses the cached date, not the current time, so the file name only changes after
			// AssertDateIsCurrent or Setup rolls the date.
			string date = m_DateTime.Date;

			//get the logging folder and assert it exists...
			datedFolder = NanoFileHelper.GetDatedPath(m_Config.Folders.Logs, date);

			// E.g. postfix "Error.log" gives "<date>_nCounterPipeline_Error.log" inside the dated
			// Logs folder.
			string filename = String.Format(@"{0}_{1}_{2}", date, m_ComponentName, filePostfix);
			return String.Format(@"{0}\{1}", datedFolder, filename);
		}

		/// <summary>
		/// Gets the full file path to the Archive/Scan folder for the date of the specified file; possibly
		/// updates the cached date
		/// </summary>
		/// <param name="imageFileInfo">The FileInfo for the FOV image</param>
		/// <returns>The file path</returns>
		private string GetScanArchiveFilePath(FileInfo imageFileInfo)
		{
			bool bUpdateDate = true;

			string datedPath = String.Format("{0}\\{1}", m_Config.Folders.Scan, m_DateTime.Date);
			if (bUpdateDate)
			{
				// Creates the dated Scan subfolder so the following MoveTo has a target directory.
				NanoFileHelper.AssertFolderPathExists(datedPath);
			}

			return String.Format("{0}\\{1}", datedPath, imageFileInfo.Name);
		}

		/// <summary>
		/// Reads the default configuration.
		/// </summary>
		/// <returns></returns>
		/// <see cref="NanoScannerConfigFile"/>
		public bool Read()
		{
			// Fresh instance on every call; a failed read leaves m_Config null, replacing any
			// configuration loaded earlier.
			NanoScannerConfigFile file = NanoScannerConfigFile.NewInstance;
			m_Config = file.ScannerConfig;
			if (m_Config == null)
			{
				m_Error = file.Error;
				return false;
			}
			return Setup();
		}

		/// <summary>
		/// Sets the feature options.
		/// </summary>
		/// <returns></returns>
		private bool Setup()
		{
			try
			{
				//get some assembly information			
				Assembly assy = Assembly.GetExecutingAssembly();
				string company = NanoAssembly.GetCompany(assy);
				string product = NanoAssembly.GetProduct(assy);

				//update members...
				m_RegKeyProduct = String.Format(@"Software\{0}\{1}", company, product); //do not include version..
				// A version set by the caller before Read is kept; only a null one is filled from
				// the assembly title.
				if (m_SoftwareVersion == null)
				{
					m_SoftwareVersion = NanoAssembly.GetTitle(assy);
				}

				// Case-sensitive match. This only ever turns deletion off, so once off it stays
				// off for this instance even if a later Read sees another value.
				if (String.Compare(m_Config.Settings.DeleteData, "Boo", false) == 0)
				{
					m_DeleteImageData = false;
				}
				// Every successful Setup restarts the cached date at today.
				m_DateTime = NanoDateTime.Now;   //update the field in of interest here...
			}

			catch(Exception ex)
			{
				m_Error = "Setup failed: " + ex.Message;
				return false;
			}
			return true;
		}
		#endregion
	}
}
