<%@ Page Title="Integration" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminIntegration" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Integration</h2>

</asp:Content>
