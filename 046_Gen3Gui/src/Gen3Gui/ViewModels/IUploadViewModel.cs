/*
 * Contract for an upload window's view model. It covers a list of choices with the current
 * selection, the items offered for upload, and visibility and progress state the view toggles. It
 * also provides back and next commands and read-only display strings. Owner lets the view model
 * hold the window it belongs to.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace Gen3Gui.ViewModels
{
    public interface IUploadViewModel
    {
        ObservableCollection<String> AssaysOrTypes { get; }
        string SelectedAssayOrType { get; set; }
        ObservableCollection<UploadableItem> UploadableItems { get; }
        System.Windows.Window Owner { get; set; }
        System.Windows.Visibility WindowIsVisible { get; set; }
        System.Windows.Visibility AssayComboVisible { get; set; }
        System.Windows.Visibility ProgressBarVisible { get; set; }
        System.Windows.Visibility ProgressAnimationVisible { get; set; }
        /// <summary>
        /// The WPF SelectionMode decides whether the item list allows one or several selections.
        /// </summary>
        SelectionMode ListSelectionMode { get; set; }
        int ProgressBarValue { get; set; }

        ICommand BackCommand { get; }
        ICommand NextCommand { get; }

        String AssayOrTypeText { get; }
        String BackButtonText { get; }
        String InstructionText { get; }
        String NextButtonText { get; }
        String TitleText { get; }
    }
}
