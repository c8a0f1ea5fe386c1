using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Database
{
    // Holds information about an Assay including data attributes captured with it
    [DataContract, Serializable]
    public class Assay
    {
        // The ID of the Assay
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int IVD { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Version and the card bounds are strings, so any comparison between them is textual
        /// unless the caller parses them: "10" sorts before "9" as text.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string VersionCardLower { get; set; }

        [DataMember]
        public string VersionCardUpper { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Whether the Assay is Active. This is a bit value represented by an int. 
        /// The meta-data does not know about bit properties
        /// </summary>
        [DataMember]
        public int Active { get; set; }

        [DataMember]
        public string RunCreationURL { get; set; }

        /// <summary>
        /// Both arrays are null on a new Assay, and can be null after deserialization when the
        /// sender left them unset. Check them before iterating.
        /// </summary>
        [DataMember]
        public PostHybProtocol[] PostHybProtocols { get; set; }

        [DataMember]
        public AssayAttribute[] Attributes { get; set; }
    }
}
