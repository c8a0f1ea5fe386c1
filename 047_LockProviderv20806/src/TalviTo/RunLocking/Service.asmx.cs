/*
 * Hands out named locks kept in the ASP.NET application cache, so several web or instrument
 * clients can share a resource. GetLock stores a LockObject under the token with an absolute
 * expiration, which lets the cache drop a forgotten lock by itself. ReleaseLock removes the entry
 * only for its owner, and GetLockStatus reads it back. All three methods share Context.Cache and
 * identify owners through WhoObject.Equals, which compares four fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;

namespace TalviTo.RunLocking
{
    /// <summary>
    /// Lock Provider Web Service.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class LockProvider : System.Web.Services.WebService
    {
        /// <summary>
        /// Static, so one monitor is shared by every service instance in the application domain.
        /// </summary>
        private static readonly object cacheSync = new object();

        [WebMethod]
        public string GetServiceDescription()
        {
            return "This service provides a friendly lock mechanism for managing shared resources across web and instrument applications.";
        }

        [WebMethod]
        public bool GetLock(string lockToken, WhoObject whoWantsLock, DateTime absoluteExpiration, out WhoObject whoHasLock, out string error)
        {
            whoHasLock = null;
            error = "";

            if (string.IsNullOrEmpty(lockToken))
            {
                error = "lockToken cannot be null or empty.";
                return false;
            }

            if (whoWantsLock == null)
            {
                error = "whoWantsLock cannot be null.";
                return false;
            }

            bool retVal;
            // the check and the insert as one step: of two requests for a free token only one gets the lock
            lock (cacheSync)
            {
                // Null both when the token was never locked and when its entry has expired and
                // been removed by the cache.
                LockObject lockObject = (LockObject)Context.Cache[lockToken];

                if (lockObject == null)
                {
                    lockObject = new LockObject(whoWantsLock, DateTime.Now, absoluteExpiration);
                    // No dependency and no sliding window, so the entry disappears at
                    // absoluteExpiration however often it is read.
                    Context.Cache.Insert(lockToken, lockObject, null, absoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);
                    retVal = true;
                    whoHasLock = whoWantsLock;
                }
                else
                {
                    // A repeat request by the owner succeeds but leaves WhenLocked and the
                    // expiration unchanged.
                    if (lockObject.WhoHasLock.Equals(whoWantsLock))
                        retVal = true;
                    else
                    {
                        retVal = false;
                        error = String.Format("'{0}' is locked.", lockToken);
                    }

                    // Set whether or not the caller is the owner, so a refused caller learns who
                    // holds the lock.
                    whoHasLock = lockObject.WhoHasLock;
                }
            }

            return retVal;
        }

        [WebMethod]
        public bool ReleaseLock(string lockToken, WhoObject whoIsReleasingLock, out string error)
        {
            error = "";

            if (string.IsNullOrEmpty(lockToken))
            {
                error = "lockToken cannot be null or empty.";
                return false;
            }

            if (whoIsReleasingLock == null)
            {
                error = "whoIsReleasingLock cannot be null.";
                return false;
            }

            bool retVal;
            // Read without taking cacheSync.
            LockObject lockObject = (LockObject)Context.Cache[lockToken];

            if (lockObject != null)
            {
                if (lockObject.WhoHasLock.Equals(whoIsReleasingLock))
                {
                    Context.Cache.Remove(lockToken);
                    retVal = true;
                }
                else
                {
                    retVal = false;
                    error = "whoIsReleasing is not the owner of this lock.";
                }
            }
            else
            {
                retVal = true; // just return true since there is nothing in the cache anyway.
            }

            return retVal;
        }

        [WebMethod]
        public bool GetLockStatus(string lockToken, out WhoObject whoHasLock, out DateTime whenLocked, out DateTime whenExpires, out string error)
        {
            whoHasLock = null;
            whenLocked = DateTime.MaxValue;
            whenExpires = DateTime.MinValue;
            error = "";

            if (string.IsNullOrEmpty(lockToken))
            {
                error = "lockToken cannot be null or empty.";
                return false;
            }

            LockObject lockObject = (LockObject)Context.Cache[lockToken];

            if (lockObject != null)
            {
                whoHasLock = lockObject.WhoHasLock;
                whenLocked = lockObject.WhenLocked;
                whenExpires = lockObject.WhenExpires;
                return true;
            }
            else
            {
                error =  String.Format("'{0}' has no lock.", lockToken);
                return false;
            }
        }

        /// <summary>
        /// The value stored in the cache for each token: the owner, DateTime.Now when it was taken,
        /// and the expiration passed to GetLock.
        /// </summary>
        [Serializable]
        class LockObject
        {
            private WhoObject whoHasLock;
            private DateTime whenLocked = DateTime.MaxValue;
            private DateTime whenExpires = DateTime.MinValue;

            public LockObject(){}

            public LockObject(WhoObject whoHasLock, DateTime whenLocked, DateTime whenExpires)
            {
                this.whoHasLock = whoHasLock;
                this.whenLocked = whenLocked;
                this.whenExpires = whenExpires;
            }

            public WhoObject WhoHasLock
            {
                get { return whoHasLock; }
                set { whoHasLock = value; }
            }

            public DateTime WhenLocked
            {
                get { return whenLocked; }
                set { whenLocked = value; }
            }

            public DateTime WhenExpires
            {
                get { return whenExpires; }
                set { whenExpires = value; }
            }
        }
    }

    [Serializable]
    public class WhoObject
    {
        private string sessionID = "";
        private string userName = "";
        private int userId = -1;
        private string computerName = "";

        public WhoObject() { }

        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public int UserID
        {
            get { return userId; }
            set { userId = value; }
        }
        public string ComputerName
        {
            get { return computerName; }
            set { computerName = value; }
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals, so the cache and collections don't use
        /// it. The string comparisons are ordinal and case-sensitive. A null argument, or a string
        /// field set to null, throws a NullReferenceException.
        /// </summary>
        public bool Equals(WhoObject whoObject)
        {
            bool retVal = this.sessionID.Equals(whoObject.sessionID)
                          && this.userName.Equals(whoObject.userName)
                          && this.userId.Equals(whoObject.userId)
                          && this.computerName.Equals(whoObject.computerName);
            return retVal;
        }
    }
}
