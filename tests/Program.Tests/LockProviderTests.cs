using System;
using System.IO;
using System.Web;
using TalviTo.RunLocking;
using Xunit;

namespace Program.Tests
{
    public class LockProviderTests
    {
        /// <summary>
        /// Owners built here differ only by session ID, and the holder checks below compare only
        /// SessionID.
        /// </summary>
        static WhoObject Who(string session) =>
            new WhoObject { SessionID = session, UserName = "tech", UserID = 7, ComputerName = "pc" };

        [Fact]
        public void LockIsHeldUntilItsOwnerReleasesIt()
        {
            // a site gets its own AppDomain: the web configuration it loads must not replace the test run's
            var site = AppDomain.CreateDomain("site", null, AppDomain.CurrentDomain.SetupInformation);
            try { site.DoCallBack(LockIsHeldUntilItsOwnerReleasesItInSite); }
            finally { AppDomain.Unload(site); }
        }

        static void LockIsHeldUntilItsOwnerReleasesItInSite()
        {
            // the web service's cache reads the site's configuration: point it at a site folder as a host would
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetTempPath());
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/Service.asmx", ""), new HttpResponse(TextWriter.Null));
            var service = new LockProvider();
            // A new run name on each run, so a lock left in the cache by an earlier run cannot
            // make the first GetLock fail.
            string run = "Run" + Guid.NewGuid().ToString("N");
            DateTime expires = DateTime.Now.AddMinutes(5);

            Assert.True(service.GetLock(run, Who("a"), expires, out WhoObject holder, out string error));
            Assert.Equal("a", holder.SessionID);
            // A repeated request from the session that holds the lock still succeeds.
            Assert.True(service.GetLock(run, Who("a"), expires, out holder, out error));

            // Another session is refused, is told who holds the lock, and gets an error built from
            // the run name.
            Assert.False(service.GetLock(run, Who("b"), expires, out holder, out error));
            Assert.Equal("a", holder.SessionID);
            Assert.Equal(string.Format("'{0}' is locked.", run), error);

            // A release from a session that does not hold the lock fails and leaves it with "a",
            // so "b" gets the lock only after "a" releases it.
            Assert.False(service.ReleaseLock(run, Who("b"), out error));
            Assert.True(service.ReleaseLock(run, Who("a"), out error));
            Assert.True(service.GetLock(run, Who("b"), expires, out holder, out error));
            Assert.Equal("b", holder.SessionID);
        }

        [Fact]
        public void LockRequestWithoutTokenOrOwnerIsRefused()
        {
            // No site domain or HttpContext is set up here, so both refusals have to come from the
            // argument checks alone.
            var service = new LockProvider();
            Assert.False(service.GetLock("", Who("a"), DateTime.Now, out WhoObject holder, out string error));
            Assert.Equal("lockToken cannot be null or empty.", error);
            Assert.False(service.ReleaseLock("Run1", null, out error));
            Assert.Equal("whoIsReleasingLock cannot be null.", error);
        }
    }
}
