using System.Linq;

namespace Gen3Gui
{
  using TalviTo.Gen3.Core;
  using TalviTo.Gen3.Services.SampleTrackingMgr;
  using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Holds a ScriptGroup and extracts name from it for the GUI ScriptsComboBox to use as display information.
  /// </summary>
  public class ScriptGroupItem : ObservableObject
  {
    /// <summary>
    /// This is set only in the constructor, and the item never replaces it.
    /// </summary>
    ScriptGroup m_ScriptGroup;

    /// <summary>
    /// Constructor used by factory only.
    /// </summary>
    /// <param name="sg">The ScriptGroup to hold.</param>
    private ScriptGroupItem( ScriptGroup sg ) {
      m_ScriptGroup = sg;
    }

    /// <summary>
    /// Exposes a factory for making new ScriptGroupItems.
    /// </summary>
    /// <param name="sg">The ScriptGroup to hold in the new item.</param>
    public static ScriptGroupItem CreateNewItem( ScriptGroup sg ) {
      // This factory is the only way to build an item. The group is not checked for null, so Name
      // and DisplayName would throw on read if it were null.
      return new ScriptGroupItem( sg );
    }

    /// <summary>
    /// Gets the held ScriptGroup.
    /// </summary>
    public ScriptGroup ScriptGroup {
      get { return m_ScriptGroup; }
    }

    /// <summary>
    /// Gets the Name of the held ScriptGroup. Used as the display information in ScriptsComboBox. Is public and non-static in order to be compatible with ComboBox.DisplayMemberPath.
    /// </summary>
    public string Name {
      // This must stay a public instance property, because ComboBox.DisplayMemberPath binds by
      // property name.
      get { return m_ScriptGroup.Name; }
    }

    /// <summary>
    /// Gets the DisplayName of the held ScriptGroup.
    /// </summary>
    public string DisplayName {
      get { return m_ScriptGroup.DisplayName; }
    }

  }
}
