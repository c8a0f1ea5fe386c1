/*
 * Carries one monitored bottle's state as a data contract: run and volume counts with their limits
 * and alert levels, days since replacement against a lifetime limit, the instrument's clock, and
 * linked bottle type, instrument and barcode records. No member here computes anything, so each
 * value is only what the sender set.
 */
using System;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
	/// <summary>
    /// Brief summary of file intent/contents:
    /// Contains the BottleMonitor class definition and properties
	/// </summary>		
    [DataContract]
    public partial class BottleMonitor
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int RunsLeft { get; set; }
        
        [DataMember]
        public int RunsLimit { get; set; }

        [DataMember]
        public int RunsAlertLimit { get; set; }
        
        [DataMember]
        public float VolumeLeft { get; set; }
        
        [DataMember]
        public float VolumeLimit { get; set; }
        
        [DataMember]
        public float VolumeAlert { get; set; }

        /// <summary>
        /// Sent as a plain flag; this class never applies it.
        /// </summary>
        [DataMember]
        public bool OverrideSensorFailure { get; set; }
        
        [DataMember]
        public int DaysSinceReplaced { get; set; }
        
        [DataMember]
        public int LifeTimeDaysLimit { get; set; }

        [DataMember]
        public DateTime InstrumentTime { get; set; }

        [DataMember]
        public BottleTypeInfo BottleTypeInfo { get; set; }

        [DataMember]
        public Instrument InstrumentInfo { get; set; }

        /// <summary>
        /// Not derived from the counters or limits above; the sender sets it.
        /// </summary>
        [DataMember]
        public bool IsAlert { get; set; }

        [DataMember]
        public Barcode BarcodeInfo { get; set; }
    }
}
