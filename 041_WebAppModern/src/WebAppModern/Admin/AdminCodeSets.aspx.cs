/*
 * Lists RLF codesets in a Telerik grid and lets an administrator upload new ones, download a zip
 * of the selected ones and change the assay a codeset belongs to. Download is split over two
 * requests: the button stores the selected codesets in CodesetList.SelectedCodesets and redirects
 * back with a downloadRLFs query string, and the following non-postback load streams the zip. An
 * assay change is applied at once when the codeset has no runs; otherwise the codeset ID and new
 * assay name wait in hidden fields until the confirmation window's button applies them.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using WebAppModern.Admin;
using Telerik.Web.UI;
using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;

namespace WebAppModern.Admin
{
	public class AdminCodesets : AuthPage
	{
		/// <summary>
		/// The whole query string is compared against this, so the download only starts for exactly
		/// ?downloadRLFs with nothing else added.
		/// </summary>
		private const string DOWNLOAD = "downloadRLFs";

		protected RadGrid grdCodesets;
		protected Button btnDownloadRLF;
		protected RadAsyncUpload uplFileRLF;
		protected Label lblUploadResult;
		protected RadWindow wndConfirmAssayTypeChange;
		protected HiddenField hdnConfirmCodesetID;
		protected HiddenField hdnNewAssayName;
		protected Label lblConfirmAssayTypeChange;
		protected Button btnConfirmAssayTypeChange;
		protected Button btnCloseChangeDialog;
		protected ObjectDataSource dsCodesets;

		protected void Page_Load(object sender, EventArgs e)
		{
			// Cleared on every request, so upload messages only ever describe the current
			// postback.
			lblUploadResult.Text = "";

			if (!IsPostBack)
			{
				// nothing selected (the list is emptied by each Download Selected): nothing to download
				if (Request.QueryString.ToString() == DOWNLOAD && TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.SelectedCodesets.Count > 0)
				{
					this.DownloadFiles();
				}
			}
		}

		private void DownloadFiles()
		{
			// FileHandler builds the zip of the selected RLF files and returns its path; spaces in
			// its file name become underscores in the download name.
			var path = FileHandler.DownloadFiles(FileType.RLF, null, true);
			var fileInfo = new FileInfo(path);
			Response.Clear();
			// Unbuffered so the file streams out; CompleteRequest and Response.End then stop the
			// page from rendering after it.
			Response.BufferOutput = false;
			Response.ContentType = "application/zip";
			Response.AddHeader("content-disposition", "attachment; filename=" + fileInfo.Name.Replace(" ", "_"));
			Response.WriteFile(path);
			HttpContext.Current.ApplicationInstance.CompleteRequest();
			Response.End();
		}

		#region Rlf Codeset methods
		protected void uplFileRLF_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            // added to allow rlf type dropdowns to be set by default
            String globalAssayName = Application["DefaultAssayType"].ToString();

            var cs = new CodeSet();
            // Each uploaded codeset starts under the application-wide default assay; it can be
            // changed later in the grid.
            var assay = AssayList.LoadByName(globalAssayName);

            cs.AssayInfo = assay;
            // The codeset is named after the file without its extension, so run1.rlf becomes run1.
            cs.Name = Path.GetFileNameWithoutExtension(e.File.FileName);
            var result = TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.AddCodeSet(e.File.InputStream, cs);

            if (result == false)
            {
                // Several files can arrive in one postback; each failure message after the first
                // is separated by two line breaks.
                if (lblUploadResult.Text != string.Empty)
                {
                    lblUploadResult.Text += "<BR/><BR/>";
                }

                lblUploadResult.Text += "File " + e.File.FileName + " Not Uploaded, " + TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.Error;
            }
            // The database error state is reset after every file, failed or not, and the grid
            // rebinds to show what was added.
            ServiceLocator.Instance.Database.ResetError();
            grdCodesets.DataBind();
        }

        protected void btnDownloadRLF_Click(object sender, EventArgs e)
        {
            // Each selected row's ItemIndex is used as an index into the list from LoadAllStatic,
            // so the grid has to show the codesets in that same order starting from index 0.
            var rlfCodesets = TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.LoadAllStatic();
            // The selection list lives on CodesetList rather than on the page, so it survives the
            // redirect; each click replaces it rather than adding to it.
            TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.SelectedCodesets.Clear();
            foreach (GridItem gridRow in grdCodesets.SelectedItems)
            {
                TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.SelectedCodesets.Add(rlfCodesets[gridRow.ItemIndex]);
            }

            // With nothing selected no redirect happens and the page simply reloads.
            if (TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.SelectedCodesets.Count > 0)
            {
                Response.Redirect("AdminCodesets.aspx?downloadRLFs");
            }
        }

        protected void grdCodesets_UpdateCommand(object sender, GridCommandEventArgs e)
        {
            if (e.Item is GridDataItem && e.Item.IsInEditMode)
            {
                GridDataItem editableItem = (GridDataItem)e.Item;
                // The codeset ID is read from the editor of the third rendered column, index 2,
                // and must parse as an integer.
                IGridEditableColumn rlfId = editableItem.OwnerTableView.RenderColumns[2] as IGridEditableColumn;
                IGridColumnEditor rlfIdEditor = editableItem.EditManager.GetColumnEditor(rlfId);
                var codesetId = Convert.ToInt32(((GridTextColumnEditor)rlfIdEditor).Text);


                var rlfCodeset = TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.LoadByID(codesetId);

                RadComboBox cb = (RadComboBox)editableItem.FindControl("cmbRLFAssay");
                // Compares the chosen assay's text with the codeset's ToString(); when they match
                // nothing is saved.
                if (cb.Items[cb.SelectedIndex].Text != rlfCodeset.ToString())
                {
                    // Codesets already used by runs need confirmation before their assay changes.
                    bool codesetUsed = RunList.CodesetHasRuns(codesetId);

                    if (!codesetUsed)
                    {
                        TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.UpdateCodeSetAssay(rlfCodeset, cb.Items[cb.SelectedIndex].Text);
                        grdCodesets.Rebind();
                    }
                    else
                    {
                        hdnConfirmCodesetID.Value = codesetId.ToString();
                        hdnNewAssayName.Value = cb.Items[cb.SelectedIndex].Text;
                        // The label text is a format string whose {0} receives the codeset name.
                        lblConfirmAssayTypeChange.Text = string.Format(lblConfirmAssayTypeChange.Text, rlfCodeset.Name);
                        wndConfirmAssayTypeChange.VisibleOnPageLoad = true;
                    }
                }
            }
        }

        protected void grdCodesets_ItemDataBound(object sender, GridItemEventArgs e)
        {
            var codeset = e.Item.DataItem as CodeSet;
            if (codeset != null && e.Item.IsInEditMode)
            {
                var cb = e.Item.FindControl("cmbRLFAssay") as RadComboBox;
                if (cb != null)
                {
                    // Preselects the assay whose item value is the codeset's current assay ID;
                    // First throws when no item has that value.
                    cb.Items.First(inner => inner.Value == codeset.AssayInfo.ID.ToString()).Selected = true;
                }
            }
        }
 
        protected void btnConfirmAssayTypeChange_Click(object sender, EventArgs e)
        {
            // Uses the ID and assay name stored in the hidden fields when the confirmation was
            // raised.
            var codesetId = Convert.ToInt32(hdnConfirmCodesetID.Value);
            var rlfCodeset = TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.LoadByID(codesetId);
            TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.UpdateCodeSetAssay(rlfCodeset, hdnNewAssayName.Value);
            grdCodesets.Rebind();
            wndConfirmAssayTypeChange.VisibleOnPageLoad = false;
        }

        protected void btnCloseChangeDialog_Click(object sender, EventArgs e)
        {
            // Closing drops the pending change; the hidden fields are only read by the confirm
            // button.
            wndConfirmAssayTypeChange.VisibleOnPageLoad = false;
        }
		#endregion 
	}
}
