using System.Collections.Generic;
using System.Linq;

namespace TalviTo.Gen3.Database
{
    // Members the workflow service (039 ServiceControl, 038 EmailManager) uses on the contracts.
    public partial class Run
    {
        // the cartridge of the run, set by ServiceControl and read by EmailManager (not sent over the wire)
        public string CartridgeID { get; set; }

        // CurrentProcess and ParentStatusStr, which 039 InstrumentMobileService reads too, stand in WebFields.cs
    }

    public partial class ScriptGroup
    {
        /// <summary>
        /// This constructor is declared explicitly because adding the copy constructor removes the
        /// implicit parameterless one.
        /// </summary>
        public ScriptGroup()
        {
        }

        // A copy whose values can be adjusted without touching the original
        public ScriptGroup(ScriptGroup sg)
        {
            // Every public property is copied by reference, so each needs a setter or SetValue
            // throws. Reference-type values other than BottleMetaData stay shared with sg.
            foreach (var p in typeof(ScriptGroup).GetProperties())
            {
                p.SetValue(this, p.GetValue(sg));
            }
            if (sg.BottleMetaData != null)
            {
                // This gives the copy its own dictionary, so its volumes can change without
                // affecting sg.
                BottleMetaData = new Dictionary<BottleClassType, float>(sg.BottleMetaData);
            }
        }

        // The bottle volumes of the script group, for the run log
        public string GetVolumes()
        {
            // Example output: "ScriptGroup=Prime: Waste=1.5mL, Elution=2mL". The numbers use the
            // current culture's format.
            if (BottleMetaData == null) return string.Format("ScriptGroup={0}: no volumes", Name);
            return string.Format("ScriptGroup={0}: {1}", Name,
                string.Join(", ", BottleMetaData.Select(v => string.Format("{0}={1}mL", v.Key, v.Value))));
        }
    }
}
