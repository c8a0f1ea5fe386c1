/*
 * Archives one cartridge's scan output. ArchiveCartridge drives the whole run and sets m_CartJob
 * first; the CartKey-based naming and the per-lane loops read it. It gathers each lane's RCC file,
 * zips the RCC files through NanoArchiveFile and deletes the originals. It then collects
 * supporting files (version CSV, scanner config XML, each distinct APF and each RCC's MTX sibling)
 * and moves them into a per-cartridge logs folder. Finally it deletes the CDF file. Failures are
 * logged through the controller and the latest message is kept in m_Error.
 */
using System;
using System.Collections;
using System.IO;

using TalviTo.IO;
using Constants = TalviTo.IO.Constants;
using TalviTo.IO.ConfigNDA;


namespace TalviTo.nCounter.Pipeline
{
	public class NanoArchiveJob
	{
		#region Member Variables
		/// <summary>
		/// Supplies the folder configuration, the version log path and the system log.
		/// </summary>
		private NanoAnalysisController m_Controller;
		private NanoCartridgeJob m_CartJob;
		/// <summary>
		/// Each failure overwrites this, so it holds only the most recent message.
		/// </summary>
		private string m_Error;
		#endregion

		#region Constructor
		public NanoArchiveJob(NanoAnalysisController controller)
		{
			m_Controller = controller;
			m_Error = null;
		}
		#endregion

		#region Properties
		private FoldersKey Folders
		{
			get { return m_Controller.ConfigInfo.Folders; }
		}

		private string CartKey
		{
			// This key names the ZIP, its search pattern and the MTX destination subfolder.
			get { return m_CartJob.Tag.ToCartridgeKey(); }
		}
		#endregion

		#region Configuration Files
		/// <summary>
		/// Lanes may share an APF; the SortedList keyed by source path makes each distinct file
		/// copy into Temp only once.
		/// </summary>
		private bool AddAPFs(ArrayList fileSetMTX)
		{
			SortedList fileSet = new SortedList();

			foreach (NanoLaneJob job in m_CartJob.LaneJobs.Values)
			{
				string filepath = job.FilePathAPF;

				if (!fileSet.Contains(filepath))
				{
					try
					{
						string destPath = string.Format("{0}\\{1}", Folders.Temp, Path.GetFileName(filepath));
						File.Copy(filepath, destPath, true);
						fileSetMTX.Add(destPath);
					}
					catch (Exception e)
					{
						m_Error = string.Format("Failed to copy APF file: {0}", e.Message);
						LogSystemError(m_Error);
					}

					// The path is recorded even after a failed copy, so later lanes with the same
					// APF don't retry it.
					fileSet.Add(filepath, null);
				}
			}
			return true;
		}

		private bool AddMTX(ArrayList fileSetMTX, ArrayList fileSetRCC)
		{
			foreach (string filepath in fileSetRCC)
			{
				// Swaps the last four characters for ".MTX", e.g. "K_01.RCC" becomes "K_01.MTX";
				// these paths are not checked here.
				string temp = string.Format("{0}.MTX", filepath.Substring(0, filepath.Length - 4));
				fileSetMTX.Add(temp);
			}				
			return true;
		}

		private bool AddXmlBackup(ArrayList fileSetMTX)
		{
			string filename = "nCounterImagerConfig.xml";
			string srcPath = string.Format("{0}\\{1}", Folders.System, filename);
			string destPath = string.Format("{0}\\{1}", Folders.Temp, filename);

			try
			{
				File.Copy(srcPath, destPath, true);
				fileSetMTX.Add(destPath);
			}
			catch (Exception e)
			{
				m_Error = string.Format("Failed to copy scanning config file: {0}", e.Message);
				LogSystemError(m_Error);

				return false;
			}
			return true;
		}

		private bool AddVersionFile(ArrayList fileSetMTX)
		{
			string destPath = string.Format("{0}\\Version.csv", Folders.Temp);
			try
			{
				File.Copy(m_Controller.Logger.GetVersionLogFilePath(), destPath, true);
				fileSetMTX.Add(destPath);
			}
			catch (Exception e)
			{
				m_Error = string.Format("Failed to copy version information file: {0}", e.Message);
				LogSystemError(m_Error);

				return false;
			}
			return true;
		}
		#endregion

		#region Archiving Methods
		/// <summary>
		/// A null job succeeds with nothing done. The CDF is deleted only after the RCC list, zip,
		/// delete, log list and move steps all pass; an exception from any step is caught, logged
		/// with the cartridge key and returns false.
		/// </summary>
		public bool ArchiveCartridge(NanoCartridgeJob cartJob)
		{
			m_CartJob = cartJob;
			if (cartJob == null)
				return true;

			try
			{
				ArrayList listRCC = GetRccList();
				if (listRCC == null)
					return false;
				ArchiveFiles(listRCC, true);

				DeleteFiles(listRCC);

				// Uses only the RCC path strings to derive MTX names, so the files having been
				// deleted doesn't matter.
				ArrayList listLog = GetLogList(listRCC);
				if (listLog == null)
					return false;
				if (!MoveMTX(listLog))
					return false;

				File.Delete(cartJob.FilePathCDF);
			}
			catch (Exception e)
			{
				m_Error = string.Format("Failed to archive cartridge {0}: {1}", CartKey, e.Message);
				LogSystemError(m_Error);
				return false;
			}

			return true;
		}

