/*
 * A Service<Credential> tagged as MobileService. The bool constructor can attach a token manager
 * whose login and refresh calls go through an AuthenticationService at api/credential, not through
 * this MobileService.
 */
using MireVo.Shared.Model;
using System.Net.Http;
using System.Web;

namespace MireVo.Server.Infrastructure.WebApi
{
    public class MobileService : Service<Credential>
    {
        public MobileService()
            : base()
        {
            this.ServiceType = ServiceType.MobileService;
        }

        public MobileService(bool AutoCreateAuthTokenManager)
            : this()
        {
            if (AutoCreateAuthTokenManager)
            {
                this.AuthTokenManager = new TokenManager<AuthenticationService, Credential>("api/credential", "api/credential/isvalid");
            }
        }
  
    }
}
