namespace MireVo.Server.Infrastructure.WebApi
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Net.Security;
    using MireVo.Server.Infrastructure.Helpers;

    /// <summary>
    /// Base for JSON calls against the authentication or mobile service. All calls on an instance
    /// share one HttpClient and its DefaultRequestHeaders, so each call rebuilds those headers
    /// while holding _headerLock.
    /// </summary>
    public abstract class
        Service<T> where T : MireVo.Shared.Model.Authentication.Token
    {
        #region Fields

        private HttpClient _client;
        private ServiceType _serviceType;
        private ITokenManager<T> _authTokenManager;
        private Uri _baseUri;
        /// <summary>
        /// One permit: header setup and the send happen one call at a time per instance, so one
        /// call's token cannot leak into another's request.
        /// </summary>
        private readonly SemaphoreSlim _headerLock = new SemaphoreSlim(1, 1);
        #endregion Fields

        #region Constructors

        protected Service()
        {
            var handler = new WebRequestHandler();

            // Server certificates are checked by the application's own validation
            handler.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(
                    CertificateValidation.ValidateServerCertificate);
            _client = new HttpClient(handler);
            // Each request that runs past 15 seconds is cancelled by HttpClient and surfaces as a
            // TaskCanceledException.
            _client.Timeout = new TimeSpan(0, 0, 15);
        }

        #endregion Constructors

        #region Properties

        protected ServiceType ServiceType
        {
            get { return _serviceType; }
            set
            {
                // The configuration is validated before anything is stored. A throw leaves the
                // previous ServiceType and BaseUri in place.
                if (value == ServiceType.AuthenticationService 
                    && WebApiConfiguration.AuthenticationServiceBaseUri == null)
                {
                    throw new WebApiConfigurationException("AuthenticationServiceBaseUri must be specified.");
                }
                if (value == ServiceType.MobileService 
                    && WebApiConfiguration.MobileServiceBaseUri == null)
                {
                    throw new WebApiConfigurationException("MobileServiceBaseUri must be specified.");
                }

                _serviceType = value; 

                // Set BaseUri where we are going
                if(_serviceType == ServiceType.AuthenticationService)
                {
                        BaseUri = WebApiConfiguration.AuthenticationServiceBaseUri; 
                }
                else if(_serviceType == ServiceType.MobileService)
                {
                    BaseUri = WebApiConfiguration.MobileServiceBaseUri;
                }
            }
        }
        public Uri BaseUri
        {
            get { return _baseUri; }
            set
            {
                _baseUri = value;
                // HttpClient rejects changes to BaseAddress after its first request, so BaseUri
                // has to be set before any call is made.
                _client.BaseAddress = _baseUri;
            }
        }
        /// <summary>
        /// When this is null, requests go out without a token header.
        /// </summary>
        public ITokenManager<T> AuthTokenManager
        {
            get { return _authTokenManager; }
            set
            {
                _authTokenManager = value;
            }
        }

        #endregion Properties

        #region Member Functions

        /// <summary>
        /// Sends a GET for requestUri, resolved against BaseUri, and deserializes a success body as
        /// R.
        /// </summary>
        public async Task<R> Get<R>(string requestUri)
        {
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }
            if (_baseUri == null)
            {
                throw new WebApiParameterException("BaseUri not specified");
            }

            HttpResponseMessage responseMessage;
            // The lock is held across the token lookup and until the response arrives. The body is
            // read after release, which works because these calls buffer the content before
            // completing.
            await _headerLock.WaitAsync();
            try
            {
                // Clearing first drops the previous call's token, so an unauthenticated call never
                // carries a stale one.
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    // The header value is whatever T.ToString() produces.
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                responseMessage = 
                    await _client.GetAsync(requestUri);
            }
            finally
            {
                // Released in finally so a failed token lookup or send cannot block later calls.
                _headerLock.Release();
            }
            // A non-success status always throws HttpResponseException carrying the status and the
            // server's text; it never returns a default value.
            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();

                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }
            else
            {
                // Read the result and return it
                return await responseMessage.Content.ReadAsAsync<R>();
            }
        }

        /// <summary>
        /// Posts objectToPost as JSON and deserializes the response as R. A null payload is
        /// rejected before the lock is taken.
        /// </summary>
        public async Task<R> Post<P, R>(string requestUri, P objectToPost)
        {
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }
            if (objectToPost == null)
            {
                throw new WebApiParameterException("objectToPost is required");
            }
            if (_baseUri == null)
            {
                throw new WebApiParameterException("BaseUri not specified");
            }

            HttpResponseMessage responseMessage;
            await _headerLock.WaitAsync();
            try
            {
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                // Make the post call
                responseMessage = 
                    await _client.PostAsJsonAsync(requestUri, objectToPost);
            }
            finally
            {
                _headerLock.Release();
            }

            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();

                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }
            else
            {
                // Read the result and return it
                return await responseMessage.Content.ReadAsAsync<R>();
            }
        }

        /// <summary>
        /// Returns true on success and throws otherwise; it never returns false.
        /// </summary>
        public async Task<bool> Post<P>(string requestUri, P objectToPost)
        {
            bool success = false;

            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }
            if (objectToPost == null)
            {
                throw new WebApiParameterException("objectToPost is required");
            }
            if (_baseUri == null)
            {
                throw new WebApiParameterException("BaseUri not specified");
            }

            HttpResponseMessage responseMessage;
            await _headerLock.WaitAsync();
            try
            {
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                // Make the post call
                responseMessage = 
                    await _client.PostAsJsonAsync(requestUri, objectToPost);
            }
            finally
            {
                _headerLock.Release();
            }
            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();
                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Same contract as the bool Post, sent as a JSON PUT.
        /// </summary>
        public async Task<bool> Put<P>(string requestUri, P objectToPut)
        {
            bool success = false;

            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }
            if (objectToPut == null)
            {
                throw new WebApiParameterException("objectToPut is required");
            }
            if (_baseUri == null)
            {
                throw new WebApiParameterException("BaseUri not specified");
            }

            HttpResponseMessage responseMessage;
            await _headerLock.WaitAsync();
            try
            {
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                // Make the put call
                responseMessage = 
                    await _client.PutAsJsonAsync(requestUri, objectToPut);
            }
            finally
            {
                _headerLock.Release();
            }

            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();
                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// JSON PUT that deserializes a success body as R; failures throw as in Get.
        /// </summary>
        public async Task<R> Put<P, R>(string requestUri, P objectToPut)
        {
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }
            if (objectToPut == null)
            {
                throw new WebApiParameterException("objectToPut is required");
            }
            if (_baseUri == null)
            {
                throw new WebApiParameterException("BaseUri not specified");
            }

            HttpResponseMessage responseMessage;
            await _headerLock.WaitAsync();
            try
            {
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                // Make the put call
                responseMessage = 
                    await _client.PutAsJsonAsync(requestUri, objectToPut);
            }
            finally
            {
                _headerLock.Release();
            }

            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();
                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }

            // Read the result and return it
            return await responseMessage.Content.ReadAsAsync<R>();
        }

        /// <summary>
        /// Returns true on success and throws HttpResponseException otherwise. Only requestUri is
        /// checked before the lock is taken.
        /// </summary>
        public async Task<bool> Delete(string requestUri)                                               
        {
            bool success = false;

            if (string.IsNullOrEmpty(requestUri))
            {
                throw new WebApiParameterException("requestUri not specified");
            }

            HttpResponseMessage responseMessage;
            await _headerLock.WaitAsync();
            try
            {
                _client.DefaultRequestHeaders.Clear();

                // Define Accept header for json data
                _client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Setup authentication if an auth token manager has been defined
                if (_authTokenManager != null && await _authTokenManager.IsAuthenticated())
                {    
                    // Add the authentication token if we have one
                    T authToken = await _authTokenManager.GetAuthenticationToken();
                    _client.DefaultRequestHeaders.Add(Constants.TokenHeaderName, authToken.ToString());
                }

                // Make the delete call
                responseMessage = await _client.DeleteAsync(requestUri);
            }
            finally
            {
                _headerLock.Release();
            }

            if (!responseMessage.IsSuccessStatusCode)
            {
                // Get the status and description
                string errorContent =
                    await responseMessage.Content.ReadAsStringAsync();
                // Create a specialized HttpResponse to hold the error status and description
                throw new HttpResponseException(
                    new HttpErrorResponse(responseMessage.StatusCode, errorContent));
            }
            else
            {
                success = true;
            }
            return success;
        }


        #endregion Member Functions
    }
}
