/*
 * Code-behind for a workflow activity designer whose constructor only builds the visual tree
 * declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for BinaryValveDesigner.xaml
    /// </summary>
    public partial class BinaryValveDesigner : ActivityDesigner
    {
        public BinaryValveDesigner()
        {
            InitializeComponent();
        }
    }
}
