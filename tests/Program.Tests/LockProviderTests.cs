using System;
using System.IO;
using System.Threading;
using System.Web;
using TalviTo.RunLocking;
using Xunit;

namespace Program.Tests
{
    public class LockProviderTests
    {
        static WhoObject Who(string session) =>
            new WhoObject { SessionID = session, UserName = "tech", UserID = 7, ComputerName = "pc" };

        // a site gets its own AppDomain: the web configuration it loads must not replace the test run's
        static void InSite(CrossAppDomainDelegate job)
        {
            var site = AppDomain.CreateDomain("site", null, AppDomain.CurrentDomain.SetupInformation);
            try { site.DoCallBack(job); }
            finally { AppDomain.Unload(site); }
        }

        // the web service's cache reads the site's configuration: point it at a site folder as a host would
        static LockProvider SiteService()
        {
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetTempPath());
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/Service.asmx", ""), new HttpResponse(TextWriter.Null));
            return new LockProvider();
        }

        [Fact]
        public void LockIsHeldUntilItsOwnerReleasesIt() => InSite(LockIsHeldUntilItsOwnerReleasesItInSite);

        static void LockIsHeldUntilItsOwnerReleasesItInSite()
        {
            var service = SiteService();
            string run = "Run" + Guid.NewGuid().ToString("N");
            DateTime expires = DateTime.Now.AddMinutes(5);

            Assert.False(service.GetLockStatus(run, out WhoObject holder, out DateTime when, out DateTime until, out string error));
            Assert.Equal(string.Format("'{0}' has no lock.", run), error);

            Assert.True(service.GetLock(run, Who("a"), expires, out holder, out error));
            Assert.Equal("a", holder.SessionID);
            Assert.True(service.GetLockStatus(run, out holder, out when, out until, out error));
            Assert.Equal("a", holder.SessionID);
            Assert.Equal(expires, until);
            Assert.True(service.GetLock(run, Who("a"), expires, out holder, out error));

            Assert.False(service.GetLock(run, Who("b"), expires, out holder, out error));
            Assert.Equal("a", holder.SessionID);
            Assert.Equal(string.Format("'{0}' is locked.", run), error);

            Assert.False(service.ReleaseLock(run, Who("b"), out error));
            Assert.True(service.ReleaseLock(run, Who("a"), out error));
            Assert.True(service.GetLock(run, Who("b"), expires, out holder, out error));
            Assert.Equal("b", holder.SessionID);
        }

        [Fact]
        public void OnlyOneOfTwoRequestsAtOnceForAFreeLockGetsIt() => InSite(OnlyOneOfTwoRequestsAtOnceGetsItInSite);

        static void OnlyOneOfTwoRequestsAtOnceGetsItInSite()
        {
            string run = "Run" + Guid.NewGuid().ToString("N");
            const int runs = 2000;
            int[] granted = new int[runs];
            var together = new Barrier(2);
            var requests = new Thread[2];
            for (int t = 0; t < 2; t++)
            {
                int who = t;
                requests[t] = new Thread(() =>
                {
                    var service = SiteService();
                    for (int i = 0; i < runs; i++)
                    {
                        together.SignalAndWait();
                        if (service.GetLock(run + i, Who("s" + who), DateTime.Now.AddMinutes(5), out WhoObject holder, out string error))
                            Interlocked.Increment(ref granted[i]);
                    }
                });
                requests[t].Start();
            }
            foreach (var request in requests)
                request.Join();
            Assert.True(Array.TrueForAll(granted, g => g == 1), "a lock went to both requests or to neither");
        }

        [Fact]
        public void LockRequestWithoutTokenOrOwnerIsRefused()
        {
            var service = new LockProvider();
            Assert.False(service.GetLock("", Who("a"), DateTime.Now, out WhoObject holder, out string error));
            Assert.Equal("lockToken cannot be null or empty.", error);
            Assert.False(service.ReleaseLock("Run1", null, out error));
            Assert.Equal("whoIsReleasingLock cannot be null.", error);
        }
    }
}
