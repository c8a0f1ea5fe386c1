/*
 * Connects a WCF client for the update-manager service over HTTPS with client-certificate
 * authentication. ConnectClient builds the binding from CreateBinding, points the generated client
 * at the given address, attaches a certificate from the current user's personal store when one
 * matches, then opens the channel. Any failure is written to a timestamped text file by WriteError
 * and reported as false.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.IO;
using MgrClient.ServiceReference;

namespace MgrClient
{
    public class ManagerClient
    {
        /// <summary>
        /// ConnectClient replaces this on each call once the address parses, whether or not Open
        /// then succeeds.
        /// </summary>
        public UpdateManagerClient ClientInstance;

        private void WriteError(Exception e)
        {
            var fname = string.Format(@"C:\Talvito\Error{0}.txt", DateTime.Now.ToString("yyyyMMMdd_hhmmss"));
            var msg = string.Format("ManagerClient Exception\r\nMsg: {0}\r\nStack{1}", e.Message, e.StackTrace);
            var info = Encoding.ASCII.GetBytes(msg);
            using (FileStream fs = File.Create(fname))
            {
                fs.Write(info, 0, info.Length);
            }
        }

        private WSHttpBinding CreateBinding()
        {
            var binding = new WSHttpBinding();
            binding.Security.Mode = SecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            return binding;
        }

        public bool ConnectClient(string address)
        {
            try
            {
                var binding = CreateBinding();
                var remoteAddress = new EndpointAddress(new Uri(address));
                ClientInstance = new UpdateManagerClient(binding, remoteAddress);

                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                // The final true argument returns only certificates that pass validation; when
                // none match, the client opens without a client certificate.
                var certCollection = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, "CN=Gen3Updater", true);

                if (certCollection.Count >= 1)
                {
                    ClientInstance.ClientCredentials.ClientCertificate.Certificate = certCollection[0];
                }

                ClientInstance.Open();
            }
            catch (Exception ex)
            {
                WriteError(ex);
                return false;
            }
            return true;
        }
    }
}
