/*
 * Edits or creates one user account in a web form. On first load the account is fetched by the
 * first query-string value, or a new one with role General is made; it is kept in view state
 * across postbacks and copied into the controls. On Save the server validators have already
 * checked name uniqueness and password match, the controls are copied back, the account is added
 * or updated through UserList, and the browser returns to the user list page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;

namespace WebAppModern.Admin
{
	public class AdminAddEditUser : AuthPage
	{
		protected HiddenField hdnDirty;
		protected Label lblUserName;
		protected RadTextBox txtUserName;
		protected Label lblDisplayName;
		protected RadTextBox txtDisplayName;
		protected Label lblEmail;
		protected RadTextBox txtUserManagementEmail;
		protected Label lblPassword;
		protected RadTextBox txtUserManagementPassword;
		protected Label lblPasswordConfirm;
		protected RadTextBox txtUserManagementPasswordConfirm;
		protected Label lblStatus;
		protected CheckBox chkActive;
		protected RequiredFieldValidator reqUserName;
		protected RegularExpressionValidator UserNameSymbolsValidator;
		protected CustomValidator UserNameExistValidator;
		protected RegularExpressionValidator PasswordSymbolsValidator;
		protected RequiredFieldValidator PasswordRequiredValidator;
		protected CompareValidator PasswordCompare;
		protected CustomValidator PasswordCompareServer;
		protected ValidationSummary valSummary;
		protected Panel StatusPanelWrapper;
		protected Label StatusLabel;
		protected Button CloseButton;
		protected Button SaveButton;

		/// <summary>
		/// Backed by view state so the same account object survives postbacks; the getter creates
		/// and stores an empty UserAccount when none is there, so a get never returns null.
		/// Anything stored here has to be serializable for view state.
		/// </summary>
		public UserAccount SelectedUser
		{
			get
			{
				if (ViewState["SelectedUser"] == null)
				{
					UserAccount user = new UserAccount();
					ViewState.Add("SelectedUser", user);
				}
				return (UserAccount)ViewState["SelectedUser"];
			}
			set
			{
				ViewState.Add("SelectedUser", value);
			}
		}

		protected void Page_Load(System.Object sender, System.EventArgs e)
		{
			if (!this.Page.IsPostBack)
			{
				if (Request.QueryString.Count > 0)
				{
					// The first query-string value is taken as the user name, whatever its key is
					// called.
					string strUserName = Request.QueryString[0];
					SelectedUser = UserList.LoadSingleStatic(strUserName);
				}
				else
				{
					SelectedUser = new UserAccount();
					SelectedUser.RoleInfo = new Role("General");
				}
				ObjectToForm();
			}
			// Runs on every request, postbacks included: a nonzero ID marks a stored user, whose
			// password box may stay blank, so the required check is turned off.
			if (SelectedUser.ID != 0)
			{
				PasswordRequiredValidator.Enabled = false;
			}
			
		}

		protected void CloseButton_Click(System.Object sender, System.EventArgs e)
		{
			Response.Redirect("AdminManageUsers.aspx");
		}

		protected void SaveButton_Click(System.Object sender, System.EventArgs e)
		{
			if (this.Page.IsValid)
			{
				FormToObject();
				UserList.SelectedUser = SelectedUser;
				// A user saved with role alert-only, in any letter case, is stored as General
				// instead.
				if (UserList.SelectedUser.RoleInfo.Name.ToLower() == "alert-only")
				{
					UserList.SelectedUser.RoleInfo = new Role("General");
				}

				// IDs above zero go to UpdateUser and any other ID goes to AddUser.
				if (SelectedUser.ID > 0)
				{
					UserList.UpdateUser();
				}
				else
				{
					UserList.AddUser();
				}
				Response.Redirect("AdminManageUsers.aspx");
			}
		}

		private void ObjectToForm()
		{
			txtUserName.Text = SelectedUser.Name;
			txtDisplayName.Text = SelectedUser.DisplayName;
			txtUserManagementEmail.Text = SelectedUser.Email;
			txtUserManagementPassword.Text = SelectedUser.Password;
			txtUserManagementPasswordConfirm.Text = SelectedUser.Password;
			chkActive.Checked = (SelectedUser.Active == 1);
			// The two reserved account names, compared case-insensitively, get their name box and
			// active checkbox locked so they cannot be renamed or deactivated here.
			if (!string.IsNullOrEmpty(SelectedUser.Name))
			{
				if ((SelectedUser.Name.ToLower() == "administrator") || (SelectedUser.Name.ToLower() == "talvito"))
				{
					txtUserName.Enabled = false;
					chkActive.Enabled = false;
				}
			}

		}

		private void FormToObject()
		{
			SelectedUser.Name = txtUserName.Text.Trim();
			SelectedUser.DisplayName = txtDisplayName.Text;
			SelectedUser.Email = txtUserManagementEmail.Text;
			// An empty password box stores a fixed literal instead of an empty string; a filled
			// one is trimmed first.
			if (!String.IsNullOrEmpty(txtUserManagementPassword.Text))
			{
				SelectedUser.Password = txtUserManagementPassword.Text.Trim();
			}
			else
			{
				SelectedUser.Password = "$$$$$$";
			}
			
			// For the reserved names Active is left as loaded, matching the checkbox that
			// ObjectToForm disabled.
			if ((SelectedUser.Name.ToLower() != "administrator") && (SelectedUser.Name.ToLower() != "talvito"))
			{
				SelectedUser.Active = (chkActive.Checked ? 1 : 0);
			}
		}

		/// <summary>
		/// Fails when the typed name already belongs to an account. For a stored user the lookup
		/// runs only if the name changed; the comparison is exact, case-sensitive and uses the
		/// untrimmed box, so changing only letter case still triggers a lookup.
		/// </summary>
		protected void UserNameExistValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			if (SelectedUser.ID == 0)
			{
				var UserExists = UserList.LoadSingleStatic(txtUserName.Text);
				if (UserExists != null)
				{
					args.IsValid = false;
					return;
				}
			}
			else
			{
				if (txtUserName.Text != SelectedUser.Name)
				{
					var UserExists = UserList.LoadSingleStatic(txtUserName.Text);
					if (UserExists != null)
					{
						args.IsValid = false;
					}
				}
			}
		}

		protected void PasswordCompare_ServerValidate(object source, ServerValidateEventArgs args)
		{
			// The required validator is off only for stored users; for them the two boxes must
			// match, while for new users this check always passes.
			if (PasswordRequiredValidator.Enabled == false)
			{
				args.IsValid = (txtUserManagementPassword.Text == txtUserManagementPasswordConfirm.Text);
				return;
			}
			else
			{
				args.IsValid = true;
			}
		}

		
	}
}
