using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace WebAppModern
{
    // Signs users in through the database service and tells who has administrator rights
    // (an administrator or a TalviTo user, as the pages check it).
    public static class AccountManager
    {
        /// <summary>
        /// A failed login resets the database error and returns null.
        /// </summary>
        public static UserAccount SignInUser(string name, string password)
        {
            var db = ServiceLocator.Instance.Database;
            if (!db.Login(name, password))
            {
                db.ResetError();
                return null;
            }
            return db.LoginUser;
        }

        public static bool HasAdministratorAccess(UserAccount user)
        {
            // A null user or role gives false.
            return user != null && user.RoleInfo != null &&
                (user.RoleInfo.RoleType == RoleClassType.Administrator || user.RoleInfo.RoleType == RoleClassType.TalviTo);
        }
    }
}
