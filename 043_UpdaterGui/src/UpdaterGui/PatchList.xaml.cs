using System.Windows;

namespace UpdaterGui
{
    /// <summary>
    /// Interaction logic for PatchList.xaml
    /// </summary>
    public partial class PatchList : Window
    {
        public PatchList()
        {
            // Loads the XAML; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
