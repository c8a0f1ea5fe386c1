<%@ Page Title="Dashboard" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="_Default.aspx.cs" Inherits="WebAppModern._Default" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <asp:ObjectDataSource runat="server" ID="dsRunInProgress" TypeName="WebAppModern.RunStatus" SelectMethod="GetRunStatus" />
  <telerik:RadAjaxPanel runat="server" ID="ajaxRun">
    <asp:Timer runat="server" ID="tmrRunStatus" Enabled="false" OnTick="tmrRunStatus_Tick" />
    <asp:FormView runat="server" ID="frmStatus" DataSourceID="dsRunInProgress">
      <ItemTemplate>
        <h2><%# Eval("Status") %></h2>
        <p>Run: <asp:LinkButton runat="server" ID="lnkRunProfile" Text='<%# Eval("RunName") %>' OnClick="lnkRunProfile_Click" /></p>
        <p><%# Eval("CurrentStage") %> <%# Eval("PercentLabel") %></p>
        <asp:Panel runat="server" ID="pnlLastRefresh" Visible="false">Last refresh: <%# DateTime.Now %></asp:Panel>
        <asp:Panel runat="server" ID="pnlLastRefreshRunning" Visible="false">Updated: <%# Eval("RunUpdated") %></asp:Panel>
      </ItemTemplate>
    </asp:FormView>
  </telerik:RadAjaxPanel>
  <p><a href="RunQueue.aspx">Run Queue</a></p>
</asp:Content>
