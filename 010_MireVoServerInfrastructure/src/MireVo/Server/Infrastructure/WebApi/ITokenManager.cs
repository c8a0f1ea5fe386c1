/*
 * Contract for holding an authentication token of type T. The token is obtained by logging in
 * through AuthService, is checked and refreshed using the two URIs, and is cleared by Logout.
 */
using MireVo.Shared.Model.Authentication;
using System;
using System.Threading.Tasks;

namespace MireVo.Server.Infrastructure.WebApi
{
    public interface ITokenManager<T> where T : Token
    {
        Service<T> AuthService { get; set; }

        String AuthUri { get; set; }

        String RefreshUri { get; set; }

        Task<T> GetAuthenticationToken();

        Task<bool> SetAuthenticationToken(T Token);

        Task<bool> IsAuthenticated();

        Task<bool> Login(String userName, String password);

        void Logout();
    }
}
