<%@ Page Title="Backup and Restore" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminBackupRestore" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Backup and Restore</h2>
  <div><asp:Button runat="server" ID="Archive" Text="Back up" OnClick="ArchiveRequest" /></div>
  <div><telerik:RadAsyncUpload runat="server" ID="uploadRestore" OnFileUploaded="uploadRestore_FileUploaded" /> <input type="submit" value="Restore" /></div>
  <asp:Label runat="server" ID="StatusInfo" />
</asp:Content>
