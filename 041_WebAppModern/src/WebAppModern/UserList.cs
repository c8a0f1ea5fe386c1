/*
 * Loads and changes user accounts through the service locator's database, and signs users in. A
 * single UserAccount kept in session state as SelectedUser is the working record: callers fill it
 * in, then AddUser, UpdateUser, DeleteUser or Login act on it. Login checks the name and password
 * with AccountManager and lets the administrator account fall back to a workflow override code. It
 * then records the user and the admin flag in UserSession and redirects. RunList.HandleDBError is
 * invoked after each database call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using WorkflowMgr = TalviTo.Gen3.Services.WorkflowMgr;

namespace WebAppModern
{
    public class UserList
    {
        /// <summary>
        /// Never returns null. When the session slot is empty, a blank UserAccount is created and
        /// stored first, so edits made through this property stay in the session.
        /// </summary>
        public static UserAccount SelectedUser
        {
            get
            {
                if (HttpContext.Current.Session["SelectedUser"] == null)
                {
                    HttpContext.Current.Session["SelectedUser"] = new UserAccount();
                }
                return (UserAccount)HttpContext.Current.Session["SelectedUser"];
            }
            set
            {
                HttpContext.Current.Session["SelectedUser"] = value;
            }
        }


        public List<UserAccount> LoadAll()
        {
            return UserList.LoadStatic();
        }

        public static List<UserAccount> LoadStatic()
        {
            List<UserAccount> usrl = null;
            // The database is asked for the account list twice, once to test for null and once to
            // copy it. A null result gives an empty list rather than null.
            if (ServiceLocator.Instance.Database.GetUserAccounts() != null)
            {
                usrl = ServiceLocator.Instance.Database.GetUserAccounts().ToList();
            }
            else
            {
                usrl = new List<UserAccount>();
            }

            RunList.HandleDBError(false);
            return usrl;
        }

        public static List<UserAccount> LoadNonTalviTo(UserAccount current)
        {
            // Accounts named talvito in any letter case are hidden unless the current user has
            // that name. For example, current user Alice gets every account except TalviTo, while
            // current user TALVITO gets the full list.
            if (current == null || current.Name.ToLower() != "talvito")
            {
                return UserList.LoadStatic().Where(inner => inner.Name.ToLower() != "talvito").ToList();
            }
            else
            {
                return UserList.LoadStatic();
            }
        }

        public static UserAccount LoadSingleStatic(string UserName)
        {
            UserAccount user = ServiceLocator.Instance.Database.GetUserAccount(UserName);
            // This is the only method here that passes true to HandleDBError.
            RunList.HandleDBError(true);
            return user;
        }

        public static void AddUser()
        {
            ServiceLocator.Instance.Database.AddUserAccount(SelectedUser);
            RunList.HandleDBError(false);
        }

        public static void UpdateUser()
        {
            // Local time is stamped before saving, so a DeleteUser call also updates this date.
            SelectedUser.UpdatedDate = DateTime.Now;
            ServiceLocator.Instance.Database.UpdateUserAccount(SelectedUser);
            RunList.HandleDBError(false);
        }

        public static void DeleteUser()
        {
            // This is a soft delete: the account stays in the database with Active set to 0 and is
            // saved through UpdateUser, which calls HandleDBError once before the call below.
            SelectedUser.Active = 0;
            UpdateUser();
            RunList.HandleDBError(false);
        }

        public static string INVALID_CREDENTIALS = "Invalid credentials, please try again, select \"Forgot Password\", or contact your administrator for assistance.";
        public static string INVALID_ADMIN_CREDENTIALS = "Invalid credentials, please try again, select \"Forgot Password\", or contact TalviTo Support for assistance.";

        public static bool IsValidAdministratorPassword(string Password)
        {
            bool result = false;

            // Picks the account named exactly Administrator, case-sensitive, and compares its
            // stored Password value with the given string by ordinal equality.
            result = LoadStatic().FirstOrDefault(inner => inner.Name == "Administrator").Password == Password;

            return result;
        }

        public static string GetTalviToEmail()
        {
            // Built-in default, replaced by the email of a user named exactly TalviTo when
            // GetUsers(false) returns one.
            string ns = "support@instrument-vendor.example";
            
            var nsacct = ServiceLocator.Instance.Database.GetUsers(false).FirstOrDefault(inner => inner.Name == "TalviTo");
            if (nsacct != null)
            {
                ns = nsacct.Email;
            }

            return ns;
        }

        public static bool Login(string Destination, out string Error)
        {
            Error = null;
            UserAccount user = null;
            try
            {
                // Credentials come from SelectedUser, which must be filled in before this call.
                user = AccountManager.SignInUser(UserList.SelectedUser.Name, UserList.SelectedUser.Password);
                if (user == null)
                {
                    // Only a user named administrator, in any casing, may fall back to the
                    // override. The entered password is checked as a workflow override code, and
                    // on Yes the administrator account is loaded instead.
                    if (SelectedUser != null &&
                        !string.IsNullOrEmpty(SelectedUser.Name) &&
                        SelectedUser.Name.ToLower() == "administrator")
                    {
                        if (ServiceLocator.Instance.Workflow.VerifyOverrideCode(UserList.SelectedUser.Password) == WorkflowMgr.StateType.Yes)
                        {
                            user = UserList.LoadSingleStatic("administrator");
                        }
                        else
                        {
                            Error = UserList.INVALID_ADMIN_CREDENTIALS;
                            return false;
                        }
                    }
                    else
                    {
                        Error = UserList.INVALID_CREDENTIALS;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                bool doFail = true;
                // Runs the same override fallback when the case-insensitive comparison with this
                // phrase gives a value above -1. Any other exception returns its message prefixed
                // with Error:. doFail is cleared only when the override succeeds.
                if (string.Compare(ex.Message, "Unable to validate user credentials", true) > -1)
                {
                    if (SelectedUser != null && !string.IsNullOrEmpty(SelectedUser.Name) && SelectedUser.Name.ToLower() == "administrator")
                    {
                        if (ServiceLocator.Instance.Workflow.VerifyOverrideCode(UserList.SelectedUser.Password) == WorkflowMgr.StateType.Yes)
                        {
                            user = UserList.LoadSingleStatic("administrator");
                            doFail = false;
                        }
                        else
                        {
                            Error = UserList.INVALID_ADMIN_CREDENTIALS;
                        }
                    }
                    else
                    {
                        Error = UserList.INVALID_CREDENTIALS;
                    }
                }
                else
                {
                    Error = "Error: " + ex.Message;
                }
                if (doFail)
                {
                    return false;
                }
            }

            // Reached after a successful sign-in or an accepted override code.
            UserSession.Current.Permissions.Administor = AccountManager.HasAdministratorAccess(user);
            UserSession.Current.User = user;

            if (!string.IsNullOrEmpty(Destination))
            {
                // A destination the user may not open, or no destination at all, sends the browser
                // to Default.aspx.
                if (UrlAccessManager.Instance.UserHasAccessToUrl(UserSession.Current.User, Destination))
                {
                    HttpContext.Current.Response.Redirect(Destination);
                }
                else
                {
                    HttpContext.Current.Response.Redirect("Default.aspx");
                }
            }
            else
            {
                HttpContext.Current.Response.Redirect("Default.aspx");
            }
            return true;
        }

        public static bool AdminPasswordIsBlank()
        {
            bool ret = false;
            // Returns false when no Administrator account exists. Otherwise it returns true only
            // if the stored password value equals one of the two fixed values below.
            UserAccount admin = UserList.LoadSingleStatic("Administrator");
            if (admin != null)
            {
                Global.LogMessage("Admin Password check");
                ret = (admin.Password == "1000:9OgGCWRxwb354pI0HU8hv+bqNVHzojbr:sRPN5GC0Z3flPWFsx90tUpHi7yCYXlst" ||
                        admin.Password == "1000:SQHIqSAyEH4Omk2jg7UXDfHe3JvnimM4:ddkH6RujuikiwUXPDdGM3v0oBsCllXHk");
            }
            return ret;
        }
    }
}
