/*
 * Offers script-package ZIP files from a removable drive for upload, listing only packages newer
 * than any stored version of the same name, and uploads the selected ones one at a time. The base
 * class scans the drive on worker threads and calls AddFilesInDirectory per folder, where each
 * ZIP's manifest is read, its signature checked and its version compared. Continue locks both
 * buttons and starts UploadProcess in the background. UploadProcess waits for UploadFiles, then
 * restores the buttons and closes the screen on the UI thread. There is no type choice, so the
 * combo box stays collapsed and Next depends only on checked items.
 */
using System.IO;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gen3ScriptPackage;
using Gen3ScriptPackage.Factories;
using Gen3Gui.Windows;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Threading.Tasks;
using ScriptPackage = TalviTo.Gen3.Services.SampleTrackingMgr.ScriptPackage;

namespace Gen3Gui.ViewModels
{
    public class UploadScriptPackageViewModel : UploadViewModel
    {
        public UploadScriptPackageViewModel()
        {
            // With the combo box collapsed, ListRowHeight returns the taller list height unless
            // the progress bar is showing.
            AssayComboVisible = Visibility.Collapsed;
            // Multiple selection lets several packages be uploaded in one pass.
            ListSelectionMode = SelectionMode.Multiple;

            m_StartSearchFolder = clientGuiControl.UploadScriptPackagesFolder;

            m_NoUploadableItemsFound = ErrorID.NoScriptPackageFound;
            m_NoNewUploadableItemsFound = ErrorID.NoNewScriptPackageFound;
        }

        public override string TitleText
        {
            get { return GuiClientControl.StringResources.GetWorkflowText(WorkflowType.SampleTracking, ScreenType.SampleTrackingUploadScriptPackage, TextType.Title); }
        }

        public override string InstructionText
        {
            get { return GuiClientControl.StringResources.GetWorkflowText(WorkflowType.SampleTracking, ScreenType.SampleTrackingUploadScriptPackage, TextType.Instruction); }
        }

