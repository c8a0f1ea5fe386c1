/*
 * Defines the data-contract types exchanged with the workflow service: a run, with its script and
 * the script's parameters, and an event record that describes a run's progress. Every type keeps
 * unknown incoming members in ExtensionData so they are written back out again. Every data-member
 * setter raises PropertyChanged only when the stored value changes, comparing strings, arrays and
 * object members by reference and the other members with Equals. Run also pairs a deserialization
 * hook with a serialization hook: it remembers the ID it was received with, and serializing it
 * after that ID has changed throws. The copy constructors on Run and EventDataType copy only some
 * of the members.
 */
namespace TalviTo.Gen3.Services.WorkflowMgr {
    
    
    /// <summary>
    /// There are no comments for Run in the schema.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="Run", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class Run : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// ID as it stood when this Run was last deserialized. It has no DataMember attribute, so
        /// the data-contract serializer never writes it, and it stays 0 for a Run built locally.
        /// Serialized compares the current ID against it.
        /// </summary>
        private int originalId;
        
        /// <summary>
        /// Holds members found in received XML that this contract does not define, so that
        /// serializing the object again writes them back. NonSerialized keeps this field out of
        /// field-based serialization under the Serializable attribute.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets field-based deserialization accept data that lacks this field. The
        /// data-contract serializer reads and writes the value through the DataMember property
        /// below, not through the field name.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BarcodeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.ProcessType ProcessField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.Script ScriptInfoField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserField;
        
