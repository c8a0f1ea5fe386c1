/*
 * Code-behind for an activity designer; the markup loaded by InitializeComponent supplies all of
 * its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for MetaDesigner.xaml
    /// </summary>
    public partial class MetaDesigner : ActivityDesigner
    {
        public MetaDesigner()
        {
            InitializeComponent();
        }
    }
}
