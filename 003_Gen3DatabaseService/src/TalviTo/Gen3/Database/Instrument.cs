using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    // Class containing all the Instrument data
    [DataContract, Serializable]
    public class Instrument
    {
        [DataMember]
        public int ID { get; set; }

        // The name of the Instrument
        [DataMember]
        public string Name { get; set; }

        // whether the instrument is alive and running
        [DataMember]
        public int Active { get; set; }

        // The date of item creation
        [DataMember]
        public DateTime CreatedDate { get; set; }

        // The date of last update
        [DataMember]
        public DateTime UpdatedDate { get; set; }

        // Instrument Type Info property
        [DataMember]
        public InstrumentType InstrumentTypeInfo { get; set; }

        //serial number
        [DataMember]
        public string SerialNumber { get; set; }

        internal void CopyShallow(Instrument source)
        {
            Name = source.Name; 
            Active = source.Active;
            CreatedDate = source.CreatedDate;
            ID = source.ID;
            UpdatedDate = source.UpdatedDate;
            SerialNumber = source.SerialNumber;
        }

        internal bool CopyShallow(Instrument source, bool bMatchingIDsOnly)
        {
            if (ID == source.ID || !bMatchingIDsOnly)
            {
                CopyShallow(source);
                return true; 
            }

            return false;
        }

    }
}
