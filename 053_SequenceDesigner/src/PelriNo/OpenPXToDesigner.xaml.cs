/*
 * Code-behind for an activity designer whose constructor only loads the interface declared in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for OpenPXToDesigner.xaml
    /// </summary>
    public partial class OpenPXToDesigner : ActivityDesigner
    {
        public OpenPXToDesigner()
        {
            InitializeComponent();
        }
    }
}
