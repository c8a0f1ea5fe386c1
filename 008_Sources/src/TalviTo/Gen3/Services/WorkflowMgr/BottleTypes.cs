using TalviTo.Gen3.Services;

namespace TalviTo.Gen3.Services.WorkflowMgr
{
    /// <summary>
    /// Identifies the type of reagent bottle(s).
    /// 
    /// None = no bottles.
    /// All = all the bottles.
    /// Waste = waste bottle.
    /// Cleaning = cleaning bottle.
    /// Elution = elution bottle.
    /// Immobilization = immobilization bottle.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "BottleType", Namespace = "http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Instrument")]
    public enum BottleType : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Waste = 2,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cleaning = 3,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Elution = 4,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Immobilization = 5,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismBuffer,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismCartridge,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismReporter,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XtraPrismBuffer
    }

}
