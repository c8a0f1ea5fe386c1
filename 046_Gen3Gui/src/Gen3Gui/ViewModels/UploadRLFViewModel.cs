/*
 * Lists RLF files on a removable drive that have no matching code set in the database yet, lets
 * the user pick one assay for them, and hands the chosen files to the window that hosts this
 * screen. The base class runs the drive scan and the assay lookup in parallel on worker threads.
 * This class supplies the per-folder file check through AddFilesInDirectory and fills the assay
 * list through AssaysOrTypesSelectLogic. Continue tags every selected file with the chosen assay,
 * then passes the list to the grandparent window, which shows its own upload screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Gen3Gui.Windows;
using Assay = TalviTo.Gen3.Database.Assay;
using CodeSet = TalviTo.Gen3.Database.CodeSet;

namespace Gen3Gui.ViewModels
{
    public class UploadRLFViewModel : UploadViewModel
    {
        public UploadRLFViewModel() : base()
        {
            // The start folder is searched first and the rest of the drive afterwards, so files in
            // this folder come first in the list.
            m_StartSearchFolder = clientGuiControl.UploadRLFFolder;

            m_NoUploadableItemsFound = ErrorID.NoRLFInStartFolder;
            m_NoNewUploadableItemsFound = ErrorID.NoNewRLFInStartFolder;

            // A preselected default assay lets Next become enabled as soon as a file is checked,
            // without the user touching the combo box.
            m_SelectedAssayOrType = GuiClientControl.SysConfig.UploadRLFInfo.DefaultAssay;
        }

        public override string TitleText
        {
            get { return GuiClientControl.StringResources.GetWorkflowText(WorkflowType.SampleTracking, ScreenType.SampleTrackingUploadRLF, TextType.Title); }
        }

        public override string InstructionText
        {
            get { return GuiClientControl.StringResources.GetWorkflowText(WorkflowType.SampleTracking, ScreenType.SampleTrackingUploadRLF, TextType.Instruction); }
        }

        public override string NextButtonText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Continue); }
        }

        public override string BackButtonText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Cancel); }
        }

        public override string AssayOrTypeText
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Assay); }
        }

        protected override void Continue()
        {
            if (m_SelectedAssayOrType == null) // make sure an assay was selected before continuing
            {
                return;
            }

            // Cancels the background scan through the base class, so no more items are added while
            // the selection is read below.
            base.Continue();

            m_ItemsSelected = m_DataModel.Items.Where(rlf => rlf.IsSelected == true).ToList();
            // Every selected file gets the same assay; there is no choice per file.
            m_ItemsSelected.ForEach(rlf => rlf.AssayOrCategory = m_SelectedAssayOrType);

            if (this.Owner != null)
            {
                // The screen's owner is a child of either the administration window or the
                // quick-start window. The selected list is stored on that grandparent, which then
                // shows its upload screen. If the grandparent is neither type, the screen is only
                // hidden.
                if (this.Owner.Owner is AdministrationWindow)
                {
                    AdministrationWindow ownWin = (AdministrationWindow)this.Owner.Owner;
                    ownWin.RLFsSelected = m_ItemsSelected;
                    ownWin.ShowScreen(ScreenType.UploadRLF);
                }
                else if (this.Owner.Owner is QuickStartWindow)
                {
                    QuickStartWindow qsWindow = (QuickStartWindow)this.Owner.Owner;
                    qsWindow.RLFsSelected = m_ItemsSelected;
                    qsWindow.ShowScreen(ScreenType.UploadRLF);
                }

                AnimateWindow.HideScreen(this.Owner);
            }
        }

        protected override void AddFilesInDirectory(string DirectoryPath, CancellationToken ct)
        {
            string strLog;
            try
            {
                m_UploadDataItem.Result = true;
                var RLFFiles = Directory.EnumerateFiles(DirectoryPath, "*.RLF", SearchOption.TopDirectoryOnly);
                foreach (string currentFile in RLFFiles)
                {
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }
                    string currentFileName = Path.GetFileNameWithoutExtension(currentFile);
                    // A file counts as already uploaded when the database returns a code set named
                    // like the file without its extension; for example "ABC.RLF" is skipped when a
                    // code set "ABC" exists.
                    CodeSet cs = clientGuiControl.DBProvider.GetCodeSet(currentFileName);
                    bool bCs = cs != null ? true : false;
                    // Set for every RLF seen, new or not, so ItemSelectLogic can tell "no RLF
                    // files at all" from "none that are new" when the list stays empty.
                    m_FilesFound = true;
                    if (!bCs)
                    {
                        var item = new UploadableItem();
                        item.Name = Path.GetFileNameWithoutExtension(currentFile);
                        item.Path = currentFile;
                        // Each item reports selection changes back, so Next is re-evaluated when a
                        // box is checked.
                        item.PropertyChanged += this.UploadableItem_PropertyChanged;
                        // The list is bound to the UI and filled from a worker thread; this lock
                        // is the one registered with the binding system in the base constructor.
                        lock (m_ItemsLock)
                        {
                            m_DataModel.Items.Add(item);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // A folder that cannot be read ends the file check for that folder only; the
                // failure is logged and the recursive search goes on.
                strLog = string.Format("Failed RLF search: {0}", ex.Message);
                clientGuiControl.Log.LogMessage(MessageType.Exception, strLog);
            }
        }

        protected override void AssaysOrTypesSelectLogic(CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }

            // Only assays returned for the Base filter are offered; a null result leaves the combo
            // box empty.
            Assay[] RLFcompatibleAssays = clientGuiControl.DBProvider.GetAssays(AssayFilterType.Base);
            if (RLFcompatibleAssays != null)
            {
                lock (m_AssaysOrTypesLock)
                {
                    RLFcompatibleAssays.Select(item => item.Name).ToList().ForEach(m_AssaysOrTypes.Add);
                }
            }
        }

        protected override void UpdateNextCommandAllowExecute()
        {
            // Next needs both an assay and at least one checked file; it is re-evaluated from the
            // assay setter and from each item's IsSelected change.
            m_NextCommand.AllowExecute = 
                (m_SelectedAssayOrType != null)
                &&  (m_DataModel.Items.Count(rlf => rlf.IsSelected == true) > 0);
        }
    }
}
