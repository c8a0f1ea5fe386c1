using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // Information used to query a set of Run data
    [DataContract]
    public class RunQueryFilter
    {
        // For each page, the records per page to return from the available query
        [DataMember]
        public int RecordsPerPage { get; set; }
        
        // For the recordset of runs,  the filter of which record page number the runs are on (example: Page 1, Page 2, etc)
        [DataMember]
        public int CurrentPageNumber { get; set; }

        // For the recordset of runs, how to sort them
        [DataMember]
        public RunSortFields SortType { get; set; }
        
        // For the recordet of runs, is the sort order descending or not
        [DataMember]
        public bool SortDescending { get; set; }

        // Filter for the Text The query will pattern match the Run name and/or comments for this text.
        [DataMember]
        public string RunTextFilter { get; set; }
        
        // Filter for the Status
        [DataMember]
        public RunStatusFilters StatusFilter { get; set; }
        
        // Filter for the beginning range of dates for Runs to query against
        [DataMember]
        public DateTime DateFromFilter { get; set; }

        // Filter for the ending range of dates for Runs to query against
        [DataMember]
        public DateTime DateToFilter { get; set; }

        // Filter for the RunType
        [DataMember]
        public RunType RunTypeFilter { get; set; }

        // Filter for the Codeset (might be a valid null value to query against nothing)
        [DataMember]
        public int CodeSetIDFilter { get; set; }
     
    }
}
