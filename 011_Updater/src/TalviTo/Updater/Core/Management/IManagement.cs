using System.Threading.Tasks;
using TalviTo.Updater.Core.Types;

namespace TalviTo.Updater.Core.Management
{
    /// <summary>
    /// Supplies patch definitions and each patch's local cache path; callers can only read the
    /// patch status.
    /// </summary>
    internal interface IManagement
    {
        /// <summary>
        /// Gets available updates
        /// </summary>
        Task<PatchDefinition> GetAvailableUpdatesAsync();

        /// <summary>
        /// Get Patch Local File Location.
        /// </summary>
        string GetPatchLocalCacheLocation(IUpdaterItem patch);

        PatchStatus CurrentPatchStatus { get;}
    }
}
