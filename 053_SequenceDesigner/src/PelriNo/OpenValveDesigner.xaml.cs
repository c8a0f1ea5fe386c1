/*
 * Code-behind for a workflow activity designer, holding only the InitializeComponent call that
 * builds its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for OpenValveDesigner.xaml
    /// </summary>
    public partial class OpenValveDesigner : ActivityDesigner
    {
        public OpenValveDesigner()
        {
            InitializeComponent();
        }
    }
}
