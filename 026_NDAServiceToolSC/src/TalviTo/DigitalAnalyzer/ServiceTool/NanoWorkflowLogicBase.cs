/*
 * Base for service-tool workflows. It ties a workflow type to a per-type log folder, a CSV result
 * log, and status posting through the helper's poster. A derived workflow calls Apply first, which
 * stamps the time, marks the status informational and prepares the folder. CreateLog then opens a
 * log named from that folder and stamp, and LogResults appends to it. Post and its variants tag
 * each message with the workflow type.
 */
using System;
using System.IO;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using System.Xml.Serialization;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowLogicBase
    {
        #region Fields
        /// <summary>
        /// Its name serves as the folder name, the status source and the exception prefix. It is
        /// ZScan unless a derived class assigns another type.
        /// </summary>
        protected NanoWorkflowType m_Type;
        protected NanoLogFile m_WorkflowLog;
        protected NanoWorkflowHelper m_Helper;
        protected NanoStatusInfo m_WorkflowStatus;
        protected NanoDateTime m_TimeStamp;
        protected string m_WorkflowFolder;
        protected string m_Error;
        protected string m_TempStr;
        #endregion

        #region Constructors
        public NanoWorkflowLogicBase(NanoWorkflowHelper helper)
        {
            m_Helper = helper;
            m_Type = NanoWorkflowType.ZScan;
            m_Error = null;
            m_WorkflowFolder = null;
            m_TempStr = null;
        }
        #endregion

        public string DateStamp { get { return (m_TimeStamp.Date); } }
        public string DateTimeStamp { get { return (m_TimeStamp.DateTimeStr); } }
        public string Error { get { return (m_Error); } }

        protected NanoWorkflowPoster Poster { get { return m_Helper.Poster; } }

        #region Methods
        protected void Apply(NanoWorkflow workflow)
        {
            // DateStamp, DateTimeStamp and log file names all read this stamp, so they need Apply
            // to have run first.
            m_TimeStamp = NanoDateTime.Now;
            m_WorkflowStatus = workflow.Status;
            m_WorkflowStatus.Type = NanoStatusType.Informational;
            // E.g. LogFolderWorkflows "D:\Logs" and type ZScan give "D:\Logs\ZScan".
            m_WorkflowFolder = DetermineWorkflowFolder(workflow, m_Type);
            NanoFileHelper.AssertFolderPathExists(m_WorkflowFolder);
        }
        public virtual void CancelAsync()
        {
            // This only raises the flag while the poster is busy. Nothing here stops the work
            // itself.
            if (m_Helper.Poster.IsBusy == true)
            {
                m_Helper.Poster.CancellationPending = true;
            }
        }
        protected void CloseLog()
        {
            if (m_WorkflowLog != null)
            {
                m_WorkflowLog.Dispose();
            }
        }
        protected bool CreateLog(string sFileTag)
        {
            // The folder stays null until Apply sets it.
            if (m_WorkflowFolder == null)
            {
                return (false);
            }
            CloseLog();
            string fileName;
            // E.g. tag "Fid" gives "<folder>\<stamp>_Fid.csv". Calls made after one Apply share
            // the stamp, so only the tag tells their files apart.
            fileName = string.Format("{0}\\{1}_{2}.csv", m_WorkflowFolder, DateTimeStamp, sFileTag);
            m_WorkflowLog = new NanoLogFile(fileName);
            return (true);
        }
        public static string DetermineWorkflowFolder(NanoWorkflow workflow, NanoWorkflowType wType)
        {
            return (string.Format("{0}\\{1}", workflow.LogFolderWorkflows, wType));
        }
        protected void LogDoException(Exception ex, NanoStatusInfo info)
        {
            // Stores e.g. "DoZScan: <message>" in both info and Error, then posts the failure.
            m_Error = info.Value = string.Format("Do{0}: {1}", m_Type, ex.Message);
            Poster.PostFailure(info);
        }
        protected bool LogResults(string sResult)
        {
            if (m_WorkflowLog == null)
            {
                return (false);
            }
            try
            {
                // The file is opened and closed on each call, so it is not held open between
                // results. I/O errors are stored in Error and the method returns false.
                m_WorkflowLog.Open(FileMode.Append);
                m_WorkflowLog.Append(sResult);
                m_WorkflowLog.Close();
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return (false);
            }
            return (true);
        }
        protected void Post(string message)
        {
            Post(message, NanoStatusType.Informational);
        }
        protected void Post(string message, NanoStatusType sType)
        {
            NanoStatusInfo info = new NanoStatusInfo(m_Type.ToString(), message);
            info.Type = sType;
            Poster.PostInfo(info, false);
        }
        protected void PostFailure(string message)
        {
            Post(message, NanoStatusType.Failure);
        }
        protected void PostSpecial(string message)
        {
            Post(message, NanoStatusType.Special);
        }
        protected void PostSuccess(string message)
        {
            Post(message, NanoStatusType.Success);
        }
        #endregion
    }
}
