using System;
using System.Web;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace WebAppModern
{
    // The user cookie the session falls back on: read when the session holds no user, expired on the login page.
    // The site writes no such cookie, so a session without a login has no user.
    public class CookieManager
    {
        const string UserCookie = "WebAppModernUser";

        public static readonly CookieManager Instance = new CookieManager();

        /// <summary>
        /// The cookie collection is not read, and the result is always null.
        /// </summary>
        public UserAccount LoadUser(HttpCookieCollection requestCookies)
        {
            // no page writes the user into the cookie, so there is none to load from it
            return null;
        }

        public void DeleteUser(HttpCookieCollection requestCookies, HttpCookieCollection responseCookies)
        {
            // The cookie is expired only if the browser sent one. The expiry is set a day in the
            // past so the browser drops it.
            if (requestCookies[UserCookie] != null)
            {
                responseCookies.Add(new HttpCookie(UserCookie) { Expires = DateTime.Now.AddDays(-1) });
            }
        }
    }
}
