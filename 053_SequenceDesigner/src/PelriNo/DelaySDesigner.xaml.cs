/*
 * Code-behind for an activity designer whose constructor just builds the visual tree declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for DelaySDesigner.xaml
    /// </summary>
    public partial class DelaySDesigner : ActivityDesigner
    {
        public DelaySDesigner()
        {
            InitializeComponent();
        }
    }
}
