<%@ Page Title="Manage Users" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminManageUsers" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Manage Users</h2>
  <div><asp:CheckBox runat="server" ID="chkRequireUserLogons" Text="Require User Logons" OnCheckedChanged="chkRequireUserLogons_CheckedChanged" AutoPostBack="true" /></div>
  <div><asp:Label runat="server" ID="lblSessionMinutes" Text="Session Minutes" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="numSessionTimeout" /></div>
  <div><asp:Button runat="server" ID="btnUpdateSessionMinutes" Text="Update Session Minutes" OnClick="btnUpdateSessionMinutes_Click" /></div>
  <div><asp:Button runat="server" ID="AddButton" Text="Add Button" OnClick="AddButton_Click" /></div>
  <div><telerik:RadGrid runat="server" ID="grdUserList" AutoGenerateColumns="false"><Columns><asp:BoundField DataField="Name" HeaderText="User Name" /><asp:BoundField DataField="DisplayName" HeaderText="Display Name" /><asp:BoundField DataField="Email" HeaderText="Email" /></Columns></telerik:RadGrid></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
</asp:Content>
