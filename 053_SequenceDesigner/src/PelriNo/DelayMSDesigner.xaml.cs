/*
 * Code-behind for an activity designer; everything it displays comes from the XAML loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for DelayMSDesigner.xaml
    /// </summary>
    public partial class DelayMSDesigner : ActivityDesigner
    {
        public DelayMSDesigner()
        {
            InitializeComponent();
        }
    }
}
