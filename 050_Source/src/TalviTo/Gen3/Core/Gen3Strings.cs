/*
 * Loads twelve .resources files from a Gen3Strings subfolder of the given folder, one ResourceSet
 * per Gen3 workflow type, and serves display strings from them. Every lookup first picks a set by
 * WorkflowType. It then builds a key from enum names, or takes the caller's key as is, and reads
 * the string. Some overloads fill "<>" placeholders in order, and all of them turn double quotes
 * into single quotes. An unmapped workflow type or a file that failed to load gives null, while an
 * absent key gives an empty string. The constructor loads everything up front and Dispose releases
 * the sets.
 */
using System; 
using System.Resources; 

using TalviTo.Gen3.Core; 

namespace TalviTo.Gen3.Core
{
    public class Gen3Strings : IDisposable
    {
        /// <summary>
        /// Set once by the constructor to the given folder plus "\Gen3Strings"; MakeResourceSet
        /// joins each file name below onto it.
        /// </summary>
        private string ResourcesDirectoryPath = "";
        // FILE NAMES AND DIRECTORIES 
        private string MainTextResourceFile = @"Gen3MainText.resources";
        /// <summary>
        /// These hold bare file names only; MakeResourceSets loads each one into the matching rs
        /// field.
        /// </summary>
        private string AdministrationTextResourceFile = @"Gen3AdministrationText.resources";
        private string MonitorBottlesTextResourceFile = @"Gen3MonitorBottlesText.resources";
        private string EmptyWasteTextResourceFile = @"Gen3EmptyWasteText.resources";
        private string ChangeReagentsTextResourceFile = @"Gen3ChangeReagentsText.resources";
        private string MessageTextResourceFile = @"Gen3MessageText.resources"; 
        private string ErrorTextResourceFile = @"Gen3ErrorText.resources"; 
        private string StartRunTextResourceFile = @"Gen3StartRunText.resources"; 
        private string DownloadTextResourceFile = @"Gen3DownloadText.resources";
        private string ControlElementResourceFile = @"Gen3ControlElementText.resources";
        private string RunInProgressResourceFile = @"Gen3RunInProgressText.resources";
        private string DeleteRunsResourceFile = @"Gen3DeleteRunsText.resources";

        // PRIVATE PARAMETERS 
        private string m_Error;

        /// <summary> 
        /// Resource holder for main text 
        /// </summary> 
        private ResourceSet rsMainText;
        /// <summary>
        /// Each ResourceSet field stays null when its file could not be opened, and every text
        /// method then returns null for that workflow type.
        /// </summary>
        private ResourceSet rsAdministrationText;
        private ResourceSet rsMonitorBottlesText;
        private ResourceSet rsEmptyWasteText;
        private ResourceSet rsChangeReagentsText;

        /// <summary> 
        /// Resource holder for message text 
        /// </summary> 
        private ResourceSet rsMessageText;
        /// <summary> 
        /// Resource holder for error text 
        /// </summary> 
        private ResourceSet rsErrorText;
        /// <summary> 
        /// Resource holder for startrun workflow text 
        /// </summary> 
        private ResourceSet rsStartRunWorkflowText;
        /// <summary> 
        /// Resource holder for download workflow text 
        /// </summary> 
        private ResourceSet rsDownloadWorkflowText;
        /// <summary>
        /// Resource holder for control element text
        /// </summary>
        private ResourceSet rsControlElementText;

        /// <summary>
        /// Resource holder for run in progress text
        /// </summary>

        private ResourceSet rsRunInProgressText;


        /// <summary>
        /// Resource holder for DeleteRun workflow text
        /// </summary>

        private ResourceSet rsDeleteRunsWorkflowText;


        /// <summary>
        /// Set by Dispose(bool) whether or not disposing is true, and exposed through IsDisposed.
        /// </summary>
        private bool isDisposed;
       
        /// <summary>
        /// All files are loaded here rather than on first use, so a missing or unreadable file
        /// leaves its set null instead of throwing. For example, folder X gives
        /// X\Gen3Strings\Gen3MainText.resources.
        /// </summary>
        public Gen3Strings(string folder) 
        {
            ResourcesDirectoryPath = folder + @"\Gen3Strings";
            MakeResourceSets(); 
        } 

