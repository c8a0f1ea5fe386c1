<%@ Page Title="Network" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminNetwork" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Network</h2>
  <div><asp:Panel runat="server" ID="pnlRunWarning" /></div>
  <div><input type="hidden" runat="server" id="hdnBusyFlag" /></div>
  <div><asp:Panel runat="server" ID="pnlEditForm" /></div>
  <div><asp:Label runat="server" ID="lblType" Text="Type" /></div>
  <div><telerik:RadDropDownList runat="server" ID="IpTypeSelection" OnSelectedIndexChanged="IpTypeSelection_SelectedIndexChanged" AutoPostBack="true" /></div>
  <div><asp:Label runat="server" ID="lblAddress" Text="Address" /></div>
  <div><telerik:RadTextBox runat="server" ID="IpAddressText" /></div>
  <div><asp:Label runat="server" ID="lblSubnet" Text="Subnet" /></div>
  <div><telerik:RadTextBox runat="server" ID="SubnetText" /></div>
  <div><asp:Label runat="server" ID="lblGateway" Text="Gateway" /></div>
  <div><telerik:RadTextBox runat="server" ID="GatewayText" /></div>
  <div><asp:Label runat="server" ID="lblDNSOne" Text="DNSOne" /></div>
  <div><telerik:RadTextBox runat="server" ID="Dns1Text" /></div>
  <div><asp:Label runat="server" ID="lblDNSTwo" Text="DNSTwo" /></div>
  <div><telerik:RadTextBox runat="server" ID="Dns2Text" /></div>
  <div><asp:Button runat="server" ID="btnCancel" Text="Cancel" /></div>
  <div><asp:Button runat="server" ID="btnSave" Text="Save" /></div>
  <div><asp:Panel runat="server" ID="pnlConfirmProcessing" /></div>
  <div><asp:HiddenField runat="server" ID="hdnIPAddressURL" /></div>
  <div><asp:HiddenField runat="server" ID="hdnHostNameURL" /></div>
  <div><asp:HiddenField runat="server" ID="hdnUseDynamic" /></div>
  <div><asp:HiddenField runat="server" ID="hdnIPAddressText" /></div>
  <div><asp:HiddenField runat="server" ID="hdnGatewayText" /></div>
  <div><asp:HiddenField runat="server" ID="hdnSubnetText" /></div>
  <div><asp:HiddenField runat="server" ID="hdnDns1Text" /></div>
  <div><asp:HiddenField runat="server" ID="hdnDns2Text" /></div>
  <div><asp:Panel runat="server" ID="pnlInProcess" /></div>
  <div><asp:Label runat="server" ID="StatusLabel" /></div>
</asp:Content>
