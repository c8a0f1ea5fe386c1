using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static Gen3Gui.GuiClientControl;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;
using UserAccount = TalviTo.Gen3.Database.UserAccount;

namespace Gen3Gui
{
    
    /// <summary>
    /// This class defines a list of <see cref="ServiceWorkflowItem"/>s as well as
    /// a collection of selectable script types used to filter the data model.
    /// Script types currently used to filter the model include: "All", "General", 
    /// and those defined in the ProtocolParameters table.
    /// </summary>
    public class ServiceWorkflowDataModel : ObservableCollection<ServiceWorkflowItem>
    {
        private UserAccount m_User;
        private ObservableCollection<string> m_ScriptTypeFilters;
        private const string FILTER_ALL = "All";
        private ObservableCollection<ServiceWorkflowItem> m_unfilteredData;
        private string m_selectedFilter;

        /// <summary>
        /// Constructor
        /// </summary>
        private ServiceWorkflowDataModel()
        {
            // "All" is the starting filter, so the full list built in Create is what shows first.
            m_selectedFilter = FILTER_ALL;
            m_ScriptTypeFilters = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets a collection of the script types that can be used for the filter
        /// </summary>
        public ObservableCollection<string> ScriptTypeFilters
        {
            get { return m_ScriptTypeFilters; }
        }

        /// <summary>
        /// Gets or sets the current script type selected for the filter
        /// </summary>
        public string SelectedFilter
        {
            get { return m_selectedFilter; }
            set
            {
                // Assigning the current value does nothing. The visible list is rebuilt only when
                // the filter actually changes.
                if (value != m_selectedFilter)
                {
                    m_selectedFilter = value;

                    // Clear out the data model and add filtered data back in.
                    // There is a better way to do this but this is easy and 
                    // this list is relatively short.
                    Clear();

                    // Any value other than "All" keeps only items whose ScriptType equals it
                    // exactly. An unknown value leaves the list empty.
                    if (m_selectedFilter == FILTER_ALL)
                    {
                        foreach (var workflowItem in m_unfilteredData)
                        {
                            Add(workflowItem);
                        }
                    }
                    else
                    {
                        foreach (var workflowItem in m_unfilteredData.Where(s => s.ScriptType == m_selectedFilter))
                        {
                            Add(workflowItem);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Creates the data model
        /// </summary>
        /// <returns>Data model</returns>
        public static ServiceWorkflowDataModel Create(UserAccount User)
        {
            ServiceWorkflowDataModel NewDataModel = new ServiceWorkflowDataModel();
            NewDataModel.m_User = User;

            AddWorkFlowFiles(ref NewDataModel, User);            

            return NewDataModel;
        }

        /// <summary>
        /// Add Workflow Items based on set Privileges
        /// </summary>
        /// <param name="NewDataModel"></param>
        /// <param name="User"></param>
        private static void AddWorkFlowFiles(ref ServiceWorkflowDataModel NewDataModel, UserAccount User)
        {
          
            // Run template groups and reports are left out of both the filter choices and the item
            // list.
            String IgnoredTemplateGroups = ScriptType.RunTemplateGroups.ToString();
            String IgnoredTemplateReport = ScriptType.RunTemplateReport.ToString();

            Privilege[] Role = GuiClientControl.Instance.DBProvider.GetRolePrivileges(User.RoleInfo);
            Privilege[] UserSpecific = GuiClientControl.Instance.DBProvider.GetUserPrivileges(User);

            // Role and user privilege IDs are merged into one list. Duplicates are harmless
            // because the list is only tested with Contains.
            List<int> privilegeIds = new List<int>();

            if (Role != null)
            {
                foreach (Privilege rolePrivilege in Role)
                {
                    privilegeIds.Add(rolePrivilege.ID);
                }
            }
            if (UserSpecific != null)
            {
                foreach (Privilege userPrivilege in UserSpecific)
                {
                    privilegeIds.Add(userPrivilege.ID);
                }
            }

            {
                ScriptGroup[] Groups = null;
                Groups = GuiClientControl.Instance.DBProvider.GetScriptGroups();

                // If either database query returns null, the model stays empty with no filter
                // entries, not even "All".
                if (Groups == null) { return; }
                {
                    var scriptTypes = GuiClientControl.Instance.DBProvider.GetScriptTypes();

                    if (scriptTypes == null) { return; }

                    NewDataModel.m_ScriptTypeFilters.Clear();
                    // "All" is added first so it leads the choices and matches the default
                    // m_selectedFilter.
                    NewDataModel.m_ScriptTypeFilters.Add(FILTER_ALL);
                    foreach (var scriptType in scriptTypes)
                    {
                        if (scriptType.Name != IgnoredTemplateGroups && scriptType.Name != IgnoredTemplateReport)
                        {
                            NewDataModel.m_ScriptTypeFilters.Add(scriptType.Name);
                        }
                    }

                    // Items are added in DisplayName order, and filtering keeps that order because
                    // it walks the same snapshot.
                    foreach (ScriptGroup scriptGroup in Groups.OrderBy(s => s.DisplayName))
                    {
                        if (scriptGroup.Active == 1)
                        {
                            // A group is listed only if it is active and its privilege ID is among
                            // the user's role or user privileges.
                            if (privilegeIds.Contains(scriptGroup.PrivilegeInfo.ID))
                            {
                                // Single throws unless exactly one script type has the group's
                                // ScriptTypeID.
                                var scriptType = scriptTypes.Where(st => st.ID == scriptGroup.ScriptTypeID).Single();
                                if (scriptType.Name != IgnoredTemplateGroups && scriptType.Name != IgnoredTemplateReport)
                                {
                                    // Items go into the model itself. After the loop they are
                                    // copied into m_unfilteredData, and SelectedFilter rebuilds
                                    // from that copy.
                                    NewDataModel.Add(ServiceWorkflowItem.Create(scriptGroup, scriptType, NewDataModel.m_User));
                                }
                            }
                        }
                    }

                    //Build the unfiltered data as a collection
                    NewDataModel.m_unfilteredData = new ObservableCollection<ServiceWorkflowItem>(NewDataModel);
                }
            }
        }

    }
}
