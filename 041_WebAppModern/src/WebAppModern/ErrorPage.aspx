<%@ Page Title="Error" Language="C#" AutoEventWireup="true" CodeBehind="ErrorPage.aspx.cs" Inherits="WebAppModern.ErrorPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
  <form runat="server">
    <h2><asp:Literal runat="server" ID="litTitle" Text="An error occurred" /></h2>
    <p><asp:Literal runat="server" ID="litContact" Text="Please contact TalviTo Support." /></p>
    <pre><asp:Literal runat="server" ID="litError" Mode="Encode" /></pre>
  </form>
</body>
</html>
