namespace TalviTo.Gen3.Services.WorkflowMgr
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Threading;

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="RunProcessTime", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public class RunProcessTime : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [OptionalFieldAttribute()]
        private int CurrentPostHybPercentField;

        [OptionalFieldAttribute()]
        private int CurrentScanPercentField;

        [OptionalFieldAttribute()]
        private int CurrentSystemResetPercentField;

        [OptionalFieldAttribute()]
        private System.DateTime EstimatedTimeCompleteField;

        [OptionalFieldAttribute()]
        private int PercentCompleteField;

        [OptionalFieldAttribute()]
        private System.TimeSpan TimeRemainingField;

        [OptionalFieldAttribute()]
        private int TotalPostHybPercentField;

        [OptionalFieldAttribute()]
        private int TotalScanPercentField;

        [OptionalFieldAttribute()]
        private int TotalSystemResetPercentField;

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
        public int CurrentPostHybPercent {
            get {
                return this.CurrentPostHybPercentField;
            }
            set {
                if ((this.CurrentPostHybPercentField.Equals(value) != true)) {
                    this.CurrentPostHybPercentField = value;
                    this.RaisePropertyChanged("CurrentPostHybPercent");
                }
            }
        }

        [DataMemberAttribute()]
        public int CurrentScanPercent {
            get {
                return this.CurrentScanPercentField;
            }
            set {
                if ((this.CurrentScanPercentField.Equals(value) != true)) {
                    this.CurrentScanPercentField = value;
                    this.RaisePropertyChanged("CurrentScanPercent");
                }
            }
        }

        [DataMemberAttribute()]
        public int CurrentSystemResetPercent {
            get {
                return this.CurrentSystemResetPercentField;
            }
            set {
                if ((this.CurrentSystemResetPercentField.Equals(value) != true)) {
                    this.CurrentSystemResetPercentField = value;
                    this.RaisePropertyChanged("CurrentSystemResetPercent");
                }
            }
        }

        [DataMemberAttribute()]
        public System.DateTime EstimatedTimeComplete {
            get {
                return this.EstimatedTimeCompleteField;
            }
            set {
                if ((this.EstimatedTimeCompleteField.Equals(value) != true)) {
                    this.EstimatedTimeCompleteField = value;
                    this.RaisePropertyChanged("EstimatedTimeComplete");
                }
            }
        }

        [DataMemberAttribute()]
        public int PercentComplete {
            get {
                return this.PercentCompleteField;
            }
            set {
                if ((this.PercentCompleteField.Equals(value) != true)) {
                    this.PercentCompleteField = value;
                    this.RaisePropertyChanged("PercentComplete");
                }
            }
        }

        [DataMemberAttribute()]
        public System.TimeSpan TimeRemaining {
            get {
                return this.TimeRemainingField;
            }
            set {
                if ((this.TimeRemainingField.Equals(value) != true)) {
                    this.TimeRemainingField = value;
                    this.RaisePropertyChanged("TimeRemaining");
                }
            }
        }

        [DataMemberAttribute()]
        public int TotalPostHybPercent {
            get {
                return this.TotalPostHybPercentField;
            }
            set {
                if ((this.TotalPostHybPercentField.Equals(value) != true)) {
                    this.TotalPostHybPercentField = value;
                    this.RaisePropertyChanged("TotalPostHybPercent");
                }
            }
        }

        [DataMemberAttribute()]
        public int TotalScanPercent {
            get {
                return this.TotalScanPercentField;
            }
            set {
                if ((this.TotalScanPercentField.Equals(value) != true)) {
                    this.TotalScanPercentField = value;
                    this.RaisePropertyChanged("TotalScanPercent");
                }
            }
        }

        [DataMemberAttribute()]
        public int TotalSystemResetPercent {
            get {
                return this.TotalSystemResetPercentField;
            }
            set {
                if ((this.TotalSystemResetPercentField.Equals(value) != true)) {
                    this.TotalSystemResetPercentField = value;
                    this.RaisePropertyChanged("TotalSystemResetPercent");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler1 = this.PropertyChangedEvent;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler2;
                do {
                    PropertyChangedEventHandler2 = PropertyChangedEventHandler1;
                    PropertyChangedEventHandler replacementValue = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEventHandler2, value)));
                    PropertyChangedEventHandler1 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, replacementValue, PropertyChangedEventHandler2);
                }
                while ((object.ReferenceEquals(PropertyChangedEventHandler1, PropertyChangedEventHandler2) != true));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler1 = this.PropertyChangedEvent;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler2;
                do {
                    PropertyChangedEventHandler2 = PropertyChangedEventHandler1;
                    PropertyChangedEventHandler replacementValue = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEventHandler2, value)));
                    PropertyChangedEventHandler1 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, replacementValue, PropertyChangedEventHandler2);
                }
                while ((object.ReferenceEquals(PropertyChangedEventHandler1, PropertyChangedEventHandler2) != true));
            }
        }

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public RunProcessTime() { }

        public RunProcessTime(RunProcessTime input)
        {
            this.CurrentPostHybPercent = input.CurrentPostHybPercent;
            this.CurrentScanPercent = input.CurrentScanPercent;
            this.CurrentSystemResetPercent = input.CurrentSystemResetPercent;
            this.EstimatedTimeComplete = input.EstimatedTimeComplete;
            this.PercentComplete = input.PercentComplete;
            this.TimeRemaining = input.TimeRemaining;
            this.TotalPostHybPercent = input.TotalPostHybPercent;
            this.TotalScanPercent = input.TotalScanPercent;
            this.TotalSystemResetPercent = input.TotalSystemResetPercent;
        }
    }
}