        public override string NextButtonText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Upload); }
        }

        public override string BackButtonText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Cancel); }
        }

        public override string AssayOrTypeText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.ScriptPackageType); }
        }

        protected override void Continue()
        {
            // Stops the background scan before the selection is taken, so the list no longer
            // changes.
            base.Continue();

            m_ItemsSelected = m_DataModel.Items.Where(spkg => spkg.IsSelected == true).ToList();

            // Both buttons stay disabled during the upload so it cannot be started twice or left
            // midway; UploadProcess re-enables them when it ends.
            m_NextCommand.AllowExecute = false;
            m_BackCommand.AllowExecute = false;
            ProgressBarVisible = Visibility.Visible;

            // The upload runs off the UI thread so the progress bar can update.
            Task.Factory.StartNew(() =>
            {
                UploadProcess();
            });
        }

        protected override void AssaysOrTypesSelectLogic(CancellationToken ct)
        {
            // Nothing to do here. Keep combo box collapsed.
        }

        protected override void UpdateNextCommandAllowExecute()
        {
            // Unlike the RLF screen, no type needs to be chosen, so one checked package is enough.
            m_NextCommand.AllowExecute = m_DataModel.Items.Count(spkg => spkg.IsSelected == true) > 0;
        }

        protected override void AddFilesInDirectory(string DirectoryPath, CancellationToken ct)
        {
            // Unsigned packages are disabled in the list unless the service tool settings allow
            // them; with no service tool screen configured they are not allowed.
            bool AllowUnsignedScriptPackages = false;
            if (GuiClientControl.SysConfig.InstrumentGuiInfo.ServiceToolScreen != null)
            {
                AllowUnsignedScriptPackages = GuiClientControl.SysConfig.InstrumentGuiInfo.ServiceToolScreen.AllowUnsignedScripts;
            }

            try
            {
                // Only the top level of this folder is read here; SearchDirectories recurses into
                // subfolders. Exceptions other than UnauthorizedAccessException, such as a version
                // string that Version cannot parse, leave this method and ItemSelectLogic reports
                // them as the screen's error.
                var SPKGFiles = Directory.EnumerateFiles(DirectoryPath, "*.ZIP", SearchOption.TopDirectoryOnly);
                foreach (string currentFile in SPKGFiles)
                {
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    // ZIP files for which the factory returns no manifest are ignored and do not
                    // count as found files.
                    Manifest mnf = ManifestFactory.Create(currentFile);
                    if (mnf != null)
                    {
                        m_FilesFound = true;
                        string warn = string.Empty;
                        // The IsValid result is treated as the signature check; a failed check
                        // attaches the not-signed warning text to the item.
                        bool bSigned = mnf.IsValid("");
                        if (!bSigned)
                        {
                            warn = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ScriptPackageNotSigned.ToString());
                        }

                        string scriptPackageName = mnf.ScriptPackage.Name;
                        // All stored packages with the manifest's package name; null means none
                        // are stored, so the file is always listed.
                        ScriptPackage[] SPs = clientGuiControl.DBProvider.GetScriptPackagesByName(scriptPackageName);
                        ScriptPackage SP = null;
                        bool match = false;
                        if (SPs != null)
                        {
                            // The stored version that VersionComparer ranks highest is compared
                            // with the file's version, and the file is left out when the stored
                            // one is the same or newer. Example: stored 1.2 and file 1.3 give no
                            // match, so 1.3 is listed; a file of 1.2 or 1.1 is skipped.
                            SP = SPs.OrderByDescending(p => p.Version, new VersionComparer()).First();
                            match = new Version(SP.Version) >= new Version(mnf.ScriptPackage.Version);
                        }

                        if (!match)
                        {
                            if (SPs != null)
                            {
                                Version currentVersion = new Version(mnf.ScriptPackage.Version);
                                Version dbVersion = new Version(SP.Version);
                                string[] args = new string[] { SP.Version };
                                // When an older version is already stored, a message naming that
                                // version replaces any unsigned warning as the item's message.
                                if (currentVersion > dbVersion)
                                {
                                    warn = GuiClientControl.StringResources.GetText(WorkflowType.Folder, MessageID.SampleTrackingScriptPackageAlreadyExists.ToString(), args);
                                }
                            }
                            UploadableItem item = new UploadableItem();
                            // Example: a package named "Assay Scripts" at version 2.0 is shown as
                            // "Assay Scripts (2.0)".
                            item.Name = scriptPackageName + " (" + mnf.ScriptPackage.Version + ")";
                            item.Path = currentFile;
                            item.Message = warn;
                            // Signed packages are always enabled; unsigned ones follow the
                            // configuration flag read above.
                            item.IsEnabled = bSigned ? true : AllowUnsignedScriptPackages;
                            item.PropertyChanged += this.UploadableItem_PropertyChanged;
                            lock (m_ItemsLock)
                            {
                                m_DataModel.Items.Add(item);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {

            }
        }

        // Uploading is done here.
        private void UploadProcess()
        {
            // UploadFiles runs on its own task and this worker waits for it, so the button and
            // progress-bar reset below happens only after every upload has ended or one has
            // failed.
            Task T = Task.Factory.StartNew(() =>
            {
                this.UploadFiles();
            });

            T.Wait();

            // Next is recomputed from the current selection instead of simply being enabled.
            UpdateNextCommandAllowExecute();
            m_BackCommand.AllowExecute = true;
            ProgressBarVisible = Visibility.Collapsed;

            // Close the screen
            if (Owner != null)
            {
                // Window operations must run on the UI thread. A service-window grandparent is
                // refreshed before it is shown again, so its view reflects the newly uploaded
                // packages.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ServiceWindow serviceWindow = Owner.Owner as ServiceWindow;
                    if (serviceWindow != null)
                    {
                        serviceWindow.RefreshViewModel();
                    }
                    Gen3Gui.Windows.AnimateWindow.HideScreen(Owner);
                    Gen3Gui.Windows.AnimateWindow.ShowScreen(Owner.Owner);
                });
            }
        }

        private bool UploadFiles()
        {
            // Uploads run strictly one after another and stop at the first failure; later selected
            // packages are not attempted.
            bool Success = true;

            // do not parallelize this
            int o = 100 / m_ItemsSelected.Count;

            int progress = 0;
            foreach (UploadableItem item in m_ItemsSelected)
            {
                // On failure the database provider's Error text is both logged and shown to the
                // user in a message box on the UI thread.
                if (!clientGuiControl.DBProvider.UploadScriptPackage(item.Path))
                {
                    clientGuiControl.Log.LogMessage(clientGuiControl.DBProvider.Error, true);
                    Success = false;

                    string title = GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Error);
                    Application.Current.Dispatcher.Invoke(() =>
                        MainWindow.ShowMessage(Owner, title, clientGuiControl.DBProvider.Error));
                    break;
                }

                progress++;
                // Each package moves the bar by 100 divided by the number selected, using integer
                // division: with 3 packages the step is 33, so the bar ends at 99; with 1 package
                // it ends at 100.
                ProgressBarValue = progress * o;
            }

            return Success;
        }
    }
}
