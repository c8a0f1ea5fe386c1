using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Brief summary of file contents/intent:
    /// Contains the Barcode class, defined as a single property or set of properties. Because barcodes are unique
    /// properties are accessed like single properties.
    /// </summary>	
    [DataContract]
    public class Barcode
    {
        // One line describing the parsed barcode, for the log
        public string LogMessage()
        {
            // A null Code, Version, LotNumber or SerialNumber prints as empty text, and IsValid
            // prints its enum member name. IsExpired is a stored flag and is not computed from
            // ExpirationDate, and ExpirationMonth and ExpirationYear are kept apart from that
            // date. The line therefore shows whatever was set for each field.
            return string.Format("Barcode '{0}': type={1}, product={2}, version={3}, lot={4}, serial={5}, expires={6:yyyy-MM-dd}, expired={7}, valid={8}",
                Code, DisposableType, ProductCode, Version, LotNumber, SerialNumber, ExpirationDate, IsExpired, IsValid);
        }

        // ID property
        [DataMember]
        public int ID { get; set; }

        // Code property
        [DataMember]
        public string Code { get; set; }

        // DisposableType property
        [DataMember]
        public ConsumableClassType DisposableType { get; set; }

        // ProductCode property
        [DataMember]
        public int ProductCode { get; set; }

        // Version property
        [DataMember]
        public string Version { get; set; }

        // LotNumber property
        [DataMember]
        public string LotNumber { get; set; }

        // SerialNumber property
        [DataMember]
        public string SerialNumber { get; set; }

        // ExpirationMonth property
        [DataMember]
        public string ExpirationMonth { get; set; }

        // ExpirationYear property
        [DataMember]
        public string ExpirationYear { get; set; }

        // ExpirationDate property
        [DataMember]
        public DateTime ExpirationDate { get; set; }

        //IsExpired property
        [DataMember]
        public bool IsExpired { get; set; }

        //IsValid property
        [DataMember]
        public ValidateBarcodeType IsValid { get; set; }
    }
}
