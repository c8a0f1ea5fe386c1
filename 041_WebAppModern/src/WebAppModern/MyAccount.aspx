<%@ Page Title="My Account" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.MyAccount" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>My Account</h2>
  <div><asp:HiddenField runat="server" ID="hdnDirty" /></div>
  <div><asp:Label runat="server" ID="lblUserName" Text="User Name" /></div>
  <div><asp:Label runat="server" ID="txtUserName" Text="User Name" /></div>
  <div><asp:Label runat="server" ID="lblDisplayName" Text="Display Name" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtDisplayName" /></div>
  <div><asp:Label runat="server" ID="lblEmail" Text="Email" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtEmail" /></div>
  <div><asp:Label runat="server" ID="lblPassword" Text="Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtPassword" TextMode="Password" /></div>
  <div><asp:Label runat="server" ID="lblPasswordConfirm" Text="Password Confirm" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtPasswordConfirm" TextMode="Password" /></div>
  <div><asp:RegularExpressionValidator runat="server" ID="PasswordSymbolsValidator" ControlToValidate="txtPassword" ValidationExpression="\S+" ErrorMessage="The password may not hold spaces." Display="Dynamic" /></div>
  <div><asp:CompareValidator runat="server" ID="PasswordCompare" ControlToValidate="txtPasswordConfirm" ControlToCompare="txtPassword" ErrorMessage="The passwords do not match." Display="Dynamic" /></div>
  <div><asp:CustomValidator runat="server" ID="PasswordCompareServer" ErrorMessage="The passwords do not match." Display="Dynamic" OnServerValidate="PasswordCompare_ServerValidate" /></div>
  <div><asp:ValidationSummary runat="server" ID="valSummary" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
  <div><asp:Button runat="server" ID="CloseButton" Text="Close Button" OnClick="CloseButton_Click" /></div>
  <div><asp:Button runat="server" ID="SaveButton" Text="Save Button" OnClick="SaveButton_Click" /></div>
</asp:Content>
