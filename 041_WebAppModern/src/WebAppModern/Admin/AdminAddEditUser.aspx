<%@ Page Title="Add or Edit User" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminAddEditUser" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Add or Edit User</h2>
  <div><asp:HiddenField runat="server" ID="hdnDirty" /></div>
  <div><asp:Label runat="server" ID="lblUserName" Text="User Name" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtUserName" /></div>
  <div><asp:Label runat="server" ID="lblDisplayName" Text="Display Name" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtDisplayName" /></div>
  <div><asp:Label runat="server" ID="lblEmail" Text="Email" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtUserManagementEmail" /></div>
  <div><asp:Label runat="server" ID="lblPassword" Text="Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtUserManagementPassword" TextMode="Password" /></div>
  <div><asp:Label runat="server" ID="lblPasswordConfirm" Text="Password Confirm" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtUserManagementPasswordConfirm" TextMode="Password" /></div>
  <div><asp:Label runat="server" ID="lblStatus" Text="Status" /></div>
  <div><asp:CheckBox runat="server" ID="chkActive" Text="Active" /></div>
  <div><asp:RequiredFieldValidator runat="server" ID="reqUserName" ControlToValidate="txtUserName" ErrorMessage="Enter a user name." Display="Dynamic" /></div>
  <div><asp:RegularExpressionValidator runat="server" ID="UserNameSymbolsValidator" ControlToValidate="txtUserName" ValidationExpression="[\w.@+-]+" ErrorMessage="The user name holds characters that are not allowed." Display="Dynamic" /></div>
  <div><asp:CustomValidator runat="server" ID="UserNameExistValidator" ControlToValidate="txtUserName" ErrorMessage="A user of this name exists already." Display="Dynamic" OnServerValidate="UserNameExistValidator_ServerValidate" /></div>
  <div><asp:RegularExpressionValidator runat="server" ID="PasswordSymbolsValidator" ControlToValidate="txtUserManagementPassword" ValidationExpression="\S+" ErrorMessage="The password may not hold spaces." Display="Dynamic" /></div>
  <div><asp:RequiredFieldValidator runat="server" ID="PasswordRequiredValidator" ControlToValidate="txtUserManagementPassword" ErrorMessage="Enter a password." Display="Dynamic" /></div>
  <div><asp:CompareValidator runat="server" ID="PasswordCompare" ControlToValidate="txtUserManagementPasswordConfirm" ControlToCompare="txtUserManagementPassword" ErrorMessage="The passwords do not match." Display="Dynamic" /></div>
  <div><asp:CustomValidator runat="server" ID="PasswordCompareServer" ErrorMessage="The passwords do not match." Display="Dynamic" OnServerValidate="PasswordCompare_ServerValidate" /></div>
  <div><asp:ValidationSummary runat="server" ID="valSummary" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
  <div><asp:Button runat="server" ID="CloseButton" Text="Close Button" OnClick="CloseButton_Click" /></div>
  <div><asp:Button runat="server" ID="SaveButton" Text="Save Button" OnClick="SaveButton_Click" /></div>
</asp:Content>
