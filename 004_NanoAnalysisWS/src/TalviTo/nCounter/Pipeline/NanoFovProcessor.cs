using System;
using System.Collections;
using System.Collections.Generic;

using TalviTo;
using TalviTo.IO;
using Constants = TalviTo.IO.Constants;
using ConfigNDA = TalviTo.IO.ConfigNDA;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoScout;
using TalviTo.NanoScout.StringCalling;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// A class to process (i.e. analyze) FOVs (i.e. image data files) for lane data.
	/// </summary>
	public class NanoFovProcessor
	{
		#region Members
		private string				m_Error;
		private	string				m_ResultsFolder;
		private	int					m_WriteResults;
		private NanoTimeLog			m_ErrorLog = null;
		private NanoAlgorithmOptions m_AlgOptions = null;
		private NanoLane			m_Lane;
		private NanoLane			m_SimLane;
		private bool                m_SimFirstWriteComplete;
		private bool                m_SimulateIP;
		/// <summary>
		/// Static, so one lock is shared by every processor instance: only one image file is read
		/// at a time across all of them.
		/// </summary>
		private static Object		s_ReadLock = new Object();
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for a NanoFovProcessor
		/// </summary>
		/// <param name="lane">The lane for which all FOVs/image files are assumed to belong</param>
		public NanoFovProcessor(NanoLane lane)
		{
			m_Error			= "";
			m_ResultsFolder = "";
			m_WriteResults  = 0;
			m_ErrorLog		= null;
			m_AlgOptions	= null;
			m_Lane			= lane;
			m_SimulateIP    = false;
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
		/// Gets or sets the results output folder
		/// </summary>
		public string ResultsFolder
		{
			get {return m_ResultsFolder;}
			set {m_ResultsFolder = value;}
		}

		/// <summary>
		/// Gets or sets the the number of images for which to write results files
		/// </summary>
		public int WriteResults
		{
			get {return m_WriteResults;}
			set {m_WriteResults = value;}
		}

		/// <summary>
		/// Gets or sets whether simulated IP should be used
		/// </summary>
		public bool SimulateIP
		{
			get {return m_SimulateIP;}
			set {m_SimulateIP = value;}
		}

		/// <summary>
		/// Gets or sets the algorithm parameters used while processing FOVs
		/// </summary>
		public NanoAlgorithmOptions AlgOptions
		{
			get {return m_AlgOptions;}
			set {m_AlgOptions = value;}
		}
		#endregion
		#region Methods--public
		/// <summary>
		/// Hack the simulated scanner to pretend that it can count unknown codes...
		/// </summary>
		private void AssertSimulatedCodeCounts()
		{
			// The flag is reset only by Initialize(simKey), so the code lists are swapped once per
			// simulated lane, not once per FOV.
			if (!m_SimFirstWriteComplete)   //only need to run this once per lane
			{
				// Because this is always true, GeneRLF is copied first and the comparison below
				// always holds. The sim lane's code and class lists then replace the lane's.
				bool bUseEveryParsed = true;   //true to bypass pfn match logic
				if(bUseEveryParsed)
				{	//scanner can't get it right
					m_Lane.Sample.GeneRLF = m_SimLane.Sample.GeneRLF;
				}
				if (m_Lane.Sample.GeneRLF == m_SimLane.Sample.GeneRLF)
				{	//pretend the rlf for ceiling codes was parsed...
					m_Lane.CodeList      = m_SimLane.CodeList;
					m_Lane.CodeClassList = m_SimLane.CodeClassList;
				}
		        m_SimFirstWriteComplete = true;
			}
		}

		/// <summary>
		/// Gets analysis arguments initialized with work to process.
		/// </summary>
		/// <param name="imageTag">The image tag identifying the FOV work item (filename not included)</param>
		/// <returns></returns>
		private NanoAnalysisArgs GetAnalysisArgs(NanoFovImageTag imageTag)
		{
			var args = new NanoAnalysisArgs();
			args.FovID = imageTag.FovID;
			// Time of day only, on a 24-hour clock (for example "14:05:09"). The date is not
			// included.
			args.FovMetrics.AcquiredTime	= imageTag.Info.CreationTime.ToString("HH:mm:ss");
			args.FovMetrics.ID				= imageTag.FovID;
			args.ImageName                  = imageTag.ToFovKey();   //fovKey is now (01-28-2013) without ImageDT (which doesn't belong in any *.mtx file)
			args.Lane                       = m_Lane;
			args.Parameters					= m_AlgOptions;
			args.ResultsPath				= m_ResultsFolder;
			// WriteResults is a threshold on FOV ID. With 3, FOVs with IDs up to and including 3
			// write result files. With 0, no FOV with a positive ID does.
			args.WriteResults				= imageTag.FovID <= m_WriteResults;

			//if simulated IP, copy counts from simulated App MTX into the metrics of interest...
			if (m_SimulateIP && m_SimLane != null)
			{
				// If there is no entry of this type for the FOV ID, the freshly created metrics
				// are kept.
				var fovMetrics = m_SimLane.FovList[imageTag.FovID] as NanoFovMetrix;
				if (fovMetrics != null)
				{
					// The sim lane's metrics object replaces the new one, so its counts are what
					// Process adds to the lane's FovList.
					args.FovMetrics = fovMetrics;
					
				}
			}
			return args;
		}

		/// <summary>
		/// Imports & reads the algorithm parameters to be used while processing FOVs (images)
		/// </summary>
		/// <param name="filepath">The path to the APF file</param>
		/// <returns>True if successful</returns>
		public bool ImportAPF(string filepath)
		{
			using(var apfFile = new NanoAPFFile(filepath))
			{
				if (apfFile.Read()) 
				{
					// Options are replaced only on a successful read. On failure the previous
					// options remain and only m_Error changes.
					m_AlgOptions = apfFile.Parameters;
				}
				else
				{
					m_Error = apfFile.Error;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Loads the reference library file expected depending on the plate type:
		/// 1)CodeClasses for the CodeClassList (used for resources like NumCartridges 
		///		which are defined at the plate level)
		/// 2)Code for the CodeList (used for codes columns defined at the lane level)
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public bool ImportRLF(string filepath)
		{
			if (m_Lane == null) {
				m_Error = "Lane cannot be null";
				return false;
			}

			using(NanoRLFFile file = new NanoRLFFile(filepath)) {
				// Without a DB provider the RLF is read from disk. Otherwise the document is
				// fetched by key, which is the file name without its extension ("C:\x\abc.RLF"
				// gives "abc").
				if (NanoAnalysisController.DBProvider == null) 
				{
					if (!file.Read()) {
						m_Error = file.Error;
						return false;
					}
				}
				else
				{
					string processedDateTime;
					try {
						processedDateTime = System.IO.Path.GetFileNameWithoutExtension(filepath);
					}
					catch (Exception ex) {
						m_Error = ex.ToString();
						return false;
					}
					System.IO.Stream rlfDocument = NanoAnalysisController.GetRLFDocument(processedDateTime, ref m_Error);
					// On a null stream, the error text is whatever the controller wrote through
					// the ref argument.
					if (rlfDocument == null)
						return false;				

					if (!file.Read(rlfDocument))
					{					
						m_Error = file.Error;
						return false;
					}
				}

				m_Lane.CodeClassList = file.Classifications;
				m_Lane.CodeList      = file.CodeList;				
				// For example, NSpot 6 and BackboneType 2 give "n6_v2". Initialize uses this name
				// to locate the APF file, so the RLF must be imported before the APF.
				m_Lane.Sample.SystemAPF = String.Format("n{0}_v{1}", file.NSpot, file.BackboneType); 
			}

			// Always true, so the extended codes are appended after every successful RLF import.
			bool bEnable972Support = true;
			if (bEnable972Support)
			{
				AssertRecordingOfAll972();
			}
			return true;
		}

		#region 972 CML Support

		/// <summary>
		/// Support recording of the 972 codes in add-on pack 2 in the DB...
		/// </summary>
		private void AssertRecordingOfAll972()
		{
			// Adds each listed code that the lane does not already have as a placeholder code with
			// zero counts, under the "Extended" class (key 972).
			List<String> codes = NanoBarcodeList972.GetCodes();

			//remove any 'real' codes from the codes to be written
			int i;
			NanoCode nanoCode;
			for(i=0; i<m_Lane.CodeList.Count; i++)
			{
				nanoCode = (NanoCode)m_Lane.CodeList.GetByIndex(i);
				int index = codes.IndexOf(nanoCode.Code);
				if (index > -1)
				{
					// Blanking the entry instead of removing it keeps the list indices stable
					// during this loop. Blank entries are skipped when codes are added.
					codes[index] = "";   //flag it as done...
				}
			}

			//create an appropriate code class if need be...
			NanoCodeClass codeClass = null;
			string ccName = "Extended";
			NanoCodeClass cc;
			for(i=0; i<m_Lane.CodeClassList.Count; i++)
			{
				cc = (NanoCodeClass)m_Lane.CodeClassList.GetByIndex(i);
				// The match ignores case. If several classes match, the last one wins.
				if (cc.Name.Equals(ccName, StringComparison.OrdinalIgnoreCase))
				{
					codeClass = cc;
				}
			}

			if (codeClass == null)
			{
				codeClass = new NanoCodeClass();
				codeClass.Active = 1;
				codeClass.Date = "20150214";
				codeClass.Key = 972;
				codeClass.Name = ccName;
				codeClass.Preparer = "nCounter";
				codeClass.Source = "NA";
				m_Lane.CodeClassList.Add(codeClass.Key, codeClass);
			}
			
			SortedList countsByStringClass = new SortedList();
			// One zero count per StringClass value. The template is cloned for each code, so no
			// two codes share a count list.
			foreach(int sc in Enum.GetValues(typeof(Constants.StringClass)))
			{   //the 'string class is synonymous with the 'read type'
				countsByStringClass.Add(sc, 0);
			}

			for(i=0; i<codes.Count; i++)
			{
				string code = codes[i];
				if (!String.IsNullOrEmpty(code))
				{
					NanoCode nano = new NanoCode((SortedList)countsByStringClass.Clone());
					nano.Accession = "NA";
					nano.ClassKey = codeClass.Key;
					nano.Code = code;
					nano.Comments = ccName;
					nano.GeneName = "extended_code";
					// The key is the current count and grows by one with each add. With 800 codes
					// already present, the new keys are 800, 801 and so on.
					nano.Key = m_Lane.CodeList.Count;   //a unique key for the lane codelist
					nano.ProbeID = "NA";
					nano.Species = "NA";
					nano.TargetSequence = "NA";
					m_Lane.CodeList.Add(nano.Code, nano);
				}
			}
		}
		#endregion

		/// <summary>
		/// Initializes the object.
		/// </summary>
		/// <param name="simKey">The simulation key</param>
		/// <returns>True if successful</returns>
		/// <see cref="ConfigNDA.SimulationKey"/>
		public bool Initialize(ConfigNDA.SimulationKey simKey)
		{
			// When disabled, m_SimLane stays null and every simulation branch that tests it is
			// skipped.
			if (simKey.ReuseMtx.Enabled)
			{
				string filepath = simKey.ReuseMtx.GetFullFilePath(m_Lane.ID);
				if (filepath == null)
				{
					m_Error = "Matching simulaiton MTX file not found.";
					return false;
				}

				var rccFile = new NanoRCCFile(filepath);
				if (!rccFile.Read())
				{
					m_Error = rccFile.Error;
					return false;
				}

				m_SimLane               = rccFile.Lane;
				// Cleared so that AssertSimulatedCodeCounts runs once for this newly loaded sim
				// lane.
				m_SimFirstWriteComplete = false;                
			}
			return true;
		}

		/// <summary>
		/// Initializes the processor.
		/// </summary>
		/// <param name="rlfFilePath">The path to the reference library file</param>
		/// <param name="apfFolder">The string assembly parameter file folder</param>
		/// <returns>True if successful</returns>
		public bool Initialize(string rlfFilePath, string apfFolder)
		{
			if (!ImportRLF(rlfFilePath))
			{
				return false;
			}

			// For example, folder "D:\Sys\APF" and SystemAPF "n6_v2" give "D:\Sys\APF\n6_v2.APF".
			string apfFilePath = String.Format(@"{0}\{1}.APF", apfFolder, m_Lane.Sample.SystemAPF);
			if (!ImportAPF(apfFilePath))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Logs the message and any stack trace defined within the specified exception.
		/// </summary>
		/// <param name="ex">Exception whose details are to be logged</param>
		private void LogDetailsOf(Exception ex)
		{
			if (m_ErrorLog != null && ex != null)
			{
				m_ErrorLog.Append(ex.ToString());
			}
		}

		/// <summary>
		/// Processes the work encapsulated in the specified FOV tag/identifier.
		/// </summary>
		/// <param name="imageTag">The FOV work item to process (filename not included)</param>
		/// <returns>True if successful</returns>
		public bool Process(NanoFovImageTag imageTag)
		{
			NanoFovMetrix fovMetrics = null;

			return Process(imageTag, out fovMetrics);
		}

		/// <summary>
		/// Processes the specified image.
		/// </summary>
		/// <param name="imageTag">The FOV work item to process (filename not included)</param>
		/// <param name="fovData">The resulting FOV metric data</param>
		/// <returns>True if successful</returns>
		public bool Process(NanoFovImageTag imageTag, out NanoFovMetrix fovData)
		{
			bool bSuccess = false;
			fovData = null;
				    
			try
			{
				NanoAnalysisArgs aargs = GetAnalysisArgs(imageTag);

				//--update the lane for representation of FOV data in RCC
				m_Lane.Lock();
				try
				{
					m_Lane.FovList.Add(aargs.FovID, aargs.FovMetrics);

					if (m_SimulateIP && m_SimLane != null) {
						AssertSimulatedCodeCounts();   //hack the sim scanner to pretend it can count uknowns...
					}
				}
				finally
				{
					m_Lane.UnLock();
				}

				// Runs outside the lane lock so that several FOVs can be analysed at once.
				bSuccess = ProcessCore(aargs, imageTag.Info.FullName);

				//This is a bit of a hack to allow the output MTX file(s) to pretend like
				//the counts were processed...simulation only...
				bool bHackCountsForSimApp = true;
				// The processed time is stamped only when no sim lane is in use, so simulated
				// metrics keep the times copied from the sim file.
				if (m_SimulateIP && m_SimLane != null)
				{
					bHackCountsForSimApp = false;
				}

				if (bHackCountsForSimApp)
				{ //only read/overlay change when this isn't simulated app MTX
					aargs.FovMetrics.ProcessedTime = DateTime.Now.ToString("HH:mm:ss");
				}

				if (bSuccess)
				{
					// On failure fovData stays null, but the metrics were already added to the
					// lane's FovList.
					fovData = aargs.FovMetrics;  //return the FOV metric data being accumulated by the lane
				}
			}

			catch(Exception ex)
			{
				// Exceptions never escape this method; callers see false and m_Error.
				m_Error = String.Format("FOV preprocessing failed: {0}", ex.Message);
				LogDetailsOf(ex);
				bSuccess = false;
			}

			return bSuccess;
		}

		/// <summary>
		/// The processing point of entry for processing image information
		/// </summary>
		/// <param name="analysisArgs">The analysis arguments</param>
		/// <param name="filepath">The path to the image</param>
		/// <returns>True if successful</returns>
		private bool ProcessCore(NanoAnalysisArgs analysisArgs, string filepath)
		{
			bool bSuccess = false;

			//NOTE-simulated completely bypasses any image processing...the results are in the metrics...
			if (m_SimulateIP)
			{
				// No image is read in simulation. The result is whatever metrics GetAnalysisArgs
				// attached.
				return true;
			}

			using (NanoImageProcessor imgProcessor = new NanoImageProcessor())
			{
				try
				{
					// Checked before the image is opened. A thrown exception becomes m_Error and
					// the method returns false.
					imgProcessor.AssertMemoryRequirements();
				}

				catch(Exception ex)
				{
					m_Error = ex.Message;
					return false;
				}

				using (NanoImageFile imageFile = new NanoImageFile(filepath))
				{
					try 
					{
						// Read the FOV
						try
						{
							// The file read and the transfer of images run under the static lock.
							// Analysis below runs outside it, in parallel.
							lock (s_ReadLock)   //attempted optimization for multithreading
							{
								if (!imageFile.Read())
								{
									m_Error = imageFile.Error;
									return false;
								}

								//transfer the images at which the analyzer looks...
								for (int i = 0; i < imageFile.ImageCount; i++)
								{
									analysisArgs.ChannelImages.Add(imageFile.GetNanoImage(i));
								}
							}

							if (imgProcessor.Process(analysisArgs))
							{
								bSuccess = true;   //another positive...
							}
							else
							{
								m_Error = imgProcessor.GetError();
							}
         
						}

						catch(Exception ex)
						{
							// The error is recorded and bSuccess stays false.
							m_Error = ex.Message;
							LogDetailsOf(ex);
						}
					}

					finally
					{
						//dump any images...
						for (int i = 0; i < analysisArgs.ChannelImages.Count; i++) 
						{
							((NanoImage)(analysisArgs.ChannelImages[i])).Dispose();
						}
						// The finally block also runs on the early return after a failed read.
						// Images are disposed on every path, and the list is cleared so it holds
						// no disposed images.
						analysisArgs.ChannelImages.Clear();
					}
				}
			}	//dispose of NIP...
			return bSuccess;
		}

		/// <summary>
		/// Assigns the specified log object which will record details about errors.
		/// </summary>
		/// <param name="log">The error log</param>
		public void SetErrorLog(NanoTimeLog log)
		{
			m_ErrorLog = log;
		}
		#endregion
	}
}
