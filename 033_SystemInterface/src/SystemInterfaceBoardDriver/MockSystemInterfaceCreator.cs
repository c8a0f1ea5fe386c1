/*
 * Returns the one shared MockSystemInterface singleton on each Create call, never a new object.
 */
namespace SystemInterfaceBoardDriver
{
    using System.Diagnostics.CodeAnalysis;

    public class MockSystemInterfaceCreator : ISystemInterfaceCreator
    {
        public ISystemInterface Create()
        {
            return MockSystemInterface.Instance;
        }
    }
}
