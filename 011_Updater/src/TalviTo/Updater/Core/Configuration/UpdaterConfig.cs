using System;
using System.IO;
using System.Xml.Serialization;

namespace TalviTo.Updater.Core.Configuration
{
    /// <summary>
    /// Class that represents the updater configuration in the Updater's configuration file.
    /// </summary>
    [XmlRoot(ElementName = "Updater", IsNullable = false)]
    public class UpdaterConfig
    {
        /// <summary>
        /// Holds the configuration after the first successful load.
        /// </summary>
        private static  UpdaterConfig instance;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterConfig" /> class.
        /// </summary>
        private UpdaterConfig()
        {

        }

        #endregion

        /// <summary>
        /// Reads "Updater.config" from the current working directory on first access. The error
        /// text is discarded, so a failed load returns null. Because instance then stays null,
        /// every later access retries the read.
        /// </summary>
        public static UpdaterConfig Instance
        {
            get
            {
                string err = string.Empty;
                if (instance == null)
                {
                    instance = Deserialize("Updater.config", ref err);
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the local cache location.
        /// </summary>
        /// <value>The local cache location.</value>
        [XmlElement(ElementName = "LocalCache", IsNullable = false)]
        public string LocalCacheLocation { get; set; }

        /// <summary>
        /// Gets or sets the locaation where update files are stored locally on the device.
        /// </summary>
        /// <value>The local update folder.</value>
        [XmlElement(ElementName = "UpdateLocation", IsNullable = false)]
        public string UpdateLocation { get; set; }

        /// <summary>
        /// Gets or sets the update log location.
        /// </summary>
        /// <value>The update log location.</value>
        [XmlElement(ElementName = "UpdateLogLocation", IsNullable = false)]
        public string UpdateLogLocation { get; set; }

        /// <summary>
        /// Gets or sets the update server location.
        /// </summary>
        /// <value>The update server location.</value>
        [XmlElement(ElementName = "UpdateServerLocation", IsNullable = false)]
        public string UpdateServerLocation { get; set; }

        /// <summary>
        /// Gets or sets the patch certificate hash.
        /// </summary>
        /// <value>The patch certificate hash.</value>
        [XmlElement(ElementName = "PatchCertificateHash", IsNullable = false)]
        public string PatchCertificateHash { get; set; }

        /// <summary>
        /// Gets or sets the animation configuration.
        /// </summary>
        /// <value>The animate screen.</value>
        [XmlElement(ElementName = "AnimateScreen", IsNullable = false)]
        public AnimateScreen AnimateScreen { get; set; }

        /// <summary>
        /// Gets or sets the upgrade codes for patches.
        /// </summary>
        /// <value>The upgrade codes.</value>
        [XmlArray(ElementName = "UpdateCodes", IsNullable = false)]
        [XmlArrayItem("UpdateCode")]
        public Guid[] UpgradeCodes { get; set; }
        
        /// <summary>
        /// Deserializes the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="err">The err.</param>
        /// <returns></returns>
        public static UpdaterConfig Deserialize(string path, ref string err)
        {
            UpdaterConfig file = null;
            // Every failure below, from a missing file to bad XML to a missing element, ends in
            // the same catch.
            try
            {
                // Open the file.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Create the serializer and deserialize the object.
                    var xsr = new XmlSerializer(typeof (UpdaterConfig));
                    // The five Trim calls strip whitespace around element text, such as
                    // indentation in the file. A missing element leaves its property null and Trim
                    // throws. So LocalCache, UpdateLocation, UpdateLogLocation,
                    // UpdateServerLocation and PatchCertificateHash are all required.
                    // AnimateScreen and UpdateCodes are not checked and may stay null.
                    file = (UpdaterConfig) xsr.Deserialize(fs);
                    file.UpdateLocation = file.UpdateLocation.Trim();
                    file.UpdateLogLocation = file.UpdateLogLocation.Trim();
                    file.UpdateServerLocation = file.UpdateServerLocation.Trim();
                    file.LocalCacheLocation = file.LocalCacheLocation.Trim();
                    file.PatchCertificateHash = file.PatchCertificateHash.Trim();
                }
            }
            catch (Exception ex)
            {
                // Assign the err.
                err = ex.Message;
                // Return null.
                return null;
            }
            // Return the configuration.
            return file;
        }
    }
}
