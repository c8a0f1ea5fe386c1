/*
 * Shows one run's profile: its name, recipients, comments, status and progress, plus download,
 * fix-RLF and send-logs actions that are enabled by which files the run has. Page_Load first reads
 * the query string: a "download" key streams a zip of logs, results or codesets, and a "run" key
 * loads the run into the master page's SelectedRun, which every other handler reads. The download
 * buttons do not stream anything themselves; they redirect back to this page with a download query
 * string, so the file goes out on a fresh GET. A timer refreshes SelectedRun and reruns
 * ObjectToForm while the run is in progress or in error. The send-logs dialog validates its
 * fields, zips and renames the run's logs, mails them and then deletes the zip.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.IO;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Net.Mail;
using Telerik.Web.UI;
using ParentStatusEnum = TalviTo.Gen3.Database.ParentStatusEnum;

namespace WebAppModern
{
    public partial class RunProfile : AuthPage
    {
        #region Constants

        private const string DOWNLOAD = "download";
        private const string LOG = "logs";
        private const string RESULTS = "results";
        private const string RLF = "codesets";
        private const string RLF_SELECTED = "selectedCodesets";

        private const string RUN = "run";

        private const string DISABLE_BUTTON = "DownloadFileDisabled";
        private const string DISABLE_RLF_FIX = "tileFixRlfDisabled";

        #endregion

        #region Private Variables

        /// <summary>
        /// Set only for the "selectedCodesets" download. DownloadFiles then passes a null run, and
        /// the codesets to send are the ones btnDownloadRLF_Click put in
        /// CodesetList.SelectedCodesets before redirecting here.
        /// </summary>
        private bool RLF_Selected;

        #endregion

        #region Page Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Hidden on every load. Only lnkSendLogs_Click and SendLogs turn the mail window on,
            // and only for that response.
            wndSendMail.VisibleOnPageLoad = false;

            if (!this.Page.IsPostBack)
            {
                if (Request.QueryString.Count > 0)
                {
                    // The code reads by position, so the download type must be the first key and
                    // the run name the second, as the redirect URLs below build them. An unknown
                    // download value sends no file and falls through to ObjectToForm.
                    if (Request.QueryString.Keys[0] == DOWNLOAD)
                    {
                        string value = Request.QueryString[0];
                        string fileName = Request.QueryString[1];
                        if (value == LOG)
                        {
                            DownloadFiles(FileType.LOG, fileName);
                        }
                        else if (value == RESULTS)
                        {
                            DownloadFiles(FileType.MTX, fileName);
                        }
                        else if (value == RLF)
                        {
                            DownloadFiles(FileType.RLF, fileName);
                        }
                        else if(value == RLF_SELECTED)
                        {
                            RLF_Selected = true;
                            DownloadFiles(FileType.RLF, fileName);
                        }
                    }
                    else if (Request.QueryString.Keys[0] == RUN)
                    {
                        string value = Request.QueryString[0];
                        ((SiteMaster)this.Master).SelectedRun = RunList.LoadRun(value);

                        // A run in error is not profiled here; it is sent straight to the edit
                        // page.
                        if (((SiteMaster)this.Master).SelectedRun.ParentStatus == ParentStatusEnum.ERROR)
                        {
                            Response.Redirect("CreateEditRun.aspx?mode=edit&run=" + ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
                        }
                    }
                }

                ObjectToForm();
            }

        }

        /// <summary>
        /// Copies SelectedRun onto the labels, sets the timer and enables or disables each action.
        /// It runs on the first load and on every timer tick, so each branch must also undo what an
        /// earlier call set.
        /// </summary>
        private void ObjectToForm()
        {
            lblRunIDData.Text = HttpUtility.HtmlEncode(((SiteMaster)this.Master).SelectedRun.Name);
            // Recipients are the progress list, then the report list, with semicolons turned into
            // spaces and one space between the two. For example, progress "a@x;b@x" and report
            // "c@x" give "a@x b@x c@x".
            if (!string.IsNullOrEmpty(((SiteMaster)this.Master).SelectedRun.NotificationProgress))
            {
                lblStatusRecipients.Text = HttpUtility.HtmlEncode(((SiteMaster)this.Master).SelectedRun.NotificationProgress.Replace(';', ' '));
            }
            else if (!string.IsNullOrEmpty(((SiteMaster)this.Master).SelectedRun.NotificationReport))
            {
                // With no progress list, the label is cleared so the report list below is not
                // appended to text left from an earlier tick.
                lblStatusRecipients.Text = "";
            }
            if (!string.IsNullOrEmpty(((SiteMaster)this.Master).SelectedRun.NotificationReport))
            {
                if (!string.IsNullOrEmpty(lblStatusRecipients.Text))
                {
                    lblStatusRecipients.Text += " ";
                }
                lblStatusRecipients.Text += HttpUtility.HtmlEncode(((SiteMaster)this.Master).SelectedRun.NotificationReport.Replace(';', ' '));
            }
            if (!string.IsNullOrEmpty(((SiteMaster)this.Master).SelectedRun.Comments))
            {
                lblCommentsData.Text = HttpUtility.HtmlEncode(((SiteMaster)this.Master).SelectedRun.Comments);
            }

            // default(DateTime) means no update time, so the label keeps its markup value.
            if (((SiteMaster)this.Master).SelectedRun.UpdatedDate != default(DateTime))
            {
                lblUpdatedTimeData.Text = ((SiteMaster)this.Master).SelectedRun.UpdatedDate.ToShortDateString() + " "
                                          + ((SiteMaster)this.Master).SelectedRun.UpdatedDate.ToShortTimeString();
            }

            if (((SiteMaster) this.Master).SelectedRun.PostHybInfo != null) lblProtocolData.Text = HttpUtility.HtmlEncode(((SiteMaster)this.Master).SelectedRun.PostHybInfo.ProtocolScript?.Name);
            if (((SiteMaster) this.Master).SelectedRun.StatusInfo != null) lblStatusData.Text = ((SiteMaster)this.Master).SelectedRun.StatusInfo.Description;

            // Marks a finished run so the enabling step below does not restart a timer this method
            // just stopped.
            var stopTimer = false;
            if (((SiteMaster) this.Master).SelectedRun.ParentStatus == ParentStatusEnum.IN_PROGRESS)
            {
                pnlRunProgress.Visible = true;
                // Percent complete, estimated completion and start time are filled only when the
                // service returns a status.
                var runProcessTime = RunList.GetRunStatus();
                if (runProcessTime != null)
                {
                    lblPercentComplete.Text = runProcessTime.PercentComplete + "%";
                    lblETCData.Text = runProcessTime.EstimatedTimeComplete.ToShortDateString() + " " +
                                      runProcessTime.EstimatedTimeComplete.ToShortTimeString();
                    // Start time is the creation date of the first RunInProgress history entry of
                    // the run's first sample.
                    if ((((SiteMaster) this.Master).SelectedRun.SampleList != null) && (((SiteMaster)this.Master).SelectedRun.SampleList[0] != null))
                    {
                        var history =
                            ServiceLocator.Instance.Database.GetSampleHistory(((SiteMaster)this.Master).SelectedRun.SampleList[0],
                                                                     StatusClassType.RunInProgress);
                        if (history != null && history.Length > 0)
                        {
                            lblTimeStartedData.Text = history[0].CreatedDate.ToShortDateString() + " "
                                                      + history[0].CreatedDate.ToShortTimeString();
                        }
                    }

                    // The interval is computed only while the timer is off, so later ticks keep
                    // the interval first chosen.
                    if (!tmrRunStatus.Enabled)
                    {
                        tmrRunStatus.Interval = RunStatus.CalculateInterval(((SiteMaster) this.Master).SelectedRun.UpdatedDate,
                                                                            runProcessTime.EstimatedTimeComplete);
                    }
                }
                else
                {
                    if (!tmrRunStatus.Enabled)
                    {
                        // 30000 ms, a 30-second poll used when no status is available.
                        tmrRunStatus.Interval = 30000;
                    }
                }
            }
            else if (((SiteMaster) this.Master).SelectedRun.ParentStatus == ParentStatusEnum.ERROR)
            {
                if (!tmrRunStatus.Enabled)
                {
                    tmrRunStatus.Interval = 30000;
                }
            }
            else
            {
                tmrRunStatus.Enabled = false;
                stopTimer = true;
            }

            // The timer runs for in-progress and error runs unless the application's
            // UserManagementEnabled flag is true. Convert.ToBoolean on a missing (null) entry
            // returns false, so a missing setting enables it.
            if (!tmrRunStatus.Enabled && !stopTimer && !Convert.ToBoolean(Application["UserManagementEnabled"]))
            {
                tmrRunStatus.Enabled = true;
            }

            if (!RunList.RunHasRCCFiles(((SiteMaster)this.Master).SelectedRun.Name))
            {
                lblDownloadResults.Text = "Results Not Available";
                // Appending the disable class greys the tile; the else branch removes it by
                // replacing the same " DownloadFileDisabled" text with nothing.
                btnDownloadRCC.Attributes["class"] += " " + DISABLE_BUTTON;
            }
            else
            {
                lblDownloadResults.Text = "Download Results";
                btnDownloadRCC.Attributes["class"] = btnDownloadRCC.Attributes["class"].Replace(" " + DISABLE_BUTTON, "");
            }

            if (!RunList.SelectedRunHasRLFFiles(((SiteMaster)this.Master).SelectedRun))
            {
                lblDownloadAllRLFs.Text = "RLFs Not Available";
                lnkDownloadAllRLFs.Enabled = false;
                btnDownloadRLF.Enabled = false;
                btnTileDownloadRLF.Attributes["class"] += " " + DISABLE_BUTTON;
            }
            else
            {
                lblDownloadAllRLFs.Text = "Download All RLFs";
                lnkDownloadAllRLFs.Enabled = true;
                btnDownloadRLF.Enabled = true;
                btnTileDownloadRLF.Attributes["class"] = btnTileDownloadRLF.Attributes["class"].Replace(" " + DISABLE_BUTTON, "");
            }

            if (!RunList.SelectedRunHasLogFiles(((SiteMaster)this.Master).SelectedRun))
            {
                lblDownloadLogs.Text = "Logs Not Available";
                lnkDownloadLogs.Enabled = false;
                lnkSendLogs.Visible = false;

                btnDownloadLogs.Attributes["class"] += " " + DISABLE_BUTTON;
            }
            else
            {
                lblDownloadLogs.Text = "Download Logs";
                lnkDownloadLogs.Enabled = true;
                lnkSendLogs.Visible = true;

                btnDownloadLogs.Attributes["class"] = btnDownloadLogs.Attributes["class"].Replace(" " + DISABLE_BUTTON, "");
            }

            // Fix RLF is offered only when the run is not in progress and has both RCC and RLF
            // files; otherwise the tile gets the tileFixRlfDisabled class.
            if (((SiteMaster)this.Master).SelectedRun.ParentStatus == ParentStatusEnum.IN_PROGRESS)
            {
                lblRecalcSamples.Text = "In Progress";
                lnkRecalcSamples.Enabled = false;
                btnRecalcSamples.Attributes["class"] += " " + DISABLE_RLF_FIX;
            }
            else if (RunList.RunHasRCCFiles(((SiteMaster)this.Master).SelectedRun.Name) &&
                     RunList.SelectedRunHasRLFFiles(((SiteMaster)this.Master).SelectedRun))
            {
                lblRecalcSamples.Text = "Fix RLF";
                lnkRecalcSamples.Enabled = true;
                btnRecalcSamples.Attributes["class"] = btnRecalcSamples.Attributes["class"].Replace(" " + DISABLE_RLF_FIX, "");
            }
            else
            {
                lblRecalcSamples.Text = "Results Not Available";
                lnkRecalcSamples.Enabled = false;
                btnRecalcSamples.Attributes["class"] += " " + DISABLE_RLF_FIX;
            }

            if (Utility.UserDefinedFOV())
            {
                // Column 4 of the sample grid is shown only when Utility.UserDefinedFOV() is true.
                grdSampleData.Columns[4].Visible = true;
            }
        }

        #endregion

        #region Private Methods

        #region Form Buttons

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("Default.aspx");
        }

        #endregion

        #region File Download

        /// <summary>
        /// RunName is the run value from the query string. The finished zip is written to the
        /// response, and the request ends here.
        /// </summary>
        private void DownloadFiles(FileType ft, string RunName)
        {
            string path;
            if (!RLF_Selected)
            {
                var Run = RunList.LoadRun(RunName);
                path = FileHandler.DownloadFiles(ft, Run, RLF_Selected);
            }
            else
            {
                path = FileHandler.DownloadFiles(ft, null, RLF_Selected);
            }
            // FileInfo is used only to take the file name for the header.
            var f = new FileInfo(path);

            Response.Clear();
            Response.BufferOutput = false;
            Response.ContentType = "application/zip";
            // The name is the machine name plus the zip name with spaces made into underscores.
            // For example, "Run 1.zip" on HOST becomes "HOST_Run_1.zip".
            Response.AddHeader("content-disposition", "attachment; filename=" + Environment.MachineName + "_" + f.Name.Replace(" ", "_"));

            Response.WriteFile(path);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            // Response.End stops page processing, so ObjectToForm in Page_Load is not reached for
            // a download.
            Response.End();
        }

        #endregion

        #region Navigation

        protected void btnEditRun_Click(object sender, EventArgs e)
        {
            Response.Redirect("CreateEditRun.aspx?mode=edit");
        }

        protected void btnCreateNew_Click(object sender, EventArgs e)
        {
            Response.Redirect("CreateEditRun.aspx?mode=saveas");
        }

        protected void lnkSendLogs_Click(object sender, EventArgs e)
        {
            lblToData.Text = UserList.GetTalviToEmail();
            txtFrom.Text = "";
            txtFromEmail.Text = "";
            txtPhone.Text = "";
            txtBriefDescription.Text = "";
            txtAdditionalInfo.Text = "";
            lblEmailResult.Text = "";
            wndSendMail.VisibleOnPageLoad = true;
        }

        protected void btnDownloadRLF_Click(object sender, EventArgs e)
        {
            // Grid rows are mapped to this list by ItemIndex, so the list must be in the same
            // order as the codeset grid, which dsCodesets fills from the same SelectedRun.
            var codesets = CodesetList.LoadBySelectedRunStatic(((SiteMaster)this.Master).SelectedRun);

            CodesetList.SelectedCodesets.Clear();
            foreach (GridItem item in grdCodesets.SelectedItems)
            {
                CodesetList.SelectedCodesets.Add(codesets[item.ItemIndex]);
            }

            // With no rows selected, nothing is redirected and no download starts.
            if (CodesetList.SelectedCodesets.Count > 0)
            {
                ajaxRLF.Redirect("RunProfile.aspx?download=selectedCodesets&run=" +
                                 ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
            }
        }

        protected void lnkDownloadLogs_Click(object sender, EventArgs e)
        {
            ajaxLogs.Redirect("RunProfile.aspx?download=logs&run=" + ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
        }

        protected void lnkRecalcSamples_Click(object sender, EventArgs e)
        {
            Response.Redirect("CreateEditRun.aspx?mode=fix&run=" + ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
        }

        protected void lnkDownloadAllRLFs_Click(object sender, EventArgs e)
        {
            ajaxRLF.Redirect("RunProfile.aspx?download=codesets&run=" + ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
        }

        protected void lnkDownloadResults_Click(object sender, EventArgs e)
        {
            // Reuses the label text ObjectToForm set when the run had no RCC files, instead of
            // checking the files again.
            if (lblDownloadResults.Text != "Results Not Available")
            {
                ajaxRun.Redirect("RunProfile.aspx?download=results&run=" + ((SiteMaster)this.Master).SelectedRun.URLEncodedName);
            }
        }

        #endregion

        #region Send Mail

        protected void btnSendLog_Click(object sender, EventArgs e)
        {
            SendLogs();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so lblEmailResult shows one message.
        /// A missing SMTP host is reported before any form field is checked.
        /// </summary>
        private bool ValidSendForm()
        {
            var isValid = true;

            var systemInfo = ServiceLocator.Instance.Database.GetSystemInformation();
            if (systemInfo == null || string.IsNullOrWhiteSpace(systemInfo.SmtpHost))
            {
                lblEmailResult.Text = "Email Server is not configured.";
                isValid = false;
            }
            else if (string.IsNullOrEmpty(txtFrom.Text))
            {
                lblEmailResult.Text = "Contact Name is Required";
                isValid = false;
            }
            else if (string.IsNullOrEmpty(txtFromEmail.Text))
            {
                lblEmailResult.Text = "Contact Email is Required";
                isValid = false;
            }
            else if (!Utility.ValidEmail(txtFromEmail.Text))
            {
                lblEmailResult.Text = "Contact Email is not Valid";
                isValid = false;
            }
            else if (string.IsNullOrEmpty(txtPhone.Text))
            {
                lblEmailResult.Text = "Phone is Required";
                isValid = false;
            }
            else if (string.IsNullOrEmpty(txtBriefDescription.Text))
            {
                lblEmailResult.Text = "Description is Required";
                isValid = false;
            }

            return isValid;
        }

        private void SendLogs()
        {
            // Keeps the dialog open on this postback so the validation or send result is visible.
            wndSendMail.VisibleOnPageLoad = true;

            if (ValidSendForm())
            {
                try
                {
                    string zipFile = null;

                    var systemInfo = ServiceLocator.Instance.Database.GetSystemInformation();

                    // Builds the log archive for the selected run and returns the zip's path.
                    zipFile = ServiceLocator.Instance.GetArchiveForRunResults(((SiteMaster)this.Master).SelectedRun.Name, FileType.LOG, null, true);

                    var zip = new FileInfo(zipFile);
                    // Renames the zip in place with the same machine-name prefix and underscores
                    // used by DownloadFiles. The next line rebuilds that new path, because zipFile
                    // still names the old file.
                    File.Move(zipFile, zip.Directory + @"\" + Environment.MachineName + "_" + zip.Name.Replace(' ', '_'));
                    zipFile = zip.Directory + @"\" + Environment.MachineName + "_" + zip.Name.Replace(' ', '_');

                    string mailTo = UserList.GetTalviToEmail();

                    var smtpClientManager = new SmtpClientManager();
                    var m = new MailMessage();

                    if (!string.IsNullOrEmpty(zipFile))
                    {
                        var attachment = new Attachment(zipFile);
                        m.Attachments.Add(attachment);
                    }

                    // The support address is added first and the contact second; the success
                    // message reads To[0] and To[1] in that order.
                    m.To.Add(mailTo);
                    m.To.Add(txtFromEmail.Text);
                    m.From = new MailAddress(systemInfo.SmtpFromAddress);
                    m.Subject = Utility.InstrumentName + ", " + Environment.MachineName + ", " + txtBriefDescription.Text;
                    // A new MailMessage has an empty body, so each line is appended in turn with
                    // "\n" separators.
                    m.Body = m.Body + "Date: " + DateTime.Now.ToString("dd-MMM-yyyy");
                    m.Body = m.Body + "\nInstrument Serial Number: " + Environment.MachineName;
                    m.Body = m.Body + "\nInstitute/Site Name: " + Utility.InstrumentName;
                    m.Body = m.Body + "\nContact Name: " + txtFrom.Text;
                    m.Body = m.Body + "\nContact Phone: " + txtPhone.Text;
                    m.Body = m.Body + "\nContact Email: " + txtFromEmail.Text;
                    m.Body = m.Body + "\nProblem Statement: " + txtBriefDescription.Text;
                    m.Body = m.Body + "\nAdditional Information: " + txtAdditionalInfo.Text;

                    smtpClientManager.SetupClient(systemInfo);

                    try
                    {
                        smtpClientManager.Client.Send(m);
                        lblEmailResult.Text = "Sent message to " + m.To[0].Address + " and " + m.To[1].Address;
                    }
                    catch (Exception em)
                    {
                        lblEmailResult.Text = "Failed to send message: " + em.Message;
                    }
                    finally
                    {
                        // Disposing the message also disposes its attachment, which releases the
                        // zip so it can be deleted below.
                        m.Dispose();
                    }

                    try
                    {
                        // A failed delete is ignored; the mail result is already on the label.
                        File.Delete(zipFile);
                    }
                    catch
                    {
                        // failed deleting file
                    }
                }
                catch (Exception)
                {
                    // Reached for failures outside the send itself, such as archiving, renaming or
                    // SMTP setup. Send errors are reported by the inner catch with their own
                    // message.
                    lblEmailResult.Text = "Failed to send message: Check mail server configuration and try again.";
                }
            }
        }

        #endregion

        #endregion

        #region RadTimer Events

        /// <summary>
        /// Reloads SelectedRun from the service, then repaints labels and buttons and rebinds the
        /// sample grid, so progress changes appear without a full page reload.
        /// </summary>
        protected void tmrRunStatus_Tick(object sender, EventArgs e)
        {
            ((SiteMaster)this.Master).SelectedRun = RunList.RefreshSelectedRun(((SiteMaster)this.Master).SelectedRun);
            ObjectToForm();
            grdSampleData.Rebind();
        }

        #endregion

        #region DataSource Ajax Post Event

        protected void dsSampleList_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Passes the current run to the data source's select method as its "SelectedRun"
            // parameter.
            e.InputParameters.Add("SelectedRun", ((SiteMaster)this.Master).SelectedRun);
        }

        protected void dsCodesets_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Same parameter for the codeset grid; btnDownloadRLF_Click relies on this source for
            // its row indexes.
            e.InputParameters.Add("SelectedRun", ((SiteMaster)this.Master).SelectedRun);
        }

        #endregion
    }
}
