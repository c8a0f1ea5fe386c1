/*
 * Prepares the quick-start screen: the next run name plus pick lists of code sets, protocols,
 * fields of view and sample counts. Each time WindowIsVisible becomes Visible, a thread-pool task
 * runs PopulateModel. PopulateModel shows the progress animation, clears readiness and the lists,
 * and waits for UpdateModel to fetch the run and call the four Bind methods in turn. Because the
 * lists are filled off the UI thread, each collection is registered with WPF collection
 * synchronization under its own lock object, and additions are made while holding that lock. The
 * FOV and sample-count lists are built only once and keep their contents across showings, while
 * code sets and protocols are rebuilt every time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Threading.Tasks;
using System.Threading;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Windows.Controls;
using Gen3Gui.Windows;
using CodeSet = TalviTo.Gen3.Database.CodeSet;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;

namespace Gen3Gui {
    public class QuickStartViewModel : ObservableObject {
        #region Members

        /// <summary>
        /// Index selected in a combo box before a better default is known; it is also the fallback
        /// FOV index.
        /// </summary>
        private const Int32 c_InitialComboBoxSelectionIndex = 0;
        protected GuiClientControl clientGuiControl = null;
        /// <summary>
        /// One lock per bound collection. Each is registered with WPF in the constructor, so code
        /// that changes a collection off the UI thread must hold the matching lock.
        /// </summary>
        private readonly Object m_CodeSetItemsLock = new Object();
        private readonly Object m_ProtocolItemsLock = new Object();
        private readonly Object m_FovItemsLock = new Object();
        private readonly Object m_SampleCountItemsLock = new Object();
        /// <summary>
        /// This initial instance is replaced in the constructor by the configured quick-start info,
        /// which GetNextQuickStartRun then fills.
        /// </summary>
        public QuickStartItem QuickStartDataItem = new QuickStartItem();
        protected GenericDataModel m_CodeSetModel = null;
        protected ObservableCollection<ScriptGroupItem> m_ProtocolModel = null;        
        protected ObservableCollection<DataResolutionItem> m_FovModel = null;
        protected ObservableCollection<Int32> m_SampleCountModel = null;
        
        protected DataItem m_SelectedCodeSetItem = null;
        protected ScriptGroupItem m_SelectedProtocolItem = null;
        protected DataResolutionItem m_SelectedResolutionItem = null;
        /// <summary>
        /// Position of the default FOV in m_FovModel. BindFOVs finds it on the first build and
        /// keeps it for later showings, since the list is not rebuilt.
        /// </summary>
        protected Int32 m_DefaultResolutionIndex = c_InitialComboBoxSelectionIndex;
        protected Int32 m_SelectedSampleCountIndex = c_InitialComboBoxSelectionIndex;

        /// <summary>
        /// The code-set area has two alternative displays, the list or a message saying none are
        /// available.
        /// </summary>
        private Visibility m_NoCodeSetsVisible = Visibility.Hidden;
        private Visibility m_CodeSetListVisible = Visibility.Hidden;
        private Visibility m_windowIsVisible = Visibility.Hidden;
        private Visibility m_ProgressAnimationVisible = Visibility.Hidden;
        private Visibility m_ProtocolListVisible = Visibility.Hidden;
        private Visibility m_SampleCountListVisible = Visibility.Hidden;
        private Visibility m_FovListVisible = Visibility.Hidden;
        

        private string instructionText = "Not Set";
        private String m_NoCodeSetsMessage;
        private String m_RunName;
        private bool m_IsReady;
        private bool m_IsRunReview;
        private bool m_IsCodeSetSelected;
        private bool m_IsProtocolSelected;
        /// <summary>
        /// A new source is created on each showing; PopulateModel passes its token to the wait on
        /// UpdateModel.
        /// </summary>
        private CancellationTokenSource m_tokenSource;
        private QuickStartWindow m_Owner = null;
        #endregion

        #region Constructors
        public QuickStartViewModel() {
            clientGuiControl = GuiClientControl.Instance;
            QuickStartDataItem = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartInfo;
            m_CodeSetModel = new GenericDataModel();
            m_ProtocolModel = new ObservableCollection<ScriptGroupItem>();
            m_FovModel = new ObservableCollection<DataResolutionItem>();
            m_SampleCountModel = new ObservableCollection<Int32>();
            // EnableCollectionSynchronization is called on the dispatcher thread so that WPF
            // bindings lock on the same object that the background population uses.
            App.Current.Dispatcher.Invoke(delegate {
                BindingOperations.EnableCollectionSynchronization(m_CodeSetModel.Data, m_CodeSetItemsLock);
            });
            App.Current.Dispatcher.Invoke(delegate {
                BindingOperations.EnableCollectionSynchronization(m_ProtocolModel, m_ProtocolItemsLock);
            });
            App.Current.Dispatcher.Invoke(delegate {
                BindingOperations.EnableCollectionSynchronization(m_FovModel, m_FovItemsLock);
            });
            App.Current.Dispatcher.Invoke(delegate {
                BindingOperations.EnableCollectionSynchronization(m_SampleCountModel, m_SampleCountItemsLock);
            });
            /// set up some default values
            SampleCountListVisible = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartScreen.ShowSamplesList ? Visibility.Visible : Visibility.Hidden;
            // Configuration decides once, here, whether the sample-count and FOV lists appear;
            // both lists are still filled either way.
            FovListVisible = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartScreen.ShowFOVList ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region ViewModel Properties
        public QuickStartWindow Owner {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        /// <summary>
        /// WindowVisibilityChanged runs before the field changes and only on an actual change; the
        /// notification is raised on every assignment.
        /// </summary>
        public Visibility WindowIsVisible {
            get { return m_windowIsVisible; }
            set {
                if (m_windowIsVisible != value) {
                    WindowVisibilityChanged(value);
                }
                m_windowIsVisible = value;
                NotifyPropertyChanged("WindowIsVisible");
            }
        }

        public Visibility ProgressAnimationVisible {
            get { return m_ProgressAnimationVisible; }
            set {
                m_ProgressAnimationVisible = value;
                NotifyPropertyChanged("ProgressAnimationVisible");
            }
        }

        public Visibility CodeSetListVisible {
            get { return m_CodeSetListVisible; }
            set {
                m_CodeSetListVisible = value;
                NotifyPropertyChanged("CodeSetListVisible");
            }
        }

        public Visibility NoCodeSetsVisible {
            get { return m_NoCodeSetsVisible; }
            set {
                m_NoCodeSetsVisible = value;
                NotifyPropertyChanged("NoCodeSetsVisible");
            }
        }

        /// <summary>
        /// Setting this also swaps the instruction text: Visible gives the with-protocol
        /// instruction, any other value the without-protocol one.
        /// </summary>
        public Visibility ProtocolListVisible {
            get { return m_ProtocolListVisible; }
            set {
                m_ProtocolListVisible = value;
                InstructionText = (m_ProtocolListVisible == Visibility.Visible) ? QuickStartWindow.InstructionWithProtocol : QuickStartWindow.InstructionWithoutProtocol;
                NotifyPropertyChanged("ProtocolListVisible");
            }
        }
        
        public String InstructionText {
            get { return instructionText; }
            set {
                instructionText = value;
                NotifyPropertyChanged("InstructionText");
            }
        }

        public Visibility SampleCountListVisible {
            get { return m_SampleCountListVisible; }
            set {
                m_SampleCountListVisible = value;
                NotifyPropertyChanged("SampleCountListVisible");
            }
        }

        public Visibility FovListVisible {
            get { return m_FovListVisible; }
            set {
                m_FovListVisible = value;
                NotifyPropertyChanged("FovListVisible");
            }
        }

        public bool IsReady {
            get { return m_IsReady; }
            set {
                m_IsReady = value;
                NotifyPropertyChanged("IsReady");
            }
        }

        public bool IsRunReview {
            get { return m_IsRunReview; }
            set {
                m_IsRunReview = value;
                NotifyPropertyChanged("IsRunReview");
            }
        }

        public bool IsCodeSetSelected {
            get { return m_IsCodeSetSelected; }
            set {
                m_IsCodeSetSelected = value;
                NotifyPropertyChanged("IsCodeSetSelected");
            }
        }

        public bool IsProtocolSelected {
            get { return m_IsProtocolSelected; }
            set {
                m_IsProtocolSelected = value;
                NotifyPropertyChanged("IsProtocolSelected");
            }
        }

        public String RunName {
            get { return m_RunName; }
            set {
                m_RunName = value;
                NotifyPropertyChanged("RunName");
            }
        }

        public String NoCodeSetsMessage {
            get { return m_NoCodeSetsMessage; }
            set {
                m_NoCodeSetsMessage = value;
                NotifyPropertyChanged("NoCodeSetsMessage");
            }
        }

        public ObservableCollection<DataItem> CodeSets {
            get { return m_CodeSetModel.Data; }
        }

        public ObservableCollection<ScriptGroupItem> Protocols {
            get { return m_ProtocolModel; }
        }

        /// <summary>
        /// This setter and SelectedProtocolItem's store the value without notifying, so code that
        /// sets them does not refresh the bound UI.
        /// </summary>
        public DataItem SelectedCodeSetItem {
            get { return m_SelectedCodeSetItem; }
            set {
                if (m_SelectedCodeSetItem != value) {
                    m_SelectedCodeSetItem = value;
                }
            }
        }

        public ScriptGroupItem SelectedProtocolItem {
            get { return m_SelectedProtocolItem; }
            set {
                if (m_SelectedProtocolItem != value) {
                    m_SelectedProtocolItem = value;
                }
            }
        }

        public ObservableCollection<DataResolutionItem> Fovs {
            get { return m_FovModel; }
        }

        /// <summary>
        /// Unlike the code-set and protocol selections, this one notifies, so the default that
        /// BindFOVs picks reaches the combo box.
        /// </summary>
        public DataResolutionItem SelectedResolutionItem {
            get { return m_SelectedResolutionItem; }
            set {
                m_SelectedResolutionItem = value;
                NotifyPropertyChanged("SelectedResolutionItem");
            }
        }

        public ObservableCollection<Int32> SampleCounts {
            get { return m_SampleCountModel; }
        }

        /// <summary>
        /// Notifies only on change; BindSamples sets it to the last index on each population.
        /// </summary>
        public Int32 SelectedSampleCountIndex {
            get { return m_SelectedSampleCountIndex; }
            set {
                if (m_SelectedSampleCountIndex != value) {
                    m_SelectedSampleCountIndex = value;
                    NotifyPropertyChanged("SelectedSampleCountIndex");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The list is cleared under its lock; IsProtocolSelected is set outside the lock and
        /// notifies the UI.
        /// </summary>
        private void ResetProtocolModel() {
            lock (m_ProtocolItemsLock) {
                m_ProtocolModel.Clear();
            }
            IsProtocolSelected = false;
        }

        /// <summary>
        /// Returns the code-set area to neutral, with both the list and the no-code-sets message
        /// hidden and the message emptied, until UpdateCodeSetsModel decides which one to show.
        /// </summary>
        private void ResetCodeSetsModel() {
            lock (m_CodeSetItemsLock) {
                m_CodeSetModel.Data.Clear();
            }
            IsCodeSetSelected = false;
            CodeSetListVisible = Visibility.Hidden;
            NoCodeSetsVisible = Visibility.Hidden;
            NoCodeSetsMessage = String.Empty;
        }

        /// <summary>
        /// With at least one code set the list is shown; with none, only the localized
        /// NoCodesetsAvailable message appears and the list stays hidden from the preceding reset.
        /// </summary>
        private void UpdateCodeSetsModel() {
            if (m_CodeSetModel.Data.Count > 0) {
                // if we have data, lets make sure to reflect it
                NoCodeSetsVisible = Visibility.Hidden;
                CodeSetListVisible = Visibility.Visible;
                NoCodeSetsMessage = String.Empty;
            }
            else {
                IsCodeSetSelected = false;
                NoCodeSetsVisible = Visibility.Visible;
                NoCodeSetsMessage = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.NoCodesetsAvailable.ToString());
            }
        }

        /// <summary>
        /// Get the QuickStart data (i.e. Codeset, Protocol, FOV, and (sample) 
        /// count).
        /// </summary>
        /// <param name="token">The cancellation token</param>
        private void UpdateModel(CancellationToken token) {
            // Asks the client to fill QuickStartDataItem, then copies its RunName for display
            // before the four lists are bound.
            clientGuiControl.GetNextQuickStartRun(QuickStartDataItem);
            RunName = QuickStartDataItem.RunName;

            // bind UI
            BindCodeSets();
            BindProtocols();
            BindFOVs();
            BindSamples();
        }

        private void WindowVisibilityChanged(Visibility NewVisibility) {
            //if NewVisibility is visible, make sure the combo boxes are updated
            if (NewVisibility == Visibility.Visible) {
                // Each showing gets a new token source, and the work runs on a thread-pool task,
                // so the setter returns without waiting for the lists to load.
                m_tokenSource = new CancellationTokenSource();
                Task.Factory.StartNew(() => PopulateModel());
            }
        }

        /// <summary>
        /// Populate all the user selectable values in the quickstart information.
        /// </summary>
        private void PopulateModel() {
            try {
                // These property and list resets run on the worker thread; the collections
                // themselves are cleared under their locks.
                ProgressAnimationVisible = Visibility.Visible;
                IsReady = false;
                IsRunReview = false;
                RunName = String.Empty;
                // reset models
                ResetProtocolModel();
                ResetCodeSetsModel();

                CancellationToken token = m_tokenSource.Token;

                // UpdateModel runs as its own task so that the wait can end early on cancellation.
                // OperationCanceledException is then swallowed and the screen becomes usable with
                // whatever was loaded.
                List<Task> tasks = new List<Task> {
                     Task.Factory.StartNew(() => UpdateModel(token))
                };

                Task.WaitAll(tasks.ToArray(), token);
            }
            catch (OperationCanceledException) {
                // letQuickstart to be visible
                // no log for this since initiated by our logic
            }
            finally {
                // Runs on success, cancellation or failure alike, so the animation hides and
                // IsReady becomes true in every case.
                ProgressAnimationVisible = Visibility.Hidden;
                IsReady = true;
            }
        }

        /// <summary>
        /// Fetches active code sets with the HybAndAssayOnly filter and lists each one by name,
        /// using the name as both Name and Value. A null result leaves the list empty, so the
        /// no-code-sets message appears.
        /// </summary>
        public void BindCodeSets() {
            ResetCodeSetsModel();

            CodeSet[] codeSets = null;

            /// get No Sample, Hyb and Assay Only,active codesets.
            codeSets = clientGuiControl.DBProvider.GetCodeSets(AssayFilterType.HybAndAssayOnly,
                ActiveFilterType.ActiveOnly);

            if (codeSets != null) {
                DataItem item = null;
                lock (m_CodeSetItemsLock) {
                    foreach (CodeSet codeset in codeSets) {
                        item = DataItem.CreateNewDataItem();
                        item.Name = codeset.Name;
                        item.Value = codeset.Name;
                        m_CodeSetModel.Data.Add(item);
                    }
                }
            }

            UpdateCodeSetsModel();
        }

        /// <summary>
        /// Loads protocol script groups. The finally block applies the computed visibility even on
        /// the early null return, which leaves the list hidden.
        /// </summary>
        public void BindProtocols() {
            Visibility visibility = Visibility.Hidden;
            try {
                ScriptGroup[] sgs = null;

                ResetProtocolModel();
                /// get non admin script groups
                sgs = clientGuiControl.DBProvider.GetScriptGroupsByScriptType(ScriptType.Protocol);
                if (sgs == null) {
                    return;
                }
                // With exactly one protocol the list is hidden and that protocol is selected
                // automatically. The field is written directly, so no selection notification is
                // raised; otherwise the user must choose.
                visibility = sgs.Length == 1 ? Visibility.Hidden : Visibility.Visible;
                lock (m_ProtocolItemsLock) {
                    foreach (ScriptGroup sg in sgs) {
                        m_ProtocolModel.Add(ScriptGroupItem.CreateNewItem(sg));
                    }
                }
                // if there is one selection don't force user to make a selection
                if (m_ProtocolModel.Count == 1) {
                    m_SelectedProtocolItem = m_ProtocolModel[0];
                    IsProtocolSelected = true;
                }
            }
            finally {
                ProtocolListVisible = visibility;
            }
        }        

        public void BindSamples() {
            // The list of counts 1 to 12 is built only while it is empty, so repeated showings
            // reuse it.
            if (m_SampleCountModel.Count <= 0) {
                List<int> sampleResults = new List<int>();

                // Get the max number of samples possible 
                int maxSamples = 12;
                for (int i = 1; i <= maxSamples; ++i) {
                    sampleResults.Add(i);
                }

                lock (m_SampleCountItemsLock) {
                    foreach (int cnt in sampleResults) {
                        m_SampleCountModel.Add(cnt);
                    }
                }
            }
            // Selects the last entry on every call: index 11 of the twelve counts, which is 12
            // samples.
            SelectedSampleCountIndex = m_SampleCountModel.Count - 1;
        }

        /// <summary>
        /// Builds the FOV list from configuration only on the first call. The default index is the
        /// last entry whose name equals DataResolution.DefaultName, or 0 when none matches; for
        /// example, entries X, default, Y give index 1.
        /// </summary>
        public void BindFOVs() {
            if (m_FovModel.Count <= 0) {
                m_FovModel.Clear();
                m_DefaultResolutionIndex = c_InitialComboBoxSelectionIndex;
                DataResolutionItem item = null;
                List<TalviTo.Gen3.Core.DataResolution> resolutions = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartScreen.FOVList;
                for (int i = 0; i < resolutions.Count; ++i) {
                    item = DataResolutionItem.CreateNewItem();
                    item.DataResolution = resolutions[i];
                    lock (m_FovItemsLock) {
                        m_FovModel.Add(item);
                    }
                    if ((resolutions[i].Name == TalviTo.Gen3.Core.DataResolution.DefaultName))
                    {
                        m_DefaultResolutionIndex = i;
                    }
                }
            }
            // Reads index m_DefaultResolutionIndex, so the configured FOV list must hold at least
            // one entry.
            SelectedResolutionItem = m_FovModel[m_DefaultResolutionIndex];
        }
        #endregion
    }
}
