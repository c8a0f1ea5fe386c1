using System;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
	/// <summary>
    /// Brief summary of file intent/contents.
    /// Provides the structure of the Consumable type, which holds information about different types of cartridge
    ///	consumables (e.g. wash blocks, elution buffers, etc).  They are tracked by ID and barcode in the database.
    /// </summary>	
    [DataContract, Serializable]
    public partial class Consumable
    {
        // ID property
        [DataMember]
        public int ID { get; set; }

        // Barcode property
        [DataMember]
        public string Barcode { get; set; }

        // ConsumableType information
        [DataMember]
        public ConsumableType TypeInfo { get; set; }

        // RunName property
        [DataMember]
        public string RunName { get; set; }

        // CreatedDate property
        [DataMember]
        public DateTime CreatedDate { get; set; }

        // UpdatedDate property
        [DataMember]
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// This attribute sits above the comment line and still applies to InstrumentInfo, because
        /// a comment does not break the binding.
        /// </summary>
        [DataMember]

        //InstrumentInfo property
        public Instrument InstrumentInfo { get; set; }

        /// <summary>
        /// TypeInfo and InstrumentInfo are not copied, so this object keeps its own values for
        /// them.
        /// </summary>
        internal void CopyShallow(Consumable source)
        {
            Barcode = source.Barcode;
            CreatedDate = source.CreatedDate;
            ID = source.ID;
            RunName = source.RunName;
            UpdatedDate = source.UpdatedDate;
        }

        /// <summary>
        /// Copies when the IDs match or when bMatchingIDsOnly is false, and reports whether it
        /// copied. A null source throws.
        /// </summary>
        internal bool CopyShallow(Consumable source, bool bMatchingIDsOnly)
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
