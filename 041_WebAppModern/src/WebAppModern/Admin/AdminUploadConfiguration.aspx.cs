/*
 * Applies an encrypted configuration update file that an administrator uploads, and then restarts
 * the instrument. The buttons move the user through panels: main, then a warning, then either the
 * upload panel or a "not idle" notice, depending on RunList.IsSystemBusy. The upload handler
 * checks that the system is idle again before it reads the file. ApplyUpdate decodes the file,
 * checks that it was made for this instrument's serial number, and writes its files into the
 * system data folder. Each failure shows a user message in lblUploadResult and logs the details.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web.Services;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Core;
using Telerik.Web.UI;
using TalviTo.Data;

namespace WebAppModern.Admin
{
    public class AdminUploadConfiguration : AuthPage
    {
        protected Panel pnlMain;
        protected Button btnNext;
        protected Panel pnlWarning;
        protected Button btnYes;
        protected Button btnNo;
        protected Panel pnlNotIdle;
        protected Panel pnlUpload;
        protected RadAsyncUpload uplSettings;
        protected Label lblUploadResult;

        /// <summary>
        /// User-facing texts that are written into lblUploadResult.
        /// </summary>
        private static string MessageSuccess = 
            "Your SPRINT instrument has been successfully updated. An instrument restart has been " +
            "initiated, and the web application will be unresponsive until the process completes.";

        private static string ErrorReboot =
            "Failed to remotely reboot the instrument. Please reboot the insturment manually.";

        private static string ErrorRead = 
            "Failed to read the content of the uploaded configuration file.";

        private static string ErrorSerialNumber = 
            "This update file is specified for use with a different instrument. Please " +
            "contact TalviTo support for a new configuration file.";

        private static string ErrorGeneric = 
            "Failed to apply update file. Please contact TalviTo.";

        /// <summary>
        /// Returns true only after every step has passed, in this order: read the serial number,
        /// decrypt the file, check the serial number, find the data path, update the files. The
        /// first failing step shows its message, logs it and returns false, and nothing after it
        /// runs.
        /// </summary>
        private bool ApplyUpdate(string sFileData)
        {
            // pull instrument serial number
            string sErrMsg = null;
            string serialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref sErrMsg);
            if (string.IsNullOrEmpty(serialNumber))
            {
                ShowError("Failed to retrieve insturment information.");
                return false;
            }

            // attempt to decode update file
            ConfigVectorFile info = default(ConfigVectorFile);
            try
            {
                // The static key and IV are set just before ReadEncryptedString is called for this
                // file.
                ConfigVectorFile.IOKey = NanoBitsAndBytes.GetBits(NanoBitsAndBytesClient.ConfigVector);
                ConfigVectorFile.IOIV = NanoBitsAndBytes.GetBytes(NanoBitsAndBytesClient.ConfigVector);
                info = ConfigVectorFile.ReadEncryptedString(sFileData);
            }
            catch (Exception exc)
            {
                ShowError(ErrorRead);
                this.LogError(exc.Message);
                return false;
            }

            if (info == null)
            {
                ShowError(ErrorRead);
                this.LogError("Failed to populate ConfigVectorFile object.");
                return false;
            }

            // ensure serial numbers match
            if (!info.InstrumentID.Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                ShowError(ErrorSerialNumber);
                this.LogError("Configuration update file rejected: wrong serial number: " + info.InstrumentID);
                return false;
            }

            // apply the files in this "configuration update"
            string sDataPath = SystemConfiguration.QuerySystemDataPath(ref sErrMsg);
            if (string.IsNullOrEmpty(sDataPath))
            {
                ShowError(ErrorGeneric);
                this.LogError("Failed to find target configuration folder: " + sErrMsg);
                return false;
            }

            if (!info.UpdateSystemFiles(sDataPath))
            {
                ShowError(ErrorGeneric);
                this.LogError("Failed to apply configuration file: " + info.Error);
                return false;
            }

            // all done
            this.LogMessage("Configuration Update File applied successfully.");
            return true;

        }

        private bool IsRealInstrument()
        {
            string msg = string.Empty;
            string serialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref msg); 
            return SystemConfiguration.IsRealInstrument(serialNumber);
        }

        /// <summary>
        /// Only a real instrument is rebooted. A failure, whether thrown or returned as false,
        /// replaces the success text with the reboot error.
        /// </summary>
        private void RebootSystem()
        {
            if (IsRealInstrument())
            {
                bool bStatus = false;
                try
                {
                    bStatus = ServiceLocator.Instance.Workflow.RebootComputer();
                }
                catch (Exception RebootException)
                {
                    this.LogError("Failed to reboot system: " + RebootException.Message);
                }

                if (!bStatus)
                {
                    this.ShowError(AdminUploadConfiguration.ErrorReboot);
                }
            }
            else
            {
                this.LogMessage("Ignoring reboot since this is not a real instrument.");
            }
        }

        private void ShowError(string sError)
        {
            this.lblUploadResult.Text = sError;
        }

        private void LogError(string message)
        {
            ServiceLocator.Instance.Log.LogMessage(MessageType.Error, message, "AdminUploadConfiguration");
        }

        private void LogMessage(string message)
        {
            ServiceLocator.Instance.Log.LogMessage(MessageType.Information, message, "AdminUploadConfiguration");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads the whole upload as text and applies it. When the update succeeds, the label is
        /// turned green and the reboot is started. Any exception thrown here or in the calls below
        /// shows the generic error.
        /// </summary>
        protected void uplSettings_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            try
            {
                // The system can become busy between the warning step and the upload, so idleness
                // is checked again before anything is applied.
                if (!RunList.IsSystemBusy())
                {
                    this.LogError("User uploaded the following configuration update file: " + e.File.GetName());

                    // read the contents of the file
                    string sFileData = null;
                    using (StreamReader reader = new StreamReader(e.File.InputStream))
                    {
                        sFileData = reader.ReadToEnd();
                    }

                    if (ApplyUpdate(sFileData))
                    {
                        lblUploadResult.ForeColor = Color.Green;
                        lblUploadResult.Text = AdminUploadConfiguration.MessageSuccess;
                        RebootSystem();
                    }
                }
                else
                {
                    pnlUpload.Visible = false;
                    pnlNotIdle.Visible = true;
                }
            }
            catch (Exception exc)
            {
                ShowError(AdminUploadConfiguration.ErrorGeneric);
                this.LogError("Error occurred processing file: " + exc.ToString());
            }
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            pnlMain.Visible = false;
            pnlWarning.Visible = true;
        }

        protected void btnYes_Click(object sender, EventArgs e)
        {
            pnlWarning.Visible = false;
            // Depending on whether the system is busy now, this goes on to either the upload panel
            // or the "not idle" notice.
            if (!RunList.IsSystemBusy())
            {
                pnlUpload.Visible = true;
            }
            else
            {
                pnlNotIdle.Visible = true;
            }
        }

        protected void btnNo_Click(object sender, EventArgs e)
        {
            pnlWarning.Visible = false;
            pnlMain.Visible = true;
        }
    }
}
