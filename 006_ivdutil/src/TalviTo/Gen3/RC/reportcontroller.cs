using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Xml.Serialization;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using Sample = TalviTo.Gen3.Database.Sample;
using SampleFile = TalviTo.Gen3.Database.SampleFile;
using Assay = TalviTo.Gen3.Database.Assay;
using CodeSet = TalviTo.Gen3.Database.CodeSet;
using FileTypeInfo = TalviTo.Gen3.Database.FileTypeInfo;
using TalviTo.Gen3.IvdReportUtils;
using TalviTo.IO;

namespace TalviTo.Gen3.RC
{
	#region Enums
	public enum AttributeType
	{
		None = 0,
		CardBarcode,
		CartID,
		CodeSet,
		CodesetKitBarcode,
		Comments,
		InstrumentID,
		LaneNumber,
		RunID,
		SampleID,
		UserRegister,
		UserPostHyb,
		UserScan,
		DateRegister,
		DatePostHyb,
		DateScan,
		MTXFilename
	}
	#endregion

	#region Interface

	/// <summary>
	/// ReportController interface definition.
	/// </summary>
	public interface IReportController : IDisposable
	{
		#region Methods

		bool CreateReports(string cartridgeBarcode, string cartridgeID);

		#endregion

		#region Properties

		string Error { get; }

		Logger Logger { get; set; }

		string CurrentUsername { get; set; }

		#endregion

		#region Events
		event EventHandler<SampleReportCompletedEventArgs> SampleReportCompleted;

		event EventHandler<CardReportsCompletedEventArgs> CardReportsCompleted;
		#endregion
	}

	#endregion

	#region Public Classes

	/// <summary>
	/// ReportController class definition.
	/// </summary>
	public class ReportController: IReportController
	{
		#region Constants, Enums

		/// <summary>
		/// Name of this component
		/// </summary>
		public static readonly string m_ComponentName = "ReportController";

		#endregion

		#region Private Variables
		private DatabaseProvider m_DBProvider;
		private string m_CurrentUsername;
		private Logger m_FileLogger;
		private string m_Error = string.Empty;
		private string m_ReportPath;
		private bool m_IsDisposed;
		#endregion

		#region Constructor

		public ReportController()
		{
			// Get the error message
			m_Error = string.Empty;

			// Instantiate sample tracking provider
			m_DBProvider = new DatabaseProvider();
		}

		#endregion

		#region Destructor

