<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdminSecurity.aspx.cs" Inherits="WebAppModern.Admin.AdminSecurity" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Security</title></head>
<body>
  <form id="form1" runat="server">
    <h2>Security</h2>
  </form>
</body>
</html>
