using System;
using System.Text;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TalviTo.Gen3.Core;
using TalviTo.IO;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;
using DateFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.DateFilterType;

namespace WebAppModern
{
	/// <summary>
	/// Single shared instance. The database, workflow and logger are each created on first use.
	/// </summary>
	public class ServiceLocator
	{
		public const string APP_NAME = "WebApp";

		private static ServiceLocator instance;
		private string m_Error;
		DatabaseProvider db = null;
		WorkflowProvider workflow = null;
		Logger logger = null;

		public static ServiceLocator Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ServiceLocator();
				}
				return instance;
			}
		}

		public string Error
		{
			get { return m_Error; }
		}

		public DatabaseProvider Database
		{
			get
			{
				// A failed Initialize leaves db null, so the next access retries. This access
				// throws with the provider's error text.
				if (db == null)
				{
					db = new DatabaseProvider();
					// Passes the field, not Log, so the provider gets null until Log has been
					// read.
					db.Logger = logger;
					bool b = db.Initialize();
					if (!b)
					{
						string err = db.Error;
						db = null;
						throw new Exception("Data Service Not Available: " + err);
					}
				}
				return db;
			}
		}

		public WorkflowProvider Workflow
		{
			get
			{
				if (workflow == null)
				{
					// Same retry-on-next-access rule as Database.
					workflow = new WorkflowProvider();
					workflow.Logger = logger;
					bool b = workflow.Initialize();
					if (!b)
					{
						string err = workflow.Error;
						workflow = null;
						throw new Exception("Workflow Service Not Available: " + err);
					}
				}
				return workflow;
			}
		}

		/// <summary>
		/// Each call fetches the configuration from the service again and throws with its error
		/// text when none comes back.
		/// </summary>
		public static string GetLogPath()
		{
			string err = null;
			SystemConfiguration cfg = nCounterServiceClient.GetConfiguration(ref err, false);
			if (cfg == null)
				throw new Exception(err);
			return cfg.FolderInfo.LogFolder;
		}

		public static string GetTmpPath()
		{
			string err = null;
			SystemConfiguration cfg = nCounterServiceClient.GetConfiguration(ref err, false);
			if (cfg == null)
				throw new Exception(err);
			return cfg.FolderInfo.TempFolder;
		}

		public static string GetArchivePwd()
		{
			string err = null;
			SystemConfiguration cfg = nCounterServiceClient.GetConfiguration(ref err, false);
			if (cfg == null)
				throw new Exception(err);
			return cfg.CustomShellInfo.ArchivePwd;
		}

		public static string GetDefaultRunPrefix()
		{
			string err = null;
			SystemConfiguration cfg = nCounterServiceClient.GetConfiguration(ref err, false);
			if (cfg == null)
				throw new Exception(err);
			return cfg.InstrumentGuiInfo.QuickStartInfo.RunPrefix;
		}

		/// <summary>
		/// Writes folder\run_TYPE_yyyyMMdd_HHmmss.ZIP and returns its path. For run "R1" and RCC
		/// the filter is "R1_*.RCC".
		/// </summary>
		public string ArchiveFiles(string folder, string run, ArrayList files, FileType ft, string pwd, bool CopyToTemp = true)
		{
			// pull in all files from nCounter for a run and prepare an archive
			string zip = string.Format(@"{0}\{1}_{2}_{3:yyyyMMdd_HHmmss}.ZIP", folder, run, ft.ToString(), DateTime.Now);
			string filter = string.Format(@"{0}_*.{1}", run, ft.ToString());
			using (TalviTo.IO.NanoArchiveFile arch = new TalviTo.IO.NanoArchiveFile(folder, zip, filter))
			{
				if (!string.IsNullOrEmpty(pwd))
					arch.Password = pwd;
				arch.ArchiveType = TalviTo.IO.Constants.ArchiveFileType.ArchiveZip;
				arch.CreateZipFileDeflated(folder + "\\", files, CopyToTemp);
			}
			return zip;
		}
		/// <summary>
		/// System logs variant with no file filter; the name ends in _SYSLOGS.ZIP.
		/// </summary>
		public string ArchiveFiles(string folder, string run, ArrayList files, string pwd, bool CopyToTemp = true)
		{
			// pull in all logs files from nCounter for a run and prepare an archive
			string zip = string.Format(@"{0}\{1}_{2:yyyyMMdd_HHmmss}_SYSLOGS.ZIP", folder, run, DateTime.Now);
			using (TalviTo.IO.NanoArchiveFile arch = new TalviTo.IO.NanoArchiveFile(folder, zip, null))
			{
				if (!string.IsNullOrEmpty(pwd))
					arch.Password = pwd;
				arch.ArchiveType = TalviTo.IO.Constants.ArchiveFileType.ArchiveZip;
				arch.CreateZipFileDeflated(folder + "\\", files, CopyToTemp);
			}
			return zip;
		}

		/// <summary>
		/// Downloads every document of the run into dstLogFolder and returns the local paths. The
		/// first failed lookup or download sets Error and returns null; files already downloaded
		/// stay.
		/// </summary>
		public ArrayList GetRunArchive(string run, string dstLogFolder)
		{
			string func = "GetRunLogs";
			string msg = "";
			ArrayList localFiles = new ArrayList();

			try
			{
				//download all run logs from server and prepare archive
				Run runinfo = Database.GetRunByFilter(FilterType.RunName, run);
				if (null == runinfo)
				{
					// it's possible we haven't marked the run as complete
					// if we didn't even write the .RUN... we're out of luck
					m_Error = Database.Error;
					Log.LogMessage(MessageType.Error, m_Error, func);
					return null;
				}
				RunFile[] files = Database.ListRunDocuments(runinfo, FileType.None); // get all types, since we may not know requested file
				if (null == files)
				{
					m_Error = Database.Error;
					Log.LogMessage(MessageType.Error, m_Error, func);
					return null;
				}
				string dstFile = "";
				foreach (RunFile file in files)
				{
					dstFile = Database.DownloadDocument(dstLogFolder, file.DocumentID, file.Name);
					if (string.IsNullOrEmpty(dstFile))
					{
						m_Error = Database.Error;
						Log.LogMessage(MessageType.Error, m_Error, func);
						return null;
					}
					localFiles.Add(dstFile);
				}

				return localFiles;
			}
			catch (Exception e)
			{
				msg = string.Format("Exception exporting run logs: {0}", e.ToString());
				Log.LogMessage(MessageType.Critical, msg, func);
				throw new Exception(msg);
			}
		}

		/// <summary>
		/// Builds a ZIP of a run's results in the temp folder and returns its path, or null on
		/// failure. MTX takes all run documents plus processed MTX files under the archive
		/// password. RCC switches to MTX files when ArchiveMTX is 1. RLF takes the named libraries,
		/// or the run's code sets when files is null.
		/// </summary>
		public string GetArchiveForRunResults(string run, FileType fileType, List<string> files, bool IncludeServiceLogs = false)
		{
			string func = "GetArchiveForRunResults";
			string msg = "";
			bool b = false;
			string filter = "*.*";
			string tmp = GetTmpPath();
			string dstLogPath = GetLogPath();
			string dstFolder = "";

			NanoScannerConfigFile config = NanoScannerConfigFile.NewInstance;
			NanoScannerConfig cfg = config.ScannerConfig;
			if (cfg == null)
			{
				msg = string.Format("Failed to read imaging settings: {0}", config.Error);
				Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, msg, func);
				return null;
			}
			// Any other fileType leaves ft at its default and dstFolder empty.
			FileType ft = default(FileType);
			string pwd = null;

			if (fileType == FileType.MTX)
			{
				dstFolder = tmp + "/CurrentMtx";
				pwd = GetArchivePwd();
				// ALL marks the MTX path. It skips the filtered query below and lets a single
				// downloaded file stand as the archive.
				ft = FileType.ALL;
			}
			else if (fileType == FileType.RCC)
			{
				//ensure if the archive option was selected we pull down that format instead of raw
				ft = (cfg.Settings.ArchiveMTX == 1) ? FileType.MTX : FileType.RCC;
				dstFolder = tmp;
			}
			else if (fileType == FileType.RLF)
			{
				dstFolder = tmp;
				ft = FileType.RLF;
			}

			try
			{
				ArrayList localFiles = new ArrayList();

				//this is in the normal temp folder so if we don't clean it up it'll just get resent to the browser
				// don't destroy everything; we only need to delete the ZIP files
				filter = "*.ZIP";
				// A failure here is only logged; building goes on.
				b = Logger.DeleteAllFiles(tmp, filter, ref m_Error);
				if (!b)
				{
					Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, m_Error, func);
				}

				if (!Directory.Exists(dstFolder))
				{
					Directory.CreateDirectory(dstFolder);
				}

				SampleFile[] sampFiles = null;
				//get the list of files we need to pull down
				if (ft != FileType.ALL)
				{
					sampFiles = Database.GetFilesByFilter(FilterType.RunName, run, ft, DateFilterType.All);
					// Only a missing RCC list aborts. The RLF list is rebuilt below.
					if (sampFiles == null && ft == FileType.RCC)
					{
						msg = string.Format("Failed to get {0} files for run {1}: {2}", ft, run, Database.Error);
						Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, msg, func);
						return null;
					}
					// rlf downloads constantly spam because the run name is empty; just proceed
					if (Instance.Database.Error != null && Instance.Database.Error == "Run name cannot be empty" &&
						files != null)
					{
						//handled below; this is the Export option for RLFs
						Instance.Database.ResetError();
					}
				}
				if (ft == FileType.RLF)
				{
					if (files != null)
					{
						// get the RLF files based on the names passed in from the UI (because they're not yet associated)
						sampFiles = new SampleFile[files.Count];
						int i = 0;
						//convert to SampleFile list anyway because we need the doc ID
						foreach(string name in files)
						{
							CodeSet cs = CodesetList.LoadByName(name);
							SampleFile sf = new SampleFile { Name = string.Concat(cs.Name, ".rlf"), DocumentID = cs.DocumentID };
							sampFiles[i] = sf;
							++i;
						}
					}
					else
					{
						//original method
						Run r = RunList.LoadRun(run);
						List<CodeSet> codesets = CodesetList.LoadBySelectedRunStatic(r);
						sampFiles = new SampleFile[codesets.Count];
						int i = 0;
						//convert to SampleFile list anyway because we need the doc ID
						foreach (CodeSet cs in codesets)
						{
							SampleFile sf = new SampleFile { Name = string.Concat(cs.Name, ".rlf"), DocumentID = cs.DocumentID };
							sampFiles[i] = sf;
							++i;
						}
					}
				}
				if (fileType == FileType.MTX)
				{
					sampFiles = Database.GetFilesByFilter(FilterType.RunName, run, FileType.MTX, DateFilterType.All);
					// With export names and an empty run name, the error is cleared and sampFiles
					// is kept unfiltered.
					if (Instance.Database.Error != null && Instance.Database.Error == "Run name cannot be empty" &&
						files != null)
					{
						Instance.Database.ResetError();
					}
					else if (sampFiles != null)
					{
						// don't pull down images not yet processed; only add things we can confirm based on the file name
						List<SampleFile> tmpFiles = new List<SampleFile>();
						foreach (SampleFile sf in sampFiles)
						{
							if (CheckUpdated(sf))
							{
								tmpFiles.Add(sf);
							}
						}
						sampFiles = tmpFiles.ToArray();
					}
					//pull down the run logs
					//as of M5 we are requirng all files for excell not conly the MTX as sometimes we can get
					//content that doesn't yet have the matrix but does have the .gxl and things.
					ArrayList runlogfiles = GetRunArchive(run, tmp);
					if (runlogfiles != null)
					{
						localFiles.AddRange(runlogfiles);
					}
				}

				//download and archive the current files
				if (sampFiles != null && sampFiles.Length > 0)
				{
					string localFile = "";
					foreach (SampleFile file in sampFiles)
					{
						localFile = Database.DownloadDocument(dstFolder, file.DocumentID, file.Name);
						if (string.IsNullOrEmpty(localFile))
						{
							msg = string.Format("Failed to download result file {0} with ID {1}: {2}", file.Name, file.DocumentID, Database.Error);
							Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, msg, func);
							return null;
						}
						localFiles.Add(localFile);
					}
				}

				//archive the results
				string archFile = "";
				if (ft == FileType.ALL && localFiles.Count == 1)
				{
					//assume we're asking only for the results and it's already been zipped
					archFile = localFiles[0].ToString();
				}
				else
				{
					archFile = ArchiveFiles(tmp, run, localFiles, ft, pwd, true);
				}

				//cleanup - only after the archive is built
				filter = "*.*";
				// Clears read-only and other attributes so the delete below is not blocked by
				// them.
				foreach (string file in Directory.EnumerateFiles(tmp, filter, System.IO.SearchOption.AllDirectories))
				{
					File.SetAttributes(file, FileAttributes.Normal);
				}

				// A cleanup failure returns null even though the archive was built.
				b = Logger.DeleteFolderContent(tmp, filter, true, ref m_Error);
				if (!b)
				{
					return null;
				}

				// Removes leftovers of the downloaded type, e.g. "*.RCC". A failure is only
				// logged.
				filter = string.Format("*.{0}", ft);
				b = Logger.DeleteAllFiles(tmp, filter, ref m_Error);
				if (!b)
				{
					Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, m_Error, func);
				}

				return archFile;
			}
			catch (Exception e)
			{
				msg = string.Format("Exception archiving run files: {0}", e.ToString());
				Log.LogMessage(TalviTo.Gen3.Core.MessageType.Critical, msg, func);
				throw new Exception(msg);
			}
		}
		/// <summary>
		/// Checks the filename for indication of updating
		/// </summary>
		private bool CheckUpdated(SampleFile file)
		{
			//expecting _XX_Q.MTX if the image processing is complete and updated the sample file
			int count = file.Name.Count(x => x == '_');
			return count == 4;
		}
		/// <summary>
		/// Determines if the raw data files and logs are available for download
		/// </summary>
		public bool LogFilesExist(Run run)
		{
			string tmp = GetTmpPath();
			bool b = false;
			ArrayList logFiles = GetRunArchive(run.Name, tmp);
			if (null != logFiles)
			{
				//we don't test for .rlf as many run types don't use libraries
				b = true;
			}
			return b;
		}

		/// <summary>
		/// Returns the library contents as a new MemoryStream, or null with Error set. Nulls, a
		/// blank assay name, an existing code set name, or an RLF that NanoRLFFile cannot read are
		/// rejected.
		/// </summary>
		public Stream ValidateLibraryFile(Stream inStream, CodeSet newCodeSet)
		{
			string func = MethodInfo.GetCurrentMethod().Name;
			Stream outStream = null;
			MessageType msgType = MessageType.Error;

			try
			{
				if (null == inStream)
				{
					m_Error = "Invalid library file stream.";
					outStream = null;
					return null;
				}
				if (null == newCodeSet)
				{
					m_Error = "Invalid codeset object.";
					outStream = null;
					return null;
				}
				if (null == newCodeSet.AssayInfo)
				{
					m_Error = "Invalid assay object.";
					outStream = null;
					return null;
				}
				if (string.IsNullOrEmpty(newCodeSet.AssayInfo.Name))
				{
					m_Error = "Invalid assay name.";
					outStream = null;
					return null;
				}
				string assayName = newCodeSet.AssayInfo.Name;

				CodeSet updCodeSet = Database.GetCodeSet(newCodeSet.Name);

				if (updCodeSet != null)
				{
					//library already exists in nCounter DB
					m_Error = string.Format("Library file {0} already exists.", newCodeSet.Name);
					outStream = null;
					return null;
				}

				//now check if our RLF is valid
				string codeSet = "";
				// Disposing the reader also closes inStream, so the caller cannot reuse it.
				using (StreamReader sr = new StreamReader(inStream))
				{
					codeSet = sr.ReadToEnd();
					sr.DiscardBufferedData();
					// The text is read first, then the stream is rewound so rlf.Read parses from
					// the start. This needs a seekable stream, and DiscardBufferedData drops what
					// the reader had buffered.
					sr.BaseStream.Seek(0, SeekOrigin.Begin);

					using (TalviTo.IO.NanoRLFFile rlf = new TalviTo.IO.NanoRLFFile())
					{
						if (!rlf.Read(sr.BaseStream))
						{
							m_Error = string.Format("Invalid library file: {0}", rlf.Error);
							outStream = null;
							return null;
						}
						rlf.Close();
					}
					sr.Close();
				}

				//now return the contents as a stream:
				byte[] byteArray = null;
				MemoryStream ms = null;
				// Encoding.ASCII writes any non-ASCII character as '?'.
				byteArray = Encoding.ASCII.GetBytes(codeSet);
				ms = new MemoryStream(byteArray);
				outStream = ms;
				return ms;
			}
			catch (Exception e)
			{
				m_Error = string.Format("Exception validating library file: {0}", e.ToString());
				msgType = MessageType.Critical;
				outStream = null;
				return null;
			}
			finally
			{
				// A null outStream covers every failure path, so each failure is logged exactly
				// once, as Critical when an exception was caught.
				if (null == outStream)
				{
					Log.LogMessage(msgType, m_Error, func);
				}
			}
		}

		public Logger Log
		{
			get
			{
				if (null != logger)
				{
					return logger;
				}

				logger = new Logger();
				// The log folder comes from the service configuration, and a failed Initialize
				// throws with the logger's error.
				if (!logger.Initialize(ServiceLocator.GetLogPath(), ServiceLocator.APP_NAME))
				{
					throw new Exception(logger.Error);
				}

				return logger;
			}
		}

		/// <summary>
		/// SQL Express is started before Gen3ServiceHost, and the host is not started when SQL
		/// fails. Any exception gives false.
		/// </summary>
		private bool restartServices()
		{
			//NB: must be called while running as local admin account!
			bool b = true;
			try
			{
				b = ServiceStart("MSSQL$SQLEXPRESS");
				if (b)
				{
					b = ServiceStart("Gen3ServiceHost");
				}
			}
			catch
			{
				b = false;
			}
			return b;
		}

		private static bool ServiceStart(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
			{
				throw new Exception("Service name cannot be empty.");
			}

			try
			{
				System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(serviceName);
				// Only a Stopped service is started. Other states return true without waiting, and
				// a start that does not reach Running within one minute throws.
				if (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
				{
					service.Start();
					service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
				}

				return true;

			}
			catch (Exception e)
			{
				throw new Exception(string.Format("Failed to start service: {0}", e.Message));
			}
		}
	}
}
