/*
 * Lets an administrator download a zip archive of instrument data or upload one to restore it.
 * Both actions read the instrument from settings and pass it, a fixed manifest path and a fixed
 * working folder to ArchiveRestoreHelper, whose string result is either a file path or a message
 * shown in StatusInfo.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using TalviTo.Utility;
using TalviTo.Gen3.Core;
using Telerik.Web.UI;
using WebAppModern.Admin;

namespace WebAppModern.Admin
{
	public class AdminBackupRestore : AuthPage
	{
		private const String ArchiveArea = @"c:\Talvito\Gen3\ArchiveWork";
		private const String ArchiveManifest = @"c:\Talvito\Gen3\ArchiveManifest.xml";

		protected Button Archive;
		protected RadAsyncUpload uploadRestore;
		protected Label StatusInfo;

		protected void Page_Load(object sender, EventArgs e)
		{

		}


		protected void ArchiveRequest(object sender, EventArgs e)
		{
			var Instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();
			string ZipFile = ArchiveRestoreHelper.createArchive(ArchiveManifest, Instrument, ArchiveArea);
			// createArchive returns a path on drive c: when it succeeds; any other string is taken
			// as an error message and shown instead.
			if (ZipFile.StartsWith("c:"))
			{
				// the zip alone, not followed by the page
				Response.Clear();
				Response.ContentType = "application/zip";
				// The download name is the part after the last backslash, so c:\a\b.zip is offered
				// as b.zip.
				Response.AddHeader("content-disposition", "attachment; filename=" + ZipFile.Substring(ZipFile.LastIndexOf('\\') + 1));
				Response.WriteFile(ZipFile);
				StatusInfo.Text = "Archive Successful";
				Response.End();
			}
			else
			{
				StatusInfo.Text = ZipFile;
			}
		}
		protected void uploadRestore_FileUploaded(object sender, FileUploadedEventArgs e)
		{

			var Instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();
			string fileName = e.UploadResult.FileName;
			// The upload is saved under its own file name in the working folder, overwriting any
			// file of that name, and restoreArchive is then given that path.
			fileName = @"c:\Talvito\Gen3\ArchiveWork\" + Path.GetFileName(e.File.FileName);
			e.File.SaveAs(fileName, true);
			String results = ArchiveRestoreHelper.restoreArchive(ArchiveManifest, Instrument, ArchiveArea, fileName, true, true, true);
			StatusInfo.Text = results;
		}

	}
}
