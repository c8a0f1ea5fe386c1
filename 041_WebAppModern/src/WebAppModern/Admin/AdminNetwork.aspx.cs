/*
 * Shows the stored IP configuration and lets an administrator choose dynamic or static addressing.
 * SaveSettings writes nothing itself: it copies the entered values, plus two return URLs, into
 * hidden fields and shows the processing panels. The static ChangeIPSettings web method receives
 * those values as strings and stores them only when user management is off or the session user has
 * admin permission, and the system is not busy. hdnBusyFlag exposes the busy state to the page as
 * "true" or "false".
 */
using System;
using System.Web.UI;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI;
using TalviTo.Gen3.Database;

namespace WebAppModern.Admin
{
	public partial class AdminNetwork: AuthPage
	{
        /// <summary>
        /// This is set only inside SetupSettings during the first load.
        /// </summary>
        private IPInformation IpInfo { get; set; }

        protected void Page_Load( object sender, EventArgs e)
		{
            if (!Page.IsPostBack)
            {
                SetupSettings();
                // The index is passed as text so that index 0 matches the "0" that
                // EnableDisableStaticIPFields tests, the same as an item value from the change
                // event.
                EnableDisableStaticIPFields(IpTypeSelection.SelectedIndex.ToString());
            }
		}

        protected void SaveSettings(Object sender, EventArgs e)
        {
            if (!RunList.IsSystemBusy())
            {
                pnlRunWarning.Visible = false;
                pnlEditForm.Visible = false;
                pnlConfirmProcessing.Visible = true;
                // Removing the request's absolute path keeps the scheme, host and port and appends
                // "/AdministrationHome.aspx".
                string url = Request.Url.ToString().Replace(Request.Url.AbsolutePath, "") + "/AdministrationHome.aspx";
                hdnHostNameURL.Value = url;
                // The second URL swaps the request host for the typed IP address, giving a way
                // back to the home page at the new address.
                hdnIPAddressURL.Value = url.Replace(Request.Url.Host, IpAddressText.Text);
                // bool.ToString gives "True" or "False", which ChangeIPSettings compares against
                // "True".
                hdnUseDynamic.Value = (0 == IpTypeSelection.SelectedIndex).ToString();
                hdnIPAddressText.Value = IpAddressText.Text;
                hdnGatewayText.Value = GatewayText.Text;
                hdnSubnetText.Value = SubnetText.Text;
                hdnDns1Text.Value = Dns1Text.Text;
                hdnDns2Text.Value = Dns2Text.Text;
                pnlInProcess.Visible = true;
            }
            else
            {
                pnlRunWarning.Visible = true;
            }
        }

        protected void CancelSettings(Object sender, EventArgs e)
        {
            Response.Redirect("../AdministrationHome.aspx");
        }

        private void ShowStatus(string status)
        {
            pnlInProcess.Visible = true;
            StatusLabel.Text = status;
        }

        private void SetupSettings()
        {
            // The error is cleared before the read, so Error afterwards reflects only this read.
            ServiceLocator.Instance.Database.ResetError();
            IpInfo = ServiceLocator.Instance.Database.GetIPInformation();
            // On a null result or any database error, dynamic IP defaults with empty fields are
            // used, the text boxes are not filled, and the error text is shown.
            if((null == IpInfo) || !string.IsNullOrEmpty(ServiceLocator.Instance.Database.Error))
            {
                IpInfo = new IPInformation {
                    UseDynamicIP = true,
                    DNS1 = string.Empty,
                    DNS2 = string.Empty,
                    Gateway = string.Empty,
                    IPAddress = string.Empty,
                    Subnet = string.Empty                
                };
                string ErrorStatus = ServiceLocator.Instance.Database.Error;
                if (null != IpInfo)
                {
                    ErrorStatus = ErrorStatus + " IP Info Error: " + IpInfo.IPAddress;
                }
                ShowStatus(ErrorStatus);
                var Status = ServiceLocator.Instance.Database.IsConnected();
                // The error is cleared again so the message shown here does not carry into later
                // database calls.
                ServiceLocator.Instance.Database.ResetError();
            }
            else
            {
                IpAddressText.Text = IpInfo.IPAddress;
                SubnetText.Text = IpInfo.Subnet;
                GatewayText.Text = IpInfo.Gateway;
                Dns1Text.Text = IpInfo.DNS1;
                Dns2Text.Text = IpInfo.DNS2;
                // Index 0 is dynamic and index 1 is static, matching the "0" test in
                // EnableDisableStaticIPFields.
                IpTypeSelection.SelectedIndex = IpInfo.UseDynamicIP ? 0 : 1;
            }

            if(RunList.IsSystemBusy())
            {
                pnlRunWarning.Visible = true;
                EnableDisableForm(false);
            }
            else
            {
                pnlRunWarning.Visible = false;
                EnableDisableForm(true);
            }
        }

