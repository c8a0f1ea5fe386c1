/*
 * Service object behind IBackupMgr. One instance serves all calls, reentrantly and without a
 * synchronization context. Its constructor registers it with the BackupControl singleton so backup
 * events can be routed back here. Backup requests are forwarded to the controller, and PostEvent
 * raises BackupProgress or BackupComplete according to the event's Operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Diagnostics;

namespace TalviTo.Gen3.Services
{
    /// <summary>
    /// Single instance mode means one BackupMgr handles every session.
    /// IncludeExceptionDetailInFaults sends exception details to clients.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        UseSynchronizationContext = false)]
    public class BackupMgr : IBackupMgr
    {
        string m_Error;
        static BackupControl m_BackupController;
        bool m_Initialized;

        /// <summary>
        /// Copies the controller's initialization error so GetError can report it. Exceptions go to
        /// the Windows event log.
        /// </summary>
        public BackupMgr()
        {
            try
            {
                m_BackupController = BackupControl.Instance;
                m_BackupController.BackupMgr = this;
                m_Initialized = m_BackupController.Initialized;
                if (!m_Initialized)
                {
                    m_Error = m_BackupController.Error;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                TalviTo.Gen3.Core.Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
            }
        }

        event EventHandler<BackupArgs> m_BackupProgress;
        public event EventHandler<BackupArgs> BackupProgress 
        {
            // Lock-free subscribe and unsubscribe: read the current delegate, combine or remove,
            // and store it only if nobody changed it meanwhile, retrying otherwise.
            add { EventHandler<BackupArgs> backupProgress; EventHandler<BackupArgs> newHandler; do { backupProgress = m_BackupProgress; newHandler = (EventHandler<BackupArgs>)Delegate.Combine(backupProgress, value); } while (backupProgress != Interlocked.CompareExchange<EventHandler<BackupArgs>>(ref m_BackupProgress, newHandler, backupProgress)); }
            remove { EventHandler<BackupArgs> backupProgress; EventHandler<BackupArgs> newHandler; do { backupProgress = m_BackupProgress; newHandler = (EventHandler<BackupArgs>)Delegate.Remove(backupProgress, value); } while (backupProgress != Interlocked.CompareExchange<EventHandler<BackupArgs>>(ref m_BackupProgress, newHandler, backupProgress)); }
        }

        event EventHandler<BackupArgs> m_BackupComplete;
        public event EventHandler<BackupArgs> BackupComplete 
        {
            add { EventHandler<BackupArgs> backupComplete; EventHandler<BackupArgs> newHandler; do { backupComplete = m_BackupComplete; newHandler = (EventHandler<BackupArgs>)Delegate.Combine(backupComplete, value); } while (backupComplete != Interlocked.CompareExchange<EventHandler<BackupArgs>>(ref m_BackupComplete, newHandler, backupComplete)); }
            remove { EventHandler<BackupArgs> backupComplete; EventHandler<BackupArgs> newHandler; do { backupComplete = m_BackupComplete; newHandler = (EventHandler<BackupArgs>)Delegate.Remove(backupComplete, value); } while (backupComplete != Interlocked.CompareExchange<EventHandler<BackupArgs>>(ref m_BackupComplete, newHandler, backupComplete)); }
        }

        /// <summary>
        /// Progress events go to BackupProgress handlers, and every other operation goes to
        /// BackupComplete. Each raise passes a fresh copy with a null sender. Handlers run on the
        /// backup task's thread, and their exceptions propagate back into DoBackup.
        /// </summary>
        public void PostEvent(BackupArgs args)
        {
            EventHandler<BackupArgs> ehProgress = null;

            if (args.Operation == OperationType.Progress)
            {
                ehProgress = m_BackupProgress;
            }
            else
            {
                ehProgress = m_BackupComplete;
            }
            if (ehProgress != null)
            {
                ehProgress(null, new BackupArgs(args));
            }
        }

        public bool Initialized { get { return m_Initialized; } }

        public string GetError()
        {
            return m_Error;
        }

        /// <summary>
        /// Returns immediately; the controller runs the backup on its own task.
        /// </summary>
        public void Backup(List<string> runs)
        {
            m_BackupController.Backup(runs);
        }
    }
}
