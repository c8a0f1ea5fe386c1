namespace TalviTo.Gen3.Services.WorkflowMgr
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="MobileServiceConfiguration", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public class MobileServiceConfiguration : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsEnabledField;
    
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool PublishStatusField;
    
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool PushNotificationsField;
    
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServerPasswordField;
    
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
    
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    
        [DataMemberAttribute()]
        public bool IsEnabled {
            get {
                return this.IsEnabledField;
            }
            set {
                if ((this.IsEnabledField.Equals(value) != true)) {
                    this.IsEnabledField = value;
                    this.RaisePropertyChanged("IsEnabled");
                }
            }
        }

        [DataMemberAttribute()]
        public bool PublishStatus {
            get {
                return this.PublishStatusField;
            }
            set {
                if ((this.PublishStatusField.Equals(value) != true)) {
                    this.PublishStatusField = value;
                    this.RaisePropertyChanged("PublishStatus");
                }
            }
        }

        [DataMemberAttribute()]
        public bool PushNotifications {
            get {
                return this.PushNotificationsField;
            }
            set {
                if ((this.PushNotificationsField.Equals(value) != true)) {
                    this.PushNotificationsField = value;
                    this.RaisePropertyChanged("PushNotifications");
                }
            }
        }
    
        [DataMemberAttribute()]
        public string ServerPassword {
            get {
                return this.ServerPasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.ServerPasswordField, value) != true)) {
                    this.ServerPasswordField = value;
                    this.RaisePropertyChanged("ServerPassword");
                }
            }
        }
    
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler1 = this.PropertyChangedEvent;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler2;
                do {
                    PropertyChangedEventHandler2 = PropertyChangedEventHandler1;
                    System.ComponentModel.PropertyChangedEventHandler replacementValue = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEventHandler2, value)));
                    PropertyChangedEventHandler1 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, replacementValue, PropertyChangedEventHandler2);
                }
                while ((object.ReferenceEquals(PropertyChangedEventHandler1, PropertyChangedEventHandler2) != true));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler1 = this.PropertyChangedEvent;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler2;
                do {
                    PropertyChangedEventHandler2 = PropertyChangedEventHandler1;
                    System.ComponentModel.PropertyChangedEventHandler replacementValue = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEventHandler2, value)));
                    PropertyChangedEventHandler1 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, replacementValue, PropertyChangedEventHandler2);
                }
                while ((object.ReferenceEquals(PropertyChangedEventHandler1, PropertyChangedEventHandler2) != true));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
