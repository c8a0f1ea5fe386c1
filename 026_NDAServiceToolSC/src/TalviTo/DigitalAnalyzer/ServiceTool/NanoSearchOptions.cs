/*
 * Holds the state of one search run: the configuration, the phrases read from the meta file, the
 * paths of the files searched, and one tag per searched file with its matching lines. The search
 * logic fills these lists. WriteResults then turns them into a report of comma-separated lines in
 * bracketed sections, appended to a log file. ClearResults resets the lists between runs.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	// --------------------------------------------------------------------------------
	/// <summary>
	/// Options for the Search workflow
	/// </summary>
	// --------------------------------------------------------------------------------
	public class NanoSearchOptions
	{
		private string				m_Error;
		private NanoSearchConfig	m_Config;

		/// <summary>
		/// Paths in the order they were searched. Each path is added before its scan starts, so
		/// files whose scan failed or was cancelled are included.
		/// </summary>
		private List<string>		m_FilesSearched;
		private List<string>			m_SearchList;
		/// <summary>
		/// One tag for each file whose scan finished, whether or not it had hits.
		/// </summary>
		private List<NanoSearchFileTag>	m_ResultsList;

		private string				m_ScannerID;
		private string				m_ResultsFilePath;
		
		// ---------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// <returns>
		/// none
		/// </returns>
		// ---------------------------------------
		public NanoSearchOptions()
		{
			m_Config =			new NanoSearchConfig();

			m_FilesSearched =	new List<string>();
			m_SearchList	=	new List<string>();
			m_ResultsList	=	new List<NanoSearchFileTag>();
		}

		public NanoSearchConfig Config
		{
			get { return m_Config; }
			set { m_Config = value; }
		}
		/// <summary>
		/// Only WriteResults sets this, when writing the report fails.
		/// </summary>
		public string Error
		{
			get { return m_Error; }
		}
		public string ScannerID
		{
			get { return m_ScannerID; }
			set { m_ScannerID = value; }
		}
		public string ResultsFilePath
		{
			get { return m_ResultsFilePath; }
			set { m_ResultsFilePath = value; }
		}
		public List<string> FilesSearched
		{
			get { return m_FilesSearched; }
			set { m_FilesSearched = value; }
		}
		public List<string> SearchList
		{
			get { return m_SearchList; }
			set { m_SearchList = value; }
		}
		public List<NanoSearchFileTag> ResultsList
		{
			get { return m_ResultsList; }
			set { m_ResultsList = value; }
		}
		/// <summary>
		/// True when at least one file recorded a matching line.
		/// </summary>
		public bool HasResults
		{
			get { return GetFileHitCount() > 0; }
		}
		public void Clear()
		{
			ClearResults();
		}
		/// <summary>
		/// Each tag's lines are emptied before the list is cleared, so tags still held elsewhere
		/// also lose their hits. The phrase list is cleared as well.
		/// </summary>
		public void ClearResults()
		{
			m_FilesSearched.Clear();
			m_SearchList.Clear();
			foreach (NanoSearchFileTag tag in m_ResultsList)
			{
				tag.Lines.Clear();
			}
			m_ResultsList.Clear();
		}

		// ------------------------------------
		/// <summary>
		/// Get the number of files with hits
		/// </summary>
		/// <returns>Returns the number of files with hits</returns>
		// ------------------------------------
		private int GetFileHitCount()
		{
			int		count = 0;

			foreach (NanoSearchFileTag tag in m_ResultsList)
			{
				if (tag.Lines.Count > 0)
				{
					count++;
				}
			}

			return count;
		}

		// ---------------------------------------
		/// <summary>
		/// Write the search results to the specified log file
		/// </summary>
		/// <param name="logFile">Log file to be written</param>
		/// <returns>Returns true for success, false otherwise</returns>
		// ----------------------------------------
		public bool WriteResults(TalviTo.IO.NanoLogFile logFile)
		{
			bool			success;

			TalviTo.IO.NanoDateTime	NTime = TalviTo.IO.NanoDateTime.Now;
			string			TimeStamp = NTime.DateTimeStr;
			string			readDate = NTime.Date;
			string			readTime = NTime.TimeCS;

			try
			{
				// Opens in append mode so the report follows whatever the workflow log already
				// holds.
				logFile.Open(FileMode.Append);
				
				// [Header]
				// Serial #,00001111
				// DateTime,11/24/2014,2:16:50:369 PM
				logFile.Append("[Header]");
				logFile.Append(string.Format("Serial#,{0}", m_ScannerID));
				logFile.Append(string.Format("DateTime,{0},{1}", readDate, readTime));
				logFile.Append("");

				// [Report]
				// FilesSearched,100
				// FilesHit,5
				// MatchCase,True
				// ..DownloadToUSB,True
				// SearchPhrase0,Verbose Mode = ON
				logFile.Append(string.Format("[Report]"));
				logFile.Append(string.Format("FilesSearched,{0}", m_FilesSearched.Count));
				logFile.Append(string.Format("FilesHit,{0}", GetFileHitCount()));
				logFile.Append(string.Format("MatchCase,{0}", m_Config.MatchCase.ToString()));
				logFile.Append(string.Format("DownloadToUSB,{0}", m_Config.DownloadToUSB.ToString()));
				for (int i=0; i<m_SearchList.Count; i++)
				{
					logFile.Append(string.Format("SearchPhrase{0},{1}", i, m_SearchList[i].ToString()));
				}
				logFile.Append("");

				// [File,Hits]
				// ..HW_Log_v320.csv,0
				// ..Verbose_20131128_140534.log,46
				logFile.Append(string.Format("[File,Hits]"));
				// Only files with at least one hit are listed here. The per-file sections further
				// down include every searched file, even those with no lines.
				foreach (NanoSearchFileTag tag in m_ResultsList)
				{
					if (tag.Lines.Count > 0)
					{
						logFile.Append(string.Format("{0},{1}", tag.Filepath, tag.Lines.Count));
					}
				}
				logFile.Append("");

				// [Files Searched]
				// L:\Gen3\Host\Gen3ServiceHost_v320\HW_Log_v320.csv
				// L:\Gen3\Host\Gen3ServiceHost_v320\Verbose_20131128_140534.log
				logFile.Append("[Files Searched]");
				foreach (string file in m_FilesSearched)
				{
					logFile.Append(file);
				}				
				logFile.Append("");

				// [HW_Log_v320.csv]
				// [Verbose_20131128_140534.log]
				logFile.Append("");
				// Each section starts with the file's full path in brackets, followed by its
				// matching lines as stored and a blank line.
				foreach(NanoSearchFileTag tag in m_ResultsList)
				{
					logFile.Append(string.Format("[{0}]", tag.Filepath));
					foreach (string line in tag.Lines)
					{
						logFile.Append(line);
					}
					logFile.Append("");
				}

				success = true;
			}
			catch (Exception ex)
			{
				m_Error = string.Format("Failed to write search results: {0}", ex.Message);
				success = false;
			}
			finally
			{
				// The log is closed even when writing failed, and the result then reflects the
				// failure.
				logFile.Close();
			}

			return success;
		}
	}
}
