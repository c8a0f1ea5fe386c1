/*
 * Registration request with user details, a password and a primary role, plus a
 * RequestingApplication that the constructor creates.
 */
namespace MireVo.Shared.Model
{
    public class NewUser : ModelBase
    {
        private RequestingApplication _requestingApplication;

        /// <summary>
        /// Creating the object here means RequestingApplication is non-null on a fresh instance,
        /// although the setter can still replace it with null.
        /// </summary>
        public NewUser()
        {
            _requestingApplication = new RequestingApplication();
        }

        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string PrimaryRole { get; set; }

        public RequestingApplication RequestingApplication
        {
            get { return _requestingApplication; }
            set { _requestingApplication = value; }
        }
    }
}
