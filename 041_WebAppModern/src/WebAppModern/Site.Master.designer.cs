namespace WebAppModern
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContent;

        protected global::System.Web.UI.WebControls.Button btnNoDefault;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor LogoButton;

        protected global::System.Web.UI.WebControls.Panel pnlLoggedInUser;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl loggedInUser;

        protected global::System.Web.UI.WebControls.SiteMapPath MasterBreadCrumbs;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MasterButtonBar;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ContentDiv;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
