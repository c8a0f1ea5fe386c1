namespace Gen3Gui
{
  using TalviTo.Gen3.Core;
  using TalviTo.Gen3.Services.SampleTrackingMgr;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Holds a DataResolution for the GUI to use as display information.
  /// </summary>
  public class DataResolutionItem : ObservableObject
  {


    /// <summary>
    /// Private, so instances come only from CreateNewItem.
    /// </summary>
    private DataResolutionItem() {
    }

    /// <summary>
    /// Exposes a factory for making new DataResolutionItems.
    /// </summary>
    public static DataResolutionItem CreateNewItem() {
      // DataResolution is left null until a caller sets it.
      return new DataResolutionItem();
    }

    /// <summary>
    /// Gets the DataResolution.
    /// </summary>
    public TalviTo.Gen3.Core.DataResolution DataResolution { get; set; }

 

  }
}
