using System.Net;
using System.Net.Http;

namespace MireVo.Server.Infrastructure.WebApi
{
    /// <summary>
    /// Response carried by an HttpResponseException when a service call fails:
    /// the status of the failed call and the error text the server sent.
    /// </summary>
    public class HttpErrorResponse : HttpResponseMessage
    {
        public HttpErrorResponse(HttpStatusCode statusCode, string errorContent)
            : base(statusCode)
        {
            // A null error text becomes empty content, so Content is never null.
            Content = new StringContent(errorContent ?? string.Empty);
        }
    }
}
