using System;
using System.Threading.Tasks;

namespace TalviTo.Updater.Core.TransferEngine
{
    /// <summary>
    /// The overload without a hash does no verification in the shown engines. The index and count
    /// only feed progress reports.
    /// </summary>
    internal interface ITransferEngine
    {
        /// <summary>
        /// Transfer from source to destination.
        /// </summary>
        Task TransferAsync(string sourceLocation, string destinationLocation, IProgress<TransferTaskProgressArgs> progressCallback, int patchNum, int totalPatches);

        /// <summary>
        /// Transfer from source to destination and validated with sha256Hash.
        /// </summary>
        Task TransferAsync(string source, string localDest, string sha256hash, IProgress<TransferTaskProgressArgs> progressCallback,int taskIndex,int taskCount);
    }
}
