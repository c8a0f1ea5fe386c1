/*
 * Drives the install screen. Once the window loads, it checks disk space, downloads the patches
 * held by UpdateGuiManager, installs them on a worker thread, and shows a localized result. Both
 * phases report progress to the bar and the instruction text. The install result sets reboot flags
 * that the Done button reads to either reboot the instrument or return to its GUI. The Done button
 * is enabled only when InstallUpdates finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using TalviTo.Updater.Core;
using System.Collections.Generic;
using TalviTo.Updater.Core.InstallEngine;
using TalviTo.Updater.Core.Types;
using TalviTo.Updater.Core.TransferEngine;
using UpdaterGui;
using TalviTo.Gen3.Core;

namespace UpdaterGui
{
    /// <summary>
    /// Interaction logic for Install.xaml
    /// </summary>
    public partial class Install : TalviToWindow
    {
        /// <summary>
        /// This flag and the next one are set only by InstallUpdates from the install result.
        /// _bContinueAfterReboot is set only together with _bReboot.
        /// </summary>
        private bool _bReboot;
        private bool _bContinueAfterReboot;
        /// <summary>
        /// Shared by every Install window and built with a fixed resources folder path.
        /// </summary>
        private static StringManager stringResources = new StringManager("C:\\Talvito\\Gen3\\Resources\\");
        CommonHelper helper = new CommonHelper();

        public Install()
        {
            InitializeComponent();
            InitializeScreenText();
        }
        
        void InitializeScreenText()
        {
            var window = WorkflowType.UpdaterMain;
            var screen = ScreenType.Install;

            TextType element = TextType.Title;
            string text = stringResources.GetWorkflowText(window, screen, element);
            TitleTextBlock.Text = text;

            var button = ButtonType.Done;
            DoneButton.Content = stringResources.GetWorkflowText(window, screen, button);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InstallUpdates();
        }

        /// <summary>
        /// Logs the outer exception and only its first inner exception, each with message and stack
        /// trace.
        /// </summary>
        private void WriteError(Exception ex)
        {
            string msg = string.Format("UpdateSoftware Exception Msg: {0}\r\nStack {1}", ex.Message, ex.StackTrace);
            CommonHelper.Logger.LogMessage(MessageType.Error, msg);
            if (ex.InnerException != null)
            {
                msg = string.Format("Inner Exception Msg: {0}\r\nStack{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                CommonHelper.Logger.LogMessage(MessageType.Error, msg);
            }
        }

        void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bReboot)
            {
                UpdateGuiManager.RebootInstrument(_bContinueAfterReboot);
            }
            else
            {
                UpdateGuiManager.ReturnToInstrumentGUI();
            }
        }

        async void InstallUpdates()
        {
            List<IUpdaterItem> patches = UpdateGuiManager.Patches;

            Results.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Visible;
            Instruction.Visibility = Visibility.Visible;

            // This path returns before the try block, so it sets the finished-screen state itself
            // rather than relying on finally.
            if (!UpdateGuiManager.HasDriveSpace())
            {
                Results.Text = stringResources.GetErrorText(ErrorID.DiskFull);
                Results.Visibility = Visibility.Visible;
                ProgBar.Visibility = Visibility.Collapsed;
                Instruction.Visibility = Visibility.Collapsed;
                DoneButton.IsEnabled = true;
                return;
            }
            try
            {
                Action<TransferTaskProgressArgs> action;
                Action<InstallProgressArgs> progressAction;

                var updater = UpdateModelFactory.CreateMixed();
                action = this.OnDownloadProgress;
                // A Progress created here on the UI thread posts its callbacks back to that
                // thread. That is why the handlers can touch controls while work runs elsewhere.
                var progDownload = new Progress<TransferTaskProgressArgs>(action);
                await updater.DownloadAsync(patches, progDownload);

                Instruction.Text = stringResources.GetMessageText(MessageID.Installing);
                progressAction = this.OnInstallProgress;
                var progInstall = new Progress<InstallProgressArgs>(progressAction);

                // InstallAsync runs on the thread pool to keep the UI responsive; the await
                // resumes on the UI thread.
                var install = Task.Run(() => updater.InstallAsync(patches, progInstall, null));

                var result = await install;

                string msg = string.Empty;
                // Both reboot-pending results set _bReboot, but only InProgressRebootPending also
                // asks to continue after the reboot. An unlisted result leaves msg empty.
                switch (result)
                {
                    case UpdateResult.Success:
                        msg = stringResources.GetMessageText(MessageID.InstallComplete);
                        break;
                    case UpdateResult.SuccessRebootPending:
                        msg = stringResources.GetMessageText(MessageID.InstallCompleteReboot);
                        _bReboot = true;
                        break;
                    case UpdateResult.InProgressRebootPending:
                        msg = stringResources.GetMessageText(MessageID.InstallInProgressReboot);
                        _bContinueAfterReboot = true;
                        _bReboot = true;
                        break;
                    case UpdateResult.SignatureInvalid:
                        msg = stringResources.GetMessageText(MessageID.InvalidSignature);
                        break;
                    case UpdateResult.Fail:
                        msg = stringResources.GetErrorText(ErrorID.UpdateFail);
                        break;
                    default:
                        break;
                }

                if (_bReboot)
                {
                    DoneButton.Content = stringResources.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.Install, ButtonType.Reboot);
                }
                Results.Text = msg;
                Results.Visibility = Visibility.Visible;

                // Reached only when the download and install complete without throwing.
                updater.SendVersionToUpdater();
            }
            catch (Exception ex)
            {
                WriteError(ex);
                var msg = stringResources.GetErrorText(ErrorID.UpdateFail);
                Results.Text = msg + "\r\n" + ex.Message;
            }
            finally
            {
                // Runs on every exit from the try block, so the Done button is always re-enabled.
                Results.Visibility = Visibility.Visible;
                ProgBar.Visibility = Visibility.Collapsed;
                Instruction.Visibility = Visibility.Collapsed;
                DoneButton.IsEnabled = true;
            }
        }

        private void OnDownloadProgress(TransferTaskProgressArgs p)
        {
            // The division happens before the cast; for example, 2,560,000 bytes shows as 2500KB.
            var value = Math.Round((double)(p.BytesTransferred / 1024), 0);
            var max = Math.Round((double)(p.TotalBytes / 1024), 0);
            ProgBar.Maximum = max;
            ProgBar.Value = value;
            Instruction.Text = $"{p.Message}   {value}KB/{max}KB\r\nPatch {p.fileNumber} of {p.totalFiles}";
        }

        private void OnInstallProgress(InstallProgressArgs p)
        {
            // The bar is rescaled to the installer's own progress units.
            ProgBar.Maximum = p.TotalProgess;
            ProgBar.Value = p.CurrentProgress;
            Instruction.Text = p.Message;
        }
    }
}
