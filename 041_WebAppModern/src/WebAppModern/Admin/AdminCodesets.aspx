<%@ Page Title="Code Sets" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebAppModern.Admin.AdminCodesets" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <h2>Code Sets</h2>
  <telerik:RadGrid runat="server" ID="grdCodesets" DataSourceID="dsCodesets" AutoGenerateColumns="false" DataKeyNames="ID"
      OnUpdateCommand="grdCodesets_UpdateCommand" OnItemDataBound="grdCodesets_ItemDataBound" EmptyDataText="No code sets.">
    <Columns>
      <telerik:GridBoundColumn DataField="ID" HeaderText="ID" ReadOnly="true" />
      <asp:TemplateField><ItemTemplate><asp:CheckBox runat="server" ID="chkSelect" /></ItemTemplate></asp:TemplateField>
      <asp:BoundField DataField="Name" HeaderText="RLF" ReadOnly="true" />
      <asp:TemplateField HeaderText="Assay">
        <ItemTemplate><%# Eval("AssayInfo.Name") %></ItemTemplate>
        <EditItemTemplate>
          <telerik:RadComboBox runat="server" ID="cmbRLFAssay" DataSourceID="dsAssays" DataTextField="Name" DataValueField="ID" />
          <asp:ObjectDataSource runat="server" ID="dsAssays" TypeName="WebAppModern.AssayList" SelectMethod="LoadAll" />
        </EditItemTemplate>
      </asp:TemplateField>
      <asp:CommandField ShowEditButton="true" />
    </Columns>
  </telerik:RadGrid>
  <asp:Button runat="server" ID="btnDownloadRLF" Text="Download Selected" OnClick="btnDownloadRLF_Click" />
  <div><telerik:RadAsyncUpload runat="server" ID="uplFileRLF" OnFileUploaded="uplFileRLF_FileUploaded" /> <input type="submit" value="Upload" /></div>
  <asp:Label runat="server" ID="lblUploadResult" />
  <telerik:RadWindow runat="server" ID="wndConfirmAssayTypeChange" Title="Change Assay Type" VisibleOnPageLoad="false">
    <asp:HiddenField runat="server" ID="hdnConfirmCodesetID" />
    <asp:HiddenField runat="server" ID="hdnNewAssayName" />
    <asp:Label runat="server" ID="lblConfirmAssayTypeChange" Text="Code set {0} has runs. Change its assay type?" />
    <asp:Button runat="server" ID="btnConfirmAssayTypeChange" Text="Change" OnClick="btnConfirmAssayTypeChange_Click" />
    <asp:Button runat="server" ID="btnCloseChangeDialog" Text="Cancel" OnClick="btnCloseChangeDialog_Click" />
  </telerik:RadWindow>
  <asp:ObjectDataSource runat="server" ID="dsCodesets" TypeName="TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList" SelectMethod="LoadAllStatic" />
</asp:Content>
