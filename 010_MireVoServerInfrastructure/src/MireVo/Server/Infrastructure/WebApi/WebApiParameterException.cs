using System;

namespace MireVo.Server.Infrastructure.WebApi
{
    /// <summary>
    /// Derives from ArgumentException, so handlers catching ArgumentException also catch this.
    /// </summary>
    public class WebApiParameterException : ArgumentException
    {
        public WebApiParameterException(string message) : base(message)
        {
        }
    }
}
