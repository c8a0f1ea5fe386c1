/*
 * Clamp motion commands; explicit values pin each member's underlying integer code.
 */
namespace SystemInterfaceBoardDriver.Tasks
{
    public enum ClampMotionRequest
    {
        Stop = 0,
        Up = 1,
        Down = 2,
    }
}
