namespace WebAppModern
{
    public partial class RunProfile
    {
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanel;
        protected global::Telerik.Web.UI.RadAjaxPanel ajaxRun;
        protected global::System.Web.UI.WebControls.LinkButton lnkDownloadResults;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnDownloadRCC;
        protected global::System.Web.UI.WebControls.Label lblDownloadResults;
        protected global::System.Web.UI.WebControls.Label lblRunID;
        protected global::System.Web.UI.WebControls.Label lblRunIDData;
        protected global::System.Web.UI.WebControls.Label lblComments;
        protected global::System.Web.UI.WebControls.Label lblCommentsData;
        protected global::System.Web.UI.WebControls.Label lblUpdatedTime;
        protected global::System.Web.UI.WebControls.Label lblUpdatedTimeData;
        protected global::System.Web.UI.WebControls.Label lblEmailRecipients;
        protected global::System.Web.UI.WebControls.Label lblStatusRecipients;
        protected global::System.Web.UI.WebControls.Label lblStatus;
        protected global::System.Web.UI.WebControls.Label lblStatusData;
        protected global::System.Web.UI.WebControls.Label lblProtocol;
        protected global::System.Web.UI.WebControls.Label lblProtocolData;
        protected global::System.Web.UI.WebControls.Panel pnlRunProgress;
        protected global::System.Web.UI.WebControls.Label lblTimeStarted;
        protected global::System.Web.UI.WebControls.Label lblTimeStartedData;
        protected global::System.Web.UI.WebControls.Label lblETC;
        protected global::System.Web.UI.WebControls.Label lblETCData;
        protected global::System.Web.UI.WebControls.Label lblComplete;
        protected global::System.Web.UI.WebControls.Label lblPercentComplete;
        protected global::Telerik.Web.UI.RadGrid grdSampleData;
        protected global::System.Web.UI.Timer tmrRunStatus;
        protected global::Telerik.Web.UI.RadAjaxPanel ajaxRLF;
        protected global::System.Web.UI.WebControls.LinkButton lnkDownloadAllRLFs;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnTileDownloadRLF;
        protected global::System.Web.UI.WebControls.Label lblDownloadAllRLFs;
        protected global::Telerik.Web.UI.RadGrid grdCodesets;
        protected global::System.Web.UI.WebControls.Button btnDownloadRLF;
        protected global::System.Web.UI.WebControls.LinkButton lnkRecalcSamples;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnRecalcSamples;
        protected global::System.Web.UI.WebControls.Label lblRecalcSamples;
        protected global::Telerik.Web.UI.RadAjaxPanel ajaxLogs;
        protected global::System.Web.UI.WebControls.LinkButton lnkDownloadLogs;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnDownloadLogs;
        protected global::System.Web.UI.WebControls.Label lblDownloadLogs;
        protected global::System.Web.UI.WebControls.Image imgDividerSendLog;
        protected global::System.Web.UI.WebControls.LinkButton lnkSendLogs;
        protected global::System.Web.UI.WebControls.Label lblEmailLogs;
        protected global::Telerik.Web.UI.RadWindow wndSendMail;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanelPopup;
        protected global::Telerik.Web.UI.RadAjaxPanel SendMail;
        protected global::System.Web.UI.WebControls.Label lblTo;
        protected global::System.Web.UI.WebControls.Label lblToData;
        protected global::System.Web.UI.WebControls.Label lblFrom;
        protected global::Telerik.Web.UI.RadTextBox txtFrom;
        protected global::System.Web.UI.WebControls.Label lblFromEmail;
        protected global::Telerik.Web.UI.RadTextBox txtFromEmail;
        protected global::System.Web.UI.WebControls.Label lblFromPhone;
        protected global::Telerik.Web.UI.RadTextBox txtPhone;
        protected global::System.Web.UI.WebControls.Label lblBriefDescription;
        protected global::Telerik.Web.UI.RadTextBox txtBriefDescription;
        protected global::System.Web.UI.WebControls.Label lblFurtherDetails;
        protected global::Telerik.Web.UI.RadTextBox txtAdditionalInfo;
        protected global::System.Web.UI.WebControls.Button btnSendLog;
        protected global::System.Web.UI.WebControls.Label lblEmailResult;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsSampleList;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsCodesets;
    }
}
