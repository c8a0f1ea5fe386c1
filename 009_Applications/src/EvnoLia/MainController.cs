/*
 * Coordinates the main window of a workflow designer application: it switches the window between
 * designer, output and progress views, routes menu commands to a tabbed designer, and runs,
 * resumes and stops workflows. A run validates and saves the active tab, then prepares hardware
 * when the app setting allows it, then connects delegates that feed the output and progress views,
 * and then launches the workflow. Package commands read a package specification, build a package
 * from its XAML files, sign it and write a zip and a specification file. Closing the window, by
 * command or otherwise, always passes through the stop and save prompts.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Core.Presentation;
using System.Activities.Statements;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Gen3ScriptPackage;
using Gen3ScriptPackage.Factories;
using TalviTo.FlowDocumentManager;
using EvnoLiaActivities;
using EvnoLiaActivities.Base;
using EvnoLiaActivities.General;
using EvnoLia.Views;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using System.Diagnostics;
using Microsoft.Win32;
using System.Configuration;

namespace EvnoLia
{
    public class MainController
    {
        /// <summary>
        /// Set once in the constructor. Its Dispatcher is used to run workflow callbacks on the UI
        /// thread and to give output documents their UI thread.
        /// </summary>
        private MainWindow m_MainWindow = null;
        /// <summary>
        /// Taken from the designer view, so every file command and every active-tab query acts on
        /// the tabs shown in that view.
        /// </summary>
        private TabbedDesigner m_TabbedDesigner = null;

        // Types of views the main window can display
        private DesignerView m_DesignerView = new DesignerView();
        /// <summary>
        /// Created once and reset at the start of each launch, so output from one run does not
        /// carry into the next.
        /// </summary>
        private OutputView m_OutputView = new OutputView();
        /// <summary>
        /// Receives progress messages through the delegate set in SetupWorkflowEventHandlers, and
        /// is reset together with the output view.
        /// </summary>
        private ProgressView m_ProgressView = new ProgressView();

        /// <summary>
        /// Rebuilt on each launch, so every run gets a new queue bound to the output view's current
        /// FlowDocument.
        /// </summary>
        private OutputEventManager m_OutputManager = null;

        /// <summary>
        /// Holds the running or paused workflow. Its IsRunning and IsPaused flags drive the prompts
        /// and the Run and Stop CanExecute handlers.
        /// </summary>
        internal WorkflowManager Workflows = new WorkflowManager();

        /// <summary>
        /// Created lazily on the first run that initializes hardware, then reused by later runs.
        /// Init is called again only when it no longer reports ready.
        /// </summary>
        private SystemLibrary m_SysLib = null;
        

        /// <summary>
        ///    MainController
        /// 
        ///    The main controller for the EvnoLia main window.  The main window's view is set
        ///    by the main controller to display designer, output, and progress elements.
        /// </summary>
        ///
        /// <param name="mainWindow">the actual window that is the main view for the application.</param>
        public MainController(MainWindow mainWindow)
        {
            // Errors here are reported and not rethrown, so the controller is still built even if
            // registration fails.
            try 
            {
                this.m_MainWindow = mainWindow;
                // Hooks the close path so that any close, including one from FileClose, first asks
                // about a running workflow and unsaved work.
                this.m_MainWindow.Closing += MainWindow_Closing;

                this.m_TabbedDesigner = m_DesignerView.TabbedDesigner;

                // Register the common assembly metadata for Activities.
                RegisterMetadata();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }

        /// <summary>
        ///    IsActiveTabChanged
        /// 
        ///    Indicates whether the active tab has unsaved changes.
        /// </summary>
        private bool IsActiveTabChanged
        {
            get
            {
                NanoWorkflowDesigner Designer = m_TabbedDesigner.ActiveDesigner;
                // With no open tab there is nothing to lose, so this reports false.
                return (Designer != null) && Designer.IsChanged;
            }
        }

        /// <summary>
        ///    RegisterMetadata
        /// 
        ///    This method registers the common assembly metadata for Activities.
        ///    In this method, we declare the component category in which our Activities will appear.
        /// </summary>
        private void RegisterMetadata()
        {
            DesignerMetadata Meta = new DesignerMetadata();
            Meta.Register();
        }


        /// <summary>
        ///    PromptToSave
        /// 
        ///    Prompts the user to save unsaved changes.
        ///
        /// <returns>True if the user chose to save or discard the changes, or to continue without choosing.</returns>
        /// <returns>False if the user canceled the prompt.</returns>
        /// </summary>
        private bool PromptToSave()
        {
            // Starts as permitted, so an unchanged or missing tab never shows a prompt.
            bool IsFileClosePermitted = true;

            if (IsActiveTabChanged)
            {
                MessageBoxResult Result = MessageBox.Show("Workflow has changed.  Do you want to save?", "Save Workflow",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                // Cancel is the only answer that blocks the close. No keeps the changes unsaved
                // and still permits it.
                if (Result == MessageBoxResult.Cancel)
                {
                    IsFileClosePermitted = false;
                }
                else if (Result == MessageBoxResult.Yes)
                {
                    // The result of the save is not checked. Once Yes is chosen, the caller
                    // proceeds.
                    m_TabbedDesigner.FileSave();
                }
            }

            return IsFileClosePermitted;
        }


        /// <summary>
        ///    PromptToStop
        /// 
        ///    Prompts the user to stop execution of running workflow.
        ///
        /// <returns>True when workflow is not running or paused.</returns>
        /// <returns>True if the user chose to cancel the workflow.</returns>
        /// <returns>False if the user canceled the prompt.</returns>
        /// </summary>
        private bool PromptToStop()
        {
            // When nothing is running, no prompt is shown and the caller may continue.
            bool IsContinuePermitted = true;

            if (Workflows.IsRunning)
            {
                // OK aborts the workflow and switches back to the designer. Cancel leaves it
                // running and blocks the caller.
                if (MessageBox.Show("Workflow execution is in progress.  Do you want to cancel?", "Workflow Running",
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                {
                    IsContinuePermitted = false;
                }
                else
                {
                    WorkflowStop();
                }
            }

            return IsContinuePermitted;
        }


        /// <summary>
        ///    FileClose
        /// 
        ///    Closes the program
        /// </summary>
        private void FileClose()
        {
            try
            {
                // Close raises Closing, so MainWindow_Closing's prompts can still cancel this.
                this.m_MainWindow.Close();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }


        /// <summary>
        ///    SetupLib
        /// 
        ///    loads .dll driver system library for hw control
        /// 
        /// <returns>SystemLibrary object</returns>
        /// </summary>
        protected SystemLibrary SetupLib()
        {
            // Builds the hardware library object used as the second root workflow argument.
            return CoreCalls.SetupSysLibObj();
        }


        /// <summary>
        ///    WorkflowRun
        /// 
        ///    Start workflow execution.
        /// </summary>
        private void WorkflowRun()
        {
            try
            {
                // The checks run in this order: a tab exists, it is valid, it is saved, it has a
                // path, and the user confirms when several tabs are open. Any failed check returns
                // without launching.
                NanoWorkflowDesigner Designer = m_TabbedDesigner.ActiveDesigner;
                if (Designer == null)
                {
                    MessageBox.Show("No workflow to run.  Please open a saved workflow, or start a new one, and try again.", "Workflow Missing",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (Designer.IsValid == false)
                {
                    MessageBox.Show("Workflow is not valid.  Please correct the workflow and try again.", "Workflow Validation",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Unsaved edits are saved first so the run uses the file on disk. The null path
                // check after this catches a workflow that still has no file.
                if (Designer.IsChanged == true)
                {
                    m_TabbedDesigner.FileSave();
                }

                if (Designer.FullFilePath == null)
                {
                    MessageBox.Show("Workflow is not saved.  Please save the workflow and try again.", "Workflow Unsaved",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                //check if user wants to run currently active tab, or if they opened multiple.
                //if opening an open file it will switch to existing tab and just ask for confirmation if that is the desired thing.
                if (m_TabbedDesigner.GetOpenTabCount() > 1)
                {
                    string sFileName = Designer.GetFileName();
                    string sMessage = "Run currently active tab?" + Environment.NewLine + "Active tab is: " + sFileName;

                    MessageBoxResult MsgResult = MessageBox.Show(sMessage, "Multiple workflows open",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (MsgResult != MessageBoxResult.Yes)
                        return;
                }

                // A paused workflow is resumed instead of relaunched. Views, tracker and arguments
                // are prepared only for a fresh launch.
                if (Workflows.IsPaused == false)
                {
                    NanoTrackingService Tracker = new NanoTrackingService();
                    m_OutputView.ResetState();
                    m_ProgressView.ResetState();

                    // The tracker gets the window's dispatcher so it can reach UI elements from
                    // the workflow thread.
                    Tracker.UIThread = this.m_MainWindow.Dispatcher;
                    FileInfo WorkflowFile = new FileInfo(Designer.FullFilePath);

                    // Arguments are for the root workflow only!
                    List<object> WorkflowArgs = new List<object>();
                    // The root workflow receives the file first and the system library second, in
                    // that order.
                    WorkflowArgs.Add(WorkflowFile);

                    // Initialize hardware unless InitSystemInterfaceBoard in App.config is set to something other than true.
                    string InitValue = ConfigurationManager.AppSettings["InitSystemInterfaceBoard"];
                    // The setting is case-insensitive. Missing, empty, "true" or "TRUE"
                    // initializes the hardware, while "false" or any other text skips it.
                    if (string.IsNullOrEmpty(InitValue) || InitValue.ToLower() == "true")
                    {
                        // Only the first initializing run creates the library. Later runs reuse
                        // the same object.
                        if (this.m_SysLib == null)
                        {
                            this.m_SysLib = this.SetupLib();
                        }
                        // Init is called only when ReadyForUse reports something other than OK, so
                        // a ready library is not reinitialized.
                        if (this.m_SysLib.ReadyForUse() != RESULT.OK)
                        {
                            this.m_SysLib.Init();
                        }
                    }
                    // Added whether or not initialization ran. If it was skipped and never created
                    // earlier, this argument is null.
                    WorkflowArgs.Add(this.m_SysLib);

                    // Setup the various WorkflowManager delegates and events
                    SetupWorkflowEventHandlers();

                    // This will tell the WorkflowManager to create the WorkflowApplication
                    // AND also to start executing the workflow.
                    Workflows.LaunchWorkflow(WorkflowFile.FullName, Tracker, WorkflowArgs);

                    // Show the output view for the workflow.
                    ShowOutput();
                }
                else
                {
                    // Resumes the bookmark that matches the kind of pause: a failed-test pause or
                    // a UI pause.
                    if (Workflows.IsFailTestPaused())
                    {
                        Workflows.ResumeWorkflow("FailTest");
                    }
                    else
                    {
                       Workflows.ResumeWorkflow("PauseForUI");
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        } // end WorkflowRun

        /// <summary>
        /// Called on every launch. It overwrites the WorkflowManager delegates and creates a new
        /// OutputEventManager, so callbacks from this run go to freshly reset views.
        /// </summary>
        private void SetupWorkflowEventHandlers()
        {
            // ProgressMessageDelegate
            Workflows.ProgressMessageDelegate = m_ProgressView.OnWorkflowProgressMessage;

            // WorkflowCompletedDelegate
            Workflows.WorkflowCompletedDelegate = OnWorkflowCompleted;

            // OutputEventHandler
            TalviTo.FlowDocumentManager.EvnoLiaDocument doc = new TalviTo.FlowDocumentManager.EvnoLiaDocument();
            // The output manager writes into the output view's document, and it uses the window
            // dispatcher to reach it.
            doc.output = m_OutputView.FlowReader.Document;
            doc.UIThread = m_MainWindow.Dispatcher;
            m_OutputManager = new OutputEventManager(doc);

            // WorkflowFaultedDelegate
            Workflows.WorkflowFaultedDelegate = m_OutputManager.OnWorkflowFaulted;

            // HardwareStatusDelegate
            Workflows.HardwareStatusDelegate = m_OutputManager.OnWorkflowHardwareStatus;

            // PauseMessageDelegate
            Workflows.PauseMessageDelegate = m_OutputManager.OnWorkflowPauseMessage;

            // ActivityMessageDelegate
            Workflows.ActivityMessageDelegate = m_OutputManager.OnWorkflowActivityMessage;

            // FailTestPauseDelegate
            Workflows.FailTestPauseDelegate = m_OutputManager.OnWorkflowFailTestPause;
        }


        /// <summary>
        /// May be called off the UI thread, so the body is marshalled with Dispatcher.Invoke.
        /// Closed shows "Workflow Completed"; otherwise a failed test shows its message. In any
        /// other case no message is shown and the view is left as is.
        /// </summary>
        private void OnWorkflowCompleted(ActivityInstanceState e, FailTestExtension FailTest)
        {
            this.m_MainWindow.Dispatcher.Invoke(new Action( () =>
            {
                if (e == ActivityInstanceState.Closed)
                {
                    MessageBox.Show("Workflow Completed", "EvnoLia", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ShowDesigner();
                }
                else if (FailTest != null && FailTest.TestFailed)
                {
                    MessageBox.Show(FailTest.Message, "EvnoLia", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ShowDesigner();
                }
            }));
        }


        /// <summary>
        ///    WorkflowStop
        /// 
        ///    Tell the workflow to abort execution
        /// </summary>
        private void WorkflowStop()
        {
            try
            {
                // Abort is requested first, then the view returns to the designer. An exception
                // from either step is reported, not thrown.
                Workflows.AbortWorkflow();
                ShowDesigner();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }


        /// <summary>
        ///    ShowDesigner
        /// 
        ///    Set the view to designer
        /// </summary>
        private void ShowDesigner()
        {
            // The three Show methods only swap which pre-built view the window displays. No view
            // is recreated.
            m_MainWindow.SetView(m_DesignerView);            
        }

        /// <summary>
        ///    ShowOutput
        /// 
        ///    Set the view to output
        /// </summary>
        private void ShowOutput()
        {
            m_MainWindow.SetView(m_OutputView);
        }


        /// <summary>
        ///    ShowProgress
        /// 
        ///    Set the view to progress
        /// </summary>
        private void ShowProgress()
        {
            m_MainWindow.SetView(m_ProgressView);
        }

        /// <summary>
        ///    CreateNewPackage
        /// 
        ///    Build a new package from XAML, ver 1.0.0
        /// </summary>
        private void CreateNewPackage()
        {
            try
            {                
                // The prompts run in order: stop a running workflow, then save changes. Cancelling
                // either one leaves without showing any dialog.
                if (PromptToStop())
                {
                    if (PromptToSave())
                    {
                        PackageDetails details = new PackageDetails();
                        details.Owner = this.m_MainWindow;

                        // Both the details dialog and the file dialog must be accepted before
                        // anything is read or written.
                        if (details.ShowDialog().Value)
                        {
                            SaveFileDialog dlg = new SaveFileDialog();
                            dlg.Title = "Save Package As";
                            dlg.DefaultExt = ".pkgspec";
                            dlg.Filter = "Package Specification documents (.pkgspec)|*.pkgspec";

                            bool? result = dlg.ShowDialog();
                            if (result == true)
                            {
                                Gen3ScriptPackage.ScriptPackageSpecification specification = null;
                                // Picking an existing .pkgspec loads it and bumps its major
                                // version. For example, 2.3.0 becomes 3.0.0.
                                if (File.Exists(dlg.FileName))
                                {
                                    // Overwriting, so increment version number
                                    specification = Gen3ScriptPackage.Factories.ScriptPackageSpecificationFactory.CreateFromPkgspec(dlg.FileName);

                                    Version V = new Version(specification.Version);
                                    specification.Version = (V.Major + 1).ToString() + ".0.0";
                                    // The old XAML list is cleared because it is fully replaced by
                                    // the files chosen in the details dialog.
                                    specification.ScriptGroupXamlPaths.Clear();
                                }
                                else
                                {
                                    // New package, so start at version 1.0.0
                                    specification = new Gen3ScriptPackage.ScriptPackageSpecification(
                                        Path.GetFileNameWithoutExtension(dlg.FileName), "1.0.0");
                                }

                                // Script type, privilege and assays always come from the dialog,
                                // and the assay list is replaced rather than merged.
                                specification.ScriptType = details.ScriptType;
                                specification.Privilege = details.Privilege;
                                specification.Assays.Clear();
                                foreach (string assay in details.Assays)
                                {
                                    specification.Assays.Add(assay);
                                }
                                foreach (string filePath in details.FilePaths)
                                {
                                    specification.ScriptGroupXamlPaths.Add(filePath);
                                }

                                // The package is built from the XAML files listed in the
                                // specification. The bottle volume check below needs its script
                                // groups.
                                ScriptPackage package = ScriptPackageFactory.CreateFromXaml(specification);

                                // Prevent creating PostHyb package unless all groups have bottlevolumes
                                if (specification.ScriptType == "PostHyb")
                                {
                                    // For PostHyb, any bottle volume exactly equal to 0 in any
                                    // group stops the command before any file is written, and
                                    // names the group.
                                    foreach (ScriptGroup Group in package.ScriptGroups)
                                    {
                                        foreach (KeyValuePair<string, float> Entry in Group.BottleVolumes)
                                        {
                                            if (Entry.Value == 0)
                                            {
                                                MessageBox.Show("Bottle Volumes are Required for PostHyb Script: " + Group.Name, "Create Package", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                return;
                                            }
                                        }
                                    }
                                }

                                // The package is signed with the key read from the assembly's
                                // embedded resource stream. The stream is disposed after signing
                                // and writing.
                                using (Stream s = this.GetType().Assembly.GetManifestResourceStream("EvnoLia.Resources.private_key.xml"))
                                {
                                    Manifest manifest = ManifestFactory.CreateSigned(package, s);
                                    manifest.EncryptZip = details.EncryptPackage;
                                    // The zip is named after the specification's Name and placed
                                    // beside the chosen .pkgspec. For an overwritten file, that
                                    // name comes from the loaded specification.
                                    manifest.ToZipFile(Path.Combine(Path.GetDirectoryName(dlg.FileName), specification.Name + ".zip"));

                                    // The specification is written only after the zip, so a failed
                                    // zip write leaves the old .pkgspec unchanged.
                                    specification.ToFile(Path.GetDirectoryName(dlg.FileName));

                                    MessageBox.Show("Package Created Successfully.", "New Package", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }

        /// <summary>
        ///    UpdateExistingPackage
        /// 
        ///    Update a Package pkgspec/zip
        ///    Creates new version.
        /// </summary>
        private void UpdateExistingPackage()
        {
            // A save dialog is used as a picker. CheckFileExists requires an existing file, and
            // OverwritePrompt is off so choosing it does not ask to overwrite.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Select Package To Update";
            dlg.DefaultExt = ".pkgspec";
            dlg.Filter = "Package Specification documents (.pkgspec)|*.pkgspec";
            dlg.CheckFileExists = true;
            dlg.OverwritePrompt = false;

            // Required to revert Directory after using SaveFileDialog.
            string curDir = Directory.GetCurrentDirectory();

            // Unlike CreateNewPackage, this method has no try/catch and no stop or save prompts.
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Makes the package folder the current directory, so relative XAML paths in the
                // specification resolve against it, for example in File.Exists.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(dlg.FileName));
                var specification = Gen3ScriptPackage.Factories.ScriptPackageSpecificationFactory.CreateFromPkgspec(dlg.FileName);

                // The dialog opens pre-filled with the current type, privilege, assays and XAML
                // files, so the user edits the existing package.
                PackageDetails details = new PackageDetails()
                {
                    Owner = this.m_MainWindow,
                    Mode = PackageDetails.PackageDetailsMode.Update,
                    ScriptType = specification.ScriptType,
                    Privilege = specification.Privilege
                };
                foreach (var assay in specification.Assays)
                {
                    details.SelectAssay(assay);
                }
                foreach (var filePath in specification.ScriptGroupXamlPaths)
                {
                    details.AddXamlFile(filePath);
                }

                if (details.ShowDialog().Value)
                {
                    bool isXamlChanged = false;
                    // Order is ignored. With equal counts, the XAML is unchanged only if every
                    // original path is still in the dialog's list.
                    if (details.FilePaths.Count == specification.ScriptGroupXamlPaths.Count)
                    {
                        // Same number of paths.
                        foreach (var fileName in specification.ScriptGroupXamlPaths)
                        {
                            if (!details.FilePaths.Contains(fileName))
                            {
                                // If any file paths are different from original.
                                isXamlChanged = true;
                                break;
                            }
                        }
                    }
                    else
                    {                        
                        // Or the Xaml counts changed, then packages have changed.
                        isXamlChanged = true;
                    }

                    // Increment version
                    Version V = new Version(specification.Version);
                    // Only non-XAML changes bump the minor version, for example 2.3.0 to 2.4.0.
                    // XAML changes bump the major version, for example 2.3.0 to 3.0.0.
                    if (!isXamlChanged)
                    {
                        // Assays, etc. changed.
                        specification.Version = V.Major.ToString() + "." + (V.Minor + 1).ToString() + ".0";
                    }
                    else
                    {
                        // Xaml changed.
                        specification.Version = (V.Major + 1).ToString() + ".0.0";
                    }

                    // When XAML changed, the whole list is replaced by the dialog's files.
                    // Otherwise the stored list is kept.
                    if (isXamlChanged)
                    {
                        // Handle XAML file changes- Short-cut- 
                        // Simply delete all and add all user selected!
                        specification.ScriptGroupXamlPaths.Clear();
                        foreach (var fileName in details.FilePaths)
                        {
                            specification.ScriptGroupXamlPaths.Add(fileName);
                        }
                    }
                    // Assays, script type and privilege are always taken from the dialog, even
                    // when only the XAML changed.
                    specification.Assays.Clear();
                    foreach (var assay in details.Assays)
                    {
                        specification.Assays.Add(assay);
                    }
                    specification.ScriptType = details.ScriptType;
                    specification.Privilege = details.Privilege;
                    
                    // Loop thru all of the Filenames in the specification and remove any XAML files
                    // not present. 
                    string folderPath = String.Empty;
                    string filePath = String.Empty;
                    // Each listed file that no longer exists is looked for by name in a folder the
                    // user picks. The folder is asked for once, then reused for the remaining
                    // missing files.
                    foreach (string fileName in details.FilePaths)
                    {
                        if (!File.Exists(fileName))
                        {
                            if (!string.IsNullOrEmpty(folderPath))
                            {
                                filePath = Path.Combine(folderPath, Path.GetFileName(fileName));
                            }
                            else
                            {
                                // If this dialog is not accepted, folderPath stays empty and only
                                // the bare file name is checked, against the current directory.
                                System.Windows.Forms.FolderBrowserDialog XamlBrowseDlg = new System.Windows.Forms.FolderBrowserDialog();
                                XamlBrowseDlg.Description = "Choose the folder that contains Xaml script files:";
                                System.Windows.Forms.DialogResult DlgResult = XamlBrowseDlg.ShowDialog();
                                if (DlgResult == System.Windows.Forms.DialogResult.OK)
                                {
                                    folderPath = XamlBrowseDlg.SelectedPath;
                                }
                                filePath = Path.Combine(folderPath, Path.GetFileName(fileName));
                            }
                            // The first file that cannot be found ends the update, and nothing is
                            // written.
                            if (!File.Exists(filePath))
                            {
                                MessageBox.Show("Unable to locate: " + filePath + ".", "Update Package", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            // Replaces the stale path with the located one, so the package is
                            // built from files that exist.
                            specification.ScriptGroupXamlPaths.Remove(fileName);
                            specification.ScriptGroupXamlPaths.Add(filePath);
                        }
                    }

                    ScriptPackage package = ScriptPackageFactory.CreateFromXaml(specification);

                    // Prevent creating PostHyb package unless all groups have bottlevolumes
                    if (specification.ScriptType == "PostHyb")
                    {
                        // This is the same PostHyb rule as for new packages: any zero bottle
                        // volume blocks the update before any output is written.
                        foreach (ScriptGroup Group in package.ScriptGroups)
                        {
                            foreach (KeyValuePair<string, float> Entry in Group.BottleVolumes)
                            {
                                if (Entry.Value == 0)
                                {
                                    MessageBox.Show("Bottle Volumes are Required for PostHyb Script: " + Group.Name, "Update Package", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    return;
                                }
                            }
                        }
                    }

                    using (Stream s = this.GetType().Assembly.GetManifestResourceStream("EvnoLia.Resources.private_key.xml"))
                    {
                        Manifest manifest = ManifestFactory.CreateSigned(package, s);
                        manifest.EncryptZip = details.EncryptPackage;
                        // As in CreateNewPackage, the zip and specification are written next to
                        // the chosen .pkgspec, under the specification's name.
                        manifest.ToZipFile(Path.Combine(Path.GetDirectoryName(dlg.FileName), specification.Name + ".zip"));

                        specification.ToFile(Path.GetDirectoryName(dlg.FileName));

                        MessageBox.Show("Package Updated Successfully.", "Update Package", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // The working directory is restored here, after a successful write.
                    Directory.SetCurrentDirectory(curDir);
                }
            }
        }

        /// <summary>
        ///    FileNew_Executed,FileOpen_Executed,FileSave_Executed,FileSaveAs_Executed
        ///    
        ///    File Menu - New, Open, Save, Save As
        /// </summary>
        #region Handlers for File Menu

        public void FileNew_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_TabbedDesigner.NewEmptyTab();
        }
        public void FileOpen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_TabbedDesigner.NewTabBrowseSource();
        }
        public void FileSave_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_TabbedDesigner.FileSave();
        }
        public void FileSaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_TabbedDesigner.FileSaveAs();
        }
        public void FileCloseTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // All file commands act on the tabbed designer, which decides which tab is affected.
            m_TabbedDesigner.CloseTab();
        }
        public void FileClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Goes through Close, so the Closing prompts still apply.
            FileClose();
        }

        #endregion

        /// <summary>
        ///    WorkflowRun_Executed,WorkflowStop_Executed
        ///    
        ///    Workflow Menu - Run, Stop
        /// </summary>
        #region Handlers for Workflow Menu

        public void WorkflowRun_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WorkflowRun();
        }

        public void WorkflowRun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Run stays enabled while a workflow is paused, so the same command resumes it.
            e.CanExecute = !(Workflows.IsRunning) || Workflows.IsPaused;
        }

        public void WorkflowStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WorkflowStop();
        }

        public void WorkflowStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Stop is available while a workflow is running or paused.
            e.CanExecute = (Workflows.IsRunning || Workflows.IsPaused);
        }

        #endregion

        /// <summary>
        ///    CreateNewPackage_Executed
        ///    
        ///    Tools Menu 
        /// </summary>
        #region Handlers for Tools Menu

        public void CreateNewPackage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CreateNewPackage();
        }
        public void UpdateExistingPackage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateExistingPackage();
        }

        #endregion

        /// <summary>
        ///    ViewDesigner_Executed,ViewOutput_Executed,ViewProgress_Executed
        ///    
        ///    View Menu - Designer, Output, Progress
        /// </summary>
        #region Handlers for View Menu

        public void ViewDesigner_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowDesigner();
        }

        public void ViewOutput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowOutput();
        }

        public void ViewProgress_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowProgress();
        }

        public void HelpDocs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string FileName = null;

            // Documentation is built only for a tab that has a saved file path. Otherwise the
            // command does nothing.
            NanoWorkflowDesigner Designer = m_TabbedDesigner.ActiveDesigner;
            if (Designer != null)
            {
                FileName = Designer.FullFilePath;
            }

            if (!string.IsNullOrEmpty(FileName))
            {
                try
                {
                    // This writes HTML for the workflow and the child workflows it invokes, then
                    // opens the result with the shell's default program.
                    string DocFile = ScriptDocumentor.Process(FileName);
                    System.Diagnostics.Process.Start(DocFile);
                }
                catch (Exception Error)
                {
                    MessageBox.Show("Unexpected error processing doc files: " + Error.Message, "Documentation Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        #endregion

        #region Event Handlers
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The stop prompt runs first. The save prompt appears only if the stop is allowed, and
            // cancelling either one keeps the window open.
            if (!PromptToStop() || !PromptToSave())
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
