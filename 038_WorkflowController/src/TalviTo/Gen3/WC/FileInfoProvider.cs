/*
 * Static helpers that build sample file records and zip archives for result files. GetSampleFile
 * combines a date, cartridge ID, sample ID, lane and file type into a file name and a path under
 * the given folder. ArchiveFiles zips the files of one run and type into a timestamped archive in
 * that folder and returns the archive path.
 */
using System;
using System.Collections;

using TalviTo.Gen3.Services;
using TalviTo.IO;
using SampleTrackingMgr = TalviTo.Gen3.Database;
using Constants = TalviTo.IO.Constants;

namespace TalviTo.Gen3.WC
{
	public class FileInfoProvider
	{
		// Creates a SampleFile object with type, file name, and path information
		// No folder creation -- Assume existence
		public static SampleTrackingMgr.SampleFile GetSampleFile(string folder, DateTime dateTime, 
			string cardID, string sampleID, int laneID, 
			SampleTrackingMgr.FileType ft)
		{
			SampleTrackingMgr.SampleFile sampleFile = new SampleTrackingMgr.SampleFile();
			// For card "C1", sample "S2", lane 3 and type RCC, the name is the year-month-day
			// digits followed by "_C1_S2_03.RCC". The lane is padded to two digits and the enum
			// name of the type becomes the extension.
			string fileName = GetFilenameString(dateTime, cardID, sampleID, laneID, ft);

			// Save the file name
			sampleFile.Name = fileName;
			// Get the path
			sampleFile.Filepath = GetFilepathString(folder, dateTime, cardID, fileName, ft);

			// Get the rest of the file information
			sampleFile.TypeInfo = new SampleTrackingMgr.FileTypeInfo();
			sampleFile.TypeInfo.Type = ft;

			return sampleFile;
		}
		public static string ArchiveFiles(string folder, string run, ArrayList files, SampleTrackingMgr.FileType ft, bool secureArchive, string pwd)
		{
			string dateTime = run + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
			string archiveFile = string.Format(@"{0}\{1}_{2}.ZIP", folder, dateTime, ft);
			// The pattern matches files carrying the run prefix and the type's extension, for
			// example "R1_*.PDF" for run "R1" and type PDF.
			string searchFor = string.Format(@"{0}_*.{1}", run, ft);
			NanoArchiveFile naf = new NanoArchiveFile(folder, archiveFile, searchFor);
			try
			{
				if (secureArchive && !String.IsNullOrEmpty(pwd))
				{
					// Don't stuff password into secure-chars object - can squash it to null/empty string
					naf.Password = pwd;
				}

				naf.ArchiveType = Constants.ArchiveFileType.ArchiveZip;
				naf.CreateZipFile(files);
			}
			finally
			{
				// Dispose runs even if CreateZipFile throws, and that exception still reaches the
				// caller.
				naf.Dispose();
			}
			return archiveFile;
		}

		private static string GetFilenameString(DateTime dateTime, string cartridgeID, string sampleID, int laneID, SampleTrackingMgr.FileType ft)
		{
			string dateStr = CardInfo.GetDateString(dateTime);
			return String.Format("{0}_{1}_{2}_{3:00}.{4}",
			  dateStr, cartridgeID, sampleID, laneID, ft);
		}

		private static string GetFilepathString(string folder, DateTime dateTime, string cartridgeID, string fileName, SampleTrackingMgr.FileType ft)
		{
			string filepath = "";
			string subfolder = "";

			// Only RCC and PDF get the folder. Any other type leaves it empty, so the resulting
			// path starts with a backslash.
			if (ft == SampleTrackingMgr.FileType.RCC)
				subfolder = folder;
			else if (ft == SampleTrackingMgr.FileType.PDF)
				subfolder = folder;

			filepath = String.Format(@"{0}\{1}", subfolder, fileName);

			return filepath;
		}
	}
}
