<%@ Page Title="Administration" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.AdministrationDefault" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Administration</h2>
  <div><div runat="server" id="pnlConfiguration">pnlConfiguration</div></div>
  <div><asp:Label runat="server" ID="lblConfiguration" Text="Configuration" /></div>
  <div><div runat="server" id="pnlAdmin">pnlAdmin</div></div>
  <div><a runat="server" id="pnlAdminSSL" href="#">pnlAdminSSL</a></div>
  <div><a runat="server" id="pnlAdminFTP" href="#">pnlAdminFTP</a></div>
  <div><a runat="server" id="pnlAdminUsers" href="#">pnlAdminUsers</a></div>
  <div><a runat="server" id="lnkUploadConfiguration" href="#">lnkUploadConfiguration</a></div>
</asp:Content>
