/*
 * Lets the user ask for the child workflow named by an activity to be opened, and reports that
 * request to a host through the OpenRequested event. The request can come from a menu item, which
 * asks nothing, or from Enter or a left double-click on the focused designer, which first ask for
 * confirmation. The event carries only the workflow name. Whoever handles it must fill in
 * WorkflowFolder before calling GetFullFilePath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Activities.Presentation;
using System.IO;
using System.Windows.Shell;

namespace PelriNo
{
    /// <summary>
    /// Interaction logic for InvokeChildWorkflowDesigner.xaml
    /// </summary>
    public partial class InvokeChildWorkflowDesigner : ActivityDesigner
    {
        public InvokeChildWorkflowDesigner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens without a confirmation dialog, unlike the keyboard and mouse paths.
        /// </summary>
        void menuItem_Click(object sender, RoutedEventArgs e)
        {
            RaiseOpenRequested(false);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Acts only when the designer element itself has focus, so Enter pressed inside a
            // child editor still reaches that editor.
            if(IsFocused && e.Key == Key.Enter)
            {
                // Marking the event handled stops the Enter key from also reaching the designer
                // surface beneath.
                e.Handled = true;
                RaiseOpenRequested(true);
            }
        }
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Right and middle double-clicks fall through to the default designer behaviour.
            if (IsFocused && e.ChangedButton == MouseButton.Left)
            {
                e.Handled= true;
                RaiseOpenRequested(true);
            }
        }

        string GetChildWorkflowName()
        {
            // Returns null when the activity has no WorkflowName property, when that property is
            // unset, or when its value is not a string.
            var itemProperty = this.ModelItem.Properties["WorkflowName"];
            if (itemProperty != null && itemProperty.Value != null)
            {
                return itemProperty.Value.GetCurrentValue() as string;
            }
            return null;
        }

        /// <summary>
        /// Registered Events
        /// </summary>
        public event EventHandler<OpenWorkflowEventArgs> OpenRequested;
        void RaiseOpenRequested(bool bVisualConfirmation)
        {
            // Any answer but Yes, including closing the dialog, cancels the request.
            if (bVisualConfirmation == true)
            {
                var res = MessageBox.Show("Open child workflow in a new tab?", "InvokeChildWorkflow", MessageBoxButton.YesNo);
                if (res != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            // With no subscribers, the request is silently dropped after the dialog.
            if (OpenRequested != null)
            {
                OpenRequested(this, new OpenWorkflowEventArgs(GetChildWorkflowName()));
            }
        }

    }

    public class OpenWorkflowEventArgs : EventArgs
    {
        public OpenWorkflowEventArgs(string workflowName)
        {
            WorkflowName = workflowName;
            WorkflowFolder = null;
        }

        public string WorkflowName { get; private set; }
        public string WorkflowFolder { get; set;}

        public string GetFullFilePath()
        {
            // Path.Combine throws when WorkflowFolder is still null, so a handler must set it
            // first. For example, a folder "C:\flows" and the name "child.xaml" give
            // "C:\flows\child.xaml".
            return System.IO.Path.Combine(WorkflowFolder, WorkflowName);
        }
    }
}
