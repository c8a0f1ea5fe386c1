<%@ Page Title="Download Logs" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminDownloadLogs" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <telerik:RadCodeBlock runat="server" ID="ModalPopupCode">
    <script type="text/javascript">
      // the page marked to prepare posts back to zip the logs; once zipped ("download") the browser asks the page for the zip
      window.onload = function () {
        var step = document.getElementById('<%= hdnIsDownloading.ClientID %>'), file = document.getElementById('<%= hdnFileName.ClientID %>').value;
        if (step.value == 'prepare' || step.value == 'prepareEmail' || step.value == 'email') document.forms[0].submit();
        else if (step.value == 'download' && file) {
          step.value = ''; window.location = 'AdminDownloadLogs.aspx?action=download&file=' + encodeURIComponent(file);
          document.getElementById('<%= wndDownloadReady.ClientID %>').style.display = 'none';
        }
      };
    </script>
  </telerik:RadCodeBlock>
  <asp:HiddenField runat="server" ID="hdnIsDownloading" />
  <asp:HiddenField runat="server" ID="hdnFileName" />
  <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" />
  <telerik:RadAjaxPanel runat="server" ID="AjaxPanel1">
    <h2>Download Logs</h2>
    <asp:Label runat="server" ID="lblCreatedAfter" Text="Created after" /> <telerik:RadDatePicker runat="server" ID="dtStart" />
    <asp:Label runat="server" ID="lblCreatedBefore" Text="Created before" /> <telerik:RadDatePicker runat="server" ID="dtEnd" />
    <asp:Label runat="server" ID="lblRunType" Text="Logs of" />
    <telerik:RadDropDownList runat="server" ID="ddRunType" AutoPostBack="true" OnSelectedIndexChanged="ddRunType_SelectedIndexChanged">
      <Items>
        <telerik:DropDownListItem Value="1" Text="Runs" />
        <telerik:DropDownListItem Value="-1" Text="System logs" />
      </Items>
    </telerik:RadDropDownList>
    <asp:Panel runat="server" ID="pnlLimitFiles">
      <asp:CheckBox runat="server" ID="chkLimitFiles" Text="Newest file of each log folder only" AutoPostBack="true" OnCheckedChanged="chkLimitFiles_CheckedChanged" />
    </asp:Panel>
    <asp:Button runat="server" ID="btnClearFilter" Text="Clear" OnClick="btnClearFilter_Click" />
    <asp:Button runat="server" ID="btnApplyFilter" Text="Apply" OnClick="btnApplyFilter_Click" />
    <asp:Panel runat="server" ID="pnlSystemLogs" Visible="false">
      <telerik:RadGrid runat="server" ID="grdSystemLogs" AutoGenerateColumns="false" PageSize="50" OnNeedDataSource="grdSystemLogs_NeedDataSource">
        <Columns>
          <asp:BoundField DataField="FolderName" HeaderText="Folder" />
          <asp:BoundField DataField="FileName" HeaderText="File" />
        </Columns>
      </telerik:RadGrid>
    </asp:Panel>
    <asp:Panel runat="server" ID="pnlRunSummary" Visible="false">
      <asp:Label runat="server" ID="lblTotalFilesLabel" Text="Files" /> <asp:Label runat="server" ID="lblTotalFiles" />
      <asp:Label runat="server" ID="lblSumFileSizeLabel" Text="Size" /> <asp:Label runat="server" ID="lblSumFileSize" />
    </asp:Panel>
    <asp:Panel runat="server" ID="pnlRunList">
      <asp:HiddenField runat="server" ID="hdnSortField" />
      <asp:HiddenField runat="server" ID="hdnSortDescending" Value="true" />
      <telerik:RadGrid runat="server" ID="grdRunList" AllowSorting="true" AutoGenerateColumns="false" PageSize="20"
          OnNeedDataSource="grdRunList_NeedDataSource" OnSortCommand="grdRunList_SortCommand" EmptyDataText="No runs.">
        <Columns>
          <asp:BoundField DataField="Name" HeaderText="Run" SortExpression="Name" />
          <asp:BoundField DataField="Status" HeaderText="Status" SortExpression="ParentStatus" />
          <asp:BoundField DataField="UpdatedDate" HeaderText="Updated" />
        </Columns>
      </telerik:RadGrid>
    </asp:Panel>
    <asp:Button runat="server" ID="btnDownload" Text="Download" OnClick="tileDownload_Click" />
    <asp:Button runat="server" ID="btnEmail" Text="Email" OnClick="tileEmail_Click" />
    <asp:Label runat="server" ID="lblDownloadResult" />
  </telerik:RadAjaxPanel>
  <telerik:RadWindow runat="server" ID="wndSendMail" Title="Send logs to TalviTo Support" Visible="false">
    <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanelPopup" />
    <asp:Panel runat="server" ID="SendMail">
      <asp:Label runat="server" ID="lblTo" Text="To" /> <asp:Label runat="server" ID="lblToData" />
      <asp:Label runat="server" ID="lblAttachmentSize" Text="Attachment" /> <asp:Label runat="server" ID="lblAttachmentSizeData" />
      <asp:Label runat="server" ID="lblAttachmentTooLargeWarning" Visible="false" Text="The attachment is too large to send." />
      <asp:Label runat="server" ID="lblFrom" Text="Name" /> <telerik:RadTextBox runat="server" ID="txtFrom" />
      <asp:Label runat="server" ID="lblFromEmail" Text="Email" /> <telerik:RadTextBox runat="server" ID="txtFromEmail" />
      <asp:Label runat="server" ID="lblFromPhone" Text="Phone" /> <telerik:RadTextBox runat="server" ID="txtPhone" />
      <asp:Label runat="server" ID="lblBriefDescription" Text="Description" /> <telerik:RadTextBox runat="server" ID="txtBriefDescription" />
      <asp:Label runat="server" ID="lblFurtherDetails" Text="Details" /> <telerik:RadTextBox runat="server" ID="txtAdditionalInfo" TextMode="MultiLine" />
      <asp:Button runat="server" ID="btnSendLog" Text="Send" OnClick="btnSendLog_Click" />
      <asp:Label runat="server" ID="lblEmailResult" />
    </asp:Panel>
  </telerik:RadWindow>
  <telerik:RadWindow runat="server" ID="wndDownloadReady" Title="Download" Visible="false">
    <asp:Label runat="server" ID="lblPreparingDownload" Text="Preparing the download..." />
  </telerik:RadWindow>
  <asp:ObjectDataSource runat="server" ID="dsCodeSetList" />
</asp:Content>
