using System;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
    // Class containing all Sample Attributes data - the user entered Attributes ONLY
    [DataContract, Serializable]
    public class SampleAttribute
    {
        // The ID of the Sample Attribute (not the SampleAttributeID of the filled in Attributes)
        [DataMember]
        public int ID { get; set; }

        // The Sample ID that this applies to- note that this will be ignored on Writes to the database
        // make a group of sampleAttributes and applies then to a group of samples in the database through a CodeSet to avoid extra calls
        [DataMember]
        public int SampleID { get; set; }

        // This is the specific value stored by the user (more data data type info is in the Attribute Info)
        [DataMember]
        public string Value { get; set; }

        // This attribute information
        [DataMember]
        public AssayAttribute AttributeInfo { get; set; }
    }


    // Class to hold all the information about a particular File Attachment to a sample
    [DataContract]
    public class FileTypeInfo
    {
        // the ID of the sample file type in the database
        [DataMember]
        public int ID { get; set; }

        // the type of the sample (csv, txt, etc)
        [DataMember]
        public FileType Type { get; set; }

        // the human readable description of the file type
        [DataMember]
        public string Description { get; set; }
    }


    // Class to hold all the information about a particular File Attachment to a sample
    [DataContract]
    public class SampleFile
    {
        // the ID of the sample file attachment
        [DataMember]
        public int ID { get; set; }

        // the filepath stored in the database
        [DataMember]
        public string Filepath { get; set; }

        // the name stored in the database for the file
        [DataMember]
        public string Name { get; set; }

        // created date of the record
        [DataMember]
        public DateTime CreatedDate { get; set; }

        // The Sample this sample is attached to
        [DataMember]
        public int SampleID { get; set; }

        // the Codeset that this is associated with
        [DataMember]
        public int CodesetID { get; set; }

        // the document id in the Codeset Resource database
        [DataMember]
        public int DocumentID { get; set; }

        // the type
        [DataMember]
        public FileTypeInfo TypeInfo { get; set; }

        // the stream of data
        [DataMember]
        public byte[] DataStream { get; set; }
    }
}
