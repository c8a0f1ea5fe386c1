using System;

namespace MireVo.Server.Infrastructure.WebApi
{
    /// <summary>
    /// Derives from Exception directly, so handlers catching ArgumentException do not take it.
    /// </summary>
    public class WebApiConfigurationException : Exception
    {
        public WebApiConfigurationException(string message) : base(message)
        {
        }
    }
}
