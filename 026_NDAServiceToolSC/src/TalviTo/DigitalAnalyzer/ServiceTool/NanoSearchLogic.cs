/*
 * Searches log files for phrases and can copy the results to a USB flash drive. DoSearch drives
 * the whole run: it opens the workflow log, gathers input files from the service tool, service
 * host and hardware log folders, and loads the search phrases. It then scans each file line by
 * line, appends the report to the workflow log, and zips that log onto the removable drive. The
 * options object placed in m_Options at the start of DoSearch holds the configuration, phrases,
 * searched paths and per-file hits, and every helper reads it, so the helpers rely on DoSearch
 * having set it first.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml;

	using TalviTo.IO;
	using TalviTo.DigitalAnalyzer.SC2;


	// --------------------------------------------------------------------------------
	/// <summary>
	/// Implements the Search workflow
	/// </summary>
	// --------------------------------------------------------------------------------
	public class NanoSearchLogic : NanoWorkflowLogicBase
	{
		/// <summary>
		/// Assigned from the workflow's SearchOptions at the start of each DoSearch and null before
		/// the first run.
		/// </summary>
		private NanoSearchOptions			m_Options;

		// ---------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// <returns>
		/// none
		/// </returns>
		// ---------------------------------------
		public NanoSearchLogic(NanoWorkflowHelper helper) : base(helper)
		{
			// do not change this
			m_Type = Constants.NanoWorkflowType.Search;
		}

		private MainController Controller
		{
			get { return m_Helper.Controller; }
		}

		/// <summary>
		/// Adds a separator only when the drive root lacks one, so a root name that already ends in
		/// a backslash is not doubled. Creates the folder when it is missing and returns the full
		/// path, or null when creation throws.
		/// </summary>
		private string CreateMemoryStickFolder(string drive, string subFolder)
		{
			string		folder = drive;

			if (!folder.EndsWith("\\"))
			{
				folder += "\\";
			}

			folder += subFolder;

			if (!Directory.Exists(folder))
			{
				try
				{
					Directory.CreateDirectory(folder);
				}
				catch (Exception)
				{
					return null;
				}
			}

			return folder;
		}

		/// <summary>
		/// Returns true without doing anything when the USB download option is off, so a disabled
		/// download counts as success. Otherwise the archive is built in the temp folder first and
		/// then moved onto the drive.
		/// </summary>
		private bool DownloadToUSB(NanoWorkflow options)
		{
			bool			success;
			ArrayList		files;
			string			zipPath;

			if (!m_Options.Config.DownloadToUSB)
			{
				return true;
			}

			string driveLetter = FindRemovableDrive();
			if (string.IsNullOrEmpty(driveLetter))
			{
				m_Error = string.Format("No USB flash drive detected, please insert your " +
					"USB flash drive and try again");
				return false;
			}

			string		buildTitle;		// set name of build
			buildTitle = "Digital Analyzer Service Tool";

			string folder = CreateMemoryStickFolder(driveLetter, buildTitle);

			files = new ArrayList();
			files.Add(m_Options.ResultsFilePath);

			// Both paths use the same stamp and scanner ID, so the zip keeps its name when it is
			// moved from the temp folder to the drive folder.
			string downloadZip = string.Format("{0}\\{1}_{2}.zip", Controller.Config.Folders.Temp, DateTimeStamp, options.ScannerID);
			zipPath = string.Format("{0}\\{1}_{2}.zip", folder, DateTimeStamp, options.ScannerID);
			try
			{
				using (NanoArchiveFile archiveFile = new NanoArchiveFile(m_Options.Config.HWLogFolder, downloadZip, "*.*"))
				{
					PostSpecial("Creating search log archive...");
					// Only the results file is passed in. That is the workflow log, which DoSearch
					// has already filled through WriteResults.
					success = archiveFile.CreateZipFile(files);
					if (!success)
					{
						m_Error = string.Format("Failed to create search results archive: {0}", archiveFile.Error);
						return false;
					}
				}

				Post(string.Format("Moving search log archive to USB drive ({0})...", zipPath));
				
				// should take a second or so
				File.Move(downloadZip, zipPath);
			}
			catch (Exception ex)
			{
				m_Error = string.Format("Failed to download search results: {0}", ex.Message);
				success = false;
			}
			finally
			{
				// Removes the temp zip if it is still there, for example when the move failed. Any
				// error from the delete is swallowed so it cannot replace the earlier result.
				try { if (File.Exists(downloadZip)) { File.Delete(downloadZip); } }
                catch (Exception) { }
			}

			return success;
		}
		
		// ------------------------------------
		/// <summary>
		/// Search the log files w/ the specified search tool
		/// </summary>
		/// <param name="options">Workflow option for the search operation</param>
		/// <returns>Returns true on success else false</returns>
		// ------------------------------------
		public Constants.NanoReturnState DoSearch(NanoWorkflow options)
		{
			Constants.NanoReturnState moveState = Constants.NanoReturnState.Success;

			m_Options = options.SearchOptions;

			try
			{
				Apply(options);

				CreateLog(options.ScannerID);

				// The results file is the workflow log itself. WriteResults later appends the
				// report to it, and DownloadToUSB archives it.
				m_Options.ResultsFilePath = m_WorkflowLog.FilePath;

				// This must run before ReadSearchList, because ClearResults also empties the
				// search phrase list.
				m_Options.ClearResults();

				// get files to be searched
				List<NanoSearchFileTag> files = GetInputFiles();
				// A null list and an empty list both end the run with Failure.
				if (files == null || files.Count == 0)
				{
					Post("No files to search");
					return Constants.NanoReturnState.Failure;
				}

				// read search meta
				if (!ReadSearchList())
				{
					return Constants.NanoReturnState.Failure;
				}
				
				// search each input file
				string		size;
				foreach (NanoSearchFileTag tag in files)
				{
					m_Options.FilesSearched.Add(tag.Filepath);

					size = GetSizeString(tag.Length);

					Post(string.Format("Start Search {0}... {1}", tag.Name, size));

					// Any state other than Success from SearchFile, including Cancel, ends the run
					// with Failure.
					moveState = SearchFile(tag, options);
					if (moveState != Constants.NanoReturnState.Success)
					{
						Post(string.Format("End Search {0}", tag.Name));
						return Constants.NanoReturnState.Failure;
					}
					options.Status.Type = NanoStatusType.NDAIdle;	// Reset after search finished

					Post(string.Format("End Search {0}", tag.Name));

					// check for cancel
					if (Poster.CancellationPending)
					{
						// Here cancellation is checked only between files; SearchFile also checks
						// it before each line.
						return Constants.NanoReturnState.Cancel;
					}
				}

				// The report must be written before DownloadToUSB, since the archive is built from
				// the file this call appends to.
				if (!m_Options.WriteResults(m_WorkflowLog))
				{
					return Constants.NanoReturnState.Failure;
				}

				if (!DownloadToUSB(options))
				{
					return Constants.NanoReturnState.Failure;
				}
				
				return Constants.NanoReturnState.Success;
			}
			catch (Exception exc)
			{
				// Exceptions thrown while finding files, such as a missing config file or log
				// folder, land here and yield the Exception state.
				LogDoException(exc, options.Status);
				return Constants.NanoReturnState.Exception;
			}
			finally
			{
				// The log is closed on every path, including early returns and exceptions.
				CloseLog();
			}
		}

		// --------------------------------------------
		/// <summary>
		/// Scan the computer to locate a removable drive
		/// </summary>
		/// <returns>Drive letter for the removable drive or null if none is found</returns>
		// --------------------------------------------
		private String FindRemovableDrive()
		{
			// Takes the first drive, in GetDrives order, that is both removable and ready.
			// DriveInfo.Name is the drive's root path, which ends in a backslash.
			String driveLetter = null;
			DriveInfo[] allDrives = DriveInfo.GetDrives();

			foreach (DriveInfo di in allDrives)
			{
				// check if the drive is a removable drive, and if so, grab its drive letter for later copying.
				if (di.DriveType == DriveType.Removable && di.IsReady)
				{
					driveLetter = di.Name;
					break;
				}
			}

			return driveLetter;
		}

		// ---------------------------------------
		/// <summary>
		/// Get the list of service tool, service host and hardware log files
		/// </summary>
		/// <returns></returns>
		// -------------------------------
		private List<NanoSearchFileTag> GetInputFiles()
		{
			List<NanoSearchFileTag> tags = new List<NanoSearchFileTag>();

			// SearchAreas.All includes both the service tool logs and the service host logs.
			if (m_Options.Config.SearchArea == SearchAreas.ServiceToolLogs ||
				m_Options.Config.SearchArea == SearchAreas.All)
			{
				tags.AddRange(GetServiceToolLogFiles());
			}

			if (m_Options.Config.SearchArea == SearchAreas.ServiceLogs ||
				m_Options.Config.SearchArea == SearchAreas.All)
			{
				tags.AddRange(GetServiceLogFiles());
			}

			// Hardware logs are added whenever the configured folder exists, whatever the
			// SearchArea is. They use several file patterns separated by semicolons.
			if (!string.IsNullOrEmpty(m_Options.Config.HWLogFolder) &&
				Directory.Exists(m_Options.Config.HWLogFolder))
			{
				tags.AddRange(GetLogFilesInFolder(m_Options.Config.HWLogFolder, "*.log;*.txt;*.csv;*.xml"));
			}

			return tags;
		}

		// ---------------------------------------
		/// <summary>
		/// Get service host log files
		/// </summary>
		/// <returns>Returns a list of log file to search</returns>
		// -------------------------------
		private List<NanoSearchFileTag> GetServiceLogFiles()
		{
			// Finds the service host through gen3.xml in the configured folder. The directory of
			// the ServiceHostFile component's File attribute is where Gen3ServiceHost.exe.config
			// is expected to be.
			string configPath = ConfigurationManager.AppSettings["ConfigurationPath"];

			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(configPath, "gen3.xml"));

			XmlNode node = doc.SelectSingleNode(@"//System/ComponentFileList/ComponentFile[@Type='ServiceHostFile']");
			if (node == null)
			{
				throw new Exception(@"//System/ComponentFileList/ComponentFile[@Type='ServiceHostFile'] not found in Gen3.xml");
			}

			string folder = Path.GetDirectoryName(node.Attributes.GetNamedItem("File").Value);
			return GetLogFiles(Path.Combine(folder, "Gen3ServiceHost.exe.config"));
		}

		// ---------------------------------------
		/// <summary>
		/// Get service tool log files
		/// </summary>
		/// <returns>Returns a list of log file to search</returns>
		// -------------------------------
		private List<NanoSearchFileTag> GetServiceToolLogFiles()
		{
			// The service tool's own config file is looked for one level above the configured
			// configuration folder.
			string toolFolder = Path.Combine(ConfigurationManager.AppSettings["ConfigurationPath"], "..");
			return GetLogFiles(Path.Combine(toolFolder, "NDAServiceTool.exe.config"));
		}

		// ---------------------------------------
		/// <summary>
		/// Get the list of log files from the specified config file
		/// </summary>
		/// <param name="appConfigPath">App config file</param>
		/// <returns>Returns the log file list</returns>
		// -------------------------------
		private List<NanoSearchFileTag> GetLogFiles(string appConfigPath)
		{
			if (!File.Exists(appConfigPath))
			{
				throw new Exception("File not found: " + appConfigPath);
			}

			XmlDocument		doc = new XmlDocument();
			doc.Load(appConfigPath);

			// The log4net elements are in the urn:log4net namespace, so the XPath needs a prefix
			// bound to it. Only the first matching appender file element is used.
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
			namespaceManager.AddNamespace("l4n", "urn:log4net");

			XmlNode node = doc.SelectSingleNode(@"//configuration/l4n:log4net/l4n:appender/l4n:file", namespaceManager);
			if (node == null)
			{
				throw new Exception(@"//configuration/log4net/appender/file not found in " + appConfigPath);
			}

			// Example: a value of "Logs/ServiceTool" becomes "Logs\ServiceTool". That gives the
			// folder Logs beside the config file, the name ServiceTool and the filter
			// ServiceTool??.??.????.log*, where each ? matches one character.
			string logFilePath = node.Attributes.GetNamedItem("value").Value.ToString().Replace('/', '\\');

			string logFolder = Path.Combine(Path.GetDirectoryName(appConfigPath), logFilePath.Substring(0, logFilePath.LastIndexOf("\\")));
			string logName = logFilePath.Substring(logFilePath.LastIndexOf("\\") + 1);
			string logFilter = string.Format("{0}??.??.????.log*", logName);

			return GetLogFilesInFolder(logFolder, logFilter);
		}

		// ---------------------------------------
		/// <summary>
		/// Get the list of log files in the specified log folder
		/// </summary>
		/// <param name="logFolder"></param>
		/// <param name="logFilter"></param>
		/// <returns></returns>
		// -------------------------------
		private List<NanoSearchFileTag> GetLogFilesInFolder(string logFolder, string logFilter)
		{
			if (!Directory.Exists(logFolder))
			{
				throw new Exception("Log folder not found: " + logFolder);
			}

			// log files
			DirectoryInfo logDir = new DirectoryInfo(logFolder);
			List<FileInfo> logFiles = new List<FileInfo>();
			// Each semicolon-separated pattern is applied on its own and searches all subfolders.
			string[] logFilters = logFilter.Split(new char[] { ';' });
			foreach(string filter in logFilters)
			{
				logFiles.AddRange(logDir.GetFiles(filter, SearchOption.AllDirectories));
			}

			// Newest files by creation time come first, so they are searched and reported first.
			var sorted = logFiles.OrderByDescending(f => f.CreationTime).ToList();

			List<NanoSearchFileTag> tags = new List<NanoSearchFileTag>();
			foreach (FileInfo info in sorted)
			{
				tags.Add(new NanoSearchFileTag(info));
			}

			return tags;
		}

		// ---------------------------------------
		/// <summary>
		/// Get a ui-friendly string for the file length
		/// </summary>
		/// <param name="fileLength">File length in bytes</param>
		/// <returns></returns>
		// -------------------------------
		private string GetSizeString(long fileLength)
		{
			// Example: 1536 is at least 1024 and below 1048576, so it shows as "1.5 KB"; 500 shows
			// as "500.0 bytes".
			if (fileLength < 1024)
			{
				return string.Format("{0:0.0} bytes", fileLength);
			}

			if (fileLength < 1048576)
			{
				return string.Format("{0:0.0} KB", fileLength / 1024.0);
			}

			if (fileLength < 1073741824)
			{
				return string.Format("{0:0.0} MB", fileLength / 1048576.0);
			}

			return string.Format("{0:0.0} GB", fileLength / 1073741824.0);
		}

		// ---------------------------------------
		/// <summary>
		/// Read the search list
		/// </summary>
		/// <returns></returns>
		// -------------------------------
		private bool ReadSearchList()
		{
			string metaFile = m_Options.Config.SearchMetaFile;

			// Old phrases are dropped even when the meta file turns out to be missing.
			m_Options.SearchList.Clear();

			if (!File.Exists(metaFile))
			{
				m_Error = string.Format("File containing search criteria does not exist - {0}", metaFile);
				return false;
			}

			string metaPath = metaFile;
			StreamReader streamReader = new StreamReader(metaPath);
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				// Each non-empty line is one phrase, taken whole, including any surrounding
				// spaces.
				if (!string.IsNullOrEmpty(line))
				{
					// When case is ignored, the phrases are upper-cased here and each log line is
					// upper-cased in SearchFile, so both sides are compared in the same case.
					if (!m_Options.Config.MatchCase)
					{
						line = line.ToUpperInvariant();
					}
					m_Options.SearchList.Add(line);
				}
			}
			streamReader.Close();

			return true;
		}

		// ---------------------------------------
		/// <summary>
		/// Search the specified file
		/// </summary>
		/// <param name="fileTag"></param>
		/// <returns></returns>
		// -------------------------------
		private Constants.NanoReturnState SearchFile(NanoSearchFileTag fileTag, NanoWorkflow options)
		{
			try
			{
				string filepath = fileTag.Filepath;
				string filename = fileTag.Name;

				// check for cancel
				if (Poster.CancellationPending)
				{
					return Constants.NanoReturnState.Cancel;
				}

				// read the log file, line by line
				FileStream stream = null;
				StreamReader reader = null;
				string line = null;
				// FileShare.ReadWrite lets the file open even while another process still has it
				// open for writing, as an active log may be.
				using (stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (reader = new StreamReader(stream))
					{
						while ((line = reader.ReadLine()) != null)
						{
							// check for cancel
							if (Poster.CancellationPending)
							{
								return Constants.NanoReturnState.Cancel;
							}

							if (!m_Options.Config.MatchCase)
							{
								line = line.ToUpperInvariant();
							}
							// A line is recorded at most once, under the first phrase it contains.
							// When case is ignored, the stored line is the upper-cased copy.
							foreach (string searchString in m_Options.SearchList)
							{
								if (line.IndexOf(searchString) != -1)
								{
									PostSuccess(string.Format("{0} - {1}, {2}", filename, line, searchString));
									fileTag.Lines.Add(line);
									break;
								}
							}
						}
						PostSpecial(string.Format("{0} - hits = {1}", filename, fileTag.Lines.Count));
					}
				}

				// The tag is added even with zero hits, so ResultsList holds every file whose scan
				// finished. A cancel return skips this step.
				m_Options.ResultsList.Add(fileTag);
			}
			catch (Exception ex)
			{
				// The message is kept in m_Error and the Exception state is returned, which
				// DoSearch reports as Failure.
				m_Error = ex.Message;
				return Constants.NanoReturnState.Exception;
			}

			return Constants.NanoReturnState.Success;
		}
	} // class
} // namespace
