/*
 * Code-behind for a workflow activity designer, holding nothing beyond the constructor that loads
 * the XAML-defined user interface.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for ConnectWastePortsDesigner.xaml
    /// </summary>
    public partial class ConnectWastePortsDesigner : ActivityDesigner
    {
        public ConnectWastePortsDesigner()
        {
            InitializeComponent();
        }
    }
}
