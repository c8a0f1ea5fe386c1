/*
 * Packages run archives, or system and event logs, into a zip that an administrator can download
 * or email. The work spans several requests, and the hidden field hdnIsDownloading records the
 * step reached. A tile click checks that there is something to package and stores PREPARE or
 * PREPARE_EMAIL. A later Page_Load sees that value, builds the zip under systemTempFolder, stores
 * its path in hdnFileName and moves the field on. EMAIL then opens the mail dialog, and a query
 * string whose first value is "download" streams the file. Only paths that IsInTempFolder places
 * under systemTempFolder are sent, and sending then tries to delete the zip.
 */
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;

namespace WebAppModern.Admin
{
    public partial class AdminDownloadLogs : AuthPage
    {
        #region Constant
        /// <summary>
        /// Values of hdnIsDownloading that Page_Load uses to pick the next step. DOWNLOAD is also
        /// matched against the first query string value.
        /// </summary>
        private const string DOWNLOAD = "download";
        private const string PREPARE = "prepare";
        private const string PREPARE_EMAIL = "prepareEmail";
        private const string EMAIL = "email";

        /// <summary>
        /// Finished zips end up here, and IsInTempFolder accepts nothing outside it. The forward
        /// slashes are converted to backslashes where CreateZipFileSystemLogs builds its staging
        /// path.
        /// </summary>
        private const string systemTempFolder = @"C:/TalviTo/Gen3/Temp";
        #endregion

        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // The mail window is hidden on every load, so it shows only when LoadEmailDialog sets
            // it visible again in the same request.
            wndSendMail.VisibleOnPageLoad = false;

            if (hdnIsDownloading.Value == PREPARE)
            {
                ZipFile();
            }
            else if (hdnIsDownloading.Value == PREPARE_EMAIL)
            {
                ZipFileEmail();
            }
            else if (hdnIsDownloading.Value == EMAIL)
            {
                LoadEmailDialog(hdnFileName.Value);
            }
            else if (Request.QueryString != null && Request.QueryString.Count > 0 && Request.QueryString[0] == DOWNLOAD)
            {
                // The second query string value is taken as the zip path, and SendFile refuses it
                // unless it lies under systemTempFolder.
                SendFile(Request.QueryString[1].ToString());
            }
        }
        #endregion

        #region Private methods
        private string CreateZipFile(Label lblResult)
        {
            RunList run = new RunList();
            // Passing true makes GetRunList use a page size of 0, so every run matching the filter
            // is archived, not just the grid's current page.
            var runs = GetRunList(true).Runs.ToList();

            if (runs == null || !runs.Any())
            {
                lblResult.Text = "No runs were found.  Please adjust filter.";
                return string.Empty; ;
            }

            //Create Temp Instrument Folder and Exe Folder
            string sTempFolder = ServiceLocator.GetTmpPath();
            // Per-run archive files are gathered in this folder and then zipped. Only the finished
            // zip is copied out to systemTempFolder.
            Directory.CreateDirectory(sTempFolder);
            Directory.CreateDirectory(systemTempFolder);

            System.Collections.ArrayList files = new System.Collections.ArrayList();
            ArrayList fileList;
            foreach (var aRun in runs)
            {
                // Each run's archive files are written into sTempFolder and their paths collected.
                // A null result just means that run adds nothing to the zip.
                fileList = ServiceLocator.Instance.GetRunArchive(aRun.Name, sTempFolder);
                if (fileList != null)
                    files.AddRange(fileList);
            }

            //Zip in Temp Folder
            string arcPwd = string.Format("{0}", System.Environment.MachineName);
            string fileDestination = ServiceLocator.Instance.ArchiveFiles(sTempFolder, arcPwd, files, FileType.None, ServiceLocator.GetArchivePwd());

            //Copy Zip to Temp Folder
            FileInfo fileInfo = new FileInfo(fileDestination);
            // The zip is copied, overwriting any file of the same name, so the returned path lies
            // under systemTempFolder, where SendFile and SendLogs accept it. The original is then
            // removed together with sTempFolder.
            System.IO.File.Copy(fileDestination, System.IO.Path.Combine(systemTempFolder, fileInfo.Name), true);
            fileDestination = Path.Combine(systemTempFolder, fileInfo.Name);

            //Clean up Files and Folders
            foreach (string file in Directory.EnumerateFiles(sTempFolder, "*.*", System.IO.SearchOption.AllDirectories))
            {
                // Read-only or other attributes are cleared first so the recursive delete below is
                // not blocked by them. A delete failure is still swallowed, leaving the folder
                // behind.
                File.SetAttributes(file, FileAttributes.Normal);
            }
            try
            {
                Directory.Delete(sTempFolder, true);
            }
            catch { }

            return fileDestination;
        }
        /// <summary>
        /// Exports the Application and System event logs into sTempFolder. Each export keeps only
        /// the configured number of days and detail level and skips its own list of excluded event
        /// IDs. The two files are then wrapped as SystemLog entries. Any exception returns null,
        /// and CreateZipFileSystemLogs then zips without event logs.
        /// </summary>
        private List<SystemLog> ExportEventLogs(string sTempFolder)
        {
            string[] logFiles = new string[2];

            try
            {
                var appExportPath = Path.Combine(sTempFolder, SystemSettings.ExportEventLog.FileNameApp);
                var appExcluder = new TalviTo.IO.Filtering.NanoEventIdExcluder
                {
                    DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days),
                    DetailLevel = SystemSettings.ExportEventLog.DetailLevel,
                    EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeApplicationIds),
                };
                TalviTo.IO.NanoEventLog.ExportViaQuery(TalviTo.IO.NanoEventLogType.Application, appExportPath, appExcluder);
                logFiles[0] = appExportPath;

