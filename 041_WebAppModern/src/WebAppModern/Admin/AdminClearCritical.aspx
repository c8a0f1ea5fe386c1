<%@ Page Title="Clear Critical Error" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminClearCritical" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Clear Critical Error</h2>
  <div><telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" /></div>
  <div><telerik:RadAjaxPanel runat="server" ID="ajaxPanelClearCritical" /></div>
  <div><asp:Label runat="server" ID="lblCodeEntry" Text="Code Entry" /></div>
  <div><telerik:RadTextBox runat="server" ID="txtCode" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
  <div><asp:Button runat="server" ID="btnApplyCode" Text="Apply Code" OnClick="btnApplyCode_Click" /></div>
</asp:Content>
