/*
 * Code-behind for a workflow activity designer with no logic beyond loading the user interface
 * defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for SingleAxisMotorMotionDesigner.xaml
    /// </summary>
    public partial class SingleAxisMotorMotionDesigner : ActivityDesigner
    {
        public SingleAxisMotorMotionDesigner()
        {
            InitializeComponent();
        }
    }
}
