/*
 * A Service<InstrumentToken> tagged as InstrumentService. Given a base URI, it creates a token
 * manager for api/token and api/token/isvalid and points both itself and that manager's service at
 * the URI.
 */
using MireVo.Shared.Model;
using System;
using System.Net.Http;
using System.Web;

namespace MireVo.Server.Infrastructure.WebApi
{
    public class InstrumentService : Service<InstrumentToken>
    {
        public InstrumentService() : base()
        {
            this.ServiceType = ServiceType.InstrumentService;
        }

        public InstrumentService(Uri baseUri)
            : this()
        {
            this.BaseUri = baseUri;
            this.AuthTokenManager = new TokenManager<InstrumentService, InstrumentToken>("api/token", "api/token/isvalid");            
            // Needed because the manager's service comes from the parameterless constructor, which
            // never receives this base URI.
            this.AuthTokenManager.AuthService.BaseUri = baseUri;
        }
    }
}
