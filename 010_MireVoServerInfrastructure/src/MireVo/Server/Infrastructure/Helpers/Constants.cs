/*
 * Holds a single shared constant, the token header name.
 */
using System;

namespace MireVo.Server.Infrastructure.Helpers
{
    public static class Constants
    {
        public const String TokenHeaderName = "Token";
    }
}
