namespace WebAppModern.Admin
{
    public partial class AdminDownloadLogs
    {
        protected global::Telerik.Web.UI.RadCodeBlock ModalPopupCode;
        protected global::System.Web.UI.WebControls.HiddenField hdnIsDownloading;
        protected global::System.Web.UI.WebControls.HiddenField hdnFileName;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanel;
        protected global::Telerik.Web.UI.RadAjaxPanel AjaxPanel1;
        protected global::System.Web.UI.WebControls.Label lblCreatedAfter;
        protected global::Telerik.Web.UI.RadDatePicker dtStart;
        protected global::System.Web.UI.WebControls.Label lblCreatedBefore;
        protected global::Telerik.Web.UI.RadDatePicker dtEnd;
        protected global::System.Web.UI.WebControls.Label lblRunType;
        protected global::Telerik.Web.UI.RadDropDownList ddRunType;
        protected global::System.Web.UI.WebControls.Panel pnlLimitFiles;
        protected global::System.Web.UI.WebControls.CheckBox chkLimitFiles;
        protected global::System.Web.UI.WebControls.Button btnClearFilter;
        protected global::System.Web.UI.WebControls.Button btnApplyFilter;
        protected global::System.Web.UI.WebControls.Panel pnlSystemLogs;
        protected global::Telerik.Web.UI.RadGrid grdSystemLogs;
        protected global::System.Web.UI.WebControls.Panel pnlRunSummary;
        protected global::System.Web.UI.WebControls.Label lblTotalFilesLabel;
        protected global::System.Web.UI.WebControls.Label lblTotalFiles;
        protected global::System.Web.UI.WebControls.Label lblSumFileSizeLabel;
        protected global::System.Web.UI.WebControls.Label lblSumFileSize;
        protected global::System.Web.UI.WebControls.Panel pnlRunList;
        protected global::System.Web.UI.WebControls.HiddenField hdnSortField;
        protected global::System.Web.UI.WebControls.HiddenField hdnSortDescending;
        protected global::Telerik.Web.UI.RadGrid grdRunList;
        protected global::System.Web.UI.WebControls.Button btnDownload;
        protected global::System.Web.UI.WebControls.Button btnEmail;
        protected global::System.Web.UI.WebControls.Label lblDownloadResult;
        protected global::Telerik.Web.UI.RadWindow wndSendMail;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanelPopup;
        protected global::Telerik.Web.UI.RadAjaxPanel SendMail;
        protected global::System.Web.UI.WebControls.Label lblTo;
        protected global::System.Web.UI.WebControls.Label lblToData;
        protected global::System.Web.UI.WebControls.Label lblAttachmentSize;
        protected global::System.Web.UI.WebControls.Label lblAttachmentSizeData;
        protected global::System.Web.UI.WebControls.Label lblAttachmentTooLargeWarning;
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
        protected global::Telerik.Web.UI.RadWindow wndDownloadReady;
        protected global::System.Web.UI.WebControls.Label lblPreparingDownload;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsCodeSetList;
    }
}
