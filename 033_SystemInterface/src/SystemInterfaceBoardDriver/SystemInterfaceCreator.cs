/*
 * Create constructs nothing new and returns the object held by SystemInterface.Instance.
 */
namespace SystemInterfaceBoardDriver
{
  public class SystemInterfaceCreator : ISystemInterfaceCreator
  {
    public ISystemInterface Create()
    {
      return SystemInterface.Instance;
    }
  }
}
