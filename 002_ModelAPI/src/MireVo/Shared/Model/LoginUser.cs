/*
 * Pairs a user name with a password for login.
 */
namespace MireVo.Shared.Model
{
    public class LoginUser : ModelBase
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
