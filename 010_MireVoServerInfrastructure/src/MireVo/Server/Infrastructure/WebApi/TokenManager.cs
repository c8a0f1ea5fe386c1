/*
 * Holds one authentication token for service type S, logging in through an S instance it creates
 * itself and renewing the token shortly before its Timeout runs out. A login or renewal reply
 * counts only if it is non-null with a non-empty Signature. GetAuthenticationToken and
 * SetAuthenticationToken both go through IsAuthenticated, so either one may trigger a renewal
 * request.
 */
using MireVo.Shared.Model;
using MireVo.Shared.Model.Authentication;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MireVo.Server.Infrastructure.WebApi
{
    public class TokenManager<S, T> : ITokenManager<T>
        where S : Service<T>, new()
        where T : Token
    {
        public String AuthUri { get; set; }

        public String RefreshUri { get; set; }

        private bool _isAuthenticated;
        /// <summary>
        /// The setter casts to S, so assigning a Service&lt;T&gt; of any other type throws
        /// InvalidCastException.
        /// </summary>
        public Service<T> AuthService
        {
            get { return _authService; }
            set
            {
                _authService = (S)value;
            }
        }

        private T _authToken;
        private S _authService;
        private String _authUri;
        private String _refreshUri;

        public TokenManager(String AuthUri, String RefreshUri)
        {
            _authService = new S();
            _authUri = AuthUri;
            _refreshUri = RefreshUri; 
        }

        public async Task<bool> Login(String userName, String password)
        {
            // State is cleared first, so a failed or throwing login leaves the manager logged out.
            _isAuthenticated = false;
            _authToken = default(T);

            if (userName == null || password == null)
            {
                throw new WebApiConfigurationException("Username and password are required.");
            }

            LoginUser loginUser = new LoginUser();
            loginUser.UserName = userName;
            loginUser.Password = password;

			_authToken = await this._authService.Post<LoginUser, T>(_authUri, loginUser);

			if (_authToken != null && !String.IsNullOrEmpty(_authToken.Signature))
			{				
				_isAuthenticated = true;
				// The server's CurrentUTC is handed to TimeCorrection, whose UtcNow is what
				// IsAuthenticated measures the token's age against.
				TimeCorrection.Instance.SetCorrection(_authToken.CurrentUTC);
			}

            return this._isAuthenticated;
        }

        public void Logout()
        {
            this._isAuthenticated = false;
            _authToken = default(T);
        }

        public async Task<bool> IsAuthenticated()
        {

			// Example: with a 20-minute Timeout, a refresh happens once more than 19 minutes have
			// passed since the token's CurrentUTC. When not authenticated, no request is made and
			// false is returned.
			if (this._isAuthenticated && (TimeCorrection.UtcNow - this._authToken.CurrentUTC) > (this._authToken.Timeout - new TimeSpan(0, 1, 0)))
			{
				T refreshed = default(T);

				// InstrumentService refreshes with POST and every other service with PUT, both
				// sending the current token.
				if (typeof(S) == typeof(InstrumentService))
				{
					refreshed = await this._authService.Post<T, T>(_refreshUri, this._authToken);
				}
				else
				{
					refreshed = await this._authService.Put<T, T>(_refreshUri, this._authToken);
				}
			
				if (refreshed != null && !String.IsNullOrEmpty(refreshed.Signature))
				{
					this._authToken = refreshed;
					TimeCorrection.Instance.SetCorrection(_authToken.CurrentUTC);
				}
				else
				{
					// A failed refresh logs out rather than keeping the expiring token.
					this._authToken = default(T);
					this._isAuthenticated = false;
				}
			}
      
            return this._isAuthenticated;
        }

        public async Task<T> GetAuthenticationToken()
        {
            if (await this.IsAuthenticated())
            {
                return this._authToken;
            }
            return default(T);
        }

        public async Task<bool> SetAuthenticationToken(T Token)
        {
            // The flag is set first so that IsAuthenticated checks the token's age and may refresh
            // it at once. Token must not be null, since that check reads its CurrentUTC.
            this._isAuthenticated = true;
            this._authToken = Token;
            if (await this.IsAuthenticated())
            {
                return true;
            }
            return false;
        }
    }
}