		private string ArchiveFiles(ArrayList files, bool bRCC)
		{
			string type = bRCC ? "RCC" : "MTX";
			// For key K this is "<RCC folder>\K_RCC.ZIP", with search pattern "K_*.RCC".
			string filepathZip = string.Format("{0}\\{1}_{2}.ZIP", Folders.RCC, CartKey, type);
			string searchCriteria = string.Format("{0}_*.{1}", CartKey, type);

			using (NanoArchiveFile arch = new NanoArchiveFile(Folders.Results, filepathZip, searchCriteria))
			{
				arch.ArchiveType = Constants.ArchiveFileType.Deflate;
				arch.CreateZipFile(files);
			}

			return filepathZip;
		}
		
		/// <summary>
		/// Drops missing paths in place and logs each one. It returns false for an empty list or
		/// when every path was missing.
		/// </summary>
		private bool CheckExistance(ArrayList filepaths)
		{
			if (filepaths.Count == 0)
				return false;

			for (int i = 0; i < filepaths.Count; i++)
			{
				string filepath = filepaths[i] as string;
				if (!File.Exists(filepath))
				{
					m_Error = string.Format("Could not find file to archive:  {0}", filepath);
					LogSystemError(m_Error);

					filepaths.RemoveAt(i);
					// Steps back so the element shifted into slot i is checked too: for [a,
					// b(missing), c], c moves to index 1 and is still tested.
					i--;

					if (filepaths.Count == 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A failed delete is logged and the loop continues with the next file.
		/// </summary>
		private void DeleteFiles(ArrayList files)
		{
			foreach (string filepath in files)
			{
				try
				{
					File.Delete(filepath);
				}
				catch (Exception e)
				{
					string msg = string.Format("Failed to delete file {0}: {1}", filepath, e.Message);
					LogSystemError(msg);
				}
			}
		}

		/// <summary>
		/// The Add helpers' results are ignored, so a failed copy only leaves that file out; null
		/// comes back only when no collected file exists.
		/// </summary>
		private ArrayList GetLogList(ArrayList rccList)
		{
			ArrayList fileSetMTX = new ArrayList();
			AddVersionFile(fileSetMTX);
			AddXmlBackup(fileSetMTX);
			AddAPFs(fileSetMTX);
			AddMTX(fileSetMTX, rccList);

			if (!CheckExistance(fileSetMTX))
				return null;

			return fileSetMTX;
		}

		/// <summary>
		/// Takes one RCC path per lane, in LaneJobs' sorted order.
		/// </summary>
		private ArrayList GetRccList()
		{
			ArrayList rccList = new ArrayList();

			foreach (NanoLaneJob job in m_CartJob.LaneJobs.Values)
			{
				string filepath = job.RCC.FilePath;
				rccList.Add(filepath);
			}

			if (!CheckExistance(rccList))
				return null;

			return rccList;
		}
		#endregion

		#region Logging Methods
		private void LogEventInfo(string msg)
		{
			if (m_Controller != null)
				m_Controller.LogEvent(msg);
		}

		private void LogSystemError(string msg)
		{
			if (m_Controller != null)
				m_Controller.LogSystem(msg);
		}
		#endregion

		#region Auxiliary
		/// <summary>
		/// Only a failure to create the folder returns false. A file that fails to move is logged
		/// and skipped.
		/// </summary>
		private bool MoveMTX(ArrayList filepaths)
		{
			string parentFolder = NanoFileHelper.GetDatedPath(Folders.Logs, m_CartJob.Tag.Date.ToString());
			string folder = parentFolder + "\\" + CartKey;

			try
			{
				if (!Directory.Exists(parentFolder))
					Directory.CreateDirectory(parentFolder);
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);
			}
			catch (Exception e)
			{

				m_Error = string.Format("Failed to create MTX storage folder: {0}", e.Message);
				LogSystemError(m_Error);

				return false;
			}

			foreach (string oldPath in filepaths)
			{
				try
				{
					string newPath = string.Format("{0}\\{1}", folder, Path.GetFileName(oldPath));
					// File.Move throws when the destination exists, so an older copy is removed
					// first.
					if (File.Exists(newPath))
						File.Delete(newPath);

					File.Move(oldPath, newPath);
				}
				catch (Exception e)
				{

					m_Error = string.Format("Failed to move MTX file: {0}", e.Message);
					LogSystemError(m_Error);
				}
			}
			return true;
		}

		/// <summary>
		/// Moves the file into a Recycle subfolder named after the tag date, creating that folder
		/// if needed; on failure it logs and returns false.
		/// </summary>
		private bool RecycleRccZip(string filepath)
		{
			try
			{
				string strFolder = string.Format("{0}\\{1}", Folders.Recycle, m_CartJob.Tag.Date);
				string newFilepath = string.Format("{0}\\{1}", strFolder, Path.GetFileName(filepath));

				if (!Directory.Exists(strFolder))
					Directory.CreateDirectory(strFolder);
				
				File.Move(filepath, newFilepath);
			}
			catch (Exception e)
			{
				m_Error = string.Format("Failed to recycle ZIP {0}: {1}", CartKey, e.Message);
				LogSystemError(m_Error);
				return false;
			}
			return true;		
		}
		#endregion
	}
}
