using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // Results of a query for Runs based on the RunQueryFilter contents 
    [DataContract]
    public class RunQueryResults
    {
        // The total number of records in the query (before filtering on pages)
        [DataMember]
        public int TotalRecords { get; set; }
        
        // Array of individual Run objects
        [DataMember]
        public Run[] Runs { get; set; }
    }
}
