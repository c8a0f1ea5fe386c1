<%@ Page Title="Run Queue" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="RunQueue.aspx.cs" Inherits="WebAppModern.RunQueue" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" />
  <telerik:RadAjaxPanel runat="server" ID="AjaxPanel1">
    <h2>Run Queue</h2>
    <asp:LinkButton runat="server" ID="lnkFilter" Text="Filter" OnClick="lnkFilter_Click" /> <asp:Label runat="server" ID="lblFilterState" />
    <asp:Panel runat="server" ID="pnlFilter" Visible="false">
      <asp:Label runat="server" ID="lblTextSearch" Text="Search" /> <telerik:RadTextBox runat="server" ID="txtTextSearch" />
      <asp:Label runat="server" ID="lblCreatedAfter" Text="Created after" />
      <telerik:RadDatePicker runat="server" ID="dtStart" AutoPostBack="true" OnSelectedDateChanged="dtStart_SelectedDateChanged" />
      <asp:Label runat="server" ID="lblCreatedBefore" Text="Created before" />
      <telerik:RadDatePicker runat="server" ID="dtEnd" AutoPostBack="true" OnSelectedDateChanged="dtEnd_SelectedDateChanged" />
      <asp:Button runat="server" ID="btnClearFilter" Text="Clear" OnClick="btnClearFilter_Click" />
      <asp:Button runat="server" ID="btnApplyFilter" Text="Apply" OnClick="btnApplyFilter_Click" />
    </asp:Panel>
    <asp:HiddenField runat="server" ID="hdnSortField" />
    <asp:HiddenField runat="server" ID="hdnSortDescending" Value="true" />
    <telerik:RadGrid runat="server" ID="grdRunList" AllowSorting="true" AutoGenerateColumns="false" PageSize="20"
        OnNeedDataSource="grdRunList_NeedDataSource" OnSortCommand="grdRunList_SortCommand" EmptyDataText="No runs in the queue.">
      <Columns>
        <asp:BoundField DataField="Name" HeaderText="Run" SortExpression="Name" />
        <asp:BoundField DataField="Status" HeaderText="Status" SortExpression="ParentStatus" />
        <asp:BoundField DataField="SampleCount" HeaderText="Samples" SortExpression="SampleCount" />
        <asp:BoundField DataField="UpdatedDate" HeaderText="Updated" />
        <asp:BoundField DataField="Comments" HeaderText="Comments" SortExpression="Comments" />
        <asp:HyperLinkField DataNavigateUrlFields="URLEncodedName" DataNavigateUrlFormatString="RunQueue.aspx?deleteRun={0}" Text="Delete" />
      </Columns>
    </telerik:RadGrid>
    <asp:Timer runat="server" ID="tmrRefresh" Interval="30000" Enabled="false" OnTick="tmrRefresh_Tick" />
  </telerik:RadAjaxPanel>
  <telerik:RadWindow runat="server" ID="wndConfirmDelete" Visible="false">
    <asp:HiddenField runat="server" ID="RunName" />
    <asp:Label runat="server" ID="lblConfirmDelete" Text="Delete run {0}?" />
    <asp:Button runat="server" ID="btnConfirmDelete" Text="Delete" OnClick="btnConfirmDelete_Click" />
    <asp:Button runat="server" ID="btnCloseDelete" Text="Cancel" OnClick="btnCloseDelete_Click" />
  </telerik:RadWindow>
</asp:Content>
