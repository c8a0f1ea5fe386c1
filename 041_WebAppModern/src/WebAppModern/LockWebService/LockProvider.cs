namespace WebAppModern.LockWebService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="LockProviderSoap", Namespace="http://tempuri.org/")]
    public partial class LockProvider : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetServiceDescriptionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLockOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReleaseLockOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLockStatusOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public LockProvider() {
            this.Url = global::WebAppModern.Properties.Settings.Default.WebAppModern_LockWebService_LockProvider;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetServiceDescriptionCompletedEventHandler GetServiceDescriptionCompleted;
        
        /// <remarks/>
        public event GetLockCompletedEventHandler GetLockCompleted;
        
        /// <remarks/>
        public event ReleaseLockCompletedEventHandler ReleaseLockCompleted;
        
        /// <remarks/>
        public event GetLockStatusCompletedEventHandler GetLockStatusCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetServiceDescription", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetServiceDescription() {
            object[] results = this.Invoke("GetServiceDescription", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetServiceDescriptionAsync() {
            this.GetServiceDescriptionAsync(null);
        }
        
        /// <remarks/>
        public void GetServiceDescriptionAsync(object userState) {
            if ((this.GetServiceDescriptionOperationCompleted == null)) {
                this.GetServiceDescriptionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServiceDescriptionOperationCompleted);
            }
            this.InvokeAsync("GetServiceDescription", new object[0], this.GetServiceDescriptionOperationCompleted, userState);
        }
        
        private void OnGetServiceDescriptionOperationCompleted(object arg) {
            if ((this.GetServiceDescriptionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServiceDescriptionCompleted(this, new GetServiceDescriptionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLock", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetLock(string lockToken, WhoObject whoWantsLock, System.DateTime absoluteExpiration, out WhoObject whoHasLock, out string error) {
            object[] results = this.Invoke("GetLock", new object[] {
                        lockToken,
                        whoWantsLock,
                        absoluteExpiration});
            whoHasLock = ((WhoObject)(results[1]));
            error = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void GetLockAsync(string lockToken, WhoObject whoWantsLock, System.DateTime absoluteExpiration) {
            this.GetLockAsync(lockToken, whoWantsLock, absoluteExpiration, null);
        }
        
        /// <remarks/>
        public void GetLockAsync(string lockToken, WhoObject whoWantsLock, System.DateTime absoluteExpiration, object userState) {
            if ((this.GetLockOperationCompleted == null)) {
                this.GetLockOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLockOperationCompleted);
            }
            this.InvokeAsync("GetLock", new object[] {
                        lockToken,
                        whoWantsLock,
                        absoluteExpiration}, this.GetLockOperationCompleted, userState);
        }
        
        private void OnGetLockOperationCompleted(object arg) {
            if ((this.GetLockCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLockCompleted(this, new GetLockCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReleaseLock", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReleaseLock(string lockToken, WhoObject whoIsReleasingLock, out string error) {
            object[] results = this.Invoke("ReleaseLock", new object[] {
                        lockToken,
                        whoIsReleasingLock});
            error = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void ReleaseLockAsync(string lockToken, WhoObject whoIsReleasingLock) {
            this.ReleaseLockAsync(lockToken, whoIsReleasingLock, null);
        }
        
        /// <remarks/>
        public void ReleaseLockAsync(string lockToken, WhoObject whoIsReleasingLock, object userState) {
            if ((this.ReleaseLockOperationCompleted == null)) {
                this.ReleaseLockOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReleaseLockOperationCompleted);
            }
            this.InvokeAsync("ReleaseLock", new object[] {
                        lockToken,
                        whoIsReleasingLock}, this.ReleaseLockOperationCompleted, userState);
        }
        
        private void OnReleaseLockOperationCompleted(object arg) {
            if ((this.ReleaseLockCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReleaseLockCompleted(this, new ReleaseLockCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLockStatus", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetLockStatus(string lockToken, out WhoObject whoHasLock, out System.DateTime whenLocked, out System.DateTime whenExpires, out string error) {
            object[] results = this.Invoke("GetLockStatus", new object[] {
                        lockToken});
            whoHasLock = ((WhoObject)(results[1]));
            whenLocked = ((System.DateTime)(results[2]));
            whenExpires = ((System.DateTime)(results[3]));
            error = ((string)(results[4]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void GetLockStatusAsync(string lockToken) {
            this.GetLockStatusAsync(lockToken, null);
        }
        
        /// <remarks/>
        public void GetLockStatusAsync(string lockToken, object userState) {
            if ((this.GetLockStatusOperationCompleted == null)) {
                this.GetLockStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLockStatusOperationCompleted);
            }
            this.InvokeAsync("GetLockStatus", new object[] {
                        lockToken}, this.GetLockStatusOperationCompleted, userState);
        }
        
        private void OnGetLockStatusOperationCompleted(object arg) {
            if ((this.GetLockStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLockStatusCompleted(this, new GetLockStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class WhoObject {
        
        private string sessionIDField;
        
        private string userNameField;
        
        private int userIDField;
        
        private string computerNameField;
        
        /// <remarks/>
        public string SessionID {
            get {
                return this.sessionIDField;
            }
            set {
                this.sessionIDField = value;
            }
        }
        
        /// <remarks/>
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        /// <remarks/>
        public int UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        /// <remarks/>
        public string ComputerName {
            get {
                return this.computerNameField;
            }
            set {
                this.computerNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetServiceDescriptionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetServiceDescriptionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
