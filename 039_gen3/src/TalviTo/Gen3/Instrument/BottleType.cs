/*
 * Selects the bottle that the service's bottle-state and barcode operations act on, exchanged over
 * WCF.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
	public enum BottleType
	{
		[EnumMember]
		None,
        [EnumMember]
		All,
		[EnumMember]
		Waste,
		[EnumMember]
		Cleaning,
        [EnumMember]
        Elution,
        [EnumMember]
        Immobilization
	}
}
