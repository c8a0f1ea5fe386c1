namespace TalviTo.Updater.Core.InstallEngine
{
    /// <summary>
    /// Creates a MSI installer.
    /// </summary>
    internal class InstallEngineFactory
    {
        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns></returns>
        internal static IInstallEngine Create()
        {
            // Always an MSI engine; callers see only IInstallEngine.
            return new MsiInstallEngine();
        }
    }
}
