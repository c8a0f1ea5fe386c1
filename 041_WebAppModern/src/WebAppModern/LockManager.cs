using System;
using WebAppModern.LockWebService;

namespace WebAppModern
{
    // Locks a run set for the session that edits or deletes it, through the lock provider web service
    // (LockProvider, 047; its address is the WebAppModern_LockWebService_LockProvider setting).
    public class LockManager
    {
        public static readonly LockManager Instance = new LockManager();

        // how long a lock holds when its session does not release it
        const int LockMinutes = 30;

        public bool GetRunSetLock(string runName, string sessionID, out string whoHasLock, out string whenLocked, out string error)
        {
            whoHasLock = null;
            whenLocked = null;
            using (var provider = new LockProvider())
            {
                WhoObject holder;
                bool locked = provider.GetLock(runName, Who(sessionID), DateTime.Now.AddMinutes(LockMinutes), out holder, out error);
                if (!locked && holder != null)
                {
                    DateTime when, expires;
                    string statusError;
                    whoHasLock = holder.UserName;
                    // the provider answers true while the lock is held (false: no lock)
                    if (provider.GetLockStatus(runName, out holder, out when, out expires, out statusError))
                        whenLocked = when.ToString();
                }
                return locked;
            }
        }

        public bool ReleaseRunSetLock(string runName, string sessionID, out string error)
        {
            using (var provider = new LockProvider())
                return provider.ReleaseLock(runName, Who(sessionID), out error);
        }

        static WhoObject Who(string sessionID)
        {
            var user = UserSession.Current.User;
            return new WhoObject { SessionID = sessionID, UserName = user == null ? null : user.Name, UserID = user == null ? 0 : user.ID,
                ComputerName = Environment.MachineName };
        }
    }
}
