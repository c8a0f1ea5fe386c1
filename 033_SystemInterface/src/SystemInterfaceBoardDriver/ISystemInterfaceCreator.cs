/*
 * Factory abstraction that yields an ISystemInterface without callers naming a concrete driver
 * type.
 */
namespace SystemInterfaceBoardDriver
{
    public interface ISystemInterfaceCreator
    {
        ISystemInterface Create();
    }
}
