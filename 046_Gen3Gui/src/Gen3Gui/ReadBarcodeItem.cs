using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using TalviTo.Gen3.Services.WorkflowMgr;

namespace Gen3Gui
{
    /// <summary>
    /// Defines the bar code item data elements
    /// </summary>
    public class ReadBarcodeItem
    {
        /// <summary>
        /// The barcode of the cartridge
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// The result of the BarcodeScan/Workflow
        /// </summary>
        public MessageType Result { get; set; }

        /// <summary>
        /// Display the associated error message if the result is not success.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Error ID of the workflow error message
        /// </summary>
        public ErrorID ErrorID { get; set; }

        /// <summary>
        /// The type of the cartridge associated with the barcode
        /// </summary>
        public BottleType BottleType { get; set; }

        /// <summary>
        /// All information about the current cartridge
        /// </summary>
        public BottleMonitor BottleMonitorItem { get; set; }

        /// <summary>
        /// Contructor
        /// </summary>
        public ReadBarcodeItem()
        {
            // ErrorID and BottleType are not set here and keep their enum default values.
            Result = MessageType.None;
            Error = null;
            Barcode = null;
            BottleMonitorItem = null;
        }
    }
}
