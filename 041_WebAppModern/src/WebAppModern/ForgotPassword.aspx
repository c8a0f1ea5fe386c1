<%@ Page Title="Forgot Password" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.ForgotPassword" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Forgot Password</h2>
  <div><asp:Panel runat="server" ID="pnlMain" /></div>
  <div><asp:Label runat="server" ID="lblForgotPassword" Text="Forgot Password" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtForgotPassword" TextMode="Password" /></div>
  <div><asp:Button runat="server" ID="btnResetPassword" Text="Reset Password" OnClick="btnResetPassword_Click" /></div>
  <div><asp:RequiredFieldValidator runat="server" ID="reqUserName" ControlToValidate="txtForgotPassword" ErrorMessage="Enter a user name." Display="Dynamic" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
</asp:Content>
