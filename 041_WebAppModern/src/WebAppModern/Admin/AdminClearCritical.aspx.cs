/*
 * Accepts an override code to clear a critical hardware error and then shuts the instrument's
 * computer down remotely. Apply first requires a nonzero startup mode in the scanner config,
 * passes the code to the workflow service and maps its three-way result to an error or to success.
 * On success the shutdown is requested only when the serial number marks a real instrument.
 * StatusPanelWrapper and StatusLabel carry errors, while lblCodeEntry carries instructions and the
 * final outcome.
 */
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.IO;
using System;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace WebAppModern.Admin
{
    public class AdminClearCritical : AuthPage
    {
        /// <summary>
        /// Texts for the instruction label and the error panel; the first is the default
        /// instruction put back on every load.
        /// </summary>
        private static string InstrLabelPageLoad = "Please enter the override code sent from TalviTo support.  After you select 'Apply', the instrument will be shutdown remotely.  Once shutdown is complete, please use the instrument’s power switch to restart the instrument.";
        private static string InstrLabelSuccess = "Override code accepted.  Instrument shutdown initiated.  Once shutdown has completed, please restart the instrument by toggling the instrument’s power switch to off and back to on.";
        private static string ErrorNotCritical = "The system must be in a critical error state to use this feature.";
        private static string ErrorBadPassword = "Invalid override code";
        private static string ErrorClearFailed = "Unable to override critical system error.  Please download the most recent log files and send them to TalviTo support for further instructions.";
        private static string ErrorShutdown = "Unable to remotely shutdown instrument.  Please switch off the instrument by using the power switch, wait at least 15 seconds, then use the power switch to turn on the instrument.";

        protected RadAjaxLoadingPanel LoadingPanel;
        protected RadAjaxPanel ajaxPanelClearCritical;
        protected Label lblCodeEntry;
        protected RadTextBox txtCode;
        protected Panel StatusPanelWrapper;
        protected Label StatusLabel;
        protected Button btnApplyCode;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, so the instruction text is reset before any click handler
            // changes it for that response.
            lblCodeEntry.Text = AdminClearCritical.InstrLabelPageLoad;
        }

        /// <summary>
        /// Hides the error panel and empties its text; does nothing when the panel is already
        /// hidden.
        /// </summary>
        private void ClearError()
        {
            if (StatusPanelWrapper.Visible)
            {
                StatusPanelWrapper.Visible = false;
                StatusLabel.Text = "";
            }
        }

        private void ShowError(string sMessage)
        {
            StatusPanelWrapper.Visible = true;
            StatusLabel.Text = sMessage;
        }

        /// <summary>
        /// Queries the serial number and lets SystemConfiguration decide from it whether this is a
        /// real instrument.
        /// </summary>
        private bool IsRealInstrument()
        {
            string error = string.Empty;
            string serialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref error);
            return SystemConfiguration.IsRealInstrument(serialNumber);
        }

        protected void btnApplyCode_Click(object sender, EventArgs e)
        {
            // A startup mode of 0 is treated as not critical, so the code is refused without being
            // sent to the workflow service.
            if ((NanoScannerConfigFile.NewInstance.ScannerConfig.State.StartupMode == 0))
            {
                ShowError(AdminClearCritical.ErrorNotCritical);
            }
            else
            {
                string txt = txtCode.Text;
                StateType ClearStatus = ServiceLocator.Instance.Workflow.ClearCriticalHardware(txt);
                // Yes means cleared, No means the code was rejected, and any other state is
                // reported as a failed clear.
                if (ClearStatus != StateType.Yes)
                {
                    if (ClearStatus == StateType.No)
                    {
                        ShowError(AdminClearCritical.ErrorBadPassword);
                    }
                    else
                    {
                        ShowError(AdminClearCritical.ErrorClearFailed);
                    }
                }
                else
                {
                    bool shutdownStatus = true;
                    string message;

                    if (IsRealInstrument())
                    {
                        shutdownStatus = ServiceLocator.Instance.Workflow.ShutdownComputer();
                        // If shutdown fails the error is shown and the entry controls stay
                        // enabled, so the code can be applied again.
                        if (!shutdownStatus)
                        {
                            ShowError(AdminClearCritical.ErrorShutdown);
                            return;
                        }
                        message = AdminClearCritical.InstrLabelSuccess;
                    }
                    else
                    {
                        message = "Clear succeeded. Remote shutdown skipped (this is not a real instrument).";
                    }

                    // After a successful clear, code entry and Apply are disabled and any earlier
                    // error is hidden.
                    lblCodeEntry.Text = message;
                    txtCode.Enabled = false;
                    btnApplyCode.Enabled = false;
                    this.ClearError();
                }
            }
        }
    }
}
