<%@ Page Title="Run Profile" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.RunProfile" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" />
  <h2>Run Profile</h2>
  <telerik:RadAjaxPanel runat="server" ID="ajaxRun">
    <div runat="server" id="btnDownloadRCC" class="tile">
      <asp:LinkButton runat="server" ID="lnkDownloadResults" OnClick="lnkDownloadResults_Click"><asp:Label runat="server" ID="lblDownloadResults" /></asp:LinkButton>
    </div>
    <asp:Label runat="server" ID="lblRunID" Text="Run ID" /> <asp:Label runat="server" ID="lblRunIDData" /><br />
    <asp:Label runat="server" ID="lblComments" Text="Comments" /> <asp:Label runat="server" ID="lblCommentsData" /><br />
    <asp:Label runat="server" ID="lblUpdatedTime" Text="Updated" /> <asp:Label runat="server" ID="lblUpdatedTimeData" /><br />
    <asp:Label runat="server" ID="lblEmailRecipients" Text="Email recipients" /> <asp:Label runat="server" ID="lblStatusRecipients" /><br />
    <asp:Label runat="server" ID="lblStatus" Text="Status" /> <asp:Label runat="server" ID="lblStatusData" /><br />
    <asp:Label runat="server" ID="lblProtocol" Text="Protocol" /> <asp:Label runat="server" ID="lblProtocolData" /><br />
    <asp:Panel runat="server" ID="pnlRunProgress" Visible="false">
      <asp:Label runat="server" ID="lblTimeStarted" Text="Started" /> <asp:Label runat="server" ID="lblTimeStartedData" /><br />
      <asp:Label runat="server" ID="lblETC" Text="Estimated completion" /> <asp:Label runat="server" ID="lblETCData" /><br />
      <asp:Label runat="server" ID="lblComplete" Text="Complete" /> <asp:Label runat="server" ID="lblPercentComplete" />
    </asp:Panel>
    <telerik:RadGrid runat="server" ID="grdSampleData" DataSourceID="dsSampleList" AutoGenerateColumns="false" EmptyDataText="No samples.">
      <Columns>
        <asp:BoundField DataField="LaneID" HeaderText="Lane" />
        <asp:BoundField DataField="Name" HeaderText="Sample" />
        <asp:BoundField DataField="CreatedDate" HeaderText="Created" />
        <asp:BoundField DataField="Comments" HeaderText="Comments" />
        <asp:BoundField DataField="FovCount" HeaderText="FOV" Visible="false" />
      </Columns>
    </telerik:RadGrid>
    <asp:Timer runat="server" ID="tmrRunStatus" Enabled="false" OnTick="tmrRunStatus_Tick" />
  </telerik:RadAjaxPanel>
  <telerik:RadAjaxPanel runat="server" ID="ajaxRLF">
    <div runat="server" id="btnTileDownloadRLF" class="tile">
      <asp:LinkButton runat="server" ID="lnkDownloadAllRLFs" OnClick="lnkDownloadAllRLFs_Click"><asp:Label runat="server" ID="lblDownloadAllRLFs" /></asp:LinkButton>
    </div>
    <telerik:RadGrid runat="server" ID="grdCodesets" DataSourceID="dsCodesets" AutoGenerateColumns="false">
      <Columns>
        <asp:TemplateField><ItemTemplate><asp:CheckBox runat="server" ID="chkSelect" /></ItemTemplate></asp:TemplateField>
        <asp:BoundField DataField="Name" HeaderText="RLF" />
      </Columns>
    </telerik:RadGrid>
    <asp:Button runat="server" ID="btnDownloadRLF" Text="Download Selected" OnClick="btnDownloadRLF_Click" />
    <div runat="server" id="btnRecalcSamples" class="tile">
      <asp:LinkButton runat="server" ID="lnkRecalcSamples" OnClick="lnkRecalcSamples_Click"><asp:Label runat="server" ID="lblRecalcSamples" /></asp:LinkButton>
    </div>
  </telerik:RadAjaxPanel>
  <telerik:RadAjaxPanel runat="server" ID="ajaxLogs">
    <div runat="server" id="btnDownloadLogs" class="tile">
      <asp:LinkButton runat="server" ID="lnkDownloadLogs" OnClick="lnkDownloadLogs_Click"><asp:Label runat="server" ID="lblDownloadLogs" /></asp:LinkButton>
    </div>
    <asp:Image runat="server" ID="imgDividerSendLog" AlternateText="" />
    <asp:LinkButton runat="server" ID="lnkSendLogs" OnClick="lnkSendLogs_Click"><asp:Label runat="server" ID="lblEmailLogs" Text="Email Logs" /></asp:LinkButton>
  </telerik:RadAjaxPanel>
  <telerik:RadWindow runat="server" ID="wndSendMail" Title="Send Logs">
    <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanelPopup" />
    <telerik:RadAjaxPanel runat="server" ID="SendMail">
      <asp:Label runat="server" ID="lblTo" Text="To" /> <asp:Label runat="server" ID="lblToData" /><br />
      <asp:Label runat="server" ID="lblFrom" Text="Contact name" /> <telerik:RadTextBox runat="server" ID="txtFrom" /><br />
      <asp:Label runat="server" ID="lblFromEmail" Text="Contact email" /> <telerik:RadTextBox runat="server" ID="txtFromEmail" /><br />
      <asp:Label runat="server" ID="lblFromPhone" Text="Phone" /> <telerik:RadTextBox runat="server" ID="txtPhone" /><br />
      <asp:Label runat="server" ID="lblBriefDescription" Text="Description" /> <telerik:RadTextBox runat="server" ID="txtBriefDescription" /><br />
      <asp:Label runat="server" ID="lblFurtherDetails" Text="Further details" /> <telerik:RadTextBox runat="server" ID="txtAdditionalInfo" TextMode="MultiLine" /><br />
      <asp:Button runat="server" ID="btnSendLog" Text="Send" OnClick="btnSendLog_Click" />
      <asp:Button runat="server" ID="btnCancel" Text="Cancel" OnClick="btnCancel_Click" />
      <asp:Label runat="server" ID="lblEmailResult" />
    </telerik:RadAjaxPanel>
  </telerik:RadWindow>
  <asp:ObjectDataSource runat="server" ID="dsSampleList" TypeName="WebAppModern.SampleList" SelectMethod="LoadFromSelectedRun" OnSelecting="dsSampleList_Selecting" />
  <asp:ObjectDataSource runat="server" ID="dsCodesets" TypeName="TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList" SelectMethod="LoadBySelectedRunStatic" OnSelecting="dsCodesets_Selecting" />
</asp:Content>
