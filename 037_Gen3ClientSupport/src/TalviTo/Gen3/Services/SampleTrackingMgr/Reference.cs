namespace TalviTo.Gen3.Services.SampleTrackingMgr {
    using TalviTo.Gen3.Database;
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ScriptPackage", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    [System.SerializableAttribute()]
    public partial class ScriptPackage : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime CreatedDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime UpdatedDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreatedDate {
            get {
                return this.CreatedDateField;
            }
            set {
                if ((this.CreatedDateField.Equals(value) != true)) {
                    this.CreatedDateField = value;
                    this.RaisePropertyChanged("CreatedDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime UpdatedDate {
            get {
                return this.UpdatedDateField;
            }
            set {
                if ((this.UpdatedDateField.Equals(value) != true)) {
                    this.UpdatedDateField = value;
                    this.RaisePropertyChanged("UpdatedDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SystemAccountMgrClient : System.ServiceModel.ClientBase<ISystemAccountMgr>, ISystemAccountMgr {
        
        public SystemAccountMgrClient() {
        }
        
        public SystemAccountMgrClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SystemAccountMgrClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SystemAccountMgrClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SystemAccountMgrClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetError() {
            return base.Channel.GetError();
        }
        
        public UserAccount Login(string username, string Password) {
            return base.Channel.Login(username, Password);
        }
        
        public UserAccount AddUserAccount(UserAccount usr) {
            return base.Channel.AddUserAccount(usr);
        }
        
        public bool DeleteUserAccount(UserAccount usr) {
            return base.Channel.DeleteUserAccount(usr);
        }
        
        public UserAccount UpdateUserAccount(UserAccount usr) {
            return base.Channel.UpdateUserAccount(usr);
        }
        
        public UserAccount ActivateUserAccount(string username, bool bActivate) {
            return base.Channel.ActivateUserAccount(username, bActivate);
        }
        
        public UserAccount[] GetUserAccounts() {
            return base.Channel.GetUserAccounts();
        }
        
        public UserAccount GetUserAccount(string username) {
            return base.Channel.GetUserAccount(username);
        }
        
        public UserAccount GetUserAccountByID(int id) {
            return base.Channel.GetUserAccountByID(id);
        }
        
        public Role[] GetRoles() {
            return base.Channel.GetRoles();
        }
        
        public Role GetRole(string rolename) {
            return base.Channel.GetRole(rolename);
        }
        
        public Privilege[] GetRolePrivileges(Role role) {
            return base.Channel.GetRolePrivileges(role);
        }
        
        public Privilege[] GetUserPrivileges(UserAccount usr) {
            return base.Channel.GetUserPrivileges(usr);
        }
        
        public Privilege[] GetAssayPrivileges(Assay asy) {
            return base.Channel.GetAssayPrivileges(asy);
        }
        
        public Alert[] GetAlerts() {
            return base.Channel.GetAlerts();
        }
        
        public AlertType[] GetAlertTypes() {
            return base.Channel.GetAlertTypes();
        }
        
        public Alert[] GetUserAlerts(UserAccount usr) {
            return base.Channel.GetUserAlerts(usr);
        }
        
        public SystemInformation UpdateSystemInformation(SystemInformation info) {
            return base.Channel.UpdateSystemInformation(info);
        }
        
        public SystemInformation GetSystemInformation() {
            return base.Channel.GetSystemInformation();
        }
        
        public bool SetAutoLogin(UserAccount user) {
            return base.Channel.SetAutoLogin(user);
        }
        
        public DateTimeInformation GetCurrentDateTimeInformation() {
            return base.Channel.GetCurrentDateTimeInformation();
        }
        
        public bool UpdateDateTimeInformation(DateTimeInformation NewDateTime) {
            return base.Channel.UpdateDateTimeInformation(NewDateTime);
        }
        
        public SSHInformation GetSSHInformation(string userName) {
            return base.Channel.GetSSHInformation(userName);
        }
        
        public bool UpdateSSHInformation(SSHInformation info) {
            return base.Channel.UpdateSSHInformation(info);
        }
        
        public IPInformation GetIPInformation() {
            return base.Channel.GetIPInformation();
        }
        
        public bool UpdateIPInformation(IPInformation info) {
            return base.Channel.UpdateIPInformation(info);
        }
    }
}
