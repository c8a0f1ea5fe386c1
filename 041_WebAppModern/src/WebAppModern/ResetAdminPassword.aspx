<%@ Page Title="Reset Administrator Password" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.ResetAdminPassword" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Reset Administrator Password</h2>
  <div><asp:Label runat="server" ID="lblPassword" Text="Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtPassword" TextMode="Password" /></div>
  <div><asp:Label runat="server" ID="lblPasswordConfirm" Text="Password Confirm" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtPasswordConfirm" TextMode="Password" /></div>
  <div><asp:RegularExpressionValidator runat="server" ID="PasswordSymbolsValidator" ControlToValidate="txtPasswordConfirm" ValidationExpression="\S+" ErrorMessage="The password may not hold spaces." Display="Dynamic" /></div>
  <div><asp:CompareValidator runat="server" ID="PasswordCompare" ControlToValidate="txtPasswordConfirm" ControlToCompare="txtPassword" ErrorMessage="The passwords do not match." Display="Dynamic" /></div>
  <div><asp:RequiredFieldValidator runat="server" ID="PasswordRequiredValidator" ControlToValidate="txtPasswordConfirm" ErrorMessage="Enter a password." Display="Dynamic" /></div>
  <div><asp:Button runat="server" ID="ResetButton" Text="Reset Button" OnClick="ResetButton_Click" /></div>
</asp:Content>
