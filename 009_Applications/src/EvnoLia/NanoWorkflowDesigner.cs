/*
 * Wraps a WF WorkflowDesigner for one workflow document, tracking its file path, a dirty flag, a
 * validity flag and the last known script version. FileNew and FileOpen each build a fresh
 * designer through SetupNewDesigner. That method hooks ModelChanged and publishes a
 * ValidationErrorService, which feeds SetValid. Saving first stamps or bumps the MetaData
 * activity's ScriptVersion. It then writes the XAML to a temporary file, strips designer visual
 * state into the final file and raises FileSaved. Child-workflow open requests from designer views
 * are forwarded with the current document's folder attached. Static helpers locate the root
 * Sequence's activities and its MetaData item, and fill a ToolboxControl from the configuration
 * file.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.Services;
using System.Activities.Presentation.Toolbox;
using System.Activities.Presentation.Validation;
using System.Activities.Presentation.View;
using System.Activities.Statements;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using EvnoLiaActivities;
using EvnoLiaActivities.General;
using PelriNo;

namespace EvnoLia
{
    public class NanoWorkflowDesigner
    {
        /// <summary>
        /// Reflects the designer's latest validation result. It starts true and is reset to true
        /// whenever a workflow is loaded.
        /// </summary>
        private bool m_IsValid = true;
        private WorkflowDesigner m_Designer;
        /// <summary>
        /// Set by every designer model change and cleared after a successful save or a load.
        /// </summary>
        private bool m_IsChanged;
        /// <summary>
        /// Null for a workflow that has never been saved, which also makes SaveWorkflow refuse to
        /// save.
        /// </summary>
        private string m_FullPathOnDisk;
        /// <summary>
        /// This is the baseline that AssertNewScriptVersion bumps from. It is 1.0 until FileOpen
        /// reads a ScriptVersion from the loaded MetaData.
        /// </summary>
        private Version m_LastVersion = new Version(1, 0);


        /// <summary>
        /// If designer setup throws here, the error goes to ErrorHandler and the object is still
        /// constructed.
        /// </summary>
        public NanoWorkflowDesigner()
        {
            try
            {
                SetupNewDesigner();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }

        public string FullFilePath { get { return m_FullPathOnDisk; } }
        public bool IsChanged { get { return m_IsChanged; } }
        public bool IsValid { get { return m_IsValid; } }
        public bool IsMissingFilepath { get { return string.IsNullOrEmpty(m_FullPathOnDisk); } }



        private bool IsInvokeChildWorkflow(ModelItem mItem)
        {
            return mItem.ItemType.FullName == typeof(InvokeChildWorkflow).FullName;
        }

        #region Event Handling
        private void OnPreviewViewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        // this wraps the child workflow event for the outside world
        public event EventHandler<OpenWorkflowEventArgs> ChildWorkflowRequested;
        private void OnChildWorkflowOpenRequested(object sender, OpenWorkflowEventArgs e)
        {
            // append loaded workflow folder to the args
            // so that we open the child workflow at the same relative location
            // aka main folder: wrkflow.xaml and sub: SubWorkflow/child.xaml
            string parentDir = null;
            // An unsaved workflow has no folder, so WorkflowFolder is passed as null. A document
            // at scripts\main.xaml passes "scripts".
            if (!string.IsNullOrEmpty(m_FullPathOnDisk))
            {
                parentDir = Path.GetDirectoryName(this.m_FullPathOnDisk);
            }
            e.WorkflowFolder = parentDir;



            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot null it out.
            var eventHandler = ChildWorkflowRequested;
            if (eventHandler != null)
                eventHandler(this, e);
        }

        // this wraps the WorkflowDesigner model changed event for the outside world
        public event EventHandler ModelChanged;

        private void RaiseModelChanged()
        {
            var eventHandler = ModelChanged;
            if (eventHandler != null)
                eventHandler(this, new EventArgs());
        }

        // this wraps our file saved event for the outside world
        public event EventHandler FileSaved;

        private void RaiseFileSaved()
        {
            var eventHandler = FileSaved;
            if (eventHandler != null)
                eventHandler(this, new EventArgs());
        }
        #endregion


        /// <summary>
        /// Returns the root's Activities property only when the root item's type is exactly
        /// Sequence, not a subclass. Any other root gives null.
        /// </summary>
        public static ModelProperty GetActivitiesFrom(WorkflowDesigner workflowDesigner)
        {
            ModelService service = workflowDesigner.Context.Services.GetService<ModelService>();
            ModelItem root = service.Root;

            if (root.ItemType.Equals(typeof(Sequence)))
            {
                return root.Properties["Activities"];
            }

            return null;
        }

        public static ModelItem GetMetaDataActivity(WorkflowDesigner workflowDesigner)
        {
            ModelProperty activities = GetActivitiesFrom(workflowDesigner);
            return GetMetaDataActivity(activities);
        }

        public static ModelItem GetMetaDataActivity(ModelProperty activities)
        {
            if (activities != null)
            {
                // Matches on the type's full name and returns the first MetaData item in the
                // collection, or null if there is none.
                ModelItem metaData = (from item in activities.Collection
                                      where item.ItemType.FullName == typeof(MetaData).FullName
                                      select item).FirstOrDefault();

                return metaData;
            }

            return null;
        }



        private static ToolboxControl GetToolboxControl()
        {
            var tools = new ToolboxControl();

            Customize(tools);

            return tools;
        }


        public static void Customize(ToolboxControl ctrl)
        {
            // Reads the "DeviceConfiguration" section. Each device becomes a toolbox category in
            // configuration order, and both dictionaries are keyed by device Id. A duplicate Id
            // makes Dictionary.Add throw after the earlier categories have already been added to
            // the control.
            var deviceConfig = (EvnoLiaConfiguration)ConfigurationManager.GetSection("DeviceConfiguration");
            Dictionary<string, ToolboxCategory> categories = new Dictionary<string, ToolboxCategory>();
            Dictionary<string, DeviceCategoryElement> destinationCategories = new Dictionary<string, DeviceCategoryElement>();

            foreach (DeviceCategoryElement d in deviceConfig.Devices)
            {
                ToolboxCategory toolBoxCat = new ToolboxCategory(d.Name);
                categories.Add(d.Id, toolBoxCat);
                ctrl.Categories.Add(toolBoxCat);
                destinationCategories.Add(d.Id, d);
            }

            string thisAssemblyName = typeof(EvnoLiaNativeActivity).Assembly.FullName;
            string foundationAssemblyName = typeof(Sequence).Assembly.FullName;

            foreach (ActivityConfigurationElement activity in deviceConfig.Activities)
            {
                // An activity whose Category matches no device Id throws KeyNotFoundException
                // here.
                DeviceCategoryElement device = destinationCategories[activity.Category];
                ToolboxCategory category = categories[activity.Category];

                ToolboxItemWrapper toolBoxItem;
                // A case-sensitive match on "EvnoLia" takes the type from the assembly containing
                // EvnoLiaNativeActivity. Any other value takes it from the assembly containing
                // Sequence. activity.Name must therefore be a type name in that assembly.
                if (device.Assembly == "EvnoLia")
                {
                    toolBoxItem = new ToolboxItemWrapper(activity.Name, thisAssemblyName, null, activity.DisplayName);
                }
                else
                {
                    toolBoxItem = new ToolboxItemWrapper(activity.Name, foundationAssemblyName, null, activity.DisplayName);
                }

                category.Add(toolBoxItem);
            }
        }

        #region Events
        /// <summary>
        /// Marks the document dirty before notifying listeners, so handlers already see IsChanged
        /// as true.
        /// </summary>
        private void OnModelChanged(object sender, EventArgs e)
        {
            m_IsChanged = true;
            RaiseModelChanged();
        }


        // if the activity view is created and is a child workflow we want to hook a few event
        private void OnModelItemViewCreated(object sender, ViewCreatedEventArgs e)
        {
            // Only views that are InvokeChildWorkflowDesigner get their OpenRequested event routed
            // through OnChildWorkflowOpenRequested. Other views are ignored.
            var controller = e.View as InvokeChildWorkflowDesigner;

            if (controller != null)
            {
                controller.OpenRequested += OnChildWorkflowOpenRequested;
            }
        }

        #endregion


        private bool SetupNewDesigner()
        {
            try
            {
                // Each call replaces the previous designer. Views obtained earlier from the old
                // instance are not updated.
                m_Designer = new WorkflowDesigner()
                {

                };

                m_Designer.ModelChanged += OnModelChanged;
                m_Designer.View.PreviewMouseDown += OnPreviewViewMouseDown;

                // Publishing this service lets the designer report validation results, which set
                // IsValid through SetValid.
                var valSrvc = new ValidationErrorService(this);
                m_Designer.Context.Services.Publish<IValidationErrorService>(valSrvc);

            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
                return false;
            }


            return true;
        }


        public string GetFileName()
        {
            if (string.IsNullOrEmpty(m_FullPathOnDisk))
            {
                return null;
            }

            return System.IO.Path.GetFileName(m_FullPathOnDisk);
        }



        #region Properties

        /// <summary>
        /// Each getter returns the current designer's view, so callers must fetch again after
        /// FileNew or FileOpen create a new designer.
        /// </summary>
        public System.Windows.UIElement GetPropertyInspectorView()
        {
            return m_Designer.PropertyInspectorView;
        }

        public System.Windows.UIElement GetOutlineView()
        {
            return m_Designer.OutlineView;
        }

        public System.Windows.UIElement GetView()
        {
            return m_Designer.View;
        }

        public ModelProperty GetActivities()
        {
            return GetActivitiesFrom(m_Designer);
        }
        #endregion


        public Version ParseVersion()
        {
            ModelItem metaData = GetMetaDataActivity(m_Designer);

            if (metaData != null)
            {
                // new Version needs at least "major.minor". A value such as "1" or a non-numeric
                // string throws.
                return new Version(metaData.Properties["ScriptVersion"].Value.ToString());
            }

            return null;
        }

        public void SetValid(bool bValid)
        {
            this.m_IsValid = bValid;
        }



        /// <summary>
        /// With no workflow, it loads an empty Sequence named "Main Sequence" and clears the path.
        /// With a workflow, the existing path is kept, which is what lets FileOpen set the path
        /// before calling this.
        /// </summary>
        public void FileNew(Activity LoadedWorkflow = null)
        {
            try
            {
                if (!this.SetupNewDesigner())
                {
                    return;
                }

                if (LoadedWorkflow == null)
                {
                    var seq = new Sequence();
                    seq.DisplayName = "Main Sequence";
                    m_Designer.Load(seq);
                    m_FullPathOnDisk = null;
                }
                else
                {
                    m_Designer.Load(LoadedWorkflow);
                }


                // Hooks ViewCreated after Load on the new designer's WorkflowViewService, so that
                // views it creates can wire up child-workflow requests.
                var viewService = m_Designer.Context.Services.GetService<ViewService>();
                if (viewService != null)
                {
                    var wfViewSrvc = viewService as WorkflowViewService;
                    if (wfViewSrvc != null)
                    {
                        wfViewSrvc.ViewCreated += OnModelItemViewCreated;
                    }
                }

                // The flags are reset after loading, so a freshly loaded document starts clean and
                // valid.
                m_IsChanged = false;
                m_IsValid = true;
            }

            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }
        }




        public void FileOpen(string sFullFilePath)
        {
            try
            {
                // The XAML is parsed before anything changes, so a load failure leaves the current
                // designer, path and flags as they were.
                var LoadedWorkflow = ActivityXamlServices.Load(sFullFilePath);
                // FileNew below calls SetupNewDesigner again and replaces the designer created
                // here.
                if (!this.SetupNewDesigner())
                {
                    return;
                }

                m_FullPathOnDisk = sFullFilePath;
                m_IsChanged = false;

                FileNew(LoadedWorkflow);

                // A file with no MetaData, or with a non-Sequence root, leaves m_LastVersion at
                // its previous value.
                Version version = ParseVersion();
                if (version != null)
                {
                    m_LastVersion = version;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
            }

        }




        private static bool ContainsVisualState(XName xName)
        {
            // This is a substring match. A name counts as visual state when its namespace contains
            // this segment and its local name contains HintSize or ViewState, so qualified names
            // such as "X.HintSize" also match.
            const string visualNamespace = @"xaml/activities/presentation";
            if (xName != null)
            {
                if (xName.NamespaceName != null)
                {
                    if (xName.NamespaceName.Contains(visualNamespace))
                    {
                        // elements
                        if (xName.LocalName.Contains("HintSize"))
                        {
                            return true;
                        }

                        // attributes
                        if (xName.LocalName.Contains("ViewState"))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private static void RemoveVisualStateFromXamlFile(string filepathSrc, string filepathDst)
        {
            XDocument doc = XDocument.Load(filepathSrc);

            // Matches are collected first and removed afterwards, because removing nodes while
            // enumerating DescendantNodes would disturb the enumeration.
            List<XElement> toRemove = new List<XElement>();
            List<XAttribute> attributesToRemove = new List<XAttribute>();

            foreach (var node in doc.DescendantNodes())
            {
                var element = node as XElement;
                if (element != null)
                {
                    // remove all visual namespace xml elements
                    if (ContainsVisualState(element.Name))
                    {
                        toRemove.Add(element);
                    }
                    else if (element.HasAttributes)
                    {
                        // find visual elements
                        foreach (var a in element.Attributes())
                        {
                            if (ContainsVisualState(a.Name))
                            {
                                attributesToRemove.Add(a);
                            }
                        }
                    }
                }

            }

            // remove elements
            foreach (var element in toRemove)
            {
                element.Remove();
            }

            foreach (var a in attributesToRemove)
            {
                a.Remove();
            }

            // The cleaned XAML is written with indentation and without an XML declaration,
            // overwriting filepathDst.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                NewLineOnAttributes = false,
                OmitXmlDeclaration = true
            };

            using (var writer = XmlWriter.Create(filepathDst, settings))
            {
                doc.Save(writer);
            }
        }



        private void AssertNewScriptVersion(string sFullFilepath)
        {
            ModelProperty activities = GetActivities();

            if (activities != null)
            {
                ModelItem metaData = GetMetaDataActivity(activities);

                if (metaData != null)
                {
                    // The version is bumped only when there are unsaved changes and the stored
                    // version has not already moved past the baseline. With a baseline of 2.3, a
                    // stored 2.3 becomes "2.4", while a version the user raised to 3.0 is kept.
                    if (m_IsChanged)
                    {
                        Version ScriptVersion = new Version(metaData.Properties["ScriptVersion"].Value.ToString());
                        if (ScriptVersion <= m_LastVersion)
                        {
                            // Increment the minor version by one
                            Version NewScriptVersion = new Version(m_LastVersion.Major, m_LastVersion.Minor + 1);
                            metaData.Properties["ScriptVersion"].SetValue(NewScriptVersion.ToString());
                        }
                    }
                }
                else
                {

                    // With a Sequence root but no MetaData, a new MetaData named after the file
                    // (for example "main" for main.xaml) is inserted at the top of the sequence.
                    var newMeta = new MetaData()
                    {
                        Name = Path.GetFileNameWithoutExtension(sFullFilepath)
                    };

                    activities.Collection.Insert(0, newMeta);
                }

            }
        }

        /// <summary>
        /// Returns false without writing anything when no path is known, so an unsaved document
        /// must go through SaveWorkflowAs.
        /// </summary>
        public bool SaveWorkflow()
        {
            if (string.IsNullOrEmpty(m_FullPathOnDisk))
            {
                return false;
            }

            return SaveWorkflowAs(m_FullPathOnDisk);
        }

        public bool SaveWorkflowAs(string sFullFilepath)
        {
            try
            {
                // The version is stamped before saving, so the written file carries the new
                // ScriptVersion.
                AssertNewScriptVersion(sFullFilepath);

                bool removeVisualState = true;

                if (removeVisualState)
                {
                    // The designer saves to "<target>.TEMP". The stripped result then becomes the
                    // target, and the temporary file is deleted.
                    string tmpXamlPath = sFullFilepath + ".TEMP";

                    // save xaml to temp file
                    m_Designer.Save(tmpXamlPath);

                    // remove any visual state garbage from temp file now the final xaml
                    RemoveVisualStateFromXamlFile(tmpXamlPath, sFullFilepath);

                    // delete temp xaml file
                    System.IO.File.Delete(tmpXamlPath);
                }
                else
                {
                    m_Designer.Save(sFullFilepath);
                }

                // The path, dirty flag and FileSaved event are updated only after every step above
                // succeeds. Any exception returns false and leaves them unchanged.
                m_FullPathOnDisk = sFullFilepath;


                m_IsChanged = false;

                RaiseFileSaved();

                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
                return false;
            }

        }


        public bool IsScriptSavedAs(string sFullFilepath)
        {
            string s = FullFilePath;
            // This is an ordinal, case-insensitive comparison of the raw strings, with no path
            // normalisation. A document with no path never matches, and a null argument throws.
            return sFullFilepath.Equals(s, StringComparison.OrdinalIgnoreCase);
        }
    }


    // validation error service
    public class ValidationErrorService : IValidationErrorService
    {

        private NanoWorkflowDesigner _host;

        public ValidationErrorService(NanoWorkflowDesigner host)
        {
            this._host = host;
        }

        /// <summary>
        /// Any reported error marks the host invalid, and an empty list marks it valid again.
        /// </summary>
        public void ShowValidationErrors(IList<ValidationErrorInfo> errors)
        {
            if (_host != null)
            {
                if (errors.Count > 0)
                {
                    _host.SetValid(false);
                }
                else
                {
                    _host.SetValid(true);
                }
            }
        }
    }

}
