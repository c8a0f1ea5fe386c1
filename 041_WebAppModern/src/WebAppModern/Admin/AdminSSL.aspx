<%@ Page Title="SSL" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminSSL" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Secure Site (SSL)</h2>
  <asp:Panel runat="server" ID="pnlChangeSite" Visible="false">
    <asp:HiddenField runat="server" ID="hdnRedirectURL" />
    <asp:HiddenField runat="server" ID="hdnOperationProtocol" />
    <asp:HiddenField runat="server" ID="hdnOperationMethod" />
    <asp:Panel runat="server" ID="pnlInProcess" Visible="false"><asp:Label runat="server" ID="StatusLabel" Text="Changing the site..." /></asp:Panel>
    <script>
      // the page method ExeSiteChange makes the change, then the browser goes to the site as it now stands
      var f = function (id) { return document.getElementById('<%= pnlChangeSite.ClientID %>'.replace('pnlChangeSite', id)).value; };
      var x = new XMLHttpRequest();
      x.open('POST', 'AdminSSL.aspx/ExeSiteChange');
      x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
      x.onloadend = function () { window.location = f('hdnRedirectURL'); };
      x.send(JSON.stringify({ p_Protocol: f('hdnOperationProtocol'), p_Operation: f('hdnOperationMethod') }));
    </script>
  </asp:Panel>
  <asp:Panel runat="server" ID="pnlMain">
    <div><asp:Label runat="server" ID="lblUnsecureSite" Text="Unsecure site (http)" /> <asp:Label runat="server" ID="lblUnsecureStatus" />
      <asp:Button runat="server" ID="btnEnableUnsecureSite" Text="Enable" OnClick="btnEnableUnsecureSite_Click" />
      <asp:Button runat="server" ID="btnDisableUnsecureSite" Text="Disable" OnClick="btnDisableUnsecureSite_Click" /></div>
    <div><asp:Label runat="server" ID="lblSecureSite" Text="Secure site (https) certificate" /> <asp:Label runat="server" ID="lblCertStatus" />
      <asp:Button runat="server" ID="btnDisableSecureSite" Text="Disable" OnClick="btnDisableSecureSite_Click" /></div>
    <div><asp:Label runat="server" ID="lblCertPassword" Text="Certificate password" /> <telerik:RadTextBox runat="server" ID="txtCertPassword" TextMode="Password" />
      <telerik:RadAsyncUpload runat="server" ID="btnUploadCert" OnFileUploaded="uplCert_FileUploaded" />
      <input type="submit" value="Upload" /></div>
    <asp:Panel runat="server" ID="pnlCertStatus" Visible="false"><asp:Label runat="server" ID="lblCertResult" /></asp:Panel>
    <asp:Label runat="server" ID="lblClientError" />
  </asp:Panel>
</asp:Content>
