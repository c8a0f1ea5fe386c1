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

    public enum BOTTLE_TYPE
    {
        Waste,
        Buffer,
        Cleaning,
        Immobilize
    };
}
