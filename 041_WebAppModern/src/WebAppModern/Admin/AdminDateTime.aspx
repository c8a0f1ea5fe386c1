<%@ Page Title="Date and Time" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminDateTime" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Date and Time</h2>
  <div><asp:Panel runat="server" ID="pnlRunWarning" /></div>
  <div><asp:Label runat="server" ID="lblDate" Text="Date" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="MonthTxt" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="DayTxt" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="YearTxt" /></div>
  <div><asp:Label runat="server" ID="lblTime" Text="Time" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="HourTxt" /></div>
  <div><telerik:RadNumericTextBox runat="server" ID="MinuteTxt" /></div>
  <div><telerik:RadTextBox runat="server" ID="AmPmTxt" /></div>
  <div><asp:Label runat="server" ID="lblTimeZone" Text="Time Zone" /></div>
  <div><telerik:RadDropDownList runat="server" ID="TimeZoneTxt" /></div>
  <div><asp:CheckBox runat="server" ID="DaylightCheckbox" Text="Daylight Checkbox" /></div>
  <div><asp:Panel runat="server" ID="StatusPanelWrapper" Visible="false"><asp:Label runat="server" ID="StatusLabel" /></asp:Panel></div>
  <div><asp:Button runat="server" ID="CloseButton" Text="Close Button" /></div>
  <div><asp:Button runat="server" ID="SaveButton" Text="Save Button" /></div>
</asp:Content>
