using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // Class containing all Run data
    [DataContract, Serializable]
    public partial class Run
    {
        /// <summary>
        /// Leaves PostHybInfo null. BuildSqlCmdInsertRun accepts a null PostHybInfo and stores a
        /// NULL ScriptGroupID.
        /// </summary>
        public Run()
        {
        }

        // A new run of the given name (the GUI's quick run), its post-hyb protocol to be filled in
        public Run(string name)
        {
            Name = name;
            // The protocol starts with no ProtocolScript. Until one with a non-zero ID is set, the
            // run is inserted with a NULL ScriptGroupID.
            PostHybInfo = new PostHybProtocol();
        }

        // The ID of the Run
        [DataMember]
        public int ID { get; set; }

        // The name of the Run
        [DataMember]
        public string Name { get; set; }

        // Comments entered for the Run
        [DataMember]
        public string Comments { get; set; }

        /// <summary>
        /// Whether the Run is Active. This is a bit value represented by an int. 
        /// The meta-data does not know about bit properties
        /// </summary>
        [DataMember]
        public int Active { get; set; }

        // The date of item creation
        [DataMember]
        public DateTime CreatedDate { get; set; }

        // The date of last update
        [DataMember]
        public DateTime UpdatedDate { get; set; }

        // The status of the run as a whole (ready for samples, in progress, complete ...)
        [DataMember]
        public ParentStatusEnum ParentStatus { get; set; }

        // The Status of the run
        [DataMember]
        public StatusClassType Status { get; set; }
        
        //The run status ID
        [DataMember]
        public int StatusID { get; set; }

        // the notification progress XML
        [DataMember]
        public string NotificationProgress { get; set; }

        // The notification report XML
        [DataMember]
        public string NotificationReport { get; set; }
       
        // UserAccount property
        [DataMember]
        public UserAccount UserInfo { get; set; }

        // Array of Sample objects
        [DataMember]
        public Sample[] SampleList { get; set; }
  
        // CardInfo property (optional)
        [DataMember]
        public Consumable CardInfo { get; set; }
	
        // The user who started the Run
        [DataMember]
        public string InitiatedByUser { get; set; }
	
        // InstrumentInfo property (optional)
        [DataMember]
        public Instrument InstrumentInfo { get; set; }

        // CleaningInfo property (optional)
        [DataMember]
        public Consumable CleaningInfo { get; set; }

        // ElutionInfo property (optional)
        [DataMember]
        public Consumable ElutionInfo { get; set; }

        // ImmobilizationInfo property (optional)
        [DataMember]
        public Consumable ImmobilizationInfo { get; set; }

        // PostHybInfo property (optional)
        [DataMember]
        public PostHybProtocol PostHybInfo { get; set; }

        // Status Info property (optional)
        [DataMember]
        public StatusType StatusInfo { get; set; }

        // Project Info property (optional)
        [DataMember]
        public Project ProjectInfo { get; set; }

        // Sample Count property       
        [DataMember]
        public int SampleCount { get; set; }
       
        // Run Type ID property
        [DataMember]
        public int RunTypeID { get; set; }

        // Run Type Info property
        [DataMember]
        public RunTypeInfo RunType { get; set; }
    }
}
