<%@ Page Title="Alerts" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminAlerts" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Alerts</h2>

</asp:Content>