                //Retrieve System log
                var sysExportPath = Path.Combine(sTempFolder, SystemSettings.ExportEventLog.ExportFileNameSys);
                var sysExcluder = new TalviTo.IO.Filtering.NanoEventIdExcluder
                {
                    DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days),
                    DetailLevel = SystemSettings.ExportEventLog.DetailLevel,
                    EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeSystemIds),
                };
                TalviTo.IO.NanoEventLog.ExportViaQuery(TalviTo.IO.NanoEventLogType.System, sysExportPath, sysExcluder);
                logFiles[1] = sysExportPath;

                List<SystemLog> LogList = new List<SystemLog>();
                SystemLog.WrapEventLogsInto(logFiles, LogList);
                return LogList;
            }
            catch (Exception)
            {
                return null;
            }
        }
        private string CreateZipFileSystemLogs(Label lblResult)
        {
            // The same filter query is run as in PrepLogs, so an empty result here still reports
            // to the user and returns an empty path.
            List<SystemLog> logs = SystemLog.GetLogs(chkLimitFiles.Checked, dtStart.SelectedDate, dtEnd.SelectedDate);

            if (logs == null || !logs.Any())
            {
                lblResult.Text = "No logs were found.  Please adjust filter.";
                return string.Empty;
            }

            String ziplogin = Environment.MachineName;

            Directory.CreateDirectory(systemTempFolder);
            // The staging folder is systemTempFolder plus the machine name. Its parent is
            // systemTempFolder itself, which is where the zip is written later.
            var destZip = Path.Combine(systemTempFolder.Replace("/", "\\"), ziplogin);

            // CreateDirectory returns the existing folder if one is there, so leftovers from an
            // earlier request are found and purged before new files are copied in.
            var temp = Directory.CreateDirectory(destZip);

            FileInfo[] files = temp.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
            if (files.Length > 0)
            {
                // clear out the existing
                PurgeTempFolder(destZip);
            }

            
            ArrayList filenames = new ArrayList();

            var eventLogs = ExportEventLogs(destZip);
            if (eventLogs != null)
            {
                foreach(var el in eventLogs)
                {
                    // Event log files are copied into the staging folder under an EventLogs
                    // subfolder name, and each returned path is added to the archive list.
                    var copied = el.CopyTo(destZip, destZip, "EventLogs");
                    filenames.Add(copied);
                }
            }
            foreach (var a in logs)
            {
                var copied = a.CopyTo(destZip, @"C:\TalviTo\", "");
                filenames.Add(copied);
            }

            var dir = new DirectoryInfo(destZip);
            // The archive goes into the staging folder's parent, systemTempFolder, so it survives
            // the purge below and passes IsInTempFolder.
            string fileDestination = ServiceLocator.Instance.ArchiveFiles(dir.Parent.FullName, ziplogin, filenames, ServiceLocator.GetArchivePwd());

            //Clean up Files and Folders
            var outFileInfo = new FileInfo(fileDestination);
            PurgeTempFolder(destZip);
            return fileDestination;
        }

        /// <summary>
        /// Deletes every file below tempFolder, clearing attributes first so read-only files can be
        /// removed, and then removes the subfolders. tempFolder itself is kept.
        /// </summary>
        private void PurgeTempFolder(string tempFolder)
        {
            foreach (var fileName in Directory.EnumerateFiles(tempFolder, "*.*", System.IO.SearchOption.AllDirectories))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
            DeleteSysLogFolders(tempFolder);
        }

        private void DeleteSysLogFolders(string Folder)
        {
            DirectoryInfo dir = new DirectoryInfo(Folder);
            // Each delete is non-recursive and any failure is ignored, so a folder that cannot be
            // removed is simply left in place.
            foreach (System.IO.DirectoryInfo subDir in dir.EnumerateDirectories("*", System.IO.SearchOption.AllDirectories))
            {
                try
                {
                    System.IO.Directory.Delete(subDir.FullName);
                }
                catch { }
            }
        }
        /// <summary>
        /// The base path gets exactly one trailing separator so that a sibling such as
        /// C:\TalviTo\Gen3\TempOther does not pass the prefix check. GetFullPath resolves ".."
        /// first, so C:/TalviTo/Gen3/Temp/../x.zip becomes C:\TalviTo\Gen3\x.zip and is rejected.
        /// The comparison ignores case, and any path that throws counts as outside.
        /// </summary>
        private bool IsInTempFolder(string fileName)
        {
            try
            {
                string baseDir = Path.GetFullPath(systemTempFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(fileName);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        private void SendFile(string fileName)
        {
            //Send File
            if (fileName != null && !string.IsNullOrEmpty(fileName) && IsInTempFolder(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                Response.Clear();
                Response.BufferOutput = false;
                Response.ContentType = "application/zip";
                // Spaces in the file name are replaced with underscores, so "run logs.zip" is sent
                // as "run_logs.zip".
                Response.AddHeader("content-disposition", "attachment; filename=" + fileInfo.Name.Replace(' ', '_'));
                Response.WriteFile(fileName);
                System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                Response.End();

                //Delete the Zip
                try
                {
                    File.Delete(fileName);
                }
                catch { }
            }
        }
        private void ZipFile()
        {
            string fileDestination = null;
            // The run type drop-down value is compared with the SystemLogs enum value written as
            // an integer string, the same test used in PrepLogs and the filter handlers.
            if (ddRunType.SelectedValue == ((int)RunTypeAdmin.SystemLogs).ToString())
            {
                fileDestination = CreateZipFileSystemLogs(lblDownloadResult);
            }
            else
            {
                fileDestination = CreateZipFile(lblDownloadResult);
            }
            // When nothing was found, the stored path is the empty string. LoadEmailDialog treats
            // that as "no runs".
            hdnFileName.Value = fileDestination;
            hdnIsDownloading.Value = DOWNLOAD;
        }
        private void ZipFileEmail()
        {
            string fileDestination = null;
            if (ddRunType.SelectedValue == ((int)RunTypeAdmin.SystemLogs).ToString())
            {
                fileDestination = CreateZipFileSystemLogs(lblDownloadResult);
            }
            else
            {
                fileDestination = CreateZipFile(lblDownloadResult);
            }
            hdnFileName.Value = fileDestination;
            hdnIsDownloading.Value = EMAIL;
        }
        #endregion

        #region Tile Controls
        protected void tileDownload_Click(object sender, System.EventArgs e)
        {
            PrepLogs(PREPARE);
        }

        protected void tileEmail_Click(object sender, System.EventArgs e)
        {
            PrepLogs(PREPARE_EMAIL);
        }

        /// <summary>
        /// Checks that there is something to package before showing the ready window and storing
        /// Type, so the costly zip step runs only on a later request. For system logs the log query
        /// is rerun; for runs, only the grid's currently bound items are counted.
        /// </summary>
        private void PrepLogs(string Type)
        {
            if (ddRunType.SelectedValue == ((int)RunTypeAdmin.SystemLogs).ToString())
            {
                List<SystemLog> logs = SystemLog.GetLogs(chkLimitFiles.Checked, dtStart.SelectedDate, dtEnd.SelectedDate);

                if (logs == null || !logs.Any())
                {
                    lblDownloadResult.Text = "No logs were found.  Please adjust filter.";
                    return;
                }
                wndDownloadReady.VisibleOnPageLoad = true;
                hdnIsDownloading.Value = Type;
            }
            else
            {
                if (grdRunList.Items != null && grdRunList.Items.Count > 0)
                {
                    wndDownloadReady.VisibleOnPageLoad = true;
                    hdnIsDownloading.Value = Type;
                }
                else
                {
                    lblDownloadResult.Text = "No runs were found.  Please adjust filter.";
                }
            }
        }
        #endregion

        #region Email Dialog and Handlers
        protected void LoadEmailDialog(string fileName)
        {
            if (fileName != null && !string.IsNullOrEmpty(fileName))
            {
                //To
                lblToData.Text = UserList.GetTalviToEmail();

                //Attachment
                FileInfo fileInfo = new FileInfo(fileName);
                // Size is in decimal megabytes. For example, 12,345,678 bytes gives 12.345678,
                // shown as "12.3 MB", and the warning appears because the value is at least 10.
                double outMbData = Convert.ToDouble(fileInfo.Length) / (1000 * 1000);
                lblAttachmentSizeData.Text = Math.Round(outMbData, 1, MidpointRounding.AwayFromZero).ToString() + " MB";
                lblAttachmentTooLargeWarning.Visible = outMbData >= 10;

                //Form
                txtFrom.Text = "";
                txtFromEmail.Text = "";
                txtPhone.Text = "";
                txtBriefDescription.Text = "";
                txtAdditionalInfo.Text = "";

                lblEmailResult.Text = "";
                btnSendLog.Enabled = true;
                wndSendMail.VisibleOnPageLoad = true;
            }
            else
            {
                lblDownloadResult.Text = "No runs were found.  Please adjust filter.";
            }
            // The step field is cleared on both branches, so a later postback does not rebuild the
            // zip or reopen the dialog.
            hdnIsDownloading.Value = "";
        }

        protected void btnSendLog_Click(object sender, EventArgs e)
        {
            SendLogs();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so only one message shows at a time.
        /// The SMTP host is checked before any form field.
        /// </summary>
        private bool ValidSendForm()
        {
            bool retval = true;

            var info = ServiceLocator.Instance.Database.GetSystemInformation();
            if (info == null || string.IsNullOrWhiteSpace(info.SmtpHost))
            {
                lblEmailResult.Text = "Email Server is not configured.";
                retval = false;
            }
            else if (string.IsNullOrEmpty(txtFrom.Text))
            {
                lblEmailResult.Text = "Contact Name is Required";
                retval = false;
            }
            else if (string.IsNullOrEmpty(txtFromEmail.Text))
            {
                lblEmailResult.Text = "Contact Email is Required";
                retval = false;
            }
            else if (!Utility.ValidEmail(txtFromEmail.Text))
            {
                lblEmailResult.Text = "Contact Email is not Valid";
                retval = false;
            }
            else if (string.IsNullOrEmpty(txtPhone.Text))
            {
                lblEmailResult.Text = "Phone is Required";
                retval = false;
            }
            else if (string.IsNullOrEmpty(txtBriefDescription.Text))
            {
                lblEmailResult.Text = "Description is Required";
                retval = false;
            }
            return retval;
        }
        private void SendLogs()
        {
            if (ValidSendForm())
            {
                var info = ServiceLocator.Instance.Database.GetSystemInformation();
                string fileName = hdnFileName.Value;
                // hdnFileName comes back from the browser, so the path is checked against
                // systemTempFolder again before it is attached.
                if (fileName != null && !string.IsNullOrEmpty(fileName) && IsInTempFolder(fileName))
                {
                    try
                    {
                        //Client
                        var client = new SmtpClientManager();

                        //Create Message
                        string TalviToEmailAddress = UserList.GetTalviToEmail();
                        MailMessage msg = new MailMessage();
                        Attachment data = new Attachment(fileName);
                        msg.Attachments.Add(data);

                        // The support address is added first and the sender second. The success
                        // message below reads them back as To[0] and To[1].
                        msg.To.Add(TalviToEmailAddress);

                        //Send Copy to Sender
                        msg.To.Add(txtFromEmail.Text);

                        msg.From = new MailAddress(info.SmtpFromAddress);
                        msg.Subject = Utility.InstrumentName + ", " + Environment.MachineName + ", " + txtBriefDescription.Text;

                        msg.Body = msg.Body + "Date: " + DateTime.Now.ToString("dd-MMM-yyyy");
                        msg.Body = msg.Body + "\nInstrument Serial Number: " + Environment.MachineName;
                        msg.Body = msg.Body + "\nInstitute/Site Name: " + Utility.InstrumentName;
                        msg.Body = msg.Body + "\nContact Name: " + txtFrom.Text;
                        msg.Body = msg.Body + "\nContact Phone: " + txtPhone.Text;
                        msg.Body = msg.Body + "\nContact Email: " + txtFromEmail.Text;
                        msg.Body = msg.Body + "\nProblem Statement: " + txtBriefDescription.Text;
                        msg.Body = msg.Body + "\nAdditional Information: " + txtAdditionalInfo.Text;


                        // SetupClient receives the system information record that ValidSendForm
                        // has already checked for an SMTP host.
                        client.SetupClient(info);

                        try
                        {
                            client.Client.Send(msg);
                            lblEmailResult.Text = "Sent message to " + msg.To[0].Address + " and " + msg.To[1].Address;
                        }
                        catch (Exception ex)
                        {
                            lblEmailResult.Text = "Failed to send message: " + ex.Message;
                        }
                        finally
                        {
                            // Disposing the message also disposes its attachment, which releases
                            // the zip file so the delete below can succeed.
                            msg.Dispose();
                        }

                        // try to clear out mail attachments
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch { }

                        // The button is disabled after any attempt that reaches this point, even a
                        // failed send, because the attachment has been deleted by then.
                        btnSendLog.Enabled = false;
                    }
                    catch (Exception)
                    {
                        // The outer catch covers failures before the send, such as an invalid
                        // sender address or an attachment that cannot be opened.
                        lblEmailResult.Text = "Failed to send message: Check mail server configuration and try again.";
                    }
                }
            }
        }

        #endregion


        #region Filter & Grids

        protected void btnApplyFilter_Click(object sender, System.EventArgs e)
        {
            if (ddRunType.SelectedValue == ((int)RunTypeAdmin.SystemLogs).ToString())
            {
                // Advanced mode lists individual logs in a paged grid. Otherwise only a file count
                // and total size are shown.
                if (Utility.AdvancedLogDownload())
                {
                    // show logs we will be managing
                    pnlSystemLogs.Visible = true;
                    pnlRunList.Visible = false;
                    pnlLimitFiles.Visible = true;
                    pnlRunSummary.Visible = false;
                    grdSystemLogs.CurrentPageIndex = 0;
                    grdSystemLogs.Rebind();
                }
                else
                {
                    // show summary of available logs
                    pnlSystemLogs.Visible = false;
                    pnlRunList.Visible = false;
                    pnlLimitFiles.Visible = true;
                    pnlRunSummary.Visible = true;
                    // simple summary
                    List<SystemLog> logs = SystemLog.GetLogs(chkLimitFiles.Checked, dtStart.SelectedDate, dtEnd.SelectedDate);
                    lblTotalFiles.Text = String.Format("{0:n0}", logs.Count());
                    // Total size is the sum of Size divided by 1024, formatted with group
                    // separators and no decimals.
                    lblSumFileSize.Text = String.Format("{0:n0}", logs.Sum(inner => inner.Size) / 1024);
                }
            }
            else
            {
                //handle run list
                pnlSystemLogs.Visible = false;
                pnlRunSummary.Visible = false;
                pnlRunList.Visible = true;
                pnlLimitFiles.Visible = false;
                // Returning to page 0 keeps the grid off a page index that may not exist for the
                // new filter.
                grdRunList.CurrentPageIndex = 0;
                grdRunList.Rebind();
            }
        }

        protected void btnClearFilter_Click(object sender, System.EventArgs e)
        {
            //List of Runs
            pnlSystemLogs.Visible = false;
            pnlRunList.Visible = true;
            pnlLimitFiles.Visible = false;
            pnlRunSummary.Visible = false;
            dtStart.SelectedDate = null;
            dtEnd.SelectedDate = null;
            ddRunType.SelectedValue = ((int)RunTypeAdmin.Runs).ToString();
            grdRunList.CurrentPageIndex = 0;
            grdRunList.Rebind();
        }

        protected void grdRunList_SortCommand(object sender, GridSortCommandEventArgs e)
        {
            switch (e.NewSortOrder)
            {
                case GridSortOrder.Ascending:
                    hdnSortDescending.Value = "false";
                    break;
                case GridSortOrder.Descending:
                    hdnSortDescending.Value = "true";
                    break;
            }

            // An empty sort argument keeps the previous sort field. A sort order other than
            // ascending or descending leaves hdnSortDescending as it was.
            if (!String.IsNullOrEmpty(e.CommandArgument.ToString()))
            {
                hdnSortField.Value = e.CommandArgument.ToString();
            }


            RunQueryResults list = GetRunList();
            e.Item.OwnerTableView.DataSource = list.Runs.ToList();
            // VirtualItemCount holds the total match count so the grid can page over the
            // server-side results.
            e.Item.OwnerTableView.VirtualItemCount = list.TotalRecords;
            e.Item.OwnerTableView.Rebind();
        }

        protected void grdRunList_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            RunQueryResults list = GetRunList(false);
            grdRunList.DataSource = list.Runs.ToList();
            grdRunList.VirtualItemCount = list.TotalRecords;
        }

        private RunQueryResults GetRunList(bool AllRows = false)
        {
            RunQueryResults runList = null;
            // An unset picker becomes default(DateTime), which is passed to RunListAdminDownload
            // unchanged.
            DateTime startDate = dtStart.SelectedDate.HasValue ? Convert.ToDateTime(dtStart.SelectedDate) : default(DateTime);
            DateTime endDate = dtEnd.SelectedDate.HasValue ? Convert.ToDateTime(dtEnd.SelectedDate) : default(DateTime);
            int pageSize = grdRunList.PageSize;
            if (AllRows)
            {
                // A page size of 0 is what CreateZipFile relies on to get every matching run.
                pageSize = 0;
            }
            runList = RunList.RunListAdminDownload(startDate, endDate, Convert.ToInt32(ddRunType.SelectedValue), grdRunList.CurrentPageIndex, pageSize, hdnSortField.Value, hdnSortDescending.Value == "true");
            // A null result is replaced by an empty one, so callers can call Runs.ToList() without
            // a null check.
            if (runList == null)
            {
                runList = new RunQueryResults();
                runList.Runs = new Run[] { };
            }
            return runList;
        }

        protected void grdSystemLogs_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            grdSystemLogs.DataSource = SystemLog.GetLogs(chkLimitFiles.Checked, dtStart.SelectedDate, dtEnd.SelectedDate);
        }

        // Toggle Date Filters with Log file Limits
        protected void ddRunType_SelectedIndexChanged(object sender, DropDownListEventArgs e)
        {
            // For system logs, the date pickers are enabled only while the limit-files box is
            // unchecked. Other run types always keep them enabled.
            if (e.Value == ((int)RunTypeAdmin.SystemLogs).ToString())
            {
                pnlLimitFiles.Visible = true;
                ToggleDateFilter(!chkLimitFiles.Checked);
            }
            else
            {
                pnlLimitFiles.Visible = false;
                ToggleDateFilter(true);
            }
        }
        protected void chkLimitFiles_CheckedChanged(object sender, EventArgs e)
        {
            ToggleDateFilter(!chkLimitFiles.Checked);
        }
        private void ToggleDateFilter(Boolean Enable)
        {
            dtStart.Enabled = Enable;
            dtEnd.Enabled = Enable;
        }
        #endregion

    }
}
