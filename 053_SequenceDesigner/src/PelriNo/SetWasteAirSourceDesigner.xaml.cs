using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for SetWasteAirSourceDesigner.xaml
    /// </summary>
    public partial class SetWasteAirSourceDesigner : ActivityDesigner
    {
        public SetWasteAirSourceDesigner()
        {
            InitializeComponent();
        }
    }
}