        /// <summary>
        /// Holds the message of the most recent exception recorded by a lookup. Successful calls
        /// never clear it, so it may describe an earlier failure.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Each set loads on its own, so one failed file does not stop the others from loading.
        /// </summary>
        private void MakeResourceSets() 
        {
            rsMessageText = MakeResourceSet(MessageTextResourceFile); 
            rsErrorText = MakeResourceSet(ErrorTextResourceFile); 
            rsStartRunWorkflowText = MakeResourceSet(StartRunTextResourceFile); 
            rsDownloadWorkflowText = MakeResourceSet(DownloadTextResourceFile); 
            rsMainText = MakeResourceSet(MainTextResourceFile);
            rsAdministrationText = MakeResourceSet(AdministrationTextResourceFile);
            rsMonitorBottlesText = MakeResourceSet(MonitorBottlesTextResourceFile);
            rsEmptyWasteText = MakeResourceSet(EmptyWasteTextResourceFile);
            rsChangeReagentsText = MakeResourceSet(ChangeReagentsTextResourceFile);
            rsControlElementText = MakeResourceSet(ControlElementResourceFile);
            rsRunInProgressText = MakeResourceSet(RunInProgressResourceFile);
            rsDeleteRunsWorkflowText = MakeResourceSet(DeleteRunsResourceFile);
        } 

        /// <summary>
        /// A backslash is added only when the directory does not already end in one. Because the
        /// constructor always appends \Gen3Strings, that check passes and the separator is always
        /// added. Any exception from opening the file, such as a missing file, is swallowed and
        /// yields null.
        /// </summary>
        private ResourceSet MakeResourceSet(string rsFile) 
        { 
            string textPath = ""; 
            try 
            { 
                if (ResourcesDirectoryPath.Length > 0 && ResourcesDirectoryPath[ResourcesDirectoryPath.Length-1] != '\\') 
                { 
                    textPath = @"\"; 
                } 
                return new ResourceSet(ResourcesDirectoryPath+textPath+rsFile); 
            }
            catch { return null; } 
        } 

        /// <summary>
        /// Null sets, which are those whose file failed to load, are skipped.
        /// </summary>
        private void DisposeResourceSet(ResourceSet resourceSet) 
        { 
            if (resourceSet != null) 
            { 
                resourceSet.Dispose(); 
                resourceSet = null; 
            } 
        }

        /// <summary> 
        /// Gets the corresponding ResourceSet from a WorkflowType 
        /// </summary> 
        /// <param name="nWorkflowType">Type of workflow</param> 
        /// <returns>The corresponding ResourceSet</returns> 
        private ResourceSet GetResourceSet(WorkflowType nWorkflowType) 
        { 
            // Only these twelve Gen3 workflow types have text files. Every other WorkflowType
            // value, including None, falls through to null.
            if (nWorkflowType == WorkflowType.Gen3Error) return rsErrorText; 
            if (nWorkflowType == WorkflowType.Gen3Message) return rsMessageText; 
            if (nWorkflowType == WorkflowType.Gen3StartRun) return rsStartRunWorkflowText; 
            if (nWorkflowType == WorkflowType.Gen3Download) return rsDownloadWorkflowText;
            if (nWorkflowType == WorkflowType.Gen3Administration) return rsAdministrationText;
            if (nWorkflowType == WorkflowType.Gen3Main) return rsMainText;
            if (nWorkflowType == WorkflowType.Gen3MonitorBottles) return rsMonitorBottlesText;
            if (nWorkflowType == WorkflowType.Gen3EmptyWaste) return rsEmptyWasteText;
            if (nWorkflowType == WorkflowType.Gen3ChangeReagents) return rsChangeReagentsText;
            if (nWorkflowType == WorkflowType.Gen3ControlElements) return rsControlElementText;
            if (nWorkflowType == WorkflowType.Gen3RunInProgress) return rsRunInProgressText;
            if (nWorkflowType == WorkflowType.Gen3DeleteRuns) return rsDeleteRunsWorkflowText;
            return null; 
        } 

        /// <summary> 
        /// Dispose all resource sets 
        /// </summary> 
        public void Dispose()
        {
            // Dispose(true) releases all twelve sets.
            Dispose(true);
            GC.ReRegisterForFinalize(this);
        }

        /// <summary>
        /// When disposing is false, no set is released, but the instance is still marked disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeResourceSet(rsErrorText);
                DisposeResourceSet(rsMessageText);
                DisposeResourceSet(rsStartRunWorkflowText);
                DisposeResourceSet(rsDownloadWorkflowText);
                DisposeResourceSet(rsAdministrationText);
                DisposeResourceSet(rsMainText);
                DisposeResourceSet(rsMonitorBottlesText);
                DisposeResourceSet(rsEmptyWasteText);
                DisposeResourceSet(rsChangeReagentsText);
                DisposeResourceSet(rsControlElementText);
                DisposeResourceSet(rsRunInProgressText);
                DisposeResourceSet(rsDeleteRunsWorkflowText);
            }