        private void EnableDisableForm(bool Enable)
        {
            IpTypeSelection.Enabled = Enable;
            IpAddressText.Enabled = Enable;
            SubnetText.Enabled = Enable;
            GatewayText.Enabled = Enable;
            Dns1Text.Enabled = Enable;
            Dns2Text.Enabled = Enable;
            if (!Enable)
            {
                // The flag is stored as a lowercase string so page script can read the busy state.
                hdnBusyFlag.Value = "true";
            }
            else
            {
                hdnBusyFlag.Value = "false";
            }
            btnSave.Enabled = Enable;
        }

        protected void IpTypeSelection_SelectedIndexChanged(object sender, Telerik.Web.UI.DropDownListEventArgs e)
        {
            EnableDisableStaticIPFields(e.Value);
        }

        /// <summary>
        /// Value "0" (dynamic) disables the address, subnet, gateway and both DNS boxes. Any other
        /// value enables them.
        /// </summary>
        private void EnableDisableStaticIPFields(string Value)
        {
            if(Value == "0")
            {
                IpAddressText.Enabled = false;
                SubnetText.Enabled = false;
                GatewayText.Enabled = false;
                Dns1Text.Enabled = false;
                Dns2Text.Enabled = false;
            }
            else
            {
                IpAddressText.Enabled = true;
                SubnetText.Enabled = true;
                GatewayText.Enabled = true;
                Dns1Text.Enabled = true;
                Dns2Text.Enabled = true;
            }
        }

        /// <summary>
        /// Session access is enabled so UserSession.Current can be read for the permission check.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static void ChangeIPSettings(string p_UseDynamicIP, string p_IPAddress, string p_Gateway, string p_Subnet, string p_DNS1, string p_DNS2)
        {
            //Checking if the user is an administrator before proceeding
            string msg = null;
            // The configuration is read on each call. msg is passed by reference to receive any
            // message from the read.
            TalviTo.Gen3.Core.SystemConfiguration config = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref msg);
            bool status = config.SecurityInfo.UserManagementEnabled == "true";

            // The change is allowed when UserManagementEnabled is not exactly "true" or the user
            // has the admin permission, and only when RunList is not busy. Otherwise the method
            // returns without doing anything.
            if ((status == false || UserSession.Current.Permissions.Administor) && !RunList.IsSystemBusy())
            {
                IPInformation newInfo = new IPInformation();
                // Only the exact text "True" selects dynamic addressing. Any other text stores a
                // static configuration.
                newInfo.UseDynamicIP = (p_UseDynamicIP == "True"); 
                newInfo.IPAddress = p_IPAddress;
                newInfo.Gateway = p_Gateway;
                newInfo.Subnet = p_Subnet;
                newInfo.DNS1 = p_DNS1;
                newInfo.DNS2 = p_DNS2;

                ServiceLocator.Instance.Database.UpdateIPInformation(newInfo);
            }
        }
    }
}
