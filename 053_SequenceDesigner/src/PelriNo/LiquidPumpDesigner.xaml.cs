/*
 * Code-behind for a workflow activity designer, with only the constructor that loads the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for LiquidPumpDesigner.xaml
    /// </summary>
    public partial class LiquidPumpDesigner : ActivityDesigner
    {
        public LiquidPumpDesigner()
        {
            InitializeComponent();
        }
    }
}
