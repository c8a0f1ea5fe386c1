using System;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
    // Class to hold the information about a file attached to a Run
    [DataContract]
    public class RunFile
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Filepath { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        // The Run this file is attached to
        [DataMember]
        public int RunID { get; set; }

        [DataMember]
        public int DocumentID { get; set; }

        [DataMember]
        public FileTypeInfo TypeInfo { get; set; }

        [DataMember]
        public byte[] DataStream { get; set; }
    }

    // Row of the RunTypes lookup table
    [DataContract, Serializable]
    public class RunTypeInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public RunType Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the StatusTypes lookup table
    [DataContract, Serializable]
    public class StatusType
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public StatusClassType Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the ConsumableTypes lookup table
    [DataContract, Serializable]
    public class ConsumableType
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public ConsumableClassType DisposableType { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int ProductCode { get; set; }
    }

    // Status of a run as a whole (Run.ParentStatus)
    [DataContract]
    public enum ParentStatusEnum
    {
        [EnumMember]
        IN_PROGRESS = 0,
        [EnumMember]
        COMPLETE = 1,
        [EnumMember]
        ERROR = 2,
        [EnumMember]
        CREATED = 3,
        [EnumMember]
        SERVICE = 4,
        [EnumMember]
        ABORTED = 5,
        [EnumMember]
        ReadyForSamples,
        // the web site's fix-RLF states (CreateRunSet ?fix): a run whose RLF or FOV count is to be set again
        [EnumMember]
        NoFOV,
        [EnumMember]
        RLFNotFound
    }

    // Row of the ScanTypes lookup table
    [DataContract, Serializable]
    public class ScanTypeInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ScanType Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the BottleTypes lookup table
    [DataContract]
    public class BottleTypeInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public BottleClassType Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the ScriptTypes lookup table
    [DataContract]
    public class ScriptTypeInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the AlertTypes lookup table
    [DataContract, Serializable]
    public class AlertType
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    // Row of the InstrumentTypes lookup table
    [DataContract, Serializable]
    public class InstrumentType
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public InstrumentClassType HardwareType { get; set; }
    }

    // An attribute the user fills in for the samples of an assay
    [DataContract, Serializable]
    public class AssayAttribute
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int AssayID { get; set; }

        [DataMember]
        public AssayAttributeValue[] AttributeValues { get; set; }
    }

    // One allowed value of an assay attribute
    [DataContract, Serializable]
    public class AssayAttributeValue
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string DisplayValue { get; set; }
    }
}
