/*
 * Code-behind for a workflow activity designer; its constructor only loads the visual tree
 * declared in markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for PressureSummaryDesigner.xaml
    /// </summary>
    public partial class PressureSummaryDesigner : ActivityDesigner
    {
        public PressureSummaryDesigner()
        {
            InitializeComponent();
        }
    }
}
