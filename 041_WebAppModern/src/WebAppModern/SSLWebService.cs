/*
 * Manages the IIS HTTPS setup of the site named "Gen3 Modern Website". A certificate is imported
 * into the local machine's personal store under a fixed friendly name and then bound to port 443
 * by its hash, and HTTP or HTTPS bindings can be added or removed. Each binding method opens its
 * own ServerManager, finds the site through OpenSite, edits its Bindings collection and persists
 * the change through CommitChanges; nothing reaches IIS before that commit. AddSecureBinding
 * depends on AddCert having stored the certificate first, since GetCert finds it by friendly name.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Web.Administration;

namespace WebAppModern
{
    public class SSL
    {
        public enum Operation
        {
            AddBinding,
            RemoveBinding
        };

        /// <summary>
        /// Friendly name given to the imported certificate by AddCert; GetCert matches on it to
        /// find that certificate again.
        /// </summary>
        public const String CERT_NAME = "WebAppModernSSL";

        /// <summary>
        /// Removes every binding whose protocol string equals Protocol exactly, such as "https". If
        /// the site is missing, nothing is changed or committed.
        /// </summary>
        public void RemoveBinding(String Protocol)
        {
            ServerManager serverManager = new ServerManager();
            Site gen3Site = OpenSite(serverManager);

            if (gen3Site != null)
            {
                Binding bindingToRemove = null;

                for (int i = 0; i < gen3Site.Bindings.Count; i++)
                {
                    bindingToRemove = gen3Site.Bindings[i];
                    if (bindingToRemove.Protocol == Protocol)
                    {
                        gen3Site.Bindings.Remove(bindingToRemove);
                        // After a removal the next binding shifts into slot i, so the index steps
                        // back and the loop checks that slot again instead of skipping it.
                        i--;
                    }
                }

                CommitChanges(serverManager);
            }
        }

        public void AddUnsecureBinding()
        {
            ServerManager serverManager = new ServerManager();
            Site gen3Site = OpenSite(serverManager);

            if (gen3Site != null)
            {
                // Binding information "*:80:" means all IP addresses, port 80, and no host name.
                gen3Site.Bindings.Add("*:80:", "http");

                CommitChanges(serverManager);
            }
        }

        /// <summary>
        /// Binds all addresses on port 443 to the certificate's hash in the My store. GetCert must
        /// find a certificate named CERT_NAME, so AddCert has to run first.
        /// </summary>
        public void AddSecureBinding()
        {
            ServerManager serverManager = new ServerManager();
            Site gen3Site = OpenSite(serverManager);

            if (gen3Site != null)
            {
                X509Certificate sslCert = GetCert();

                gen3Site.Bindings.Add
                (
                    "*:443:", sslCert.GetCertHash(), StoreName.My.ToString()
                );

                CommitChanges(serverManager);
            }
        }

        public Site OpenSite(ServerManager serverManager)
        {
            if (serverManager == null)
            {
                throw new Exception("Invalid server manager");
            }

            // Returns null when no site has this name; every caller checks for that and then does
            // nothing.
            return serverManager.Sites["Gen3 Modern Website"];
        }

        /// <summary>
        /// Scans LocalMachine\My and returns the first certificate whose friendly name is
        /// CERT_NAME, or null if there is none.
        /// </summary>
        public X509Certificate2 GetCert()
        {
            X509Certificate2 returnCert = null;

            X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

            X509Certificate2 cert;
            X509Certificate2Enumerator certEnum = certStore.Certificates.GetEnumerator();
            while (certEnum.MoveNext())
            {
                cert = certEnum.Current;
                if (cert.FriendlyName == CERT_NAME)
                {
                    returnCert = cert;
                    break;
                }
            }
            certStore.Close();

            return returnCert;
        }

        public void RemoveCert()
        {
            // GetCert opens and closes the store on its own, so the certificate is looked up again
            // for the Remove call.
            if (GetCert() != null)
            {
                X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                certStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                certStore.Remove(GetCert());
                certStore.Close();
            }
        }

        /// <summary>
        /// With a password, the bytes are read as a password-protected certificate with its private
        /// key. MachineKeySet and PersistKeySet keep that key in the machine store after this
        /// process ends, where an IIS binding can use it.
        /// </summary>
        public void AddCert(byte[] certBytes, String Password)
        {
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

            X509Certificate2 cert;
            if (!String.IsNullOrEmpty(Password))
            {
                cert = new X509Certificate2(certBytes, Password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            }
            else
            {
                cert = new X509Certificate2(certBytes);
            }

            // The friendly name is set before Add so that the stored copy can be found later by
            // GetCert and RemoveCert.
            cert.FriendlyName = CERT_NAME;

            certStore.Add(cert);
            certStore.Close();
        }

        private void CommitChanges(ServerManager serverManager)
        {
            try
            {
                serverManager.CommitChanges();
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
