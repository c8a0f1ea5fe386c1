/*
 * Code-behind for an activity designer; the only logic is the generated InitializeComponent call
 * that loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for CommentDesigner.xaml
    /// </summary>
    public partial class CommentDesigner : ActivityDesigner
    {
        public CommentDesigner()
        {
            InitializeComponent();
        }
    }
}
