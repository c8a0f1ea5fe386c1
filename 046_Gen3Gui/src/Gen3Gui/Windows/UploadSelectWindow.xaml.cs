using System.Windows.Controls;
using Gen3Gui.ViewModels;
using TalviTo.Gen3.Core;
using static Gen3Gui.GuiClientControl;

namespace Gen3Gui.Windows
{
    public partial class UploadSelectWindow : TalviToWindow
    {
        /// <summary>
        ///Initializes a new instance of the <see cref="UploadSelectWindow"/> class.
        /// </summary>
        public UploadSelectWindow(IUploadViewModel ViewModel): base()
        {
            InitializeComponent();
            // Gives the view model a reference to this window before it becomes the binding
            // source.
            ViewModel.Owner = this;
            DataContext = ViewModel;
        }
    }
}