        /// <summary>
        /// ExtensionData is required by IExtensibleDataObject. Browsable(false) hides it from
        /// property grids, and unlike the data members, setting it raises no PropertyChanged.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// There are no comments for Barcode in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Barcode {
            get {
                return this.BarcodeField;
            }
            set {
                // The comparison is by reference. Assigning the same string instance does nothing,
                // but assigning a different instance with identical text still stores it and
                // raises Barcode.
                if ((object.ReferenceEquals(this.BarcodeField, value) != true)) {
                    this.BarcodeField = value;
                    this.RaisePropertyChanged("Barcode");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for ID in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                // For an int, Equals compares values, so setting ID to its current value raises
                // nothing. Changing ID after deserialization makes Serialized throw.
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Name in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                // Reference comparison, as for Barcode: a new string instance with equal text
                // still raises Name.
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Process in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.ProcessType Process {
            get {
                return this.ProcessField;
            }
            set {
                // Process is compared with Equals rather than by reference, so assigning an equal
                // value again stores nothing and raises nothing.
                if ((this.ProcessField.Equals(value) != true)) {
                    this.ProcessField = value;
                    this.RaisePropertyChanged("Process");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for ScriptInfo in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.Script ScriptInfo {
            get {
                return this.ScriptInfoField;
            }
            set {
                // Only assigning a different Script object raises ScriptInfo. Changing members of
                // the Script that is already held raises events on that Script, not here.
                if ((object.ReferenceEquals(this.ScriptInfoField, value) != true)) {
                    this.ScriptInfoField = value;
                    this.RaisePropertyChanged("ScriptInfo");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for User in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string User {
            get {
                return this.UserField;
            }
            set {
                if ((object.ReferenceEquals(this.UserField, value) != true)) {
                    this.UserField = value;
                    this.RaisePropertyChanged("User");
                }
            }
        }

        /// <summary>
        /// Runs after the serializer has filled the fields, so ID already holds the received value.
        /// For example, a Run received with ID 42 records originalId 42.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializedAttribute]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.originalId = this.ID;
        }

        /// <summary>
        /// Runs after this Run has been written out, so the exception below surfaces from the
        /// serializer call that was in progress. A Run that was never deserialized has originalId
        /// 0, so it passes only while its ID is 0.
        /// </summary>
        [global::System.Runtime.Serialization.OnSerializedAttribute]
        public void Serialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Example: originalId is 42 from deserialization, and the caller then sets ID to 43.
            // Because 43 != 42, serializing throws.
            if (this.ID != this.originalId)
            {
                throw new global::System.InvalidOperationException("Run ID should not be changed on the client.");
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Copies the event delegate into a local before testing it. A handler removed on another
        /// thread between the null check and the call therefore cannot cause a null invocation.
        /// With no subscribers, nothing happens.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        
        public Run() {
        }
        
        /// <summary>
        /// Constructors assign through the properties, but no handler can be subscribed yet, so
        /// these assignments notify no one.
        /// </summary>
        public Run(string name) {
            this.Name = name;
        }
        
        public Run(string name, string barcode) {
            this.Name = name;
            this.Barcode = barcode;
        }
        
        public Run(string name, string barcode, string user) {
            this.Name = name;
            this.Barcode = barcode;
            this.User = user;
        }
        
        /// <summary>
        /// Copies only Name and Process from input. Barcode, User, ScriptInfo and ID keep their
        /// defaults, so the copy has ID 0 and originalId 0 and passes the Serialized check. A null
        /// input throws NullReferenceException on the first member read.
        /// </summary>
        public Run(global::TalviTo.Gen3.Services.WorkflowMgr.Run input) {
            this.Name = input.Name;
            this.Process = input.Process;
        }
    }
    
    /// <summary>
    /// There are no comments for Script in the schema.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="Script", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class Script : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Like Run, Script carries an integer ID, but Script has no check on it during
        /// serialization.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter[] ParametersField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// There are no comments for ID in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                // Value comparison: setting ID to its current value raises nothing.
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Name in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                // Reference comparison: a different string instance with equal text still raises
                // Name.
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Parameters in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter[] Parameters {
            get {
                return this.ParametersField;
            }
            set {
                // The array is held by reference. Replacing an element inside the current array
                // raises nothing; only assigning a different array, or null, raises Parameters.
                if ((object.ReferenceEquals(this.ParametersField, value) != true)) {
                    this.ParametersField = value;
                    this.RaisePropertyChanged("Parameters");
                }
            }
        }

        /// <summary>
        /// These hooks are empty. Unlike Run, Script records nothing on deserialization and checks
        /// nothing after serialization.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializedAttribute]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
        }

        [global::System.Runtime.Serialization.OnSerializedAttribute]
        public void Serialized(System.Runtime.Serialization.StreamingContext context)
        {
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        
        /// <summary>
        /// Assigning 0 and null matches the field defaults, so neither setter's comparison sees a
        /// change and no notification fires. Name stays null.
        /// </summary>
        public Script() {
            this.ID = 0;
            this.Parameters = null;
        }
        
        /// <summary>
        /// Stores the caller's array itself, so later edits to that array's elements are visible
        /// through Parameters. Name is not set and stays null.
        /// </summary>
        public Script(int scriptID, global::TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter[] parameters) {
            this.ID = scriptID;
            this.Parameters = parameters;
        }
    }


    /// <summary>
    /// There are no comments for ScriptParameter in the schema.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ScriptParameter", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class ScriptParameter : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ValueField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// There are no comments for ID in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                // Value comparison: setting ID to its current value raises nothing.
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Name in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
        
        /// <summary>
        /// There are no comments for Value in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                // Value is a string and is compared by reference like the other string members, so
                // equal text in a new instance still raises Value.
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This is the only constructor. Instances are filled by the serializer or by setting ID,
        /// Name and Value afterwards, and this type has no serialization hooks.
        /// </summary>
        public ScriptParameter() {
        }
    }
    
    /// <summary>
    /// There are no comments for EventDataType in the schema.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="EventDataType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class EventDataType : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BarcodeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.ProcessType CurrentProcessField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EventMessageField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.ResultType EventResultField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool HighlightField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.RunProcessTime ProcssingTimeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RunLogFilePathField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RunNameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::TalviTo.Gen3.Services.WorkflowMgr.UserActionType UserActionField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// There are no comments for Barcode in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Barcode {
            get {
                return this.BarcodeField;
            }
            set {
                if ((object.ReferenceEquals(this.BarcodeField, value) != true)) {
                    this.BarcodeField = value;
                    this.RaisePropertyChanged("Barcode");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for CurrentProcess in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.ProcessType CurrentProcess {
            get {
                return this.CurrentProcessField;
            }
            set {
                // CurrentProcess is compared with Equals, so assigning an equal value raises
                // nothing.
                if ((this.CurrentProcessField.Equals(value) != true)) {
                    this.CurrentProcessField = value;
                    this.RaisePropertyChanged("CurrentProcess");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for EventMessage in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EventMessage {
            get {
                return this.EventMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.EventMessageField, value) != true)) {
                    this.EventMessageField = value;
                    this.RaisePropertyChanged("EventMessage");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for EventResult in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.ResultType EventResult {
            get {
                return this.EventResultField;
            }
            set {
                // EventResult is compared with Equals, like CurrentProcess.
                if ((this.EventResultField.Equals(value) != true)) {
                    this.EventResultField = value;
                    this.RaisePropertyChanged("EventResult");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Highlight in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Highlight {
            get {
                return this.HighlightField;
            }
            set {
                // bool.Equals: setting true when the value is already true raises nothing.
                if ((this.HighlightField.Equals(value) != true)) {
                    this.HighlightField = value;
                    this.RaisePropertyChanged("Highlight");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for ID in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                // EventDataType has no serialization hooks, so ID can change freely before it is
                // sent.
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for ProcssingTime in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.RunProcessTime ProcssingTime {
            // DataMember sets no Name, so the property name as spelled is the element name on the
            // wire. Renaming it changes the serialized contract.
            get {
                return this.ProcssingTimeField;
            }
            set {
                // Only assigning a different RunProcessTime object raises ProcssingTime.
                if ((object.ReferenceEquals(this.ProcssingTimeField, value) != true)) {
                    this.ProcssingTimeField = value;
                    this.RaisePropertyChanged("ProcssingTime");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for RunLogFilePath in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string RunLogFilePath {
            get {
                return this.RunLogFilePathField;
            }
            set {
                // Reference comparison: a new string with the same path text still raises
                // RunLogFilePath.
                if ((object.ReferenceEquals(this.RunLogFilePathField, value) != true)) {
                    this.RunLogFilePathField = value;
                    this.RaisePropertyChanged("RunLogFilePath");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for RunName in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string RunName {
            get {
                return this.RunNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RunNameField, value) != true)) {
                    this.RunNameField = value;
                    this.RaisePropertyChanged("RunName");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for UserAction in the schema.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::TalviTo.Gen3.Services.WorkflowMgr.UserActionType UserAction {
            get {
                return this.UserActionField;
            }
            set {
                if ((this.UserActionField.Equals(value) != true)) {
                    this.UserActionField = value;
                    this.RaisePropertyChanged("UserAction");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        
        public EventDataType() {
        }
        
        /// <summary>
        /// Copies RunName, EventMessage, EventResult, CurrentProcess and UserAction directly.
        /// Barcode, Highlight, ID and RunLogFilePath keep their defaults. ProcssingTime receives a
        /// new RunProcessTime built from input's value, so the copy does not hold input's object. A
        /// null input throws NullReferenceException on the first member read.
        /// </summary>
        public EventDataType(global::TalviTo.Gen3.Services.WorkflowMgr.EventDataType input) {
            this.RunName = input.RunName;
            this.EventMessage = input.EventMessage;
            this.EventResult = input.EventResult;
            this.CurrentProcess = input.CurrentProcess;
            this.UserAction = input.UserAction;
            this.ProcssingTime = new global::TalviTo.Gen3.Services.WorkflowMgr.RunProcessTime(input.ProcssingTime);
        }
    }
}
