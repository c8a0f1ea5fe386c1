/*
 * Looks up the updater's display strings in three .resources files: main screen text, messages and
 * errors. The files are loaded once, when the object is built from a base folder. Each lookup
 * picks a resource set by WorkflowType and builds a key from enum names. It turns each double
 * quote into a single quote and can fill "<>" placeholders in order. A missing set returns null. A
 * missing key gives an empty string. Exceptions return null and record the message in Error in the
 * GetWorkflowText and enum-keyed GetText overloads, but are swallowed with an empty result in the
 * string-keyed GetText overloads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Windows;
using System.Windows.Controls;


namespace UpdaterGui
{
    public class StringManager : IDisposable
    {
        private string ResourcesDirectoryPath = "";
        private string MainTextResourceFile = @"UpdaterMainText.resources";
        private string MessageTextResourceFile =  @"UpdaterMessageText.resources";
        private string ErrorTextResourceFile =    @"UpdaterErrorText.resources";

        private string m_Error;
        public string Error
        {
            get { return m_Error; }
        }

        private ResourceSet rsMainText;
        private ResourceSet rsMessageText;
        private ResourceSet rsErrorText;

        public StringManager(string folder)
        {
            // The folder is joined with a backslash regardless of how it ends. For example,
            // "C:\X\" becomes "C:\X\\UpdaterStrings".
            ResourcesDirectoryPath = string.Format(@"{0}\UpdaterStrings", folder);
            MakeResourceSets();
        }

        private void MakeResourceSets()
        {
            rsMessageText = MakeResourceSet(MessageTextResourceFile);
            rsErrorText = MakeResourceSet(ErrorTextResourceFile);
            rsMainText = MakeResourceSet(MainTextResourceFile);

        }

        /// <summary>
        /// Adds a backslash between directory and file only when the path is non-empty and doesn't
        /// already end with one. Any failure opening the file returns null, and every later lookup
        /// in that workflow then returns null.
        /// </summary>
        private ResourceSet MakeResourceSet(string rsFile)
        {
            string fileSep = "";
            try
            {
                if (ResourcesDirectoryPath.Length > 0)
                {
                    if (ResourcesDirectoryPath[ResourcesDirectoryPath.Length - 1] != '\\')
                    {
                        fileSep = "\\";
                    }
                }
                return new ResourceSet(ResourcesDirectoryPath + fileSep + rsFile);
            }
            catch
            {
                return null;
            }
        }

        private void DisposeResourceSet(ResourceSet resourceSet)
        {
            if (resourceSet != null)
            {
                resourceSet.Dispose();
                resourceSet = null;
            }
        }

        /// <summary>
        /// Maps each updater workflow to its set. Any other WorkflowType returns null, which the
        /// callers pass on as a null result.
        /// </summary>
        private ResourceSet GetResourceSet(WorkflowType workflowType)
        {
            switch (workflowType)
            {
                case WorkflowType.UpdaterMain:
                    return this.rsMainText;
                case WorkflowType.UpdaterMessage:
                    return this.rsMessageText;
                case WorkflowType.UpdaterError:
                    return this.rsErrorText;

                default:
                    return null;
            }
        }

        private bool isDisposed;
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// Disposing only happens when called with true. IsDisposed is set either way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeResourceSet(this.rsErrorText);
                DisposeResourceSet(this.rsMessageText);
                DisposeResourceSet(this.rsMainText);

            }
            this.isDisposed = true;
        }

        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, TextType textType, string[] fields)
        {
            return GetWorkflowText(workflowType, screenType.ToString(), textType, fields);
        }
        /// <summary>
        /// Looks up the key screen + "_" + text type, for example "MainMenu_Title", then fills
        /// placeholders.
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, string screenType, TextType textType, string[] fields)
        {
            ResourceSet resourceSet = GetResourceSet(workflowType);
            if (resourceSet == null)
            {
                return null;
            }
            string text = null;

            string sid = screenType + "_" + textType.ToString();
            try
            {
                text = resourceSet.GetString(sid);
                if (text == null)
                {
                    text = "";
                }
                if (fields != null)
                {
                    // Each field replaces the first "<>" still in the text. For example, "Version
                    // <> on <>" with fields {"2.1", null} gives "Version 2.1 on ". Extra fields
                    // are dropped once no "<>" remains, and unused placeholders stay in the text.
                    // The search restarts from the beginning each time, so a "<>" inside an
                    // inserted field is filled by the next field.
                    for (int i = 0; i < fields.Length; i++)
                    {
                        int p = text.IndexOf("<>");
                        if (p < 0)
                            break;
                        text = text.Remove(p, 2);
                        text = text.Insert(p, fields[i] != null ? fields[i] : "");
                    }
                }
                // Runs after substitution, so quotes inside fields are changed too.
                text = text.Replace('"', '\'');
                return text;
            }
            catch (Exception ee)
            {
                m_Error = ee.Message;
                return null;
            }
        }

        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, TextType textType)
        {
            return GetWorkflowText(workflowType, screenType.ToString(), textType);
        }
        /// <summary>
        /// Same lookup without placeholders.
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, string screenType, TextType textType)
        {
            ResourceSet resourceSet = GetResourceSet(workflowType);
            if (resourceSet == null)
            {
                return null;
            }
            string text = null;

            string sid = screenType  + "_" + textType.ToString();
            try
            {
                text = resourceSet.GetString(sid);
                if (text == null)
                {
                    text = "";
                }
                text = text.Replace('"', '\'');
                return text;
            }
            catch (Exception ee)
            {
                m_Error = ee.Message;
                return null;
            }
        }
        public string GetWorkflowText(WorkflowType workflowType, ScreenType screenType, ButtonType buttonType)
        {
            return GetWorkflowText(workflowType, screenType.ToString(), buttonType);
        }
        /// <summary>
        /// The key ends with the button name instead, for example "MainMenu_Back".
        /// </summary>
        public string GetWorkflowText(WorkflowType workflowType, string screenType, ButtonType buttonType)
        {
            ResourceSet resourceSet = GetResourceSet(workflowType);
            if (resourceSet == null)
            {
                return null;
            }
            string text = null;

            string sid = screenType  + "_" + buttonType.ToString();
            try
            {
                text = resourceSet.GetString(sid);
                if (text == null)
                {
                    text = "";
                }
                text = text.Replace('"', '\'');
                return text;
            }
            catch (Exception ee)
            {
                m_Error = ee.Message;
                return null;
            }
        }
        /// <summary>
        /// The key is used as given. Unlike the overloads above, an exception yields "" rather than
        /// null and leaves Error unchanged, so null means only that the set is missing.
        /// </summary>
        public string GetText(WorkflowType workflowType, string sId)
        {
            ResourceSet resourceSet = GetResourceSet(workflowType);
            if (resourceSet == null)
            {
                return null;
            }
            string text = "";


            try
            {
                text = resourceSet.GetString(sId);
                if (text == null)
                {
                    text = "";
                }


            }
            catch
            {
            }
            text = text.Replace('"', '\'');
            return text;
        }

        /// <summary>
        /// Substitution follows the same first-"&lt;&gt;" rule as the workflow overload, but runs
        /// outside the try, after any lookup failure has been reduced to "".
        /// </summary>
        public string GetText(WorkflowType workflowType, string sId, string[] fields)
        {
            ResourceSet resourceSet = GetResourceSet(workflowType);
            if (resourceSet == null)
            {
                return null;
            }
            string text = "";

            try
            {
                text = resourceSet.GetString(sId);
                if (text == null)
                {
                    text = "";
                }


            }
            catch
            {
            }

            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    int p = text.IndexOf("<>");
                    if (p < 0)
                        break;
                    text = text.Remove(p, 2);
                    text = text.Insert(p, fields[i] != null ? fields[i] : "");
                }
            }
            text = text.Replace('"', '\'');
            return text;
        }

        /// <summary>
        /// The key is the element's enum name alone.
        /// </summary>
        public string GetText(WorkflowType wt, WorkflowElementType wet)
        {
            ResourceSet resourceSet = GetResourceSet(wt);
            if (resourceSet == null)
            {
                return null;
            }
            string text = null;

            string sid = wet.ToString();
            try
            {
                text = resourceSet.GetString(sid);
                if (text == null)
                {
                    text = "";
                }
                text = text.Replace('"', '\'');
                return text;
            }
            catch (Exception ee)
            {
                m_Error = ee.Message;
                return null;
            }
        }

        /// <summary>
        /// The key is the control element's enum name alone.
        /// </summary>
        public string GetText(WorkflowType wt, ControlElementType cet)
        {
            ResourceSet resourceSet = GetResourceSet(wt);
            if (resourceSet == null)
            {
              return null;
            }
            string text = null;

            string sid = cet.ToString();
            try
            {
                text = resourceSet.GetString(sid);
                if (text == null)
                {
                    text = "";
                }
                text = text.Replace('"', '\'');
                return text;
            }
            catch (Exception ee)
            {
                m_Error = ee.Message;
                return null;
            }
        }

        /// <summary>
        /// The error set's keys are ErrorID names, for example ErrorID.DiskFull looks up
        /// "DiskFull". Because this goes through GetText, a missing key returns "".
        /// </summary>
        internal string GetErrorText(ErrorID errorType)
        {
            return GetText(WorkflowType.UpdaterError, errorType.ToString());
        }
        internal string GetMessageText(MessageID messageID)
        {
            return GetText(WorkflowType.UpdaterMessage, messageID.ToString());
        }

        /// <summary>
        /// Releases the three resource sets through Dispose(true), which also sets IsDisposed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.ReRegisterForFinalize(this);
        }
    }

}
