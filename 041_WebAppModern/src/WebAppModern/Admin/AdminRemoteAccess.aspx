<%@ Page Title="Remote Access" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminRemoteAccess" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Remote Access</h2>
  <div><asp:HiddenField runat="server" ID="hdnDirty" /></div>
  <div><asp:Label runat="server" ID="lblStatus" Text="Status" /></div>
  <div><asp:Label runat="server" ID="lblStatusData" /></div>
  <div><asp:Button runat="server" ID="btnEnableSSH" Text="Enable SSH" OnClick="btnEnableSSH_Click" /></div>
  <div><asp:Button runat="server" ID="btnDisableSSH" Text="Disable SSH" OnClick="btnDisableSSH_Click" /></div>
  <div><asp:Label runat="server" ID="lblSftpServer" Text="Sftp Server" /></div>
  <div><telerik:RadTextBox runat="server" ID="SftpServerText" /></div>
  <div><asp:Label runat="server" ID="lblSftpUser" Text="Sftp User" /></div>
  <div><telerik:RadTextBox runat="server" ID="SftpUserNameText" /></div>
  <div><asp:Label runat="server" ID="lblPassword" Text="Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="PasswordOne" TextMode="Password" /></div>
  <div><asp:Label runat="server" ID="lblConfirmPassword" Text="Confirm Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="PasswordTwo" TextMode="Password" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
  <div><asp:CompareValidator runat="server" ID="CompareValidator" ControlToValidate="PasswordTwo" ControlToCompare="PasswordOne" ErrorMessage="The passwords do not match." Display="Dynamic" /></div>
  <div><asp:Button runat="server" ID="CancelButton" Text="Cancel Button" /></div>
  <div><asp:Button runat="server" ID="SaveButton" Text="Save Button" /></div>
  <div><input type="hidden" runat="server" id="PrevPass" /></div>
</asp:Content>
