<%@ Page Title="Sign In" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="WebAppModern.Login" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Sign In</h2>
  <p><asp:Label runat="server" ID="lblUserName" AssociatedControlID="txtUserName" Text="User name" />
     <telerik:RadTextBox runat="server" ID="txtUserName" /></p>
  <p><asp:Label runat="server" ID="lblPassword" AssociatedControlID="txtPassword" Text="Password" />
     <telerik:RadTextBox runat="server" ID="txtPassword" TextMode="Password" /></p>
  <asp:Button runat="server" ID="btnSignIn" Text="Sign In" OnClick="btnSignIn_Click" />
  <asp:Button runat="server" ID="btnForgotPassword" Text="Forgot Password" OnClick="btnForgotPassword_Click" />
  <asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel>
</asp:Content>
