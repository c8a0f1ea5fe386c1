namespace EvnoLia
{
  using System;
  using System.Activities.Presentation.Toolbox;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Interop;
  using Microsoft.Win32;
  using PelriNo;

  /// <summary>
  /// A WorkflowDesigner container that supports a TabControl of child WorkflowDesigners
  /// </summary>
  public partial class TabbedDesigner : UserControl
  {
    public TabbedDesigner()
    {
      InitializeComponent();

      TabControl tabController = GetTabControl();

      // Clear out any blank tab item that is visible in the Xaml designer.
      tabController.Items.Clear();

      // Subscribed after the Clear above, so emptying the design-time items never raises
      // TabSwitched.
      tabController.SelectionChanged += this.TabControlSelectionChanged;
    }

    /// <summary>
    /// Gets the active child designer
    /// </summary>
    public NanoWorkflowDesigner ActiveDesigner
    {
      get { return this.GetActiveDesigner(); }
    }

    /// <summary>
    /// Helper method to access the object that we named tabControl.
    /// </summary>
    /// <returns>Returns the XAML's tabControl object</returns>
    private TabControl GetTabControl()
    {
      return this.tabControl;
    }

    /// <summary>
    /// Helper method to gets the active tab item
    /// </summary>
    /// <returns>Returns the NanoTabItem of the currently loaded workflow script or NULL if no script is loaded</returns>
    private NanoTabItem GetActiveTabItem()
    {
      // Null when no tab is selected, including when the control holds no tabs.
      return this.GetTabControl().SelectedItem as NanoTabItem;
    }

    /// <summary>
    /// Helper method to gets the active designer 
    /// </summary>
    /// <returns>Returns the NanoWorkflowDesigner object of the actived NanoTabItem, or NULL if the actived NanoTabItem is NULL</returns>
    private NanoWorkflowDesigner GetActiveDesigner()
    {
      return GetActiveDesigner(this.GetActiveTabItem());
    }

    /// <summary>
    /// Helper method to gets the active designer
    /// </summary>
    /// <param name="tItem">The NanoTabItem associated with the NanoWorkflowDesigner</param>
    /// <returns>Returns the NanoWorkflowDesigner object of the actived NanoTabItem, or NULL if the actived NanoTabItem is NULL</returns>
    private NanoWorkflowDesigner GetActiveDesigner(NanoTabItem tItem)
    {
      if (tItem != null)
      {
        return tItem.WorkflowDesigner;
      }

      return null;
    }

    /// <summary>
    /// Gets the number of tabs in the tabbed designer.
    /// </summary>
    /// <returns>Returns the number of loaded scripts in EvnoLia.</returns>
    public int GetOpenTabCount()
    {
      // We can simply check the control that holds the total items to determine 
      //   the number of open tabs.
      return this.GetTabControl().Items.Count;
    }

    /// <summary>
    /// Helper method to find an open tab page based upon a case-insensitive filepath search.
    /// Returns the NanoTabItem of the matching filepath, or NULL if not found.
    /// </summary>
    /// <param name="sFullFilepath">Full path and filename of the tab</param>
    /// <returns>Returns the NanoTabItem of the specified filepath, or NULL if not found</returns>
    private NanoTabItem FindOpenTab(string sFullFilepath)
    {
      if (string.IsNullOrEmpty(sFullFilepath))
        return null;

      TabControl tabController = this.GetTabControl();
      // Every item is assumed to be a NanoTabItem; the foreach cast throws on any other item. The
      // first tab whose designer reports a match wins.
      foreach (NanoTabItem nwfdTab in tabController.Items)
      {
        if (nwfdTab.WorkflowDesigner.IsScriptSavedAs(sFullFilepath))
        {
          return nwfdTab;
        }
      }  // for each open tab

      return null;
    }

    /// <summary>
    /// Event handler to close a tab when requested from the child tab(s)
    /// </summary>
    /// <param name="sender">The NanoTabItem sending the event</param>
    /// <param name="e">Not used</param>
    private void OnCloseTabRequested(object sender, RoutedEventArgs e)
    {
      NanoTabItem tab = sender as NanoTabItem;
      if (tab != null)
      {
        this.CloseTab(tab);
      }
    }

    /// <summary>
    /// The workflow designer will request that EvnoLia open the workflow that has been invoked
    /// as a child workflow of the master workflow
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The OpenWorkflowEventArgs fields indicating the child workflow that we are being asked to open</param>
    private void OnChildWorkflowRequested(object sender, OpenWorkflowEventArgs e)
    {
      // The name is checked before the folder, so only one problem is shown per request.
      string sProblem = null;

      // required fields to have a child workflow
      if (string.IsNullOrEmpty(e.WorkflowName))
      {
        sProblem = "WorkflowName cannot be null or empty.";
      }
      else if (string.IsNullOrEmpty(e.WorkflowFolder))
      {
        sProblem = "WorkflowFolder not yet established: please save your workflow.";
      }
      if (sProblem != null)
      {
        MessageBox.Show(sProblem, "InvokeChildWorkflow", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }
      
      // An already-open child workflow is brought to the front rather than loaded into a second
      // tab.
      string fullFilepath = e.GetFullFilePath();
      NanoTabItem existingTab = this.FindOpenTab(fullFilepath);
      
      // do we already have this child workflow open
      if (existingTab == null)
      {
        // if we can't find an open tab, then create and display the workflow
        this.NewTab(fullFilepath);
      }
      else
      {
        TabControl tabController = this.GetTabControl();
        // Selecting a different tab raises SelectionChanged, which in turn raises TabSwitched.
        tabController.SelectedItem = existingTab;
      }
    }

    /// <summary>
    /// Event fired when the user selects a different tab
    /// </summary>
    private EventHandler tabSwitched;

    /// <summary>
    /// Event fired when the user selects a different tab
    /// </summary>
    public event EventHandler TabSwitched
    {
      add { this.tabSwitched += value; }
      remove { this.tabSwitched -= value; }
    }

    /// <summary>
    /// Adds a blank tab item to the tabbed designer host
    /// </summary>
    public void NewEmptyTab()
    {
      this.NewTab(null);
    }

    /// <summary>
    /// Adds a tab item to the tabbed designer host and prompt for the path of the
    /// Xamlx file to load into the designer.
    /// </summary>
    public void NewTabBrowseSource()
    {
      string filename = BrowseToXaml();
      if (string.IsNullOrEmpty(filename) == false)
      {
        this.NewTab(filename);
      }
    }

    /// <summary>
    /// Adds a tab item to the tabbed designer host
    /// </summary>
    /// <param name="sFullFilepath">The filepath of the xaml to load into the designer if opening</param>
    public void NewTab(string sFullFilepath)
    {
      try
      {
        // The child-workflow and close handlers are attached before loading, so a loaded tab is
        // wired up the moment it is added.
        NanoTabItem newTab = new NanoTabItem();

        newTab.WorkflowDesigner.ChildWorkflowRequested += this.OnChildWorkflowRequested;
        newTab.CloseTabRequested += this.OnCloseTabRequested;

        // When InitializeTab returns false the tab is dropped and the selection is left unchanged.
        if (newTab.InitializeTab(sFullFilepath))
        {
          TabControl tabController = this.GetTabControl();
          int idxAdded = tabController.Items.Add(newTab);
          // Selecting the new index raises TabSwitched for the new tab.
          tabController.SelectedIndex = idxAdded;
        }
      }
      catch (Exception ex)
      {
        // Failures while creating or loading are reported here and not rethrown.
        ErrorHandler.ErrMsg(ex);
      }
    }

    #region Tab Switching Code
    /// <summary>
    /// Event hook raised when the selected tab index changes
    /// </summary>
    /// <param name="sender">The master tabcontrol</param>
    /// <param name="e">Information about the changed tab index</param>
    private void TabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged is a routed event, so selectors inside a tab's content bubble their own
      // changes up to here; only the tab control's own changes count as a tab switch.
      if (e.OriginalSource != sender)
      {
        return;
      }

      // Exactly one added item means a real switch. When the last tab is removed, AddedItems is
      // empty and the second branch handles it.
      if (e.AddedItems.Count == 1)
      {
        this.RaiseTabSwitched(e.AddedItems[0] as NanoTabItem);
      }
      else if (e.RemovedItems.Count > 0 && this.GetTabControl().Items.Count == 0)
      {
        // Tab was removed, and it was the last tab... need to reset outline and designer views
        //   to prevent a crash.
        this.RaiseTabSwitched(null);
      }
    }

    /// <summary>
    /// Raise the TabSwitched event for the view to catch and rewire.
    /// </summary>
    /// <param name="tabItem">The tab item that was just selected</param>
    private void RaiseTabSwitched(NanoTabItem tabItem)
    {
      if (this.tabSwitched != null)
      {
        // The sender is the newly selected tab item, or null when no tabs remain, not this
        // control.
        this.tabSwitched(tabItem, new EventArgs());
      }
    }
    #endregion Tab Switching Code

    #region Load & Save Workflow Code
    /// <summary>
    /// Shows an OpenFileDialog that you can use to search and load
    /// a Xamlx file from the local drives
    /// </summary>
    /// <returns>The complete filepath and filename, or NULL if the user canceled, or File Not Found</returns>
    public static string BrowseToXaml()
    {
      try
      {
        OpenFileDialog openFile = new OpenFileDialog();
        openFile.DefaultExt = ".xaml";
        openFile.Filter = "Xaml documents (.xaml)|*.xaml";
        bool? result = openFile.ShowDialog();
        // ShowDialog returns a nullable bool; only true means a file was chosen.
        if (result == true)
        {
          return openFile.FileName;
        }
      }
      catch (Exception ex)
      {
        ErrorHandler.ErrMsg(ex);
      }

      return null;
    }

    /// <summary>
    /// Save all tab controls that are tied to a file on disk
    /// and are modified.
    /// </summary>
    public void SaveAllTabs()
    {
      TabControl tabController = GetTabControl();
      // Tabs without a file path each open a Save As dialog; cancelling one skips only that tab.
      foreach (NanoTabItem tItem in tabController.Items)
      {
        this.FileSave(tItem);
      }
    }

    /// <summary>
    /// Closes all workflow tabs.
    /// </summary>
    public void CloseAllTabs()
    {
      // walk them in reverse
      TabControl tabController = GetTabControl();
      // Walked from the end because CloseTab removes items, which would shift later indexes in a
      // forward loop. A tab whose save prompt is cancelled stays open, and the loop moves on.
      for (int i = tabController.Items.Count - 1; i >= 0; i--)
      {
        this.CloseTab(tabController.Items[i] as NanoTabItem);
      }
    }

    /// <summary>
    /// Removes the currently selected tab from the tabbed designer
    /// </summary>
    public void CloseTab()
    {
      this.CloseTab(this.GetActiveTabItem());
    }

    /// <summary>
    /// Removes the specified tab from the tabbed designer
    /// </summary>
    /// <param name="tItem">The child tab to remove</param>
    public void CloseTab(NanoTabItem tItem)
    {
      // The tab is removed only when the prompt allows it; Cancel keeps it open.
      if (this.PromptToSaveChanges(this.GetActiveDesigner(tItem)))
      {
        TabControl tabController = this.GetTabControl();
        tabController.Items.Remove(tItem);
      }
    }

    /// <summary>
    /// Saves the current workflow to another location. This method forces the 
    /// SaveAs File Dialog to open.
    /// </summary>
    public void FileSaveAs()
    {
      this.FileSaveAs(this.GetActiveTabItem());
    }

    /// <summary>
    /// Saves the current workflow to another location. This method forces the 
    /// SaveAs File Dialog to open.
    /// </summary>
    private void FileSaveAs(NanoTabItem tItem)
    {
      try
      {
        string filename;

        // Display SaveFileDialog to get file name
        SaveFileDialog saveFile = new SaveFileDialog();
        saveFile.DefaultExt = ".xaml";
        saveFile.Filter = "Xaml documents (.xaml)|*.xaml";
        bool? result = saveFile.ShowDialog();
        if (result == true)
        {
          filename = saveFile.FileName;
        }
        else
        {
          // Cancelling the dialog leaves the designer untouched.
          return;
        }

        NanoWorkflowDesigner nwd = this.GetActiveDesigner(tItem);
        if (nwd != null)
        {
          nwd.SaveWorkflowAs(filename);
        }
      }
      catch (Exception ex)
      {
        ErrorHandler.ErrMsg(ex);
      }
    }

    /// <summary>
    /// Saves the workflow if it is determined to have changes. 
    /// </summary>
    private void FileSave(NanoTabItem tItem)
    {
      NanoWorkflowDesigner nwd = this.GetActiveDesigner(tItem);
      if (nwd != null)
      {
        // A workflow that was never saved to disk goes through the Save As dialog.
        if (nwd.IsMissingFilepath)
          this.FileSaveAs(tItem);
        else
          nwd.SaveWorkflow();
      }
    }

    /// <summary>
    /// Saves the selected tab; does nothing when no tab is open.
    /// </summary>
    public void FileSave()
    {
      this.FileSave(this.GetActiveTabItem());
    }

    /// <summary>
    /// Checks to see if a modified script should be saved
    /// </summary>
    /// <param name="nwfd">The NanoWorkflowDesigner to check for modifications</param>
    /// <returns>Returns true if you should continue on with your editions, or
    /// false if you need to abort operations... the user chose cancel.</returns>
    private bool PromptToSaveChanges(NanoWorkflowDesigner nwfd)
    {
      // Check if the workflow has changed and prompt the user to save it first.
      bool bContinue = true;
      if (nwfd != null)
      {
        // Unchanged workflows continue without a prompt.
        if (nwfd.IsChanged)
        {
          MessageBoxResult result = MessageBox.Show("Workflow has changed.  Do you want to save?", "Save Workflow", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
          if (result == MessageBoxResult.Cancel)
          {
            // Cancel tells the caller to abort; No continues without saving.
            bContinue = false;
          }
          else if (result == MessageBoxResult.Yes)
          {
            nwfd.SaveWorkflow();            
          }
        }
      }

      return bContinue;
    }
    #endregion Load & Save Workflow Code
  }
}
