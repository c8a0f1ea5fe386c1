using System;
using System.Web;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace TalviTo.Gen3.Services.SampleTrackingMgr {
    using TalviTo.Gen3.Database;
	//-----------------------------------------------------------------------------
	// System User Accounts
	//  - User information is contained in the class, together with the user's
	//    role, alerts and privileges.

	[Serializable]
	[DataContract(Name="UserAccount", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	public partial class UserAccount : IExtensibleDataObject, INotifyPropertyChanged
	{
		//===================================================================
		// Data Contract members
		[NonSerialized]
		private ExtensionDataObject extensionDataField;
		[OptionalField]
		private int ActiveField;
		[OptionalField]
		private Alert[] AlertsField;
		[OptionalField]
		private DateTime CreatedDateField;
		[OptionalField]
		private string DisplayNameField;
		[OptionalField]
		private string EmailField;
		[OptionalField]
		private int IDField;
		[OptionalField]
		private string NameField;
		[OptionalField]
		private string PasswordField;
		[OptionalField]
		private Privilege[] PrivilegesField;
		[OptionalField]
		private Role RoleInfoField;
		[OptionalField]
		private DateTime UpdatedDateField;
		//-------------------------------------------------------------------
		// ID - this cannot be changed on the client
		private int originalUserId;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return extensionDataField; }
			set { extensionDataField = value; }
		}

		[DataMember]
		public int Active {
			get { return ActiveField; }
			set {
				if (!ActiveField.Equals(value)) {
					ActiveField = value;
					RaisePropertyChanged("Active");
				}
			}
		}

		[DataMember]
		public Alert[] Alerts {
			get { return AlertsField; }
			set {
				if (!object.ReferenceEquals(AlertsField, value)) {
					AlertsField = value;
					RaisePropertyChanged("Alerts");
				}
			}
		}

		[DataMember]
		public DateTime CreatedDate {
			get { return CreatedDateField; }
			set {
				if (!CreatedDateField.Equals(value)) {
					CreatedDateField = value;
					RaisePropertyChanged("CreatedDate");
				}
			}
		}

		[DataMember]
		public string DisplayName {
			get { return DisplayNameField; }
			set {
				if (!object.ReferenceEquals(DisplayNameField, value)) {
					DisplayNameField = value;
					RaisePropertyChanged("DisplayName");
				}
			}
		}

		[DataMember]
		public string Email {
			get { return EmailField; }
			set {
				if (!object.ReferenceEquals(EmailField, value)) {
					EmailField = value;
					RaisePropertyChanged("Email");
				}
			}
		}

		[DataMember]
		public int ID {
			get { return IDField; }
			set {
				if (!IDField.Equals(value)) {
					IDField = value;
					RaisePropertyChanged("ID");
				}
			}
		}

		[DataMember]
		public string Name {
			get { return NameField; }
			set {
				if (!object.ReferenceEquals(NameField, value)) {
					NameField = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		[DataMember]
		public string Password {
			get { return PasswordField; }
			set {
				if (!object.ReferenceEquals(PasswordField, value)) {
					PasswordField = value;
					RaisePropertyChanged("Password");
				}
			}
		}

		[DataMember]
		public Privilege[] Privileges {
			get { return PrivilegesField; }
			set {
				if (!object.ReferenceEquals(PrivilegesField, value)) {
					PrivilegesField = value;
					RaisePropertyChanged("Privileges");
				}
			}
		}

		[DataMember]
		public Role RoleInfo {
			get { return RoleInfoField; }
			set {
				if (!object.ReferenceEquals(RoleInfoField, value)) {
					RoleInfoField = value;
					RaisePropertyChanged("RoleInfo");
				}
			}
		}

		[DataMember]
		public DateTime UpdatedDate {
			get { return UpdatedDateField; }
			set {
				if (!UpdatedDateField.Equals(value)) {
					UpdatedDateField = value;
					RaisePropertyChanged("UpdatedDate");
				}
			}
		}

		// Property Changed event
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		//-------------------------------------------------------------------
		// Constructors
		public UserAccount() { 
			Active = 1; // default is active
			RoleInfo = new Role();
		}
		public UserAccount(string name) { 
			Active = 1;
			Name = name;
			RoleInfo = new Role();
		}
		public UserAccount(string name, string role) { 
			Active = 1;
			Name = name;
			RoleInfo = new Role(role);
		}
		//-------------------------------------------------------------------
		// Copy Constructor
		public UserAccount(UserAccount input) {
			originalUserId = input.originalUserId;
			this.ID = input.ID;
			this.Name = input.Name;
            this.Password = input.Password;
			this.Email = input.Email;
            this.Active = input.Active;
            this.CreatedDate = input.CreatedDate;
            this.UpdatedDate = input.UpdatedDate;
			this.DisplayName = input.DisplayName;
			this.Alerts = input.Alerts;
			this.Privileges = input.Privileges;
			this.RoleInfo = new Role(input.RoleInfo);
		}
		// Remember the ID of the deserialized object
		// <param name="Context">Stores the context for this serialization</param>
		// <seealso cref="Serialized">Used to ensure the ID is not changed</seealso>
		[OnDeserialized]
		public void Deserialized(StreamingContext context) { 
			originalUserId = this.ID;
		}

		// Validate the object when the user is serialized
		// <param name="Context">Stores the context for this serialization</param>
		// <remarks>
		// The ID cannot be changed
		// </remarks>
		[OnSerialized]
		public void Serialized(StreamingContext context) {
			if(this.ID != originalUserId) {
				throw new InvalidOperationException("UserAccount ID should not be changed on the client.");
			}
		}

		public string URLEncodedName { get { return HttpUtility.UrlEncode(this.Name); } }
		public string ActiveStr {
			get { 
				if (this.Active == 1)
					return "Yes"; 
				else
					return "No"; 
			}
		}
	}

	//-----------------------------------------------------------------------------
	// ROLE
	[Serializable]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="Role", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
	public partial class Role : IExtensibleDataObject, INotifyPropertyChanged
	{
		//===================================================================
		// Data Contract members
		[NonSerialized]
		private ExtensionDataObject extensionDataField;
		[OptionalField]
		private int ActiveField;
		[OptionalField]
		private string DescriptionField;
		[OptionalField]
		private int IDField;
		[OptionalField]
		private string NameField;
		[OptionalField]
		private Privilege[] PrivilegesField;
		[OptionalField]
		private RoleClassType RoleTypeField;
		//-------------------------------------------------------------------
		// ID - this cannot be changed on the client
		private int originalRoleId;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return extensionDataField; }
			set { extensionDataField = value; }
		}

		[DataMember]
		public int Active {
			get { return ActiveField; }
			set {
				if (!ActiveField.Equals(value)) {
					ActiveField = value;
					RaisePropertyChanged("Active");
				}
			}
		}

		[DataMember]
		public string Description {
			get { return DescriptionField; }
			set {
				if (!object.ReferenceEquals(DescriptionField, value)) {
					DescriptionField = value;
					RaisePropertyChanged("Description");
				}
			}
		}

		[DataMember]
		public int ID {
			get { return IDField; }
			set {
				if (!IDField.Equals(value)) {
					IDField = value;
					RaisePropertyChanged("ID");
				}
			}
		}

		[DataMember]
		public string Name {
			get { return NameField; }
			set {
				if (!object.ReferenceEquals(NameField, value)) {
					NameField = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		[DataMember]
		public Privilege[] Privileges {
			get { return PrivilegesField; }
			set {
				if (!object.ReferenceEquals(PrivilegesField, value)) {
					PrivilegesField = value;
					RaisePropertyChanged("Privileges");
				}
			}
		}

		[DataMember]
		public RoleClassType RoleType {
			get { return RoleTypeField; }
			set {
				if (!RoleTypeField.Equals(value)) {
					RoleTypeField = value;
					RaisePropertyChanged("RoleType");
				}
			}
		}

		// Property Changed event
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		//-------------------------------------------------------------------
		// Constructors
		public Role() { 

		}
		public Role(string name) { 
			Name = name;
		}
		//-------------------------------------------------------------------
		// Copy Constructor
		public Role(Role input) {
			originalRoleId = input.originalRoleId;
			this.ID = input.ID;
			this.Name = input.Name;
			this.Description = input.Description;
			this.RoleType = input.RoleType;
			this.Active = input.Active;
			this.Privileges = input.Privileges;
		}

		// Remember the ID of the deserialized object
		// <param name="Context">Stores the context for this serialization</param>
		// <seealso cref="Serialized">Used to ensure the ID is not changed</seealso>
		[OnDeserialized]
		public void Deserialized(StreamingContext context) { 
			originalRoleId = this.ID;
		}

		// Validate the object when the user is serialized
		// <param name="Context">Stores the context for this serialization</param>
		// <remarks>
		// The ID cannot be changed
		// </remarks>
		[OnSerialized]
		public void Serialized(StreamingContext context) {
			if(this.ID != originalRoleId) {
				throw new InvalidOperationException("Role ID should not be changed on the client.");
			}
		}
	}

	//-----------------------------------------------------------------------------
	// ALERT
	[Serializable]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="Alert", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
	public class Alert : IExtensibleDataObject, INotifyPropertyChanged
	{
		//===================================================================
		// Data Contract members
		[NonSerialized]
		private ExtensionDataObject extensionDataField;
		[OptionalField]
		private string DescriptionField;
		[OptionalField]
		private int IDField;
		[OptionalField]
		private string NameField;
		[OptionalField]
		private AlertType TypeInfoField;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return extensionDataField; }
			set { extensionDataField = value; }
		}

		[DataMember]
		public string Description {
			get { return DescriptionField; }
			set {
				if (!object.ReferenceEquals(DescriptionField, value)) {
					DescriptionField = value;
					RaisePropertyChanged("Description");
				}
			}
		}

		[DataMember]
		public int ID {
			get { return IDField; }
			set {
				if (!IDField.Equals(value)) {
					IDField = value;
					RaisePropertyChanged("ID");
				}
			}
		}

		[DataMember]
		public string Name {
			get { return NameField; }
			set {
				if (!object.ReferenceEquals(NameField, value)) {
					NameField = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		[DataMember]
		public AlertType TypeInfo {
			get { return TypeInfoField; }
			set {
				if (!object.ReferenceEquals(TypeInfoField, value)) {
					TypeInfoField = value;
					RaisePropertyChanged("TypeInfo");
				}
			}
		}

		//-------------------------------------------------------------------
		// Property Changed event
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		//-------------------------------------------------------------------
		// Constructors
		public Alert() { }
	}
	//-----------------------------------------------------------------------------
	// PRIVILEGE
	//  - The Privilege includes information about the assay
	[Serializable]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="Privilege", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
	public class Privilege : IExtensibleDataObject, INotifyPropertyChanged
	{
		//===================================================================
		// Data Contract members
		[NonSerialized]
		private ExtensionDataObject extensionDataField;
		[OptionalField]
		private int ActiveField;
		[OptionalField]
		private int AssayIDField;
		[OptionalField]
		private string DescriptionField;
		[OptionalField]
		private int IDField;
		[OptionalField]
		private string NameField;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return extensionDataField; }
			set { extensionDataField = value; }
		}

		[DataMember]
		public int Active {
			get { return ActiveField; }
			set {
				if (!ActiveField.Equals(value)) {
					ActiveField = value;
					RaisePropertyChanged("Active");
				}
			}
		}

		[DataMember]
		public int AssayID {
			get { return AssayIDField; }
			set {
				if (!AssayIDField.Equals(value)) {
					AssayIDField = value;
					RaisePropertyChanged("AssayID");
				}
			}
		}

		[DataMember]
		public string Description {
			get { return DescriptionField; }
			set {
				if (!object.ReferenceEquals(DescriptionField, value)) {
					DescriptionField = value;
					RaisePropertyChanged("Description");
				}
			}
		}

		[DataMember]
		public int ID {
			get { return IDField; }
			set {
				if (!IDField.Equals(value)) {
					IDField = value;
					RaisePropertyChanged("ID");
				}
			}
		}

		[DataMember]
		public string Name {
			get { return NameField; }
			set {
				if (!object.ReferenceEquals(NameField, value)) {
					NameField = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		//-------------------------------------------------------------------
		// Property Changed event
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		//-------------------------------------------------------------------
		// Constructors
		public Privilege() { }
	}
} // End namespace TalviTo.Gen3.Services.SampleTrackingMgr
