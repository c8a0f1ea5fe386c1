/*
 * Hosts the tabbed workflow designer beside property and outline panes and customizes the toolbox
 * once at construction. On a tab switch, both panes are refilled from the newly active designer.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Toolbox;
using System.Windows;
using System.Windows.Controls;

namespace EvnoLia.Views
{
  /// <summary>
  /// Interaction logic for DesignerView.xaml
  /// </summary>
  public partial class DesignerView : UserControl
  {
    public DesignerView()
    {
      InitializeComponent();

      NanoWorkflowDesigner.Customize(MyToolbox.MyContent as ToolboxControl);
    }

    public TabbedDesigner TabbedDesigner
    {
      get { return TabbedDesignerControl; }
    }

    private void TabbedDesigner_TabSwitched(object sender, EventArgs e)
    {
      NanoWorkflowDesigner nwd = this.TabbedDesigner.ActiveDesigner;
      // Null once the last tab is gone; both panes are then emptied so they show no closed
      // designer's views.
      if (nwd != null)
      {
        MyPropertyView.MyContent = nwd.GetPropertyInspectorView();
        MyOutlineView.MyContent = nwd.GetOutlineView();
      }
      else
      {
        MyPropertyView.MyContent = null;
        MyOutlineView.MyContent = null;
      }
    }
  }
}
