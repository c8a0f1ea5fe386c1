/*
 * Shows the configuration as a tree of sections on the left and lets the user edit the values of
 * the selected section in the list view on the right, then apply, undo, back up or restore them.
 * Initialize builds the tree by having TraverseAndBuild recurse over object-typed properties of a
 * fresh NanoWorkflowConfigFile, and tags each child node with a NanoConfigHive read from its
 * property; the root node carries no hive. Selecting a node, through AfterSelect or
 * SelectTreeNode, records it in m_ActiveNode and passes its hive to the list view, and edits
 * reported back by the list view mark that hive dirty and recolor the node. Apply writes every
 * hive and then the config file, and only after a successful write cleans and rereads every hive;
 * Cancel All and Undo roll hives back instead. Backups and restores are XML files in the
 * workflow's configuration folder, whose names fill the restore combo box.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// configuration management UI
    /// </summary>
    public partial class ConfigurationManagementForm : Form
    {
        /// <summary>
        /// Last error text; set by TraverseAndBuild from a failing hive and by backup or restore,
        /// and shown by the constructor when Initialize fails.
        /// </summary>
        private string m_Error;
        private string m_Msg;
        /// <summary>
        /// Caption for the message boxes, taken from the assembly description in Initialize.
        /// </summary>
        private string m_AppTitle;
        private string m_ConfigKey;
        /// <summary>
        /// Set once in the constructor; the backup and restore paths are joined onto it and
        /// PopulateRestoreConfigFiles lists its files.
        /// </summary>
        private string m_ConfigurationFolder;
        /// <summary>
        /// Full path built by BackupConfigButton_Click just before BackupConfiguration reads it.
        /// </summary>
        private string m_ConfigFileNameBackup;
        /// <summary>
        /// Full path built by RestoreConfigButton_Click just before RestoreConfiguration reads it.
        /// </summary>
        private string m_ConfigFileNameRestore;       
        /// <summary>
        /// Node whose data the list view currently shows; set only in OnTreeNodeSelected, and used
        /// by the item-changed handler and by Apply and Cancel All to reselect the same node
        /// afterwards.
        /// </summary>
        private TreeNode m_ActiveNode;
        /// <summary>
        /// Replaced by a new instance on every Initialize, so a restore gets a freshly loaded
        /// configuration.
        /// </summary>
        private NanoWorkflowConfigFile m_WorkflowConfigFile;
        /// <summary>
        /// Colors are copied from the list view so dirty tree nodes use the same color as dirty
        /// list entries.
        /// </summary>
        private Color m_DirtyColor = Color.Empty;
        private Color m_HighlightColor = Color.Empty;
        private Color m_TextColor = Color.Empty;
        /// <summary>
        /// m_Depth tracks the current recursion level in TraverseAndBuild (root call is 0) and
        /// m_MaxDepth the deepest leaf level reached; both are reset in Initialize.
        /// </summary>
        private int m_MaxDepth;
        private int m_Depth;

        #region init

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="workflow">workflow providing the configuration folder</param>
        public ConfigurationManagementForm(NanoWorkflow workflow)
        {
            // Must run first, since every following line touches controls it creates.
            InitializeComponent();

            this.statusStrip1.Renderer = (ToolStripRenderer)new NanoToolStripRenderer();
            // Overrides the designer's true for this form.
            this.ConfigurationListView.IsWorkflowOptions = false;

            this.m_DirtyColor = this.ConfigurationListView.NanoDirtyColor;
            this.m_TextColor = this.ConfigurationListView.NanoTextColor;
            this.m_HighlightColor = this.ConfigurationListView.NanoHighlightColor;
            // Must be set before Initialize, which lists this folder to fill the restore combo
            // box.
            this.m_ConfigurationFolder = workflow.LogFolderConfiguration;

            this.m_ActiveNode = null;
            // A failed build only reports the error; the form is still constructed, with an empty
            // tree because the root node is added only on success.
            if (!this.Initialize())
            {
                System.Windows.Forms.MessageBox.Show ("Failed to initialize configuration manager: " + this.m_Error);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// build the configuration tree
        /// </summary>
        private bool Initialize()
        {
            // selected tree node
            TreeNode selectedNode = this.ConfigurationTreeView.SelectedNode;

            // initialize
            this.ConfigurationTreeView.Nodes.Clear();
            // The list is cleared as well so values from the previous tree do not remain after a
            // restore rebuilds it.
            this.ConfigurationListView.Items.Clear();

            var assemblyInfo = new NanoAssemblyST();
            this.m_AppTitle = assemblyInfo.Description;
            this.m_ConfigKey = assemblyInfo.ConfigPathProd;               

            // restore config files
            this.PopulateRestoreConfigFiles();

            // Reset because Initialize runs again after each restore.
            this.m_MaxDepth = 0;
            this.m_Depth = 0;

            // create config file
            this.m_WorkflowConfigFile = NanoWorkflowConfigFile.NewInstance;

            // get root properties
            var propInfoRoot = this.m_WorkflowConfigFile.ConfigPropertiesRoot;

            // create tree node
            TreeNode treeNode = new TreeNode();
            // The root tag stays null, so GetNanoConfigKey returns null for it: selecting the root
            // clears the list, and the Update, Undo and Clean recursions, which only visit
            // children, never touch it.
            treeNode.Text = assemblyInfo.Product;
            treeNode.Tag = null;
            // Only the first entry of the root properties is used; First throws
            // InvalidOperationException if the collection is empty.
            treeNode.Name = propInfoRoot.First().Key;

            // traverse nodes and add to tree
            if (!this.TraverseAndBuild(propInfoRoot.First().Value, treeNode))
            {
                return false;
            }
            
            // add tree node
            this.ConfigurationTreeView.Nodes.Add(treeNode);

            // update selected node
            this.SelectTreeNode(treeNode);

            return true;
        }

        /// <summary>
        /// Depth-first build: for each object-typed child it creates a node, reads its hive, builds
        /// the child's subtree, and only then attaches it. Node names join just the parent's and
        /// child's SerializeAsName, e.g. parent "A" and child "B" give "A\B" with text "B", and B's
        /// child "C" gives "B\C".
        /// </summary>
        private bool TraverseAndBuild(ConfigPropertyInfo currPropInfo, TreeNode currTreeNode)
        {
            // get child objects
            var childObjList = NanoConfigNavigator.GetProperties(currPropInfo.Value, currPropInfo.IsUserHidden, "").ObjectProperties();
            // A property without object children is a leaf; its level is recorded in m_MaxDepth.
            if (childObjList.Count <= 0)
            {
                if (this.m_Depth > this.m_MaxDepth)
                {
                    this.m_MaxDepth = this.m_Depth;
                }
                return true;
            }
            else
            {
                // traverse all props
                foreach (var childPropInfo in childObjList)
                {
                    // new child node
                    var serializeAsPath = string.Format("{0}\\{1}", currPropInfo.SerializeAsName, childPropInfo.SerializeAsName);
                    var childTreeNode = new TreeNode(childPropInfo.SerializeAsName);
                    NanoConfigHive configKey = new NanoConfigHive(serializeAsPath);
                    // A single failed read aborts the whole build, passing the hive's error up
                    // through every level to Initialize.
                    if (!configKey.Read(childPropInfo))
                    {
                        this.m_Error = configKey.Error;
                        return false;
                    }

                    // association
                    childTreeNode.Tag = configKey;
                    childTreeNode.Name = serializeAsPath;

                    // recurse down into child one level deeper
                    this.m_Depth++;
                    // The subtree is finished before the node is attached, so the parent receives
                    // a complete branch.
                    if (!this.TraverseAndBuild(childPropInfo, childTreeNode))
                    {
                        return false;
                    }
                    this.m_Depth--;

                    currTreeNode.Nodes.Add(childTreeNode);

                    // After the decrement m_Depth is the level of currTreeNode, so this expands
                    // the children of nodes at level 2 or deeper.
                    if (this.m_Depth >= 2)
                    {
                        childTreeNode.Expand();
                    }
                    else if (this.m_Depth == 2)
                    {
                        childTreeNode.Collapse(true);
                    }
                }
            }

            // Root (level 0) and its direct children (level 1) are expanded; level-1 nodes are
            // also drawn in bold. E.g. root → "Section" at level 1 is bold and expanded.
            if (this.m_Depth <= 1)
            {
                currTreeNode.Expand();
            }
            if (this.m_Depth == 1)
            {
                Font newFont = new Font(this.ConfigurationTreeView.Font, FontStyle.Bold);
                currTreeNode.NodeFont = newFont;
            }

            return true;
        }

        /// <summary>
        /// closing
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ConfigurationManagementForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hides the window as it closes; the close itself is not cancelled here.
            this.Hide();
        }       

        /// <summary>
        /// status changed
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ConfigurationListView_NanoStatusChanged(object sender, NanoStatusChangedEventArgs e)
        {
            // A null status leaves the label showing its previous text.
            if (e.StatusInfo != null)
            {
                this.toolStripStatusLabel1.Text = e.StatusInfo.Value;
            }
        }

        /// <summary>
        /// data changed
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ConfigurationListView_NanoItemChanged(object sender, System.EventArgs e)
        {
            // active node?
            if (this.m_ActiveNode != null)
            {
                // only config manager nodes
                NanoConfigHive configKey = GetNanoConfigKey(this.m_ActiveNode);
                // Nodes without a hive, such as the root, are never marked dirty.
                if (configKey != null)
                {
                    // update color
                    this.m_ActiveNode.ForeColor = this.m_DirtyColor;

                    // mark dirty
                    configKey.Dirty = true;
                }
            }
        }

        /// <summary>
        /// add NanoConfigChanged event
        /// </summary>
        [Description("Fires when the configuration state has changed."), Category("Action")]
        public event EventHandler NanoConfigChanged;

        /// <summary>
        /// fire the NanoConfigChanged event
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void OnNanoConfigChanged(object sender, System.EventArgs e)
        {
            // Raised only from the Apply button, after the user confirms the apply.
            if (this.NanoConfigChanged != null)
            {
                this.NanoConfigChanged(this, e);
            }
        }                  

        /// <summary>
        /// Apply config all tree nodes
        /// </summary>
        private void ApplyConfiguration()
        {
            // write all configs
            foreach (TreeNode groupNode in this.ConfigurationTreeView.Nodes)
            {
                // Every hive is written before the file is written; the root itself is skipped
                // because UpdateRecursive visits only children.
                UpdateRecursive(groupNode);
            }

            // write config file
            if (this.m_WorkflowConfigFile.WriteConfigFile())
            {
                // clean all configs after file write; must do it this way otherwise root config with overwrite sub nodes
                foreach (TreeNode groupNode in this.ConfigurationTreeView.Nodes)
                {
                    // Cleaning happens only after a successful write, so on failure the hives keep
                    // their dirty state and colors and Apply can be tried again.
                    CleanRecursive(groupNode);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this.m_WorkflowConfigFile.Error, "Apply Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }     
        }

        /// <summary>
        /// Backup config all tree nodes
        /// </summary>
        private void BackupConfiguration()
        {
            // Relies on BackupConfigButton_Click having built m_ConfigFileNameBackup first.
            if (!this.m_WorkflowConfigFile.WriteBackupFile(this.m_ConfigFileNameBackup))
            {
                this.m_Error = string.Format("Failed to backup the configuration - {0}.", this.m_WorkflowConfigFile.Error);
                System.Windows.Forms.MessageBox.Show(this.m_Error, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// populate config files
        /// </summary>
        private void PopulateRestoreConfigFiles()
        {
            this.ConfigComboBox.Items.Clear();

            // Directory.GetFiles throws if the folder does not exist, and since Initialize runs in
            // the constructor the exception would leave it. Only bare file names are listed; the
            // restore handler joins the folder back on.
            string[] configFiles = Directory.GetFiles(this.m_ConfigurationFolder, "*.XML");
            foreach (string file in configFiles)
            {
                this.ConfigComboBox.Items.Add(Path.GetFileName(file));
            }
        }

        /// <summary>
        /// Restore config all tree nodes
        /// </summary>
        private void RestoreConfiguration()
        {
            // Relies on RestoreConfigButton_Click having built m_ConfigFileNameRestore; the caller
            // rebuilds the tree afterwards whatever the result.
            if (!this.m_WorkflowConfigFile.RestoreBackupFile(this.m_ConfigFileNameRestore))
            {
                this.m_Error = string.Format("Failed to restore the configuration - {0}.", this.m_WorkflowConfigFile.Error);
                System.Windows.Forms.MessageBox.Show(this.m_Error, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns null for a null node or for a node whose Tag is not a hive, which is how the
        /// root is told apart.
        /// </summary>
        private NanoConfigHive GetNanoConfigKey(TreeNode node)
        {
            NanoConfigHive nanoConfigKey = null;
            if (node != null)
            {
                nanoConfigKey = node.Tag as NanoConfigHive;
            }

            return nanoConfigKey;
        }
        
        /// <summary>
        /// Single place where a selection reaches the list view; both AfterSelect and
        /// SelectTreeNode route here.
        /// </summary>
        private void OnTreeNodeSelected(TreeNode node)
        {
            // set active node
            this.m_ActiveNode = node;
            
            // get nano config key
            NanoConfigHive nanoConfigKey = GetNanoConfigKey(node);
            if (nanoConfigKey != null)
            {
                // The node's text is passed along with the hive for the list view's display.
                this.ConfigurationListView.ApplyData(nanoConfigKey, node.Text);
            }
            else
            {
                this.ConfigurationListView.ClearData();
            }     
        }

        /// <summary>
        /// select a tree node
        /// </summary>
        /// <param name="node">tree node</param>
        private void SelectTreeNode(TreeNode node)
        {
            // IsSelected is read before assigning because setting SelectedNode to the node that is
            // already selected does not raise AfterSelect; the manual call then reloads the list,
            // which Apply, Cancel All and Undo depend on.
            if (node != null)
            {
                // set
                bool selectNow = node.IsSelected;
                this.ConfigurationTreeView.SelectedNode = node;
                this.ConfigurationTreeView.SelectedNode.EnsureVisible();
                this.ConfigurationTreeView.Focus();

                // mannually fire 
                if (selectNow)
                {
                    this.OnTreeNodeSelected(node);
                }
            }
        }

        /// <summary>
        /// write config
        /// </summary>
        /// <param name="treeNode">tree node</param>
        private void UpdateRecursive(TreeNode treeNode)
        {
            // Writes each child's hive before recursing into its own children, so a parent is
            // always written before its descendants.
            foreach (TreeNode childTreeNode in treeNode.Nodes)
            {
                // get nano config key
                NanoConfigHive nanoConfigKey = GetNanoConfigKey(childTreeNode);
                if (nanoConfigKey != null)
                {
                    nanoConfigKey.Write();                
                }

                UpdateRecursive(childTreeNode);
            }
        }

        /// <summary>
        /// rollback config
        /// </summary>
        /// <param name="treeNode">tree node</param>
        private void UndoRecursive(TreeNode treeNode)
        {
            foreach (TreeNode childTreeNode in treeNode.Nodes)
            {
                // get nano config key
                NanoConfigHive nanoConfigKey = GetNanoConfigKey(childTreeNode);
                if (nanoConfigKey != null)
                {
                    // Each hive is rolled back and its node reset to black, the tree's designer
                    // text color.
                    nanoConfigKey.Rollback();
                    childTreeNode.ForeColor = System.Drawing.Color.Black;
                }

                UndoRecursive(childTreeNode);
            }
        }

        /// <summary>
        /// clean config
        /// </summary>
        /// <param name="treeNode">tree node</param>
        private void CleanRecursive(TreeNode treeNode)
        {
            // Each hive is cleaned and recolored first, then read back so it reflects the
            // configuration just written.
            foreach (TreeNode childTreeNode in treeNode.Nodes)
            {
                // get nano config key
                NanoConfigHive nanoConfigKey = GetNanoConfigKey(childTreeNode);
                if (nanoConfigKey != null)
                {
                    nanoConfigKey.Clean();
                    childTreeNode.ForeColor = System.Drawing.Color.Black;
                }

                // active read back
                nanoConfigKey.Read();

                // tree traversal
                CleanRecursive(childTreeNode);
            }
        }

        /// <summary>
        /// Select a tree node in the list
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ConfigurationTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.OnTreeNodeSelected(e.Node);
        }

        /// <summary>
        /// Select a tree node in the list
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ConfigurationTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            // GetNodeAt finds the node on the clicked row, but the node is selected only when the
            // click lies on its label bounds; a click elsewhere on the row changes nothing.
            TreeNode tnode = this.ConfigurationTreeView.GetNodeAt(e.X, e.Y);
            if (tnode != null)
            {
                if (tnode.Bounds.Contains(e.X, e.Y))
                {
                    this.ConfigurationTreeView.SelectedNode = tnode;
                }
            }
        }

        /// <summary>
        /// apply configuration
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void ApplyConfigButton_Click(object sender, EventArgs e)
        {
            // apply pending changes
            this.ConfigurationListView.FlushActiveInput();

            // message box
            this.m_Msg = string.Format("Would you like to apply the configuration changes?");
            // The list view's active input is flushed before this prompt, so an edit still in
            // progress has already marked its hive dirty when the user confirms.
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(this.m_Msg, this.m_AppTitle, MessageBoxButtons.YesNo,  MessageBoxIcon.Question);
            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                // apply
                TreeNode node = this.m_ActiveNode;
                // The active node is saved and reselected so the list reloads the cleaned values;
                // since it is still selected, SelectTreeNode fires OnTreeNodeSelected manually.
                this.ApplyConfiguration();
                this.SelectTreeNode(node);

                this.OnNanoConfigChanged(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// backup configuration
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void BackupConfigButton_Click(object sender, EventArgs e)
        {
            // The name is taken as typed and ".xml" is appended, e.g. "daily" becomes
            // folder\daily.xml; an empty box is rejected before any prompt.
            this.m_ConfigFileNameBackup = this.ConfigTextBox.Text;
            if (string.IsNullOrEmpty(this.m_ConfigFileNameBackup))
            {
                this.m_Msg = string.Format("Please enter a name for the configuration backup.");
                System.Windows.Forms.MessageBox.Show(this.m_Msg, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;            
            }
            this.m_ConfigFileNameBackup = string.Format("{0}\\{1}.xml", this.m_ConfigurationFolder, this.m_ConfigFileNameBackup);

            // message box
            this.m_Msg = string.Format("Would you like to backup the current configuration?");
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(this.m_Msg, this.m_AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                this.BackupConfiguration();
                // The box is cleared and the combo refilled so the new backup can be restored at
                // once.
                this.ConfigTextBox.Text = "";
                this.PopulateRestoreConfigFiles();
            }
        }

        /// <summary>
        /// cancel all
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void CancelAllConfigButton_Click(object sender, EventArgs e)
        {
            // Rolls back every hive in the tree, then reselects the saved node so the list shows
            // the rolled-back values.
            TreeNode node = this.m_ActiveNode;

            foreach (TreeNode groupNode in this.ConfigurationTreeView.Nodes)
            {
                this.UndoRecursive(groupNode);
            }

            this.SelectTreeNode(node);
        }

        /// <summary>
        /// restore configuration
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void RestoreConfigButton_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is chosen, and the null cast is caught by
            // IsNullOrEmpty. Items already include their extension, so none is appended.
            this.m_ConfigFileNameRestore = (string)this.ConfigComboBox.SelectedItem;
            if (string.IsNullOrEmpty(this.m_ConfigFileNameRestore))
            {
                this.m_Msg = string.Format("Please select a configuration file to restore.");
                System.Windows.Forms.MessageBox.Show(this.m_Msg, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            this.m_ConfigFileNameRestore = string.Format("{0}\\{1}", this.m_ConfigurationFolder, this.m_ConfigFileNameRestore);

            // message box
            this.m_Msg = string.Format("Would you like to restore a configuration?");
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(this.m_Msg, this.m_AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                this.RestoreConfiguration();
                // Rebuilds the whole tree from a fresh configuration file so the restored values
                // are shown.
                this.Initialize();
            }
        }

        /// <summary>
        /// undo selected node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void UndoConfigButton_Click(object sender, EventArgs e)
        {
            // get selected tree node
            TreeNode node = this.ConfigurationTreeView.SelectedNode;
            // Undo affects only the selected node's own hive, not its descendants, and resets its
            // color to the tree's text color.
            if (node == null)
            {
                return;
            }

            // clear dirty markers
            node.ForeColor = this.ConfigurationTreeView.ForeColor;

            // rollback
            NanoConfigHive nanoConfigKey = GetNanoConfigKey(node);
            // The list is cleared before the rollback, and SelectTreeNode below reloads it from
            // the rolled-back hive because the node is still selected.
            if (nanoConfigKey != null)
            {
                // clear list view
                this.ConfigurationListView.Items.Clear();

                // rollback
                nanoConfigKey.Rollback();
            }

            // view again
            this.SelectTreeNode(node);
        }

        #endregion
    }
}
