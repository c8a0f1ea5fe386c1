/*
 * Master page shared by the site's pages: it issues and checks an anti-XSRF token, sets a default
 * form button, hides the chrome on login and password pages, and exposes CSS class names that
 * highlight the tile for the current page. Page_Init sets ViewStateUserKey from a GUID cookie and
 * hooks PreLoad. PreLoad writes the token and user name to view state on a GET and compares them
 * on a postback. SelectedRun keeps a Run in view state across postbacks, and GetCurrentUserName
 * reads the session user.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;

using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace WebAppModern
{
    public partial class SiteMaster : MasterPage
    {
        /// <summary>
        /// The same name is used for the cookie that holds the token and for its view state entry.
        /// </summary>
        private const string AntiXsrfTokenKey = "__AntiXsrfToken";
        private const string AntiXsrfUserNameKey = "__AntiXsrfUserName";
        /// <summary>
        /// Token for this request; Page_Init sets it and master_Page_PreLoad compares view state
        /// against it.
        /// </summary>
        private string _antiXsrfTokenValue;        

        protected void Page_Init(object sender, EventArgs e)
        {
            // The code below helps to protect against XSRF attacks
            var requestCookie = Request.Cookies[AntiXsrfTokenKey];
            Guid requestCookieGuidValue;
            // Only a cookie whose value parses as a GUID is reused. A missing or malformed cookie
            // gets a fresh token, so the value in use is always a GUID string.
            if (requestCookie != null && Guid.TryParse(requestCookie.Value, out requestCookieGuidValue))
            {
                // Use the Anti-XSRF token from the cookie
                _antiXsrfTokenValue = requestCookie.Value;
                // Setting ViewStateUserKey ties the page's view state to this token, so view state
                // produced under a different token fails validation.
                Page.ViewStateUserKey = _antiXsrfTokenValue;
            }
            else
            {
                // Generate a new Anti-XSRF token and save to the cookie
                _antiXsrfTokenValue = Guid.NewGuid().ToString("N");
                // Format N gives 32 hex digits with no hyphens, which Guid.TryParse accepts on the
                // next request.
                Page.ViewStateUserKey = _antiXsrfTokenValue;

                var responseCookie = new HttpCookie(AntiXsrfTokenKey)
                {
                    HttpOnly = true,
                    Value = _antiXsrfTokenValue
                };
                // The cookie is marked Secure only when forms authentication requires SSL and this
                // request came over HTTPS.
                if (FormsAuthentication.RequireSSL && Request.IsSecureConnection)
                {
                    responseCookie.Secure = true;
                }
                Response.Cookies.Set(responseCookie);
            }

            // PreLoad runs after view state has been loaded, and the postback comparison needs
            // that loaded view state.
            Page.PreLoad += master_Page_PreLoad;

            // Hide signed in user when user management is disabled
            if (!Convert.ToBoolean(this.Application["UserManagementEnabled"]))
            {
                // With user management disabled, the logged-in user panel stays visible only when
                // a session user exists and has administrator access.
                if (UserSession.Current == null || UserSession.Current.User == null ||
                    !AccountManager.HasAdministratorAccess(UserSession.Current.User))
                {
                    pnlLoggedInUser.Visible = false;
                }
            }
        }

        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
            // On a GET, the token and the current user name are saved in view state, and a later
            // postback must bring both back unchanged. A null identity name is stored and compared
            // as an empty string.
            if (!IsPostBack)
            {
                // Set Anti-XSRF token
                ViewState[AntiXsrfTokenKey] = Page.ViewStateUserKey;
                ViewState[AntiXsrfUserNameKey] = Context.User.Identity.Name ?? String.Empty;
            }
            else
            {
                // Validate the Anti-XSRF token
                if ((string)ViewState[AntiXsrfTokenKey] != _antiXsrfTokenValue
                    || (string)ViewState[AntiXsrfUserNameKey] != (Context.User.Identity.Name ?? String.Empty))
                {
                    // A token cookie that changed, or a different signed-in user since the page
                    // was rendered, ends the postback with this exception.
                    throw new InvalidOperationException("Validation of Anti-XSRF token failed.");
                }
            }
        }

        /// <summary>
        /// On first read the getter stores a new empty Run, so it returns null only if null was
        /// assigned through the setter. StateBag.Add replaces any existing entry.
        /// </summary>
        public TalviTo.Gen3.Database.Run SelectedRun
        {
            get 
            {
                if (ViewState["SelectedRun"] == null)
                {
                    TalviTo.Gen3.Database.Run selectedRun = new TalviTo.Gen3.Database.Run();
                    ViewState.Add("SelectedRun", selectedRun);
                }
                return ((TalviTo.Gen3.Database.Run)ViewState["SelectedRun"]); 
            }
            set { ViewState.Add("SelectedRun", value); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Ensure there is always a default button defined
            if (string.IsNullOrEmpty(this.Page.Form.DefaultButton))
            {
                // btnNoDefault is the fallback so Enter always has a target. A content page's
                // Page_Load, such as RunQueue's, runs before this one, so a default it sets is
                // kept.
                this.Page.Form.DefaultButton = btnNoDefault.UniqueID;
            }
            
            if (!this.Page.IsPostBack)
            {
                // Certain pages can hide the navigation/headers etc.
                if (this.Request.FilePath.IndexOf("ForgotPassword.aspx") > -1 ||
                    this.Request.FilePath.IndexOf("Login.aspx") > -1 ||
                    this.Request.FilePath.IndexOf("ResetAdminPassword.aspx") > -1 ||
                    this.Request.FilePath.IndexOf("ResetPassword.aspx") > -1
                    )
                {
                    // The master page looks odd with no controls on it
                    MasterButtonBar.Visible = false;
                    // Matching uses a substring of the path, so any path that contains one of
                    // these names hides the button bar.
                    ContentDiv.Style["border-top"] = "none";
                    // Don't show a line of hyphens where the login name should be
                    loggedInUser.Visible = false;
                }
            }

        }

        protected void btnDashboard_Click(object sender, EventArgs e)
        {
            // Each tile handler redirects to a fixed site-relative path; Response.Redirect ends
            // the current request.
            Response.Redirect("/");
        }

        protected void btnDownload_Click(object sender, EventArgs e)
        {
            Response.Redirect("/DataDownload.aspx");
        }

        protected void btnNewRun_Click(object sender, EventArgs e)
        {
            Response.Redirect("/CreateEditRun.aspx?mode=create");
        }

        protected void btnAdministration_Click(object sender, EventArgs e)
        {
            Response.Redirect("/AdministrationHome.aspx");
        }

        /// <summary>
        /// The class name of the New Run button. Used by CreateEditRun.aspx
        /// </summary>
        public string NewRunButtonClass
        {
            get
            {
                string requestedClass = "tileNewRun";

                // For /CreateEditRun.aspx?mode=create the first query value is create, so the New
                // Run tile is selected. With edit or fix it falls back to the plain class, and the
                // View/Edit or Download tile is selected instead.
                if (this.Request.FilePath.IndexOf("CreateEditRun") > -1)
                {
                    requestedClass = "tileNewRunSelected";

                    if (this.Request.QueryString.Count > 0)
                    {
                        // Only the first query-string value is checked, whatever its key.
                        string queryString = this.Request.QueryString[0];

                        // fix or edit
                        if (queryString.Equals("fix") || queryString.Equals("edit"))
                        {
                            requestedClass = "tileNewRun";
                        }
                    }
                }
                return (requestedClass);
            }
        }

        /// <summary>
        /// The class name of the View/Edit Run button.
        /// Used by RunQueue.aspx and CreateEditRun.aspx
        /// </summary>
        public string ViewEditRunButtonClass
        {
            get
            {
                string requestedClass = "tileViewEditRun";

                // RunQueue always selects this tile; CreateEditRun selects it only in edit mode.
                if (this.Request.FilePath.IndexOf("RunQueue") > -1)
                {
                    requestedClass = "tileViewEditRunSelected";
                }
                else if (this.Request.FilePath.IndexOf("CreateEditRun") > -1)
                {
                    if (this.Request.QueryString.Count > 0)
                    {
                        string queryString = this.Request.QueryString[0];

                        // edit
                        if (queryString.Equals("edit"))
                        {
                            requestedClass = "tileViewEditRunSelected";
                        }
                    }
                }

                return (requestedClass);
            }
        }

        /// <summary>
        /// The class name of the Download Data button.
        /// Used by DataDownload.aspx and CreateEditRun.aspx
        /// </summary>
        public string DownloadDataButtonClass
        {
            get
            {
                string requestedClass = "tileDownloadData";

                // The Download tile is selected on DataDownload, and on CreateEditRun in fix mode.
                if (this.Request.FilePath.IndexOf("DataDownload") > -1)
                {
                    requestedClass = "tileDownloadDataSelected";
                }
                else if (this.Request.FilePath.IndexOf("CreateEditRun") > -1)
                {
                    if (this.Request.QueryString.Count > 0)
                    {
                        string queryString = this.Request.QueryString[0];

                        // fix
                        if (queryString.Equals("fix"))
                        {
                            requestedClass = "tileDownloadDataSelected";
                        }
                    }
                }

                return (requestedClass);
            }
        }

        /// <summary>
        /// The class name of the Administration button.
        /// Used by Administration.aspx
        /// </summary>
        public string AdministrationButtonClass
        {
            get
            {
                string requestedClass = "tileAdministration";

                // The substring Admin matches AdministrationHome.aspx and also
                // ResetAdminPassword.aspx.
                if (this.Request.FilePath.IndexOf("Admin") > -1)
                {
                    requestedClass = "tileAdministrationSelected";
                }

                return (requestedClass);
            }
        }

        /// <summary>
        /// Returns null when there is no session or no user, so callers must handle a missing name.
        /// </summary>
        public string GetCurrentUserName()
        {
            if (UserSession.Current != null && UserSession.Current.User != null)
            {
                return UserSession.Current.User.Name;
            }

            return null;
        }
    }
}
