/*
 * Code-behind for a workflow activity designer; the constructor only calls InitializeComponent to
 * build the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for WaitForPressureDecayDesigner.xaml
    /// </summary>
    public partial class WaitForPressureDecayDesigner : ActivityDesigner
    {
        public WaitForPressureDecayDesigner()
        {
            InitializeComponent();
        }
    }
}
