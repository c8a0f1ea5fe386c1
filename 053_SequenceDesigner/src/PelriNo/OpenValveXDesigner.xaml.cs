using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for OpenValveXDesigner.xaml
    /// </summary>
    public partial class OpenValveXDesigner : ActivityDesigner
    {
        public OpenValveXDesigner()
        {
            InitializeComponent();
        }
    }
}
