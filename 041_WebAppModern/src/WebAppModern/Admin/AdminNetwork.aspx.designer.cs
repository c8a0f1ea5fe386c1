namespace WebAppModern.Admin
{
    public partial class AdminNetwork
    {
        protected global::System.Web.UI.WebControls.Panel pnlRunWarning;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnBusyFlag;
        protected global::System.Web.UI.WebControls.Panel pnlEditForm;
        protected global::System.Web.UI.WebControls.Label lblType;
        protected global::Telerik.Web.UI.RadDropDownList IpTypeSelection;
        protected global::System.Web.UI.WebControls.Label lblAddress;
        protected global::Telerik.Web.UI.RadTextBox IpAddressText;
        protected global::System.Web.UI.WebControls.Label lblSubnet;
        protected global::Telerik.Web.UI.RadTextBox SubnetText;
        protected global::System.Web.UI.WebControls.Label lblGateway;
        protected global::Telerik.Web.UI.RadTextBox GatewayText;
        protected global::System.Web.UI.WebControls.Label lblDNSOne;
        protected global::Telerik.Web.UI.RadTextBox Dns1Text;
        protected global::System.Web.UI.WebControls.Label lblDNSTwo;
        protected global::Telerik.Web.UI.RadTextBox Dns2Text;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Panel pnlConfirmProcessing;
        protected global::System.Web.UI.WebControls.HiddenField hdnIPAddressURL;
        protected global::System.Web.UI.WebControls.HiddenField hdnHostNameURL;
        protected global::System.Web.UI.WebControls.HiddenField hdnUseDynamic;
        protected global::System.Web.UI.WebControls.HiddenField hdnIPAddressText;
        protected global::System.Web.UI.WebControls.HiddenField hdnGatewayText;
        protected global::System.Web.UI.WebControls.HiddenField hdnSubnetText;
        protected global::System.Web.UI.WebControls.HiddenField hdnDns1Text;
        protected global::System.Web.UI.WebControls.HiddenField hdnDns2Text;
        protected global::System.Web.UI.WebControls.Panel pnlInProcess;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
    }
}
