<%@ Page Title="Email" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminEmail" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Email</h2>
  <div><asp:Panel runat="server" ID="pnlRunWarning" /></div>
  <div><asp:Label runat="server" ID="lblFromAddress" Text="From Address" /></div>
  <div><telerik:RadTextBox runat="server" ID="EmailFromText" /></div>
  <div><asp:Label runat="server" ID="lblTestAddress" Text="Test Address" /></div>
  <div><telerik:RadTextBox runat="server" ID="TestAddress" /></div>
  <div><asp:Label runat="server" ID="lblEmailServer" Text="Email Server" /></div>
  <div><telerik:RadTextBox runat="server" ID="SmtpServerText" /></div>
  <div><asp:Button runat="server" ID="TestButton" Text="Test Button" /></div>
  <div><asp:Label runat="server" ID="lblEmailPort" Text="Email Port" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="SmtpPortText" /></div>
  <div><asp:Label runat="server" ID="lblTestResult" Text="Test Result" /></div>
  <div><asp:Label runat="server" ID="lblEncryption" Text="Encryption" /></div>
  <div><telerik:RadDropDownList runat="server" ID="EncryptProtocol" OnSelectedIndexChanged="EncryptProtocol_SelectedIndexChanged" AutoPostBack="true" /></div>
  <div><asp:Label runat="server" ID="lblEmailUser" Text="Email User" /></div>
  <div><telerik:RadTextBox runat="server" ID="SmtpUserNameText" /></div>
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
