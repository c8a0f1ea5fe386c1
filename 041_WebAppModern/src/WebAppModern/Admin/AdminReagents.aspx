<%@ Page Title="Reagents" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminReagents" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Reagents</h2>

</asp:Content>
