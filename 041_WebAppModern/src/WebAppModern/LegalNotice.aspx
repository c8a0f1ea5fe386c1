<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LegalNotice.aspx.cs" Inherits="WebAppModern.LegalNotice" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Legal Notice</title></head>
<body>
  <form id="form1" runat="server">
    <h2>Legal Notice</h2>
  </form>
</body>
</html>
