/*
 * Describes one script group as a data contract: identity, version, active flag, dates,
 * description, package and script type links, the privilege it needs, and per-bottle-type values.
 * It holds no logic, so every member is filled in by whoever builds or deserializes it.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TalviTo.Gen3.Database
{
    // Class containing all the Script Group data
    [DataContract, Serializable]
    public partial class ScriptGroup
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public int Active { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public DateTime UpdatedDate { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int ScriptPackageID { get; set; }

        [DataMember]
        public int ScriptTypeID { get; set; }

        [DataMember]
        public string ScriptTypeName { get; set; }

        [DataMember]
        public Privilege PrivilegeInfo { get; set; }

        /// <summary>
        /// Keyed by bottle class, so a class appears at most once. This is null until a caller
        /// assigns it.
        /// </summary>
        [DataMember]
        public Dictionary<BottleClassType, float> BottleMetaData { get; set; }
    }
}
