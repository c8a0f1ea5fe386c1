using System.Windows;

namespace UpdaterGui
{
    /// <summary>
    /// Interaction logic for Confirmation.xaml
    /// </summary>
    public partial class Confirmation : Window
    {
        public Confirmation()
        {
            // Loads the XAML; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
