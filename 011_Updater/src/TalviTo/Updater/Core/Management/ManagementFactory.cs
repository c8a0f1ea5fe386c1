/*
 * Chooses the IManagement source: HttpManagement when UpdaterConfig's UpdateLocation starts with
 * "http", otherwise the removable-media Management, with two further methods that force either
 * one.
 */
using TalviTo.Updater.Core.Configuration;

namespace TalviTo.Updater.Core.Management
{
    internal class ManagementFactory
    {
        internal static IManagement Create()
        {
            if (UpdaterConfig.Instance.UpdateLocation.StartsWith("http"))
            {
                return new HttpManagement();
            }
            else
                return new Management();
        }

        internal static IManagement CreateHttp()
        {
            return new HttpManagement();
        }

        internal static IManagement CreateLocal()
        {
            return new Management();
        }
    }
}
