using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for OpenValvesDesigner.xaml
    /// </summary>
    public partial class OpenValvesDesigner : ActivityDesigner
    {
        public OpenValvesDesigner()
        {
            InitializeComponent();
        }
    }
}
