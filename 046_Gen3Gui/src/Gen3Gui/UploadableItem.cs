using System.Collections.ObjectModel;
using TalviTo.Gen3.Core;
using static Gen3Gui.GuiClientControl;

namespace Gen3Gui
{
    /// <summary>
    /// Defines the FileDialog data model
    /// </summary>
    public class UploadableItemDataModel
    {
        /// <summary>
        /// Observable list of date items
        /// </summary>
        public ObservableCollection<UploadableItem> Items { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UploadableItemDataModel()
        {
            Items = new ObservableCollection<UploadableItem>();
        }
    }


    /// <summary>
    /// Helper class for the FileDialog data model
    /// </summary>
    public class UploadableItem : ObservableObject
    {
        /// <summary>
        /// Column header label for the item name
        /// </summary>
        public static string NameLabel
        {
            // The label is looked up on every read and is never cached. Because the property is
            // static, bindings are not told when the text changes.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextBlockProtocolSystemColumn); }
        }

        /// <summary>
        /// New items start enabled and unselected.
        /// </summary>
        private bool m_IsEnabled = true;
        private bool m_IsSelected = false;

        /// <summary>
        /// Label of the report
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Path of the file
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Associated Assay or Category
        /// </summary>
        public string AssayOrCategory { get; set; }

        /// <summary>
        /// File does exist
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        /// Upload messages description
        /// </summary>
        public string Message { get; set; }


        /// <summary>
        /// Enable or disable the selection.
        /// This control is meant to be used by other classes.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            // Bindings read IsEnabled only once, so set it before the item is shown. Later changes
            // are not seen by the UI.
            set { m_IsEnabled = value; } // NOTE: NOT setting NotifyPropertyChange
        }

        /// <summary>
        /// Selected = true
        /// </summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                // This notifies on every assignment, including when the value is unchanged.
                m_IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
    }
}
