using System.Windows;
using System.Windows.Controls;

namespace PelriNo.Views
{
  /// <summary>
  /// Interaction logic for LabeledPresenter.xaml
  /// </summary>
  public partial class LabeledPresenter : UserControl
  {
    public LabeledPresenter()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the Label's Content
    /// </summary>
    /// <value>The Label's Content</value>
    public string LabelText
    {
      // Returns null when the label holds content that is not a string.
      get { return MyLabel.Content as string; }
      set { MyLabel.Content = value; }
    }

    /// <summary>
    /// Gets or sets the Label's ToolTip
    /// </summary>
    /// <value>The Label's ToolTip</value>
    public string LabelToolTip
    {
      // Returns null when the tooltip is not a plain string, for example when it is a ToolTip
      // object.
      get { return MyLabel.ToolTip as string; }
      set { MyLabel.ToolTip = value; }
    }

    /// <summary>
    /// Gets or sets the UIElement that this LabeledPresenter is containing
    /// </summary>
    /// <value>The UIElement that this LabeledPresenter is containing</value>
    public UIElement MyContent
    {
      // Returns null when the presenter's content is not a UIElement.
      get { return MyPresenter.Content as UIElement; }
      set { MyPresenter.Content = value; }
    }
  }
}