		protected virtual void Dispose(bool isDisposing)
		{
			if (!this.m_IsDisposed)
			{
				this.m_IsDisposed = true;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Error message property.
		/// </summary>
		public string Error
		{
			get { return m_Error; }
		}

		public Logger Logger
		{
			set 
			{
				m_FileLogger = value;
				if (m_DBProvider != null)
				{
					m_DBProvider.Logger = m_FileLogger;
				}
			}
			get { return this.m_FileLogger; }
		}

		public string CurrentUsername
		{
			set { m_CurrentUsername = value; }
			get { return m_CurrentUsername; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Call GetReportParameters in a inner try-catch.
		/// Get ReportConfigInfo and call CreateReport in a try-catch.
		/// </summary>
		/// <param name="barcode"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool CreateReports(string barcode, string id)
		{
			string methodName = "CreateReports";
			StatusClassType status;

			// Get System Configuration
			SystemConfiguration sysConfig = nCounterServiceClient.GetConfiguration(ref m_Error, false);
			if (sysConfig == null)
			{
				return false;
			}

			if (m_DBProvider.Initialize() == false)
			{
				m_Error = m_DBProvider.Error;
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			Run run = m_DBProvider.GetRunByFilter(FilterType.CardBarcode, barcode);
			if (run == null)
			{
				m_Error = m_DBProvider.Error;
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			// validate sample list
			Sample[] samples = run.SampleList;
			if (samples == null || samples.Length == 0)
			{
				// instrument create invalid sample list
				m_Error = "Invalid sample list";
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			// get files from database for this run
			SampleFile[] files = m_DBProvider.GetFilesByFilter(FilterType.CardBarcode, barcode, FileType.RCC, DateFilterType.All);
			if (files == null)
			{
				m_Error = m_DBProvider.Error;
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			Sample firstSample = samples[0];

			CodeSet codeset = m_DBProvider.GetCodeSet(firstSample.CodeSetInfo.Name);
			if (codeset == null)
			{
				m_Error = m_DBProvider.Error;
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			if (codeset.AssayInfo == null)
			{
				m_Error = "Failed to determine the run assay.";
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			if (codeset.AssayInfo.IVD == 0) // no ivd samples for this barcode
			{
				m_Error = string.Format("No IVD samples found for barcode {0}, no reports generated.", barcode);
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Normal, "Completed successfully.", methodName);
				return true;
			}

			// get Report Utils report controller
			string assayTitle = codeset.AssayInfo.Title;

			ReportConfigInfo rci = new ReportConfigInfo();
			if (!rci.Read(assayTitle))
			{
				m_Error = string.Format("IVD assay title '{0}' not found. {1}", assayTitle, rci.Error);
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}
			m_ReportPath = rci.ReportFilePath;

			// get a list of report parameters for each mtx file.
			// the ReportParameters object will provide the
			// report dll with all of the necessary items
			// for generating the report, including
			// NanoLane instance, run, sample, etc.
			ArrayList reportParameterList = GetReportParameters(id, run, files, codeset.AssayInfo);
			if (reportParameterList == null)
			{
				//m_Error set in GetReportParameters
				SetError(m_Error, methodName, MessageType.Error);
				LogMessage(MessageType.Error, "null ReportParameters list.", methodName);
				LogMessage(MessageType.Error, "Completed unsuccessfully.", methodName);
				return false;
			}

			// set processing status:
			status = StatusClassType.ReportProcessing;
			UpdateDatabaseForReports(status, run, reportParameterList);

			bool bReportStatus = CreateReports(rci, assayTitle, reportParameterList);

			status = bReportStatus ? StatusClassType.ReportComplete : StatusClassType.ReportError;
			UpdateDatabaseForReports(status, run, reportParameterList);

			OnCardReportsCompleted(new CardReportsCompletedEventArgs(barcode, id));

			string msg;
			MessageType mt;
			if (bReportStatus == false)
			{
				msg = "Completed unsuccessfully";
				mt = MessageType.Error;
			}
			else
			{
				msg = "Completed successfully";
				mt = MessageType.Normal;
			}
			LogMessage(mt, msg, methodName);

			return bReportStatus;
		}

		/// <summary>
		/// Delegate event
		/// </summary>
		public event EventHandler<SampleReportCompletedEventArgs> SampleReportCompleted;

		/// <summary>
		/// Call the event delegate and log the call.
		/// </summary>
		/// <param name="e"></param>
		private void OnSampleReportCompleted(SampleReportCompletedEventArgs e)
		{
			const string cm = "OnSampleReportCompleted";

			if (SampleReportCompleted != null)
			{
				LogMessage(MessageType.Normal, e.ToString(), cm);
				SampleReportCompleted(this, e);
			}
		}

		/// <summary>
		/// Delegate event
		/// </summary>
		public event EventHandler<CardReportsCompletedEventArgs> CardReportsCompleted;

		/// <summary>
		/// Call the event delegate and log the call.
		/// </summary>
		/// <param name="e"></param>
		private void OnCardReportsCompleted(CardReportsCompletedEventArgs e)
		{
			const string cm = "OnCardReportsCompleted";
			if (CardReportsCompleted != null)
			{
				LogMessage(MessageType.Normal, e.ToString(), cm);
				CardReportsCompleted(this, e);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Helper function to log a message
		/// Check if logger is null or not before calling log message
		/// </summary>
		/// <param name="type"></param>
		/// <param name="msg"></param>
		/// <param name="methodName"></param>
		private void LogMessage(MessageType type, string msg, string methodName)
		{
			if (m_FileLogger != null)
			{
				try
				{
					m_FileLogger.LogMessage(type, msg, methodName);
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Helper message to Set and Log an error message
		/// </summary>
		/// <param name="error"></param>
		/// <param name="method"></param>
		/// <param name="mt"></param>
		private void SetError(string error, string method, MessageType mt)
		{
			m_Error = error;
			LogMessage(mt, m_Error, method);
		}
		#endregion

		#region Report Parameters
		/// <summary>
		/// Call GetNanoLane.
		/// </summary>
		/// <param name="wcfFile"></param>
		/// <returns></returns>
		private NanoLane GetNanoLane(SampleFile wcfFile)
		{
			if (wcfFile == null)
			{
				m_Error = "Invalid MTX file object.";
				return null;
			}

			NanoLane lane = null;
			try
			{
				// Open the file document
				Stream fileStream = m_DBProvider.OpenDocument(wcfFile.DocumentID);
				if (fileStream == null)
				{
					m_Error = m_DBProvider.Error;
					return null;
				}

				// Create a NanoRCCFile lib object
				NanoRCCFile rccFile = new NanoRCCFile(wcfFile.Filepath);

				// Read the NanoRCCLane objects
				if (rccFile.Read(fileStream) == false)
				{
					m_Error = rccFile.Error;
					return null;
				}

				// Return the returned lane attribute
				lane = rccFile.Lane;
			}
			catch (Exception e)
			{
				m_Error = e.ToString();
				return null;
			}

			return lane;
		}

		/// <summary>
		/// Build a SampleFile object from a report file path and
		/// sample info.
		/// </summary>
		/// <param name="reportPath"></param>
		/// <param name="sample"></param>
		/// <param name="nanoLane"></param>
		/// <param name="ft"></param>
		/// <returns></returns>
		public SampleFile GetReportFileInfo(
			string reportPath,
			Sample sample,
			NanoLane nanoLane,
			FileType ft)
		{
			string methodName = "GetReportFileInfo";
			SampleFile file = new SampleFile();
			file.TypeInfo = new FileTypeInfo();

			try
			{
				// Get the current local date/time and the cartridge barcode
				DateTime today = DateTime.Now;
				string dateStr = string.Format("{0}{1:00}{2:00}", today.Year, today.Month, today.Day);
				string filename = string.Format("{0}_{1}_{2}_{3:00}.{4}",
					dateStr, nanoLane.CartridgeID, sample.Name, sample.LaneID, ft);
				string filepath = string.Format("{0}\\{1}", reportPath, filename);

				// Fill the given structure with the given information.
				file.CreatedDate = DateTime.Now;
				file.Filepath = filepath;
				file.Name = filename;
				file.TypeInfo.Type = (TalviTo.Gen3.Database.FileType)ft;
				return file;
			}
			catch (Exception e)
			{
				LogMessage(MessageType.Fatal, e.Message, methodName);
				return null;
			}
		}

		/// <summary>
		/// Get a ReportParameter object for each sample
		/// in the run.
		/// </summary>
		/// <param name="cartID"></param>
		/// <param name="run"></param>
		/// <param name="mtxFiles"></param>
		/// <param name="wcfAssay"></param>
		/// <returns></returns>
		private ArrayList GetReportParameters(string cartID, Run run, SampleFile[] mtxFiles, Assay wcfAssay)
		{
			string methodName = "GetReportParameters";

			if (run == null)
			{
				m_Error = "null Run object.";
				return null;
			}

			if (run.SampleList == null)
			{
				m_Error = "null Sample list.";
				return null;
			}

			if (mtxFiles == null)
			{
				m_Error = "null MTX File list";
				return null;
			}

			// loop thru sample list
			// for each sample, find the matching mtxfile
			// create a report parameter object for each sample
			string msg = "";
			ArrayList list = new ArrayList();
			foreach (Sample sample in run.SampleList)
			{
				// Find the matching MTX File
				SampleFile file = Array.Find<SampleFile>(mtxFiles, f => f.SampleID == sample.ID);
				if (file == null)
				{
					m_Error = string.Format("mtxfile mismatch. Sample {0} does not have a corresponding mtxfile.", sample.Name);
					return null;
				}

				msg = string.Format("Sample={0}, MTX={1}, DocID={2}", sample.Name, file.Name, file.DocumentID);
				LogMessage(MessageType.Normal, msg, methodName);

				// Get a report parameter object
				ReportParameters rp = GetReportParameters(cartID, run, sample, file, wcfAssay);
				if (rp == null)
				{
					return null;
				}

				// Add the object to the report parameter list
				if (rp != null)
				{
					list.Add(rp);
				}
			} // for each sample

			return list;
		}

		/// <summary>
		/// Initialize the report parameters
		/// </summary>
		/// <param name="cartID"></param>
		/// <param name="run"></param>
		/// <param name="sample"></param>
		/// <param name="mtxFile"></param>
		/// <param name="wcfAssay"></param>
		/// <returns></returns>
		private ReportParameters GetReportParameters(string cartID, Run run, Sample sample, SampleFile mtxFile, Assay wcfAssay)
		{
			// initialize this scope
			ReportParameters rp = null;

			try
			{
				// Create object
				rp = new ReportParameters();

				// Get NanoLane
				rp.SampleLane = GetNanoLane(mtxFile);
				if (rp.SampleLane == null)
				{
					//m_Error set in GetNanoLane
					return null;
				}

				// Assay is our database name
				rp.AssayTitle = wcfAssay.Title;
				rp.Assay = wcfAssay.Name;

				// Get SampleAttributes object
				SampleAttributesProvider provider = new SampleAttributesProvider(m_DBProvider, m_FileLogger);
				rp.SampleAttributes = provider.GetSampleAttributes(cartID, run, sample);
				if (rp.SampleAttributes == null)
				{
					m_Error = provider.Error;
					return null;
				}

				return rp;
			}
			catch (Exception e)
			{
				m_Error = e.ToString();
				return null;
			}
		}
		#endregion

		#region Create Reports
		/// <summary>
		/// Call CreateReport by Reflection.
		/// </summary>
		/// <param name="rci"></param>
		/// <param name="assayTitle"></param>
		/// <param name="reportParametersList"></param>
		/// <returns></returns>
		private bool CreateReports(ReportConfigInfo rci, string assayTitle, ArrayList reportParametersList)
		{
			string methodName = "CreateReports";
			string msg = "";

			try
			{
				// form path name
				string reportFilename = string.Format("{0}\\{1}", rci.BinFilePath, rci.Assembly);

				// check if file exists
				if (!File.Exists(reportFilename))
				{
					msg = string.Format("IVD report assembly '{0}' not found.", reportFilename);
					SetError(msg, methodName, MessageType.Error);
					return false;
				}

				// load report assembly
				Assembly reportAssembly = Assembly.LoadFrom(reportFilename);

				// Find specific object
				string rNamespace = rci.Namespace;
				string rClass = rci.Class;
				string rs = rNamespace + "." + rClass;
				Type type = reportAssembly.GetType(rs);

				// Create object from class
				object instance = Activator.CreateInstance(type);

				// Call CreateReport Method on object
				MethodInfo mInfo = type.GetMethod("CreateReport", new Type[] { typeof(ArrayList) });
				bool success = (bool)mInfo.Invoke(instance, new object[] { reportParametersList });

				// find error
				try
				{
					PropertyInfo pInfo = type.GetProperty("Error");
					string eMsg = (string)pInfo.GetValue(instance, null);
					msg = string.Format("CreateReport method Error: {0}", eMsg);
				}
				catch (Exception e)
				{
					msg = string.Format("Error returned from assay-specific Error property: {0}\n{1}\n{2}",
						e.Message, e.Source, e.StackTrace);
				}

				// if false, don't do anything more and exit methodName
				if (!success)
				{
					SetError(msg, methodName, MessageType.Error);
					return false;
				}

				msg = string.Format("CreateReport method completed.");
				LogMessage(MessageType.Normal, msg, methodName);
			}
			catch (Exception e)
			{
				msg = e.ToString() + "\n" + e.Source + "\n" + e.StackTrace;
				SetError(msg, methodName, MessageType.Fatal);
				return false;
			}

			return true;
		}

		#endregion

		#region Database Updates

		/// <summary>
		/// Call batch status update various status
		/// and Report Complete if the status is
		/// ReportGenerated.
		/// </summary>
		/// <param name="sct"></param>
		/// <param name="run"></param>
		/// <param name="rpl"></param>
		private void UpdateDatabaseForReports(StatusClassType sct, Run run, ArrayList rpl)
		{
			// Report complete?
			if (sct == StatusClassType.ReportComplete)
			{
				// update status for ReportComplete and failed report
				UpdateDatabaseForReportComplete(run, rpl);
				return;
			}

			// all other status types, just update status at the batch level
			UpdateBatchReportStatus(sct, run, rpl);
		}

		/// <summary>
		/// Update the database for the run, samples, and report parameters.
		/// </summary>
		/// <param name="sct"></param>
		/// <param name="run"></param>
		/// <param name="rpl"></param>
		private void UpdateBatchReportStatus(StatusClassType sct, Run run, ArrayList rpl)
		{
			string methodName = "UpdateBatchReportStatus";
			bool success = false;
			string msg = string.Empty;

			// Starting, log some info..
			msg = string.Format("Started. CurrentUser={0}", m_CurrentUsername);
			LogMessage(MessageType.Normal, msg, methodName);

			Sample[] sa = run.SampleList;
			if (sa == null)
			{
				m_Error = "Invalid sample list object.";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			if (rpl == null)
			{
				m_Error = "Invalid report parameter list object.";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			// Get User object
			UserAccount user = m_DBProvider.GetUserAccount(m_CurrentUsername);
			if (user == null)
			{
				m_Error = m_DBProvider.Error;
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			msg = string.Format("samples={0}, report params={1}.", sa.Length, rpl.Count);
			LogMessage(MessageType.Normal, msg, methodName);

			Sample sample = null;
			foreach (Sample s in sa)
			{
				sample = s;
				if (sample != null)
				{
					// Update the sample user with the current username
					if (sample.UserInfo == null)
					{
						sample.UserInfo = new TalviTo.Gen3.Database.UserAccount();
					}
					sample.UserInfo.ID = user.ID;
					sample.UserInfo.Name = m_CurrentUsername;
				}

			} // for each sample

			try
			{
				// Update run and sample status in the database
				success = m_DBProvider.ReportUpdate(run, sct);
				if (success == false)
				{
					m_Error = m_DBProvider.Error;
					LogMessage(MessageType.Error, m_Error, methodName);
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				LogMessage(MessageType.Fatal, m_Error, methodName);
			}

			// Done..
			LogMessage(MessageType.Normal, "Completed.", methodName);

		} // end UpdateBatchReportStatus

		/// <summary>
		/// Update the database for the run, samples, and report parameters.
		/// </summary>
		/// <param name="run"></param>
		/// <param name="rpl"></param>
		private void UpdateDatabaseForReportComplete(Run run, ArrayList rpl)
		{
			string methodName = "UpdateDatabaseForReportComplete";
			string msg = string.Empty;

			// Starting, log some info..
			msg = string.Format("Started. CurrentUser={0}", m_CurrentUsername);
			LogMessage(MessageType.Normal, msg, methodName);

			Sample[] sa = run.SampleList;
			if (sa == null)
			{
				m_Error = "Invalid sample list object.";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			if (rpl == null)
			{
				m_Error = "Invalid report parameter list object.";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			// Make sure there's the same number of samples and report parameters
			if (sa.Length != rpl.Count)
			{
				m_Error = "Sample count does not match the sample report parameter count.";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			// Get User object
			UserAccount user = m_DBProvider.GetUserAccount(m_CurrentUsername);
			if (user == null)
			{
				m_Error = m_DBProvider.Error;
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			// update run status for ReportComplete
			UpdateBatchStatus(run, StatusClassType.ReportComplete);

			msg = string.Format("samples={0}, report params={1}.", sa.Length, rpl.Count);
			LogMessage(MessageType.Normal, msg, methodName);

			int i;
			Sample sample = null;
			ReportParameters rp = null;
			for (i = 0; i < sa.Length; i++)
			{
				sample = sa[i];
				rp = (ReportParameters)rpl[i];

				if (sample == null || rpl == null)
				{
					return;
				}

				try
				{
					// Update the sample user with the current username
					if (sample.UserInfo == null)
					{
						sample.UserInfo = new TalviTo.Gen3.Database.UserAccount();
					}
					sample.UserInfo.ID = user.ID;
					sample.UserInfo.Name = m_CurrentUsername;

					// Update report complete:
					if (rp.Reference == false)
					{
						UpdateReportComplete(sample, rp);
					}
					else
					{
						UpdateSampleStatus(sample, StatusClassType.ReportComplete);
					}
				}
				catch (Exception e)
				{
					m_Error = e.Message;
					LogMessage(MessageType.Fatal, m_Error, methodName);
				}

				// call event
				OnSampleReportCompleted(new SampleReportCompletedEventArgs(sample));

			} // for each sample

			// Done..
			LogMessage(MessageType.Normal, "Completed.", methodName);

		} // end UpdateDatabaseForReportComplete

		/// <summary>
		/// Call RunUpdate to update the run status and log any Error.
		/// </summary>
		/// <param name="run"></param>
		/// <param name="status"></param>
		private void UpdateBatchStatus(Run run, StatusClassType status)
		{
			string methodName = "UpdateBatchStatus";
			string msg = "";

			// validate object
			if (run == null)
			{
				m_Error = "Invalid run set object";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			try
			{
				msg = string.Format("Updating run status, sample={0}, status={1}.",
					run.Name, status);
				LogMessage(MessageType.Normal, msg, methodName);

				// Success returns the run object
				Run rt = null;
				rt = m_DBProvider.RunUpdate(run, status);
				if (rt == null)
				{
					msg = string.Format("Failed to update run status, run={0}, status={1}. {2}",
						run.Name, status, m_DBProvider.Error);
					LogMessage(MessageType.Normal, msg, methodName);
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				LogMessage(MessageType.Fatal, m_Error, methodName);
			}
		}

		/// <summary>
		/// Call SampleUpdate to update the status and log any Error.
		/// </summary>
		/// <param name="sample"></param>
		/// <param name="status"></param>
		private void UpdateSampleStatus(Sample sample, StatusClassType status)
		{
			string methodName = "UpdateSampleStatus";
			string msg = "";

			// validate object
			if (sample == null)
			{
				m_Error = "Invalid sample object";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			try
			{
				msg = string.Format("Updating sample status, sample={0}, status={1}.",
					sample.Name, status);
				LogMessage(MessageType.Normal, msg, methodName);

				// Success returns the sample object
				Sample st = null;
				st = m_DBProvider.SampleUpdate(sample, status);
				if (st == null)
				{
					msg = string.Format("Failed to update sample status, sample={0}, status={1}. {2}",
						sample.Name, status, m_DBProvider.Error);
					LogMessage(MessageType.Normal, msg, methodName);
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				LogMessage(MessageType.Fatal, m_Error, methodName);
			}
		}

		/// <summary>
		/// Update the sample status and report file id
		/// </summary>
		/// <param name="sample">Sample object</param>
		/// <param name="rp">report parameters of the sample</param>
		private void UpdateReportComplete(Sample sample, ReportParameters rp)
		{
			const string methodName = "UpdateReportComplete";
			string msg = "";

			// validate object
			if (sample == null)
			{
				m_Error = "Invalid sample object";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			if (rp == null)
			{
				m_Error = "Invalid report parameter object";
				LogMessage(MessageType.Error, m_Error, methodName);
				return;
			}

			bool success = true;

			// Try to SampleReportComplete..
			try
			{
				// set success/fail based on sample validity
				StatusClassType status = (rp.Pass) ? StatusClassType.ReportComplete : StatusClassType.ReportError;
				sample.CurrentStatus = (TalviTo.Gen3.Database.StatusClassType)status;

				NanoLane lane = rp.SampleLane;

				// With .xml file
				SampleFile xmlReportFile = GetReportFileInfo(m_ReportPath, sample, lane, FileType.XML);
				if (xmlReportFile == null)
				{
					return;
				}

				// With .dat file
				SampleFile datReportFile = GetReportFileInfo(m_ReportPath, sample, lane, FileType.IvdDataFileDat);
				if (datReportFile == null)
				{
					return;
				}

				success = m_DBProvider.ReportComplete(sample, datReportFile, xmlReportFile);
				if (success == false)
				{
					msg = string.Format("sample={0}, status={1}, Error={2}",
						sample.Name, sample.CurrentStatus, m_DBProvider.Error);
					LogMessage(MessageType.Normal, msg, methodName);
					msg = string.Format("Special Error Case: status type is missing from database.");
					LogMessage(MessageType.Normal, msg, methodName);
				}

				msg = string.Format("sample={0}, status={1}, file={2}.",
					sample.Name, sample.CurrentStatus, xmlReportFile.Name);
				LogMessage(MessageType.Normal, msg, methodName);
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				LogMessage(MessageType.Fatal, m_Error, methodName);
			}
		}
		#endregion

		#region Private Misc
		/// <summary>
		/// Get a method name from here.
		/// </summary>
		/// <returns></returns>
		private string GetMethodName()
		{
			StackTrace stackTrace = new StackTrace();
			MethodBase method = stackTrace.GetFrame(1).GetMethod();
			return string.Format("{0}.{1}", method.ReflectedType.FullName, method.Name);
		}
		#endregion
	} // class
	#endregion
} // namespace-nCounter.RC
