// Stand-in for CMO.Boards: only the board device the camera code powers.
namespace CMO.Boards
{
    // Channel numbers as the system interface board counts them (SystemInterfaceBoardDriver.DEVICES).
    public enum DEVICES
    {
        Camera = 3
    }
}
