using System;

namespace nCounterHW.Shared.Types
{
    public enum CLAMP_STATE
    {
        DISENGAGED,
        ENGAGED,
        MOVING_UP,
        MOVING_DOWN,
        ERROR
    };

    /// <summary>
    /// Several names share one value, so two of them can't both be case labels in one switch, and
    /// ToString may print any of the aliases.
    /// </summary>
    public enum BOTTLE_TYPE
    {
        Waste,
        Buffer,
        Cleaning,
        Immobilize,
        // names the bottle manager (023) uses: EtOH is the cleaning bottle, bleach the third chamber
        BOTTLE_TYPE_WASTE = Waste,
        BOTTLE_TYPE_BUFFER = Buffer,
        BOTTLE_TYPE_ETOH = Cleaning,
        BOTTLE_TYPE_BLEACH = Immobilize,
        WASTE = Waste,
        WASH = Buffer,
        ELUTION = Cleaning,
        IMMOB = Immobilize,
        BOTTLE_TYPE_WELLION = Buffer, // the service tool's (026) name for the bottle it reads
        Invalid = -1 // no hardware bottle (Helpers.MapBottleType)
    };
}
