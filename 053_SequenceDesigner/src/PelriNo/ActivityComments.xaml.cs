/*
 * Code-behind for a workflow activity designer; the constructor only loads the companion XAML
 * through InitializeComponent, so the layout and bindings are defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;
using System.Activities;
using System.Activities.Presentation.Model;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for ActivityComments.xaml
    /// </summary>
    public partial class ActivityComments : ActivityDesigner
    {
        public ActivityComments()
        {
            InitializeComponent();
        }
    }
}
