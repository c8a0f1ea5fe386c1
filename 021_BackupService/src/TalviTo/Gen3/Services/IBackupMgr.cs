/*
 * Service contract that requires a session. Clients start backups one-way and receive progress and
 * completion through the duplex callback interface.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace TalviTo.Gen3.Services
{
    [ServiceContract(SessionMode= SessionMode.Required, CallbackContract=typeof(IBackupMgrCallback))]
    public interface IBackupMgr
    {
        [OperationContract]
        string GetError();

        /// <summary>
        /// One-way: the client does not wait for, or hear about, backup results through this call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Backup(List<string> runs);

    }

    public interface IBackupMgrCallback
    {
        [OperationContract(IsOneWay = true)]
        void BackupProgressUpdate(BackupArgs args);

        [OperationContract(IsOneWay = true)]
        void BackupComplete(BackupArgs args);

    }
}
