using System;
using System.Security.Cryptography.X509Certificates;
using TalviTo.Gen3.Core;
using TalviTo.Updater.Core.Configuration;

namespace TalviTo.Updater.Core
{
    /// <summary>
    /// Contains common methods that help in implementing the environment.
    /// </summary>
    public class CommonHelper
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonHelper" /> class.
        /// </summary>
        public CommonHelper()
        {
        }

        #endregion

        /// <summary>
        /// Created lazily on the first Logger read and kept for the process; there is no lock, so
        /// two threads reading it first at the same time may each build one.
        /// </summary>
        private static TalviTo.Gen3.Core.Logger logInstance;

        /// <summary>
        /// Gets the logger object associated with the common helper.
        /// </summary>
        /// <value>The logger.</value>
        public static Logger Logger
        {
            get
            {
                if (logInstance == null)
                {
                    logInstance = new Logger();
                    // The log folder comes from UpdaterConfig.Instance, so Updater.config must
                    // load before anything logs. A failed Initialize throws with the logger's own
                    // error text.
                    if (!logInstance.Initialize(UpdaterConfig.Instance.UpdateLogLocation, "Updater"))
                        throw new Exception(logInstance.Error);
                }
                return logInstance;
            }
        }

        /// <summary>
        /// Loads the client certificate from an appropriate certificate store based
        /// on the protocol.
        /// </summary>
        /// <returns></returns>
        internal static X509Certificate GetClientCertificate()
        {
            try
            {
                // Open the certificate store
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly does not create the store if it is missing; the resulting
                // exception ends in the catch below.
                store.Open(OpenFlags.OpenExistingOnly);

                // Find the certificate with the appropriate subject
                var result =
                    store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, "CN=Gen3Updater", true);

                // Check the result and log as appropriate
                if (result.Count == 0)
                {
                    Logger.LogMessage("Unable to load client certificate.", true);
                    return null;
                }

                // When several certificates match, only the first is returned.
                return result[0];
            }
            catch (Exception ex)
            {
                // Any failure is logged and returns null, just as "no match" does, so callers must
                // handle null.
                Logger.LogMessage($"Unable to load client certificate. {ex.Message}", true);
                return null;
            }
        }
    }
}
