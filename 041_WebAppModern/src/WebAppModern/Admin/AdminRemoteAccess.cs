/*
 * Shows and changes the remote access server settings: whether the SSH server is enabled and the
 * password of its backup user. Each handler rereads the system configuration and hands its
 * SSHServerInfo to the deployment helper class, whose Error text is shown in the status panel when
 * a call fails. EnableControls keeps the form in step with the server state, allowing a password
 * change only while the server is enabled.
 */
using TalviTo.Deployment;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace WebAppModern.Admin
{
	public class AdminRemoteAccess : AuthPage
	{
		private string m_Error;
		protected HiddenField hdnDirty;
		protected Label lblStatus;
		protected Label lblStatusData;
		protected Button btnEnableSSH;
		protected Button btnDisableSSH;
		protected Label lblSftpServer;
		protected RadTextBox SftpServerText;
		protected Label lblSftpUser;
		protected RadTextBox SftpUserNameText;
		protected Label lblPassword;
		protected RadTextBox PasswordOne;
		protected Label lblConfirmPassword;
		protected RadTextBox PasswordTwo;
		protected Panel StatusPanelWrapper;
		protected Label StatusLabel;
		protected CompareValidator CompareValidator;
		protected Button CancelButton;
		protected Button SaveButton;
		protected HtmlInputHidden PrevPass;

		protected void Page_Load(object sender, EventArgs e)
		{
			// Filled only on first load; on postbacks the boxes keep what view state restored.
			if (!this.Page.IsPostBack)
			{
				var SystemConfig = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref m_Error);
				SftpServerText.Text = SystemConfig.SSHServerInfo.RemoteHost;
				SftpUserNameText.Text = SystemConfig.SSHServerInfo.BackupUser;

				bool IsEnabled = SilverShield.IsServerEnabled(SystemConfig.SSHServerInfo);
				EnableControls(IsEnabled);
			}
		}

		protected void CancelSettings(object sender, EventArgs e)
		{
			Response.Redirect("../AdministrationHome.aspx");
		}

		protected void SaveSettings(object sender, EventArgs e)
		{
			bool Success = false;
			var SystemConfig = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref m_Error);
			// A blank or whitespace-only password is refused before the validators are consulted.
			if (string.IsNullOrWhiteSpace(PasswordOne.Text))
			{
				ShowStatus("Password Is Required");
				return;
			}

			if (this.Page.IsValid)
			{
				// The password is changed for the backup user named in the stored configuration,
				// not for the name shown in SftpUserNameText.
				Success = SilverShield.EditUserPwd(SystemConfig.SSHServerInfo, SystemConfig.SSHServerInfo.BackupUser, PasswordOne.Text);
				if (!Success)
				{
					ShowStatus(SilverShield.Error);
					return;
				}
				Response.Redirect("../AdministrationHome.aspx");
			}
		}

		private void ShowStatus(String status)
		{
			StatusPanelWrapper.Visible = true;
			StatusLabel.Text = status;
		}

		/// <summary>
		/// The password boxes and Save follow the server state, and only one of the enable and
		/// disable buttons is visible at a time.
		/// </summary>
		private void EnableControls(bool enable)
		{
			PasswordOne.Enabled = enable;
			PasswordTwo.Enabled = enable;
			SaveButton.Enabled = enable;
			btnDisableSSH.Visible = enable;
			btnEnableSSH.Visible = !enable;
			if (enable)
			{
				lblStatusData.Text = "Enabled";
			}
			else
			{
				lblStatusData.Text = "Disabled";
			}
		}

		protected void btnEnableSSH_Click(object sender, EventArgs e)
		{
			EnableDisableServer(true);
		}

		protected void btnDisableSSH_Click(object sender, EventArgs e)
		{
			EnableDisableServer(false);
		}

		private void EnableDisableServer(bool Enable)
		{
			bool bSuccess = false;
			var SystemConfig = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref m_Error);
			// The new state is set on a freshly read configuration; the form changes only when the
			// helper reports success, otherwise it keeps the old state and shows the error.
			SystemConfig.SSHServerInfo.IsEnabled = Enable;
			bSuccess = TalviTo.Deployment.SilverShield.EnableServer(SystemConfig.SSHServerInfo);
			if (!bSuccess)
			{
				ShowStatus(SilverShield.Error);
			}
			else
			{
				EnableControls(Enable);
			}
		}
	}
}
