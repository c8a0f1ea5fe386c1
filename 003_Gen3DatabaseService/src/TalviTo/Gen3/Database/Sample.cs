using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // Class containing all Sample data
    [DataContract, Serializable]
    public partial class Sample
    {
        // a new sample's scan settings are filled in field by field (GuiClientControl.CreateQuickRunTemplate)
        public Sample() { ScanInfo = new ScanTypeInfo(); }

        // The ID of the Sample
        [DataMember]
        public int ID { get; set; }
        
        // The name of the Sample         
        [DataMember]
        public string Name { get; set; }

        // The comments for the Sample
        [DataMember]
        public string Comments { get; set; }

        // The total number of Field Of Views being compared
        [DataMember]
        public int FovCount { get; set; }

        // The current status (not a fixed state)
        [DataMember]
        public StatusClassType CurrentStatus { get; set; }
        
        // The current status ID (not a fixed state)
        [DataMember]
        public int CurrentStatusID { get; set; }

        // the Lane in a 12x Run that the Sample is stored on
        [DataMember]
        public int LaneID { get; set; }

        /// <summary>
        /// Whether the Sample is Active. This is a bit value represented by an int. 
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
     
        // UserAccount property
        [DataMember]
        public UserAccount UserInfo { get; set; }

        // Run property
        [DataMember]
        public Run RunInfo { get; set; }

        // CodeSetInfo property
        [DataMember]
        public CodeSet CodeSetInfo { get; set; }

        [DataMember]
        public Consumable CodesetConsumble { get; set; }

        // Array of SampleAttribute objects (filled in by User)
        [DataMember]
        public SampleAttribute[] Attributes { get; set; }
               
        // Status info
        [DataMember]
        public StatusType StatusInfo { get; set; }

        // Scan info
        [DataMember]
        public ScanTypeInfo ScanInfo { get; set; }

    }
}
