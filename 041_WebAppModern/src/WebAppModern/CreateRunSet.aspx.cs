/*
 * Builds and saves the definition of a run (name, comments, protocol, notification recipients and
 * a list of sample rows), either as a new run, an edit of a created run, or a repair of the
 * codeset files of a failed run. Page_Load picks the mode from the first query-string value, loads
 * or creates the run into the master page's SelectedRun, and ObjectToForm copies it into the
 * controls. SelectedRun is the state every handler shares: row editing, the fill-down buttons, the
 * validators and the sample data source all read and write it between postbacks. Saving first
 * commits any open row and validates; in fix mode it only asks for confirmation before
 * fixSampleRlf runs, otherwise it rebuilds the recipient lists from the checked state, drops blank
 * samples, saves and releases the run-set lock. The static GetLock and ReleaseLock web methods
 * take and release that lock by run name and session ID.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI;
using static WebAppModern.Utility;
using ParentStatusEnum = TalviTo.Gen3.Database.ParentStatusEnum;
using Sample = TalviTo.Gen3.Database.Sample;
using UserAccount = TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount;

namespace WebAppModern
{
    public partial class CreateRunSet : AuthPage
    {
        /// <summary>
        /// Used to join recipients on save and, by its first character, to split them in
        /// PopulateEmailLists; btnAddAccount_Click appends with a literal ";", so the two must stay
        /// the same character.
        /// </summary>
        private const string EMAIL_DELIM = ";";

        //Declare parameters from query string
        private const string EDIT = "edit";
        /// <summary>
        /// Compared by position against the first query-string value in Page_Load, btnCancel_Click
        /// and IsFixMode, so the key that carries it does not matter, and the comparison is
        /// case-sensitive.
        /// </summary>
        private const string FIX = "fix";
        /// <summary>
        /// Registers a startup call to the client function showFOV under the key "showFOV", so a
        /// second registration in the same request is ignored rather than adding the call twice.
        /// </summary>
        private void RegisterShowFOV()
        {
            string script = @"showFOV();";
            ScriptManager.RegisterStartupScript(this, GetType(), "showFOV", script, true);
        }

        /// <summary>
        /// The form is built only on the first request; on postbacks the run lives on in the master
        /// page's SelectedRun. The FOV script is registered on every request, postbacks included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (Request.QueryString.Count > 0)
                {
                    // The query string is read by index: the first value is the mode and the
                    // second, when present, is the run name, whatever keys they use.
                    string UiMode = Request.QueryString[0];
                    if (UiMode == EDIT)
                    {
                        btnSave.Text = "Save Run";
                        lblPanelHeader.Text = "Run Definition";
                        if (Request.QueryString.Count > 1)
                        {
                            string RunName = Request.QueryString[1];
                            ((SiteMaster)Master).SelectedRun = RunList.LoadRun(RunName);
                            // A run can be edited only while it is CREATED; any other status goes
                            // to its profile. Response.Redirect(string) ends the response, so the
                            // lines after it do not run.
                            if (((SiteMaster)Master).SelectedRun.ParentStatus !=
                               ParentStatusEnum.CREATED)
                            {
                                Response.Redirect("RunProfile.aspx?run=" +
                                                  ((SiteMaster)Master).SelectedRun.URLEncodedName);
                            }

                            // Called only after the status check has passed, so a run that is
                            // redirected away is never pre-filled.
                            RunList.PreFillSelectedRun(((SiteMaster)Master).SelectedRun);
                        }

                        // With only the mode value present, SelectedRun is not replaced here, so
                        // the form shows whatever run the master page already holds.
                        ObjectToForm();
                    }
                    else if(UiMode.Equals(FIX))
                    {
                        // Must be set before ObjectToForm: PopulateEmailLists checks
                        // OnlyDataPeople.Visible to decide whether report recipients go into
                        // lstDataEmailOnly or lstSelectedEmails.
                        pnlEmailFull.Visible = false;
                        OnlyDataPeople.Visible = true;
                        if (Request.QueryString.Count > 1)
                        {
                            btnSave.Text = "Fix RLF";
                            lblPanelHeader.Text = "RLF Redefinition";
                            string RunName = Request.QueryString[1];
                            ((SiteMaster)Master).SelectedRun = RunList.LoadRun(RunName);

                            var status = ((SiteMaster) Master).SelectedRun.ParentStatus;
                            // A run can be repaired only when its status is ERROR, NoFOV or
                            // RLFNotFound; every other status redirects to the profile.
                            if (status != ParentStatusEnum.ERROR && status != ParentStatusEnum.NoFOV
                                                                       && status != ParentStatusEnum.RLFNotFound)
                            {
                                Response.Redirect("RunProfile.aspx?run=" +
                                                  ((SiteMaster) Master).SelectedRun.URLEncodedName);
                            }
                            RunList.PreFillSelectedRun(((SiteMaster) Master).SelectedRun);
                            // In fix mode the run name and protocol are locked, leaving only
                            // sample rows and comments to change.
                            txtRunID.Enabled = false;
                            cmbProtocol.Enabled = false;
                        }

                        ObjectToForm();
                    }
                    else
                    {
                        // Any mode value other than edit or fix starts a new run, exactly as an
                        // empty query string does.
                        btnSave.Text = "Save Run";
                        lblPanelHeader.Text = "Run Definition";
                        ((SiteMaster)Master).SelectedRun = RunList.CreateNewRun();
                        ObjectToForm();
                    }
                }
                else
                {
                    ((SiteMaster)Master).SelectedRun = RunList.CreateNewRun();
                    ObjectToForm();
                }
                //Added to select the run name upon page load 
                txtRunID.SelectionOnFocus = SelectionOnFocus.SelectAll;
                txtRunID.Focus();
                
                // Without a configured SMTP host the email panel is hidden.
                SystemInformation systemInfo = ServiceLocator.Instance.Database.GetSystemInformation();
                if(string.IsNullOrEmpty(systemInfo.SmtpHost))
                {
                    pnlEmail.Visible = false;
                }
            }

            if (Utility.UserDefinedFOV())
            {
                RegisterShowFOV();
            }
        }

        /// <summary>
        /// Copies the run's comments, name, protocol and recipients into the controls and stores
        /// its ID and name in the hidden fields hdnRunID and hdnRunName.
        /// </summary>
        private void ObjectToForm()
        {
            txtComments.Text = ((SiteMaster)Master).SelectedRun.Comments;
            txtRunID.Text = ((SiteMaster)Master).SelectedRun.Name;
            // The combo is bound before the lookup so its Items exist; the protocol is matched by
            // its ID as a string, and when no item matches the combo keeps its default selection.
            cmbProtocol.DataBind();

            if (((SiteMaster) Master).SelectedRun.PostHybInfo != null)
            {
                var protocol = cmbProtocol.Items.FirstOrDefault(inner =>
                    inner.Value == ((SiteMaster) Master).SelectedRun.PostHybInfo.ProtocolScript.ID.ToString()
                );
                if (protocol != null)
                {
                    cmbProtocol.SelectedIndex = protocol.Index;
                }
            }

            // With no protocol list, or zero or one protocol, there is nothing to choose, so the
            // panel is hidden.
            if(ProtocolList.LoadAllStatic() == null || ProtocolList.LoadAllStatic().Count == 1 ||  ProtocolList.LoadAllStatic().Count == 0 )
            {
                pnlProtocol.Visible = false;
            }
            
            PopulateEmailLists();

            hdnRunID.Value = ((SiteMaster)Master).SelectedRun.ID.ToString();
            hdnRunName.Value = ((SiteMaster)Master).SelectedRun.Name;


        }

        /// <summary>
        /// A saved run (ID &gt; 0) returns to its profile in fix mode and to the queue otherwise;
        /// an unsaved new run returns to Default.aspx. The redirect ends the response, so the queue
        /// redirect is not reached after the profile one.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            if (((SiteMaster)Master).SelectedRun.ID > 0)
            {
                if (Request.QueryString.Count > 0)
                {
                    string UiMode = Request.QueryString[0];

                    if (UiMode == FIX)
                    {
                        Response.Redirect("RunProfile.aspx?run=" + ((SiteMaster)Master).SelectedRun.URLEncodedName);
                    }
                }
                Response.Redirect("RunQueue.aspx");
            }
            else
            {
                Response.Redirect("Default.aspx");
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            //Hide the Codeset Upload window in case it's open
            wndUploadRLFALF.VisibleOnPageLoad = false;
            // A value above -1 means a row is open for editing; its values are pulled into the
            // sample before validation so the validators see them. Convert.ToInt32 throws on a
            // non-numeric value.
            if (Convert.ToInt32(hdnEditRow.Value) > -1)
            {
                UpdateRow();
            }

            Page.Validate();
            if (Page.IsValid)
            {
                // Fix mode saves nothing here; the confirmation window opens and
                // btnFixConfirmed_Click does the work.
                if (IsFixMode())
                {
                    wndConfirmFixRlf.VisibleOnPageLoad = true;
                    return;
                }
                // Once the run is ready the form is copied back: unchecked selected recipients
                // become NotificationProgress and checked ones NotificationReport, each trimmed
                // and joined with ";". Items a (unchecked), b and c (checked) give "a" and "b;c".
                if (RunList.SelectedRunIsReady(((SiteMaster)Master).SelectedRun))
                {
                    ((SiteMaster)Master).SelectedRun.Name = txtRunID.Text;
                    // The owner is the signed-in session user when user management is enabled,
                    // otherwise the "administrator" account.
                    if (Convert.ToBoolean(Application["UserManagementEnabled"]))
                    {
                        ((SiteMaster) Master).SelectedRun.UserInfo = UserSession.Current.User;
                    }
                    else
                    {
                        ((SiteMaster)Master).SelectedRun.UserInfo = ServiceLocator.Instance.Database.GetUserAccount("administrator");
                    }
                    
                    ((SiteMaster)Master).SelectedRun.Comments = txtComments.Text;
                    ((SiteMaster)Master).SelectedRun.NotificationProgress = String.Join(
                            EMAIL_DELIM,
                            lstSelectedEmails.Items.Select(inner => inner).Where(
                                innerWhere => innerWhere.Checked == false).Select(
                                    innerSel => innerSel.Text.Trim()).ToArray());
                    ((SiteMaster)Master).SelectedRun.NotificationReport = String.Join(
                            EMAIL_DELIM,
                            lstSelectedEmails.Items.Select(inner => inner).Where(
                                innerWhere => innerWhere.Checked == true).Select(
                                    innerSel => innerSel.Text.Trim()).ToArray());
                    ((SiteMaster) Master).SelectedRun.PostHybInfo = new PostHybProtocol();
                    // PostHybInfo has just been replaced with a new object, so with no protocol
                    // selected the run is saved without a ProtocolScript.
                    if (cmbProtocol.SelectedItem != null)
                    {
                        ((SiteMaster) Master).SelectedRun.PostHybInfo.ProtocolScript = ProtocolList.LoadByID(Convert.ToInt32(cmbProtocol.SelectedItem.Value));
                    }
                    // Blank samples are removed from this copy while the loop reads the original
                    // array, so removals never shift the indices being read. The loop needs at
                    // least twelve entries and matches samples by LaneID, so lane IDs must be
                    // unique.
                    var samples = ((SiteMaster) Master).SelectedRun.SampleList.ToList();
                    for(int i=0; i<12; i++){
                        Sample s = ((SiteMaster)Master).SelectedRun.SampleList[i];
                        if (SampleList.IsSampleBlank(s))
                        {
                            samples.Remove(samples.First(inner => inner.LaneID == s.LaneID));
                        }
                        else
                        {
                            samples.First(inner => inner.LaneID == s.LaneID).UserInfo =
                                ((SiteMaster) Master).SelectedRun.UserInfo;
                        }
                    }

                    ((SiteMaster) Master).SelectedRun.SampleList = samples.ToArray();
                    // The run is saved first and only then the lock held by this session is
                    // released, before the success window opens.
                    RunList.SaveSelectedRun(((SiteMaster) Master).SelectedRun);
                    ReleaseLock(((SiteMaster)Master).SelectedRun.Name);
                    wndSaveMessage.VisibleOnPageLoad = true;
                }
                else
                {
                    // When SelectedRunIsReady returns false nothing is saved and the run-lock
                    // window is shown instead.
                    wndRunLock.VisibleOnPageLoad = true;
                }
            }
        }

        /// <summary>
        /// Returns the sample at the index in hdnEditRow, reading the run's array again on each
        /// access; setting members on the result changes that sample in the run.
        /// </summary>
        private Sample SampleFromRow
        {
            get
            {
                int editRow = Convert.ToInt32(hdnEditRow.Value);
                Sample newSample = ((SiteMaster)Master).SelectedRun.SampleList[editRow];
                
                return newSample;
            }
        }
        /// <summary>
        /// Commits the open row: UpdateValues copies the bound fields into the sample, then the FOV
        /// count is read from txtFOV and the codeset is looked up by the text of the selected item.
        /// No selection or empty text clears the codeset.
        /// </summary>
        protected void UpdateRow()
        {

            int editRow = Convert.ToInt32(hdnEditRow.Value);
            lvSamplesT.Items[editRow].UpdateValues(SampleFromRow);
            
            
            SampleFromRow.FovCount = Convert.ToInt32(((RadNumericTextBox)lvSamplesT.Items[editRow].FindControl("txtFOV")).Text);
            RadDropDownList cmbCodeSetFile = (RadDropDownList)lvSamplesT.Items[editRow].FindControl("cmbCodeSetFile");
            if (cmbCodeSetFile != null && cmbCodeSetFile.SelectedItem != null && !String.IsNullOrEmpty(cmbCodeSetFile.SelectedItem.Text))
            {
                SampleFromRow.CodeSetInfo = CodesetList.LoadByName(cmbCodeSetFile.SelectedItem.Text);
            }
            else
            {
                SampleFromRow.CodeSetInfo = null;
            }
        }
        /// <summary>
        /// "Update" commits the open row; "Edit" copies the row index from hdnTargetRow into
        /// hdnEditRow, which save, fill-down and upload later use to find the open row.
        /// </summary>
        protected void lvSamplesT_ItemCommand(object sender, RadListViewCommandEventArgs e)
        {
            if (e.CommandName == "Update")
            {
                UpdateRow();
            }
            else if (e.CommandName == "Edit")
            {
                int targetRow = Convert.ToInt32(hdnTargetRow.Value);
                hdnEditRow.Value = targetRow.ToString();
            }
        }
        /// <summary>
        /// Commits the open row and copies its name to every later row, up to twelve for a new run
        /// or the full sample count in fix mode. With source row 3 and a new run, rows 4 to 11
        /// receive the name.
        /// </summary>
        protected void btnFillSamples_Click(object sender, EventArgs e)
        {
            int sourceRow = Convert.ToInt32(hdnEditRow.Value);
            UpdateRow();
            var max = IsFixMode() ? ((SiteMaster)Master).SelectedRun.SampleList.Length : 12;
            for (int targetRow = sourceRow + 1; targetRow < max; targetRow++)
            {
                ((SiteMaster)Master).SelectedRun.SampleList[targetRow].Name = SampleFromRow.Name;
            }
            lvSamplesT.Rebind();
        }
        /// <summary>
        /// Same fill-down as btnFillSamples_Click, copying the source row's codeset to every later
        /// row.
        /// </summary>
        protected void btnFillRlf_Click(object sender, EventArgs e)
        {
            int sourceRow = Convert.ToInt32(hdnEditRow.Value);
            UpdateRow();
            var max = IsFixMode() ? ((SiteMaster)Master).SelectedRun.SampleList.Length : 12;
            for (int targetRow = sourceRow + 1; targetRow < max; targetRow++)
            {
                ((SiteMaster)Master).SelectedRun.SampleList[targetRow].CodeSetInfo = SampleFromRow.CodeSetInfo;
            }
            lvSamplesT.Rebind();
        }
        /// <summary>
        /// Same fill-down, copying the source row's FOV count.
        /// </summary>
        protected void btnFillFov_Click(object sender, EventArgs e)
        {
            int sourceRow = Convert.ToInt32(hdnEditRow.Value);
            UpdateRow();
            var max = IsFixMode() ? ((SiteMaster)Master).SelectedRun.SampleList.Length : 12;
            for (int targetRow = sourceRow + 1; targetRow < max; targetRow++)
            {
                ((SiteMaster)Master).SelectedRun.SampleList[targetRow].FovCount = SampleFromRow.FovCount;
            }
            lvSamplesT.Rebind();
        }
        /// <summary>
        /// Same fill-down, copying the source row's comments.
        /// </summary>
        protected void btnFillComment_Click(object sender, EventArgs e)
        {
            int sourceRow = Convert.ToInt32(hdnEditRow.Value);
            UpdateRow();
			var max = IsFixMode() ? ((SiteMaster)Master).SelectedRun.SampleList.Length : 12;
			for (int targetRow = sourceRow + 1; targetRow < max; targetRow++)
            {
                ((SiteMaster)Master).SelectedRun.SampleList[targetRow].Comments = SampleFromRow.Comments;
            }
            lvSamplesT.Rebind();
        }
        /// <summary>
        /// Clears name, comments and codeset of the row in hdnEditRow, leaving its FOV count; the
        /// row is not committed first.
        /// </summary>
        protected void btnClear_Click(object sender, EventArgs e)
        {
            SampleFromRow.Name = String.Empty;
            SampleFromRow.Comments = String.Empty;
            SampleFromRow.CodeSetInfo = null;
            lvSamplesT.Rebind();
        }

        /// <summary>
        /// WARNING Server Side hack hack.. register the updatepanel control with the scriptmanager on each postback
        /// when using a modal window control, we need to ensure new controls added by the modal window is correctly handled for async post backs 
        /// 
        /// each update panel needs to call this method on unload...e.g RunUpdatePanel_Unload and  updUploadRLF_Unload
        /// </summary>
        protected void RunUpdatePanel_Unload(object sender, EventArgs e)
        {
            // Locates the non-public explicit-interface method by its full name among
            // ScriptManager's instance methods and calls it with the panel; First throws
            // InvalidOperationException if no method has that name, and a sender that is not an
            // UpdatePanel is passed as null.
            MethodInfo methodInfo = (typeof(ScriptManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where((i => i.Name.Equals("System.Web.UI.IScriptManagerInternal.RegisterUpdatePanel")))).First();
            methodInfo.Invoke(ScriptManager.GetCurrent(Page), new object[] { sender as UpdatePanel });
        }

        /// <summary>
        /// WARNING Server Side hack hack.. register the updatepanel control with the scriptmanager on each postback
        /// when using a modal window control, we need to ensure new controls added by the modal window is correctly handled for async post backs 
        /// 
        /// each update panel needs to call this method on unload...e.g RunUpdatePanel_Unload and  updUploadRLF_Unload
        /// </summary>
        protected void updUploadRLF_Unload(object sender, EventArgs e)
        {
            // Same registration for the upload panel; with exactly one match, Last and First pick
            // the same method.
            MethodInfo methodInfo = (typeof(ScriptManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where((i => i.Name.Equals("System.Web.UI.IScriptManagerInternal.RegisterUpdatePanel")))).Last();
            methodInfo.Invoke(ScriptManager.GetCurrent(Page), new object[] { sender as UpdatePanel });
        }
        /// <summary>
        /// Finds the list item by ID to reach its sample. In edit mode the codeset combo item whose
        /// value equals the codeset ID is selected, and First throws if the list has no such item;
        /// otherwise the label shows the codeset name.
        /// </summary>
        protected void lvSamplesT_ItemDataBound(object sender, RadListViewItemEventArgs e)
        {
            Sample s = (Sample)lvSamplesT.Items.First(inner => inner.ID == e.Item.ID).DataItem;
            if (s.CodeSetInfo != null)
            {
                if (e.Item.IsInEditMode)
                {
                    RadDropDownList cmbCodeSetFile = (RadDropDownList)e.Item.FindControl("cmbCodeSetFile");
                    cmbCodeSetFile.Items.First(inner => inner.Value == s.CodeSetInfo.ID.ToString()).Selected = true;
                }
                else
                {
                    Label lblCodeSetFile = (Label)e.Item.FindControl("lblCodeSetFile");
                    lblCodeSetFile.Text = s.CodeSetInfo.Name;
                }
            }
        }

        #region Successful Dialog
        /// <summary>
        /// Leaves the success dialog for the run queue.
        /// </summary>
        protected void btnReturnFromSave_Click(object sender, EventArgs e)
        {
            Response.Redirect("RunQueue.aspx");
        }
        #endregion

        #region Confirm Fix Modal
        /// <summary>
        /// Closes the confirmation window without changing any sample.
        /// </summary>
        protected void btnFixCancel_Click(object sender, EventArgs e)
        {
            wndConfirmFixRlf.VisibleOnPageLoad = false;
        }

        /// <summary>
        /// Runs the repair, then opens the results window, whose OK button goes to the run profile.
        /// </summary>
        protected void btnFixConfirmed_Click(object sender, EventArgs e)
        {
            wndConfirmFixRlf.VisibleOnPageLoad = false;
            fixSampleRlf();
            wndFixRlfResults.VisibleOnPageLoad = true;
        }
        #endregion

        #region Fix Result modal
        protected void btnResultsOk_Click(object sender, EventArgs e)
        {
            Response.Redirect("RunProfile.aspx?run=" + ((SiteMaster)Master).SelectedRun.URLEncodedName);
        }
        #endregion

        #region Lock Methods

        /// <summary>
        /// Gets a run lock for the given run name/sessionid.
        /// </summary>
        /// <param name="RunID">ID of the run.</param>
        /// <param name="RunName">Name of the run.</param>
        /// <returns>Error when run lock cannot be obtained.</returns>
        [WebMethod]
        public static string GetLock(int RunID, string RunName)
        {
            // Returns an empty string when the lock is taken, and for unsaved runs (RunID <= 0),
            // which take no lock; otherwise it returns the lock manager's message. The lock is
            // keyed by run name and the caller's session ID.
            var msg = string.Empty;

            if (RunID <= 0)
            {
                //Do nothing
            }
            else
            {
                // Only the message is used; the expected and current values are discarded.
                string expected, current, message;
                if (!LockManager.Instance.GetRunSetLock(RunName, HttpContext.Current.Session.SessionID, out expected, out current, out message))
                {
                    msg = message;
                }
            }

            return msg;
        }

        /// <summary>
        /// Releases the lock for a given run.
        /// </summary>
        /// <param name="RunName">Name of the run.</param>
        [WebMethod]
        public static void ReleaseLock(string RunName)
        {
            // An empty name does nothing; btnSave_Click calls this directly with the saved run's
            // name.
            if (!String.IsNullOrEmpty(RunName))
            {
                string message;
                LockManager.Instance.ReleaseRunSetLock(RunName, HttpContext.Current.Session.SessionID, out message);
            }
        }
        #endregion

        #region Email Management

        /// <summary>
        /// Report recipients are added checked, progress recipients unchecked, so btnSave_Click can
        /// rebuild both lists from the checked state; then eligible users not yet listed fill
        /// lstAllEmails.
        /// </summary>
        private void PopulateEmailLists()
        {
            if (!String.IsNullOrEmpty(((SiteMaster)Master).SelectedRun.NotificationProgress))
            {
                var all = ((SiteMaster) Master).SelectedRun.NotificationProgress.Split(EMAIL_DELIM[0]);
                foreach (var recip in all)
                {
                    // Case-insensitive check that the address is not already in lstSelectedEmails,
                    // so repeated calls from btnAddAccount_Click don't list it twice.
                    if (lstSelectedEmails.Items.FirstOrDefault(inner => inner.Value.ToUpper() == recip.ToUpper()) == null && lstSelectedEmails.Items.Where(inner => inner.Value.ToUpper() == recip.ToUpper()).Count() == 0 )
                    {
                        var item = new RadListBoxItem(recip);
                        lstSelectedEmails.Items.Add(item);                        
                    }
                }
            }
            if (!String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationReport))
            {
                var all = ((SiteMaster) Master).SelectedRun.NotificationReport.Split(EMAIL_DELIM[0]);
                foreach (var recip in all)
                {
                    if (lstSelectedEmails.Items.FirstOrDefault(inner => inner.Value.ToUpper() == recip.ToUpper()) == null && lstSelectedEmails.Items.Where(inner => inner.Value.ToUpper() == recip.ToUpper()).Count() == 0)
                    {
                        var item = new RadListBoxItem(recip);
                        // In fix mode report recipients go to lstDataEmailOnly, because the full
                        // email panel is hidden there.
                        item.Checked = true;
                        if (!OnlyDataPeople.Visible)
                        {
                            lstSelectedEmails.Items.Add(item);
                        }
                        else
                        {
                            lstDataEmailOnly.Items.Add(item);
                        }
                    }
                }
            }
            // Users are offered in email order; a user needs an email, an active flag of 1 and a
            // role other than the one excluded below.
            foreach (var user in UserList.LoadStatic().OrderBy(inner => inner.Email))
            {
                if (!String.IsNullOrEmpty(user.Email))
                {
                    if ((!String.IsNullOrEmpty(((SiteMaster)Master).SelectedRun.NotificationProgress) && ((SiteMaster)Master).SelectedRun.NotificationProgress.ToUpper().IndexOf(user.Email.ToUpper()) == -1 && user.RoleInfo.Name != "TalviTo" && user.Active == 1))
                    {
                        if (lstAllEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                        {
                            if (lstSelectedEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                            {
                                lstAllEmails.Items.Add(new RadListBoxItem(user.Email));
                            }
                        }
                    }
                    if ((!String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationReport) && ((SiteMaster) Master).SelectedRun.NotificationReport.ToUpper().IndexOf(user.Email.ToUpper()) == -1 && user.RoleInfo.Name != "TalviTo" && user.Active == 1))
                    {
                        if (lstAllEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                        {
                            if (lstSelectedEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                            {
                                lstAllEmails.Items.Add(new RadListBoxItem(user.Email));
                            }
                        }
                    }
                    // A run with no recipients in either list offers every eligible user.
                    if (String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationReport) && String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationProgress) && user.RoleInfo.Name != "TalviTo" && user.Active == 1)
                    {
                        if (lstAllEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                        {
                            if (lstSelectedEmails.Items.Where(inner => inner.Value.ToUpper() == user.Email.ToUpper()).Count() == 0)
                            {
                                lstAllEmails.Items.Add(new RadListBoxItem(user.Email));
                            }
                        }
                    }
                                       
                }
            }
        }

        /// <summary>
        /// Checks the address format, creates an alert-only account with a random password when no
        /// user has that email, adds the address to NotificationReport or NotificationProgress per
        /// RecipientDefaultReceiveData, then rebuilds the lists.
        /// </summary>
        protected void btnAddAccount_Click(object sender, EventArgs e)
        {
            lblAddEmailResult.Text = "";
            if (Utility.ValidEmail(txtEmail.Text.Trim()))
            {
                if (UserList.LoadSingleStatic(txtEmail.Text.Trim()) == null)
                {
                    // The lookup used the trimmed text, while the account and recipient lists
                    // receive the text as typed.
                    UserList.SelectedUser = new UserAccount(txtEmail.Text, "Alert-Only");
                    UserList.SelectedUser.Email = txtEmail.Text;
                    UserList.SelectedUser.Password = GenerateAccountPassword();
                    UserList.AddUser();
                    if (Utility.RecipientDefaultReceiveData())
                    {
                        if (!String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationReport))
                        {
                            ((SiteMaster) Master).SelectedRun.NotificationReport += ";" + txtEmail.Text;
                        }
                        else
                        {
                            ((SiteMaster) Master).SelectedRun.NotificationReport += txtEmail.Text;
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(((SiteMaster) Master).SelectedRun.NotificationProgress))
                        {
                            ((SiteMaster) Master).SelectedRun.NotificationProgress += ";" + txtEmail.Text;
                        }
                        else
                        {
                            ((SiteMaster) Master).SelectedRun.NotificationProgress += txtEmail.Text;
                        }
                    }
                    // Only lstAllEmails is cleared; lstSelectedEmails keeps its items and the
                    // duplicate check in PopulateEmailLists stops them from being added again.
                    lstAllEmails.Items.Clear();
                    PopulateEmailLists();
                    txtEmail.Text = "";
                }
                else
                {
                    lblAddEmailResult.Text = "Email address already exists";
                }
            }
            else
            {
                lblAddEmailResult.Text =
                    "Address is not in the correct format (someone@organization.com)";
            }

        }
        /// <summary>
        /// When users move into lstSelectedEmails, the first moved item is checked if recipients
        /// receive data by default, and it becomes the selected item.
        /// </summary>
        protected void lstAllEmails_Transferred(object sender, RadListBoxTransferredEventArgs e)
        {
            if (e.DestinationListBox.ID == lstSelectedEmails.ID)
            {
                if ((e.Items != null) && (e.Items.Count > 0))
                {
                    if (Utility.RecipientDefaultReceiveData())
                    {
                        e.Items[0].Checked = true;
                    }
                    lstSelectedEmails.SelectedIndex = e.Items[0].Index;
                }
            }
        }

        /// <summary>
        /// Checks every selected recipient, so the next save puts all of them in
        /// NotificationReport.
        /// </summary>
        protected void btnMarkAllRecipients_Click(object sender, EventArgs e)
        {
            foreach( RadListBoxItem  item in lstSelectedEmails.Items)
            {
                string x = item.Text;
                if (((SiteMaster)Master).SelectedRun.NotificationReport == null || ((SiteMaster)Master).SelectedRun.NotificationReport.IndexOf(x) == -1)
                    AppendAddress(((SiteMaster)Master).SelectedRun.NotificationReport, x);
    
                item.Checked = true;
            }
        }

        /// <summary>
        /// Fills 24 bytes from the cryptographic random generator and Base64-encodes them, giving
        /// 32 characters with no padding, since 24 is a multiple of 3.
        /// </summary>
        private static string GenerateAccountPassword()
        {
            var bytes = new byte[24];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        private void AppendAddress(string List, string address)
        {
            if (!String.IsNullOrEmpty(List))
                List += ";";
            
            List += address;
        }

        /// <summary>
        /// Unchecks every selected recipient, so the next save puts all of them in
        /// NotificationProgress.
        /// </summary>
        protected void btnUnmarkAllRecipients_Click(object sender, EventArgs e)
        {
            foreach (RadListBoxItem item in lstSelectedEmails.Items)
            {
                
                string x = item.Text;

                if (((SiteMaster) Master).SelectedRun.NotificationReport != null && ((SiteMaster)Master).SelectedRun.NotificationReport.IndexOf(x) > -1)
                    RemoveAddress(((SiteMaster) Master).SelectedRun.NotificationReport, x);

                
                item.Checked = false;
            }
        }

        void RemoveAddress(string List, string address)
        {
            if (!String.IsNullOrEmpty(List))
            {
                List.Replace(address + ";", "");
                List.Replace(address, "");
            }
        }
        #endregion

        #region Codeset Management

        /// <summary>
        /// Builds a codeset named after the uploaded file without its extension, with the assay
        /// named by the application's DefaultAssayType, and stores the file stream through
        /// AddCodeSet.
        /// </summary>
        protected void uplFileRLF_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
        {
            var assay = Application["DefaultAssayType"].ToString();
            var newCodeSet = new CodeSet();
            newCodeSet.AssayInfo = AssayList.LoadByName(assay);
            newCodeSet.Name = Path.GetFileNameWithoutExtension(e.File.FileName);
            bool success = CodesetList.AddCodeSet(e.File.InputStream, newCodeSet);
            
            // On success the new codeset is selected in the open row and the window closes; on
            // failure the error stays visible in the open window. The database error is reset
            // either way.
            if (success)
            {
                SelectNewCodeset(newCodeSet);
                dsCodeSetList.Select();//rebind cmbCodeSetFile in the grid
                wndUploadRLFALF.VisibleOnPageLoad = false;
                ResetUpload();
            }
            else
            {
                lblUploadError.Text = CodesetList.Error;
                wndUploadRLFALF.VisibleOnPageLoad = true;
            }
            ServiceLocator.Instance.Database.ResetError();
        }

        private void ResetUpload()
        {
            lblUploadError.Text = String.Empty;
        }

        /// <summary>
        /// Acts only when a row is open; it rebinds that row's codeset combo and selects the item
        /// named like the new codeset, and First throws if none has that name.
        /// </summary>
        private void SelectNewCodeset(CodeSet newCodeSet)
        {
            var editRow = Convert.ToInt32(hdnEditRow.Value);
            if (editRow > -1)
            {
                RadDropDownList cmbCodeSetFile = (RadDropDownList)lvSamplesT.Items[editRow].FindControl("cmbCodeSetFile");
                if (cmbCodeSetFile != null)
                {
                    cmbCodeSetFile.Items.Clear();
                    cmbCodeSetFile.DataBind();
                    
                    cmbCodeSetFile.Items[cmbCodeSetFile.Items.First(inner => inner.Text == newCodeSet.Name).Index].Selected = true;
                }
            }
        }

        #endregion

        #region Run Name Validation

        /// <summary>
        /// The run-name and comment validators share ValidateChars.
        /// </summary>
        protected void valRunIDChars_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ValidateChars(args.Value);
        }

        protected void valCommentsChars_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ValidateChars(args.Value);
        }

        /// <summary>
        /// Ignores args.Value and checks the name of every sample in the run, stopping at the first
        /// invalid one; an empty sample list leaves IsValid as it was.
        /// </summary>
        protected void valSampleNameChars_ServerValidate(object source, ServerValidateEventArgs args)
        {
            foreach (var sample in ((SiteMaster) Master).SelectedRun.SampleList)
            {
                args.IsValid = ValidateChars(sample.Name);
                if(!args.IsValid)
                    return;

            }
        }
        /// <summary>
        /// Same check as the sample-name validator, applied to each sample's comments.
        /// </summary>
        protected void valSampleCommentsChars_ServerValidate(object source, ServerValidateEventArgs args)
        {
            foreach (var sample in ((SiteMaster) Master).SelectedRun.SampleList)
            {
                args.IsValid = ValidateChars(sample.Comments);
                if (!args.IsValid)
                    return;

            }
        }
        /// <summary>
        /// Null or empty text is valid; otherwise any character from InvalidCharacters or
        /// Path.GetInvalidFileNameChars fails it. "Run_1" fails on the underscore, "Run-1" passes.
        /// </summary>
        private bool ValidateChars(string val)
        {
            var result = true;
            if (!String.IsNullOrEmpty(val))
            {
                var invalidChars = InvalidCharacters();
                var fileChars = Path.GetInvalidFileNameChars();
                if (val.IndexOfAny(invalidChars) > -1)
                {
                    result = false;
                }
                else if (val.IndexOfAny(fileChars) > -1)
                {
                    result = false;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Includes ";", the recipient delimiter, and the underscore.
        /// </summary>
        public char[] InvalidCharacters()
        {
            char[] chars = new char[] { ';', '/', '\\', ':', '*', '?', '<', '>', '|', '_', ',', '\'', '^', '\"' };
            return chars;
        }

        /// <summary>
        /// A name already used by a run is rejected, except when editing a saved run (ID &gt; 0)
        /// under its own name, compared case-insensitively: editing "RunA" and typing "runa"
        /// passes, while a new run typed as "RunA" fails.
        /// </summary>
        protected void valRunIDUnique_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (RunList.LoadRunOrBlank(args.Value) != null)
            {
                if (((SiteMaster) Master).SelectedRun.ID > 0)
                {
                    if (args.Value.ToUpper() != ((SiteMaster)Master).SelectedRun.Name.ToUpper())
                    {
                        args.IsValid = false;
                    }
                }
                else
                {
                    args.IsValid = false;
                }
            }
        }

        /// <summary>
        /// Rejects any name containing the default run prefix anywhere, compared
        /// case-insensitively; fix mode skips the check because the name cannot change.
        /// </summary>
        protected void valRunNameNotQuickStart_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (IsFixMode())
                return;
            
            if (args.Value.ToUpper().IndexOf(ServiceLocator.GetDefaultRunPrefix().ToUpper()) > -1)
            {
                args.IsValid = false;
            }
        }

        /// <summary>
        /// True only when the first query-string value is exactly "fix".
        /// </summary>
        private bool IsFixMode()
        {
            if (Request.QueryString.Count == 0)
            {
                return false;
            }
            return Request.QueryString[0] == FIX;
        }
        #endregion

        #region Sample Validation

        /// <summary>
        /// Every non-blank sample needs both a codeset and a name; the first failing sample stops
        /// the loop.
        /// </summary>
        protected void valSampleValidation_ServerValidate(object source, ServerValidateEventArgs args)
        {
            foreach (var sample in ((SiteMaster) Master).SelectedRun.SampleList)
            {
                if (!SampleList.IsSampleBlank(sample))
                {
                    if (sample.CodeSetInfo == null || String.IsNullOrEmpty(sample.Name))
                    {
                        args.IsValid = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Starts invalid and turns valid at the first non-blank sample, so a run with no samples,
        /// or only blank ones, fails.
        /// </summary>
        protected void valSamplesEmpty_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = false;
            foreach (var sample in ((SiteMaster) Master).SelectedRun.SampleList)
            {
                if (!SampleList.IsSampleBlank(sample))
                {
                    args.IsValid = true;
                    return;
                }
            } 
        }
        #endregion

        /// <summary>
        /// Passes the shared SelectedRun to the sample data source's select method as the parameter
        /// "SelectedRun".
        /// </summary>
        protected void dsSampleList_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            e.InputParameters.Add("SelectedRun", ((SiteMaster)Master).SelectedRun);
        }

        /// <summary>
        /// Runs FixRlf for every sample and counts the ones returning 1; only when at least one
        /// changed are the comments saved and, if NotificationReport is not null, the update email
        /// sent. Three of five samples changed gives "3 sample(s) successfully updated."
        /// </summary>
        protected void fixSampleRlf()
        {
            var run = ((SiteMaster) Master).SelectedRun;
            var updated = 0;
            foreach (var sample in run.SampleList)
            {

               var result = ServiceLocator.Instance.Database.FixRlf(sample);
               if (result == 1)
               {
                   updated++;
               }
                
            }

            if (updated > 0)
            {
                RunList.UpdateRunComment(run, txtComments.Text);
                if (run.NotificationReport != null)
                {
                    //Send a workflow alert (if any recipients exist)
                    ServiceLocator.Instance.Workflow.EmailRunUpdated(run.Name);
                }
            }
            wndFixRlfText.InnerText = $"{updated} sample(s) successfully updated.";
        }
    }
}
