/*
 * Two WCF data-contract enums for the workflow service. ProcessType lists instrument processes
 * from registration through shutdown. UserActionType lists user prompts and error conditions. Both
 * are serialized by member name, while their numeric values matter only to code that casts them.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public enum ProcessType
    {
        [EnumMember]
        None,
        [EnumMember]
        Registered,
        [EnumMember]
        PostHyb,
        [EnumMember]
        Scan,
        [EnumMember]
        Analyze,
        [EnumMember]
        Startup,
        [EnumMember]
        ReadBarcode,
        [EnumMember]
        OpenDrawer,
        [EnumMember]
        CloseDrawer,
        [EnumMember]
        CloseDrawerReadBarcode,
        [EnumMember]
        ServiceProtocol,
        [EnumMember]
        SystemResetScript,
        [EnumMember]
        PressureScript,
        [EnumMember]
        Shutdown,
    }

    [DataContract]
    public enum UserActionType
    {
        [EnumMember]
        None,
        [EnumMember]
        InsertCard,
        [EnumMember]
        RemoveSticker,
        [EnumMember]
        Error_JamSensor_OnOpen,
        [EnumMember]
        Error_JamSensor_OnClose,
        [EnumMember]
        Error_HardwareInitialization,
        [EnumMember]
        AddSticker,
        [EnumMember]
        StickerCheckLimitReached,
        [EnumMember]
        BarcodeNotRead,
        [EnumMember]
        CardNotDetected,
        [EnumMember]
        Error_BarcodeRead,
        [EnumMember]
        Error_Drawer_OnOpen,
        [EnumMember]
        Error_Drawer_OnClose,
        [EnumMember]
        Error_Clamp,
        [EnumMember]
        Error_Pump,
        /// <summary>
        /// Explicit values jump to 98 and 99 after the implicit sequence 0 to 14. New members added
        /// before this point take the next implicit numbers without shifting these two.
        /// </summary>
        [EnumMember]
        Error_Hardware = 98,
        [EnumMember]
        Other = 99
    }
}