            // Indicate that the instance has been disposed.
            isDisposed = true;

        } 
        
        /// <summary> 
        /// Get the corresponding text. 
        /// </summary> 
        /// <param name="workflowType">Type of workflow</param> 
        /// <param name="screenType">Type of screen</param> 
        /// <param name="textType">Category of text</param> 
        /// <param name="fields">To be put into "<>" in original text in order</param> 
        /// <returns>String corresponding to the parameters</returns> 
        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, TextType textType, params string [] fields) 
        {
            // The screen enum becomes its name, so enum and string callers share one lookup. A
            // call with only three arguments binds to the overload without fields, so this one
            // runs only when at least one field or an explicit array is given.
            return GetWorkflowText(workflowType, screenType.ToString(), textType, fields); 
        }

        public string GetWorkflowText(WorkflowType workflowType, string screenType, TextType textType, string[] fields)
        {
            // A null set, from an unmapped workflow type or a failed file load, returns null
            // before any key is built.
            ResourceSet rsTemp = GetResourceSet(workflowType);

            if (rsTemp == null) return null;

            // get initial string 
            string sResult = null;
            // Keys join the screen name and text type with an underscore. For example,
            // ScreenType.RunReview with TextType.Title looks up "RunReview_Title".
            string sId = screenType + "_" + textType.ToString();
            try
            {
                // ResourceSet.GetString returns null for an absent key. Turning that into an empty
                // string keeps an absent entry apart from the null used for a missing set.
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";

                // fill in <> with the custom text strings 
                if (fields != null)
                {
                    // Fields fill "<>" markers left to right. For example, "Runs <> of <>" with
                    // {"3","10"} gives "Runs 3 of 10". Extra fields are dropped once no marker is
                    // left, extra markers stay as literal "<>", and a null field becomes empty.
                    for (int i = 0; i < fields.Length; i++)
                    {
                        // The search restarts at the beginning each time. A field that itself
                        // contains "<>" is therefore filled by the next field.
                        int index = sResult.IndexOf("<>");
                        if (index < 0) break;
                        sResult = sResult.Remove(index, 2);
                        sResult = sResult.Insert(index, fields[i] != null ? fields[i] : "");
                    }
                }

                // replace double quotes with single quotes for display 
                sResult = sResult.Replace('"', '\'');

                // The quote swap runs after substitution, so double quotes inside fields also come
                // back as single quotes.
                return sResult;
            }
            catch (Exception e)
            {
                // The exception message is stored in Error and null is returned. A caller sees the
                // same null as for a missing set unless it checks Error.
                m_Error = e.Message;
                return null;
            }
        } 

        /// <summary>
        /// This overload is chosen for three-argument calls and does no placeholder substitution.
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, TextType textType)
        {
            return GetWorkflowText(workflowType, screenType.ToString(), textType); 
        }

        /// <summary>
        /// This is the same lookup as the field-filling overload, but any "&lt;&gt;" markers are
        /// returned literally.
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, string screenType, TextType textType)
        {
            ResourceSet rsTemp = GetResourceSet(workflowType);

            if (rsTemp == null) return null;

            // get initial string 
            string sResult = null;
            string sId = screenType + "_" + textType.ToString();
            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";

                // replace double quotes with single quotes for display 
                sResult = sResult.Replace('"', '\'');

                return sResult;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The button variant builds its key from the button name. For example, ScreenType.MainMenu
        /// with ButtonType.Next looks up "MainMenu_Next".
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, ButtonType buttonType) 
        {
            return GetWorkflowText(workflowType, screenType.ToString(), buttonType); 
        }

        /// <summary>
        /// A missing set gives null, an absent key gives an empty string, and an exception gives
        /// null with Error set.
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, string screenType, ButtonType buttonType)
        {
            ResourceSet rsTemp = GetResourceSet(workflowType);

            if (rsTemp == null) return null;

            // get initial string 
            string sResult = null;
            string sId = screenType + "_" + buttonType.ToString();
            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";

                // replace double quotes with single quotes for display 
                sResult = sResult.Replace('"', '\'');

                return sResult;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The key is used exactly as given. An exception during lookup, such as the one GetString
        /// throws for a null key, is swallowed without touching Error, so the result is an empty
        /// string rather than null.
        /// </summary>
        public string GetText(WorkflowType workflowType, string sId)
        {
            ResourceSet rsTemp = GetResourceSet(workflowType);

            if (rsTemp == null) return null;

            // get initial string 
            string sResult = "";
            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";
            }
            catch
            {
            }

            // replace double quotes with single quotes for display 
            sResult = sResult.Replace('"', '\'');

            return sResult;
        }

        /// <summary>
        /// Get text associated with a key, and fill its "<>" placeholders with the given fields in order. 
        /// </summary>
        /// <param name="workflowType">workflowType</param>
        /// <param name="sId">key of results text entry</param>
        /// <param name="fields">strings to be put into "<>" in original text in order</param>
        /// <returns>String corresponding to the parameters</returns>
        public string GetText(WorkflowType workflowType, string sId, string[] fields)
        {
            // Substitution runs outside the try, so a failed lookup still yields an empty string
            // with no markers. The placeholder rules match GetWorkflowText: left to right, extra
            // fields dropped, null fields empty.
            ResourceSet rsTemp = GetResourceSet(workflowType);

            if (rsTemp == null) return null;

            // get initial string 
            string sResult = "";
            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";
            }
            catch
            {
            }

            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    int index = sResult.IndexOf("<>");
                    if (index < 0) break;
                    sResult = sResult.Remove(index, 2);
                    sResult = sResult.Insert(index, fields[i] != null ? fields[i] : "");
                }
            }

            // replace double quotes with single quotes for display 
            sResult = sResult.Replace('"', '\'');

            return sResult;
        }

        /// <summary> 
        /// Overload the GetText to get text belonging to the same entity 
        /// </summary> 
        /// <param name="wt">the Workflow type</param> 
        /// <param name="wet">Work flow element type</param> 
        /// <returns>corresponding string to element type</returns> 
        public string GetText(WorkflowType wt, WorkflowElementType wet)
        {

            // The key is the bare element name with no screen prefix; for example,
            // WorkflowElementType.StepCount looks up "StepCount". One entry per element name is
            // therefore shared by every screen of that workflow.
            ResourceSet rsTemp = GetResourceSet(wt); 
            if (rsTemp == null) 
                return null; 

            // get initial string 
            string sResult = null; 
            string sId = wet.ToString(); 

            try 
            { 
                sResult = rsTemp.GetString(sId); 
                if (sResult == null) 
                    sResult = ""; 

                // replace double quotes with single quotes for display 
                sResult = sResult.Replace('"', '\''); 

                return sResult; 
            } 

            catch (Exception e) 
            { 
                // As with the workflow-text overloads, the message goes to Error and the caller
                // gets null.
                m_Error = e.Message; 
                return null; 
            } 
        } 

        public string GetText(WorkflowType wt, ControlElementType cet)
        {

            // The control element name is the whole key; for example,
            // ControlElementType.LabelAssay looks up "LabelAssay", usually in the
            // Gen3ControlElements set.
            ResourceSet rsTemp = GetResourceSet(wt);
            if (rsTemp == null)
                return null;

            // get initial string 
            string sResult = null;
            string sId = cet.ToString();

            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";

                // replace double quotes with single quotes for display 
                sResult = sResult.Replace('"', '\'');

                return sResult;
            }

            catch (Exception e)
            {
                // A thrown lookup records the message and returns null, unlike the overload with
                // fields, which returns an empty string.
                m_Error = e.Message;
                return null;
            }
        }

        public string GetText(WorkflowType wt, ControlElementType cet, string[] fields)
        {

            // This is keyed by control element name like the overload above, but it fills "<>"
            // markers in order. Lookup exceptions are swallowed without setting Error, so a
            // failure gives an empty string instead of null.
            ResourceSet rsTemp = GetResourceSet(wt);
            if (rsTemp == null)
                return null;

            // get initial string 
            string sResult = "";
            string sId = cet.ToString();

            try
            {
                sResult = rsTemp.GetString(sId);
                if (sResult == null)
                    sResult = "";
            }
            catch
            {
            }

            // Substitution again restarts the search at the beginning for each field, and markers
            // left over stay literal.
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    int index = sResult.IndexOf("<>");
                    if (index < 0) break;
                    sResult = sResult.Remove(index, 2);
                    sResult = sResult.Insert(index, fields[i] != null ? fields[i] : "");
                }
            }

            // replace double quotes with single quotes for display 
            sResult = sResult.Replace('"', '\'');

            return sResult;
        } 
    } 
}   
