namespace TalviTo.Gen3.Services.SampleTrackingMgr {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActiveFilterType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum ActiveFilterType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActiveOnly = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InActiveOnly = 3,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AssayFilterType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum AssayFilterType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IVD = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RUO = 3,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Base,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HybAndAssayOnly
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BottleClassType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum BottleClassType : int {
        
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
        Reagents = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SampleBottle = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EthanolBottle = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BleachBottle = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrimeBottle = 10,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CYCLECLEANING,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismBuffer,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismCartridge,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MiddlePrismReporter,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RCC,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SingleScan,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StandardSample,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Wash,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XtraPrismBuffer
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConfigurationType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum ConfigurationType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImagerConfigFile = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemConfigFile = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        APFConfigFile = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SPFDefaultFile = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SPFMaxFile = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkflowConfigFile = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClassFactoryConfigFile = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnalyzerLibConfigFile = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MicroFluidicsLibConfigFile = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemLibConfigFileConfigFile = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemInterfaceBoardDriverConfigFile = 11,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConsumableClassType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum ConsumableClassType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CodeSetKit = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Card = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cleaning = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Elution = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Immobilization = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EthanolBottleRefBarcode = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BleachBottleRefBarcode = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrimeBottleRefBarcode = 9,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cartridge,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CartridgeInitial,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disposable
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DateFilterType", Namespace="http://schemas.datacontract.org/2004/07/TalviTo.Gen3.Database")]
    public enum DateFilterType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MostRecent = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Oldest = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessTime = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CREATED = 5,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ByUploaded
    }
}
