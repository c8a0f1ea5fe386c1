<%@ Page Title="Create Run" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="WebAppModern.Website/CreateRunSet.aspx.cs" Inherits="WebAppModern.CreateRunSet" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
  <telerik:RadCodeBlock runat="server" ID="ListViewCodeBlock">
    <script type="text/javascript">
      function showFOV() { var c = document.querySelectorAll('.fov'); for (var i = 0; i < c.length; i++) c[i].style.display = ''; }
      function setTargetRow(row) { document.getElementById('<%= hdnTargetRow.ClientID %>').value = row; }
    </script>
  </telerik:RadCodeBlock>
  <telerik:RadCodeBlock runat="server" ID="LockCodeBlock" />
  <asp:HiddenField runat="server" ID="hdnDirty" />
  <asp:HiddenField runat="server" ID="hdnRunID" />
  <asp:HiddenField runat="server" ID="hdnRunName" />
  <asp:Label runat="server" ID="lblRunTime" />
  <h2><asp:Label runat="server" ID="lblPanelHeader" Text="Run Definition" /></h2>
  <asp:Label runat="server" ID="lblRunID" Text="Run ID" /> <asp:TextBox runat="server" ID="txtValidator" Visible="false" />
  <telerik:RadTextBox runat="server" ID="txtRunID" /><br />
  <asp:Label runat="server" ID="lblComments" Text="Comments" /> <telerik:RadTextBox runat="server" ID="txtComments" TextMode="MultiLine" /><br />
  <asp:Panel runat="server" ID="pnlProtocol">
    <asp:Label runat="server" ID="lblProtocol" Text="Protocol" />
    <telerik:RadComboBox runat="server" ID="cmbProtocol" DataSourceID="dsProtocolList" DataTextField="Name" DataValueField="ID" />
  </asp:Panel>
  <asp:RequiredFieldValidator runat="server" ID="valRunID" ControlToValidate="txtRunID" ErrorMessage="Enter a run ID." Display="None" />
  <asp:CustomValidator runat="server" ID="valRunIDChars" ControlToValidate="txtRunID" OnServerValidate="valRunIDChars_ServerValidate" ErrorMessage="The run ID holds characters that are not allowed." Display="None" />
  <asp:CustomValidator runat="server" ID="valRunCommentsChars" ControlToValidate="txtComments" OnServerValidate="valCommentsChars_ServerValidate" ErrorMessage="The comments hold characters that are not allowed." Display="None" />
  <asp:CustomValidator runat="server" ID="valRunIDUnique" ControlToValidate="txtRunID" OnServerValidate="valRunIDUnique_ServerValidate" ErrorMessage="A run of this ID exists already." Display="None" />
  <asp:CustomValidator runat="server" ID="valRunNameNotQuickStart" ControlToValidate="txtRunID" OnServerValidate="valRunNameNotQuickStart_ServerValidate" ErrorMessage="The run ID may not hold the quick start prefix." Display="None" />
  <asp:CustomValidator runat="server" ID="valSampleValidation" OnServerValidate="valSampleValidation_ServerValidate" ErrorMessage="Each sample needs a name and an RLF." Display="None" />
  <asp:CustomValidator runat="server" ID="valSamplesEmpty" OnServerValidate="valSamplesEmpty_ServerValidate" ErrorMessage="Define at least one sample." Display="None" />
  <asp:CustomValidator runat="server" ID="valSampleNameInvalidChars" OnServerValidate="valSampleNameChars_ServerValidate" ErrorMessage="A sample name holds characters that are not allowed." Display="None" />
  <asp:CustomValidator runat="server" ID="valSampleCommentsInvalidChars" OnServerValidate="valSampleCommentsChars_ServerValidate" ErrorMessage="A sample comment holds characters that are not allowed." Display="None" />
  <asp:ValidationSummary runat="server" ID="valSummary" />
  <telerik:RadAjaxLoadingPanel runat="server" ID="LoadingPanel" />
  <telerik:RadAjaxPanel runat="server" ID="AjaxPanel1">
    <asp:HiddenField runat="server" ID="hdnTargetRow" Value="-1" />
    <asp:HiddenField runat="server" ID="hdnEditRow" Value="-1" />
    <telerik:RadListView runat="server" ID="lvSamplesT" DataSourceID="dsSampleList" OnItemCommand="lvSamplesT_ItemCommand" OnItemDataBound="lvSamplesT_ItemDataBound">
      <LayoutTemplate>
        <table>
          <tr><th>Lane</th><th>Sample</th><th>RLF</th><th class="fov" style="display:none">FOV</th><th>Comments</th><th></th></tr>
          <asp:PlaceHolder runat="server" ID="itemPlaceholder" />
        </table>
      </LayoutTemplate>
      <ItemTemplate>
        <tr>
          <td><%# Eval("LaneID") %></td>
          <td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td>
          <td><asp:Label runat="server" ID="lblCodeSetFile" /></td>
          <td class="fov" style="display:none"><%# Eval("FovCount") %></td>
          <td><%# HttpUtility.HtmlEncode(Eval("Comments")) %></td>
          <td><asp:Button runat="server" CommandName="Edit" Text="Edit" OnClientClick='<%# "setTargetRow(" + Container.DisplayIndex + ");" %>' /></td>
        </tr>
      </ItemTemplate>
      <EditItemTemplate>
        <tr>
          <td><%# Eval("LaneID") %></td>
          <td><telerik:RadTextBox runat="server" ID="txtSampleName" Text='<%# Bind("Name") %>' /> <asp:Button runat="server" ID="btnFillSamples" Text="Fill down" OnClick="btnFillSamples_Click" /></td>
          <td><telerik:RadDropDownList runat="server" ID="cmbCodeSetFile" DataSourceID="dsCodeSetList" DataTextField="Name" DataValueField="ID" /> <asp:Button runat="server" ID="btnFillRlf" Text="Fill down" OnClick="btnFillRlf_Click" /></td>
          <td class="fov" style="display:none"><telerik:RadNumericTextBox runat="server" ID="txtFOV" Text='<%# Eval("FovCount") %>' /> <asp:Button runat="server" ID="btnFillFov" Text="Fill down" OnClick="btnFillFov_Click" /></td>
          <td><telerik:RadTextBox runat="server" ID="txtSampleComments" Text='<%# Bind("Comments") %>' /> <asp:Button runat="server" ID="btnFillComment" Text="Fill down" OnClick="btnFillComment_Click" /></td>
          <td><asp:Button runat="server" CommandName="Update" Text="Update" /> <asp:Button runat="server" ID="btnClear" Text="Clear" OnClick="btnClear_Click" /></td>
        </tr>
      </EditItemTemplate>
    </telerik:RadListView>
  </telerik:RadAjaxPanel>
  <asp:Panel runat="server" ID="pnlEmail">
    <telerik:RadAjaxPanel runat="server" ID="RadAjaxPanel2">
      <asp:Panel runat="server" ID="pnlEmailFull">
        <asp:Label runat="server" ID="lblNewAccount" Text="New recipient" /> <telerik:RadTextBox runat="server" ID="txtEmail" />
        <asp:Button runat="server" ID="btnAddUser" Text="Add" OnClick="btnAddAccount_Click" CausesValidation="false" />
        <asp:Label runat="server" ID="lblAddEmailResult" /><br />
        <asp:Label runat="server" ID="lblContactList" Text="Contacts" />
        <telerik:RadListBox runat="server" ID="lstAllEmails" TransferToID="lstSelectedEmails" OnTransferred="lstAllEmails_Transferred" />
        <asp:Label runat="server" ID="lblSelectedRecipients" Text="Recipients (ticked: also receive the data)" />
        <telerik:RadListBox runat="server" ID="lstSelectedEmails" CheckBoxes="true" />
        <asp:Button runat="server" ID="btnMarkAllRecipients" Text="Tick all" OnClick="btnMarkAllRecipients_Click" CausesValidation="false" />
        <asp:Button runat="server" ID="btnUnmarkAllRecipients" Text="Untick all" OnClick="btnUnmarkAllRecipients_Click" CausesValidation="false" />
      </asp:Panel>
      <asp:Panel runat="server" ID="OnlyDataPeople" Visible="false">
        <telerik:RadListBox runat="server" ID="lstDataEmailOnly" CheckBoxes="true" />
      </asp:Panel>
    </telerik:RadAjaxPanel>
  </asp:Panel>
  <asp:Button runat="server" ID="btnCancel" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
  <asp:Button runat="server" ID="btnSave" Text="Save Run" OnClick="btnSave_Click" />
  <asp:ObjectDataSource runat="server" ID="dsSampleList" TypeName="WebAppModern.SampleList" SelectMethod="LoadFromSelectedRun" OnSelecting="dsSampleList_Selecting" />
  <asp:ObjectDataSource runat="server" ID="dsCodeSetList" TypeName="TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList" SelectMethod="LoadAllStatic" />
  <asp:ObjectDataSource runat="server" ID="dsUsers" TypeName="WebAppModern.UserList" SelectMethod="LoadStatic" />
  <asp:ObjectDataSource runat="server" ID="dsProtocolList" TypeName="WebAppModern.ProtocolList" SelectMethod="LoadAllStatic" />
  <telerik:RadWindowManager runat="server" ID="wndManager">
    <telerik:RadWindow runat="server" ID="wndRunLock" Title="Run Locked" VisibleOnPageLoad="false">
      <asp:UpdatePanel runat="server" ID="updRunLock"><ContentTemplate>
        <asp:Label runat="server" ID="lblRunLock" Text="This run has been started or changed by another user and can no longer be saved." />
      </ContentTemplate></asp:UpdatePanel>
    </telerik:RadWindow>
    <telerik:RadWindow runat="server" ID="wndUploadRLFALF" Title="Upload RLF">
      <asp:UpdatePanel runat="server" ID="updUploadRLF" UpdateMode="Conditional" ChildrenAsTriggers="false"><ContentTemplate>
        <telerik:RadAsyncUpload runat="server" ID="uplFileRLF" OnFileUploaded="uplFileRLF_FileUploaded" />
        <asp:Button runat="server" Text="Upload" CausesValidation="false" />
        <asp:Label runat="server" ID="lblUploadError" />
        <asp:HiddenField runat="server" ID="lblCodesetID" />
      </ContentTemplate></asp:UpdatePanel>
    </telerik:RadWindow>
    <telerik:RadWindow runat="server" ID="wndSaveMessage" Title="Run Saved" VisibleOnPageLoad="false">
      The run has been saved. <asp:Button runat="server" ID="btnReturnFromSave" Text="OK" OnClick="btnReturnFromSave_Click" CausesValidation="false" />
    </telerik:RadWindow>
    <telerik:RadWindow runat="server" ID="wndConfirmFixRlf" Title="Fix RLF" VisibleOnPageLoad="false">
      Set the samples' RLFs again? <asp:Button runat="server" ID="btnFixCancel" Text="Cancel" OnClick="btnFixCancel_Click" CausesValidation="false" />
      <asp:Button runat="server" ID="btnFixConfirmed" Text="Fix" OnClick="btnFixConfirmed_Click" CausesValidation="false" />
    </telerik:RadWindow>
    <telerik:RadWindow runat="server" ID="wndFixRlfResults" Title="Fix RLF" VisibleOnPageLoad="false">
      <div runat="server" id="wndFixRlfText"></div>
      <asp:Button runat="server" ID="btnResultsOk" Text="OK" OnClick="btnResultsOk_Click" CausesValidation="false" />
    </telerik:RadWindow>
  </telerik:RadWindowManager>
</asp:Content>
