<%@ Page Title="Data Download" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="DataDownload.aspx.cs" Inherits="WebAppModern.DataDownload" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" />
  <telerik:RadAjaxPanel runat="server" ID="AjaxPanel1">
    <h2>Data Download</h2>
    <asp:LinkButton runat="server" ID="lnkFilter" Text="Filter" OnClick="lnkFilter_Click" /> <asp:Label runat="server" ID="lblFilterState" />
    <asp:Panel runat="server" ID="pnlFilter" Visible="false">
      <asp:Label runat="server" ID="lblTextSearch" Text="Search" /> <telerik:RadTextBox runat="server" ID="txtTextSearch" />
      <asp:Label runat="server" ID="lblCreatedAfter" Text="Created after" />
      <telerik:RadDatePicker runat="server" ID="dtStart" AutoPostBack="true" OnSelectedDateChanged="dtStart_SelectedDateChanged" />
      <asp:Label runat="server" ID="lblCreatedBefore" Text="Created before" />
      <telerik:RadDatePicker runat="server" ID="dtEnd" AutoPostBack="true" OnSelectedDateChanged="dtEnd_SelectedDateChanged" />
      <asp:Label runat="server" ID="lblRunType" Text="Run type" />
      <telerik:RadDropDownList runat="server" ID="ddRunType">
        <Items>
          <telerik:DropDownListItem Value="1" Text="Runs" />
          <telerik:DropDownListItem Value="2" Text="Service runs" />
        </Items>
      </telerik:RadDropDownList>
      <asp:Label runat="server" ID="lblStatus" Text="Status" />
      <telerik:RadDropDownList runat="server" ID="ddStatus">
        <Items>
          <telerik:DropDownListItem Value="" Text="Any" />
          <telerik:DropDownListItem Value="Processing" Text="Processing" />
          <telerik:DropDownListItem Value="Complete" Text="Complete" />
          <telerik:DropDownListItem Value="Error" Text="Error" />
          <telerik:DropDownListItem Value="Aborted" Text="Aborted" />
        </Items>
      </telerik:RadDropDownList>
      <asp:Button runat="server" ID="btnClearFilter" Text="Clear" OnClick="btnClearFilter_Click" />
      <asp:Button runat="server" ID="btnApplyFilter" Text="Apply" OnClick="btnApplyFilter_Click" />
    </asp:Panel>
    <asp:HiddenField runat="server" ID="hdnSortField" />
    <asp:HiddenField runat="server" ID="hdnSortDescending" Value="true" />
    <telerik:RadGrid runat="server" ID="grdRunList" AllowSorting="true" AutoGenerateColumns="false" PageSize="20"
        OnNeedDataSource="grdRunList_NeedDataSource" OnSortCommand="grdRunList_SortCommand" OnItemDataBound="grdRunList_ItemDataBound" EmptyDataText="No runs.">
      <Columns>
        <asp:BoundField DataField="Name" HeaderText="Run" SortExpression="Name" />
        <asp:BoundField DataField="Status" HeaderText="Status" SortExpression="ParentStatus" />
        <asp:BoundField DataField="SampleCount" HeaderText="Samples" SortExpression="SampleCount" />
        <asp:BoundField DataField="UpdatedDate" HeaderText="Updated" />
        <asp:HyperLinkField HeaderText="Download" DataNavigateUrlFields="URLEncodedName" DataNavigateUrlFormatString="DataDownload.aspx?download={0}" Text="Download" />
      </Columns>
    </telerik:RadGrid>
    <asp:Timer runat="server" ID="tmrRefresh" Interval="30000" Enabled="false" OnTick="tmrRefresh_Tick" />
  </telerik:RadAjaxPanel>
</asp:Content>
