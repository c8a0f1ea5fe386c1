<%@ Page Title="Upload Configuration" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminUploadConfiguration" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Upload Configuration</h2>
  <asp:Panel runat="server" ID="pnlMain">
    <p>Apply a configuration update file from TalviTo support to this instrument.</p>
    <asp:Button runat="server" ID="btnNext" Text="Next" OnClick="btnNext_Click" />
  </asp:Panel>
  <asp:Panel runat="server" ID="pnlWarning" Visible="false">
    <p>The instrument restarts after the update. Continue?</p>
    <asp:Button runat="server" ID="btnYes" Text="Yes" OnClick="btnYes_Click" />
    <asp:Button runat="server" ID="btnNo" Text="No" OnClick="btnNo_Click" />
  </asp:Panel>
  <asp:Panel runat="server" ID="pnlNotIdle" Visible="false">
    <p>The instrument is busy: try again when it is idle.</p>
  </asp:Panel>
  <asp:Panel runat="server" ID="pnlUpload" Visible="false">
    <telerik:RadAsyncUpload runat="server" ID="uplSettings" OnFileUploaded="uplSettings_FileUploaded" />
    <input type="submit" value="Upload" />
  </asp:Panel>
  <asp:Label runat="server" ID="lblUploadResult" ForeColor="Red" />
</asp:Content>
