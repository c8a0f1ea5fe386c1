/*
 * Decides whether a server certificate is accepted, in the shape of a
 * RemoteCertificateValidationCallback. A certificate with no policy errors passes; otherwise it
 * passes only when IgnoreSSLCertErrors is enabled in configuration.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MireVo.Server.Infrastructure.WebApi
{
    public static class CertificateValidation
    {
        public static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors policyErrors)
        {
            if (policyErrors == SslPolicyErrors.None)
                return true;

            if (WebApiConfiguration.IgnoreSSLCertErrors)
                return true;

            return false;
        }
    }
}
