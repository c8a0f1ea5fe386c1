/*
 * A Service<Credential> tagged as AuthenticationService. The bool constructor can also attach a
 * token manager that logs in at api/credential and refreshes at api/credential/isvalid.
 */
using MireVo.Shared.Model;
using System.Net.Http;
using System.Web;

namespace MireVo.Server.Infrastructure.WebApi
{
    public class AuthenticationService : Service<Credential>
    {
        public AuthenticationService()
            : base()
        {
            this.ServiceType = ServiceType.AuthenticationService;
        }

        public AuthenticationService(bool AutoCreateAuthTokenManager)
            : this()
        {
            if (AutoCreateAuthTokenManager)
            {
                // The manager builds its own AuthenticationService internally, so this instance is
                // not the one that makes the login calls.
                this.AuthTokenManager = new TokenManager<AuthenticationService, Credential>("api/credential", "api/credential/isvalid");
            }
        }
  
    }
}
