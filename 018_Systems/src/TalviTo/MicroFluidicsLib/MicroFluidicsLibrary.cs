using System.Reflection;
using TalviTo.MicroFluidicsLib.Properties;
using nCounterHW.Shared.Types;
using TalviTo.Utility;
using log4net;


namespace TalviTo.MicroFluidicsLib
{
    /// <summary>
    /// Singleton class that is used to manage the communication between DevCommon and the
    /// Micro Fluidic Library
    /// </summary>
    public class MicroFluidicsLibrary
    {
        #region Private Members

        // Is it ok to read/write to the configuration files I use?
        private bool ConfigConsumed { get; set; }

        #endregion Private Members

        #region Publicly Exposed Static Methods

        /// <summary>
        /// Get the exposed singleton instance of this class
        /// </summary>
        public static MicroFluidicsLibrary Instance
        {
            get { return LibraryInstance; }
        }

        /// <summary>
        /// Ensure that the fluidics library is configured to point to the
        /// correct dll file and is opened.
        /// </summary>
        /// <returns></returns>
        public RESULT Init()
        {
            // The flag is set before the update, so a failed update is not retried. Later calls
            // return OK.
            if (!ConfigConsumed)
            {
                // Update the app configuration file
                ConfigConsumed = true;
                DllAppConfigFile cfg = new DllAppConfigFile();
                // Point to the Settings object that will be updated.
                cfg.SetCustomNamespace(@"TalviTo.MicroFluidicsLib.Properties.Settings");
                // The app configuration file based on this dll.
                string ConnectionString = Assembly.GetExecutingAssembly().CodeBase;
                // Update the config file with this dll's namespace and the specific "Dev"
                if (!cfg.Update(Settings.Default, ConnectionString))
                    return RESULT.RESULT_SIB_CONFIG_ERROR;
            }
            return RESULT.RESULT_OK;
        }

        #endregion Publicly Exposed Static Members

        #region Private Members
        /// <summary>
        ///     Create a singleton instance of this class so that no other instances exist, ever!
        /// </summary>

        // Singleton instance.
        private static readonly MicroFluidicsLibrary LibraryInstance = new MicroFluidicsLibrary();

        #endregion Private Members
    }
}
