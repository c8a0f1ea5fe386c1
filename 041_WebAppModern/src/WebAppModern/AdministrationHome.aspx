<%@ Page Title="Administration" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.AdministrationDefault" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Administration</h2>
  <div><div runat="server" id="pnlConfiguration"><a href="Admin/AdminCodesets.aspx">Code Sets</a> <a href="Admin/AdminReagents.aspx">Reagents</a> <a href="Admin/AdminAlerts.aspx">Alerts</a> <a href="Admin/AdminDownloadLogs.aspx">Download Logs</a></div></div>
  <div><asp:Label runat="server" ID="lblConfiguration" Text="Configuration" /></div>
  <div><div runat="server" id="pnlAdmin"><a href="Admin/AdminDateTime.aspx">Date and Time</a> <a href="Admin/AdminNetwork.aspx">Network</a> <a href="Admin/AdminEmail.aspx">Email</a> <a href="Admin/AdminIntegration.aspx">Integration</a> <a href="Admin/AdminSecurity.aspx">Security</a> <a href="Admin/AdminBackupRestore.aspx">Backup and Restore</a> <a href="Admin/AdminClearCritical.aspx">Clear Critical Error</a></div></div>
  <div><a runat="server" id="pnlAdminSSL" href="Admin/AdminSSL.aspx">Secure Site (SSL)</a></div>
  <div><a runat="server" id="pnlAdminFTP" href="Admin/AdminRemoteAccess.aspx">Remote Access</a></div>
  <div><a runat="server" id="pnlAdminUsers" href="Admin/AdminManageUsers.aspx">Manage Users</a></div>
  <div><a runat="server" id="lnkUploadConfiguration" href="Admin/AdminUploadConfiguration.aspx">Upload Configuration</a></div>
</asp:Content>
