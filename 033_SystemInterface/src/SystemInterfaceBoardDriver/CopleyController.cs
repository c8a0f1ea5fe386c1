using System.Collections.Generic;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Enums for specifies output controller device
    /// </summary>
    public enum COPLEY_DEVICE
    {
        /// <summary>
        /// The values 0 to 7 follow the order of the controllers. AsyncResponse.Errors maps the
        /// eight Copley disable codes onto these members.
        /// </summary>
        STAGE_X = 0,     // First copley over all, X
        STAGE_Y,         // Second copley overall, Y
        MAGNET_1,        // Third copley overall, MAGNET_1
        MAGNET_2,        // Fourth copley overall, MAGNET_2
        BUFFER_PUMP,     // Fifth coplay overall, BUFFER_PUMP
        IMMOBILIZE,      // Sixth copley overall, IMMOBILIZE
        FILTER_WHEEL,    // Seventh copley overall, FILER_WHEEL
        DICHROIC,         // Only valid for the Nano-D, represent the the last copley overall
        // names the stage and pump code (012, 018) uses
        COPLEY_DEVICE_X = STAGE_X,
        COPLEY_DEVICE_Y = STAGE_Y,
        COPLEY_0 = BUFFER_PUMP,
        COPLEY_1 = IMMOBILIZE,
        FilterWheel = FILTER_WHEEL
    };

    /// <summary>
    /// It receives the full device list each time AsyncResponse.Errors is assigned, and an empty
    /// list when no Copley code is present.
    /// </summary>
    public interface ICopleyErrorsInterface
    {
        void SetCopleyErrors(List<COPLEY_DEVICE> copleyErrorsIn);
    }
}
