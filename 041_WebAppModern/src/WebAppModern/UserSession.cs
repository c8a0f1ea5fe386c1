/*
 * Keeps one UserSession per ASP.NET session, holding the signed-in UserAccount and a set of
 * permission flags. Login in UserList fills both. Each request reaches the object through Current,
 * which creates it on first use.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TalviTo.Gen3.Services.SampleTrackingMgr;


namespace WebAppModern
{
    /// <summary>
    /// Every flag starts false. Login sets Administor from AccountManager.HasAdministratorAccess.
    /// </summary>
    public class UserSessionPermissions
    {
        public bool Administor { get; set; }
        public bool CreateRun { get; set; }
        public bool RunPostHyb { get; set; }
        public bool AccessData { get; set; }

        public UserSessionPermissions()
        {
            this.Administor = false;
            this.CreateRun = false;
            this.RunPostHyb = false;
            this.AccessData = false;
        }
    }

    // Reusable across pages; one instance is kept per session.
    public class UserSession
    {
        private UserAccount user;
        private UserSessionPermissions permissions;

        /// <summary>
        /// The constructor is private, so instances come only from Current.
        /// </summary>
        private UserSession()
        {
            this.permissions = new UserSessionPermissions();
        }

        public static UserSession Current
        {
            get
            {
                UserSession session = (UserSession)HttpContext.Current.Session["__UserSession__"];
                if (session == null)
                {
                    session = new UserSession();
                    HttpContext.Current.Session["__UserSession__"] = session;
                }
                return session;
            }
        }

        public UserSessionPermissions Permissions
        {
            get { return permissions; }
            set { permissions = value; }
        }

        public UserAccount User
        {
            get
            {
                // While no user is assigned, each read tries the request cookies again. A null
                // from CookieManager is therefore retried on the next access rather than kept.
                if (this.user == null)
                    this.user = CookieManager.Instance.LoadUser(HttpContext.Current.Request.Cookies);
                return user;
            }

            set { this.user = value; }
        }
    }
}
