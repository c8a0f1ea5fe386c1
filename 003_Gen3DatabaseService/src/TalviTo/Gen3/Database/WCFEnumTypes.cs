/*
 * Enumerations used by the database layer. All of them except AccountObjectType and BarcodeType
 * carry [DataContract] with [EnumMember] on every member, so WCF's data contract serializer
 * includes those members by name. Members without an explicit value take the previous value plus
 * one, so inserting a member ahead of them changes their numbers.
 */
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Has no serialization attributes and no zero member; its values start at 1, so
    /// default(AccountObjectType) is 0 and matches no name.
    /// </summary>
    public enum AccountObjectType
    {
        User = 1,
        Role = 2,
        Privilege = 3,
        Assay = 4
    }

	[DataContract]
	public enum BottleClassType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		All = 1,
		[EnumMember]
		Waste = 2,
		[EnumMember]
		Cleaning = 3,
		[EnumMember]
		Elution = 4,
		[EnumMember]
		Immobilization = 5,
		[EnumMember]
		Reagents = 6,
		[EnumMember]
		SampleBottle = 7,
		[EnumMember]
		EthanolBottle = 8,
		[EnumMember]
		BleachBottle = 9,
		[EnumMember]
		PrimeBottle = 10,
		/// <summary>
		/// Implicit value 11; the members after it continue up to XtraPrismBuffer = 19.
		/// </summary>
		[EnumMember]
		CYCLECLEANING,
		[EnumMember]
		MiddlePrismBuffer,
		[EnumMember]
		MiddlePrismCartridge,
		[EnumMember]
		MiddlePrismReporter,
		[EnumMember]
		RCC,
		[EnumMember]
		SingleScan,
		[EnumMember]
		StandardSample,
		[EnumMember]
		Wash,
		[EnumMember]
		XtraPrismBuffer
	}

	/// <summary>
	/// Only two explicit values, 13 and 14; like AccountObjectType, it has no zero member and no
	/// contract attributes.
	/// </summary>
	public enum BarcodeType
	{
        Bottle = 13,
        Card = 14,
	}


	[DataContract]
	public enum ConsumableClassType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		All = 1,
		[EnumMember]
		CodeSetKit = 2,
		[EnumMember]
		Card = 3,
		[EnumMember]
		Cleaning = 4,
		[EnumMember]
		Elution = 5,
		[EnumMember]
		Immobilization = 6,
		[EnumMember]
		EthanolBottleRefBarcode = 7,
		[EnumMember]
		BleachBottleRefBarcode = 8,
		[EnumMember]
		PrimeBottleRefBarcode = 9,
		/// <summary>
		/// Cartridge, CartridgeInitial and Disposable take 10, 11 and 12.
		/// </summary>
		[EnumMember]
		Cartridge,
		[EnumMember]
		CartridgeInitial,
		[EnumMember]
		Disposable
	}

	[DataContract]
	public enum DateFilterType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		All = 1,
		[EnumMember]
		MostRecent = 2,
		[EnumMember]
		Oldest = 3,
		[EnumMember]
		ProcessTime = 4,
		[EnumMember]
		CREATED = 5,
		/// <summary>
		/// ByUploaded follows CREATED and is 6.
		/// </summary>
		[EnumMember]
		ByUploaded
	}

    [DataContract]
    public enum ActiveFilterType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        All = 1,
        [EnumMember]
        ActiveOnly = 2,
        [EnumMember]
        InActiveOnly = 3
    }

	[DataContract]
	public enum AssayFilterType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		All = 1,
		[EnumMember]
		IVD = 2,
        [EnumMember]
		RUO = 3,
		/// <summary>
		/// Base and HybAndAssayOnly take 4 and 5.
		/// </summary>
		[EnumMember]
		Base,
		[EnumMember]
		HybAndAssayOnly
	}

	[DataContract]
	public enum FileType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		MTX = 1,
		[EnumMember]
		RCC = 2,
		[EnumMember]
		LOG = 3,
		[EnumMember]
		PDF = 4,
		[EnumMember]
		XML = 5,
		[EnumMember]
		RLF = 6,
		[EnumMember]
		ALF = 7,
        [EnumMember]
        XAML = 8,
        [EnumMember]
        ZIP = 9,
        [EnumMember]
        RunArchive = 10,
        [EnumMember]
        IvdDataFileDat = 11,
        /// <summary>
        /// ALL is set to 99, so CSV and GeneralArchive after it become 100 and 101.
        /// </summary>
        [EnumMember]
        ALL = 99,
		[EnumMember]
		CSV,
		[EnumMember]
		GeneralArchive
    }

    [DataContract]
    public enum ConfigurationType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        ImagerConfigFile = 1,
        [EnumMember]
        SystemConfigFile = 2,
        [EnumMember]
        APFConfigFile = 3,
        [EnumMember]
        SPFDefaultFile = 4,
        [EnumMember]
        SPFMaxFile = 5,
        [EnumMember]
        WorkflowConfigFile = 6,
        [EnumMember]
        ClassFactoryConfigFile = 7,
        [EnumMember]
        AnalyzerLibConfigFile = 8,
        [EnumMember]
        MicroFluidicsLibConfigFile = 9,
        [EnumMember]
        SystemLibConfigFileConfigFile = 10,
        [EnumMember]
        SystemInterfaceBoardDriverConfigFile = 11
    }
}
