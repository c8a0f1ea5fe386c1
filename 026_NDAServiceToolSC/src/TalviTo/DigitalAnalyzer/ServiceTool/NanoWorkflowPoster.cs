/*
 * Passes messages between a workflow on a worker thread and the UI. Status, progress, image and
 * input-request posts are marshalled through an AsyncOperation to the callbacks set on this
 * object. The UI sets CancellationPending, PausePending, ResumePending and InputResponse for the
 * worker to poll. CreateAsyncOperation must be called before a run for posts to be delivered.
 * PostAsyncOperationComplete ends the run, and posts are dropped afterwards until a new operation
 * is created. With no operation, PostImageChanged is the only post that still delivers, by calling
 * its callback directly on the caller's thread.
 */
using System.ComponentModel;
using System.Threading;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using System;
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowPoster
    {
        private bool m_CancellationPending;
        private bool m_PausePending;
        private bool m_ResumePending;
        private NanoInputResponse m_InputResponse;
        /// <summary>
        /// Non-null only between CreateAsyncOperation and PostAsyncOperationComplete, which is
        /// exactly what IsBusy reports.
        /// </summary>
        private AsyncOperation m_AsyncOp;
        private SendOrPostCallback m_ReportMessage;
        private SendOrPostCallback m_OnReportCompletion;
        private SendOrPostCallback m_OnReportImageChanged;
        private SendOrPostCallback m_OnReportImageProcessed;
        private SendOrPostCallback m_OnReportProgress;
        private SendOrPostCallback m_OnRequestInput;
        private string m_Error;

        public NanoWorkflowPoster()
        {
            m_CancellationPending = false;
            m_PausePending = false;
            m_ResumePending = false;
            m_InputResponse = NanoInputResponse.OK;
            m_AsyncOp = null;
            m_Error = null;
        }

        public string Error
        {
            get { return m_Error; }
        }        
        public bool IsBusy
        {
            get { return !(m_AsyncOp == null); }
        }
        public bool CancellationPending
        {
            get { return m_CancellationPending; }
            set { m_CancellationPending = value; }
        }
        public bool PausePending
        {
            get { return m_PausePending; }
            set { m_PausePending = value; }
        }
        public bool ResumePending
        {
            get { return m_ResumePending; }
            set { m_ResumePending = value; }
        }
        public NanoInputResponse InputResponse
        {
            get { return m_InputResponse; }
            set { m_InputResponse = value; }
        }
        public SendOrPostCallback OnReportCompletion
        {
            get { return m_OnReportCompletion; }
            set { m_OnReportCompletion = value; }
        }
        public SendOrPostCallback OnReportMessage
        {
            get { return m_ReportMessage; }
            set { m_ReportMessage = value; }
        }
        public SendOrPostCallback OnReportImageChanged
        {
            get { return m_OnReportImageChanged; }
            set { m_OnReportImageChanged = value; }
        }
        public SendOrPostCallback OnReportImageProcessed
        {
            get { return m_OnReportImageProcessed; }
            set { m_OnReportImageProcessed = value; }
        }
        public SendOrPostCallback OnReportProgress
        {
            get { return m_OnReportProgress; }
            set { m_OnReportProgress = value; }
        }
        public SendOrPostCallback OnRequestInput
        {
            get { return m_OnRequestInput; }
            set { m_OnRequestInput = value; }
        }
 
        public void ClearImageInfo()
        {
            PostImageScored(null, null); 
        }
        public void ClearProgress()
        {
            PostProgress(0, "", 0);
        }
        public void CreateAsyncOperation()
        {
            // AsyncOperationManager captures the SynchronizationContext current on the calling
            // thread, and posted callbacks later run there. Call this from the UI thread before
            // starting the worker.
            m_AsyncOp = System.ComponentModel.AsyncOperationManager.CreateOperation(Guid.NewGuid());
        }
        /// <summary>
        /// The signature matches an event handler, so this can be subscribed directly to events
        /// that carry ScanImageChangedEventArgs.
        /// </summary>
        public void RelayImageChanged(object sender, ScanImageChangedEventArgs args)
        {
            PostImageChanged(args);
        }
        public void RelayProgressChanged(object sender, ScanProgressChangedEventArgs args)
        {
            PostProgress(args);
        }
        /// <summary>
        /// Cancelled takes precedence over error: a cancelled run that also has an error reports
        /// cancelled. The info is created here, so it is posted without cloning.
        /// </summary>
        public void PostCompletion(string opType, bool bCancelled, Exception error)
        {
            NanoStatusInfo info = new NanoStatusInfo();
            if (bCancelled.Equals(true))
            {
                info.Value = string.Format("{0} cancelled", opType);
                info.Type = NanoStatusType.Special;
            }
            else if (error != null)
            {
                info.Value = string.Format("{0} failed: {1}", opType, error.Message);
                info.Type = NanoStatusType.Failure;
            }
            else
            {
                info.Value = string.Format("{0} complete", opType);
                info.Type = NanoStatusType.Success;
            }
            PostInfo(info, false);
        }        
        public void PostImageChanged(ScanImageChangedEventArgs args)
        {                           
            if (m_AsyncOp != null)
            {         
                m_AsyncOp.Post(this.m_OnReportImageChanged, args);
            } 
            else if(m_OnReportImageChanged != null)
            {
                m_OnReportImageChanged(args);
            }       
        }
        /// <summary>
        /// Posts the caller's args to OnReportImageProcessed, and posts nothing when no operation
        /// exists.
        /// </summary>
        public void PostImageProcessed(ScanImageProcessedEventArgs args)
        {
            ScanImageProcessedEventArgs myarg = new ScanImageProcessedEventArgs(args);
            if (m_AsyncOp != null)
            {
                m_AsyncOp.Post(this.m_OnReportImageProcessed, args);
            }
        }
        /// <summary>
        /// The results are cloned, so later changes by the worker do not reach what the UI
        /// receives. The event is delivered through the OnReportImageChanged callback.
        /// </summary>
        public void PostImageScored(NanoCore.NanoImage image, NanoImageResults sImageInfo)
        {
            NanoImageResults sImageInfo2 = null;
            if (sImageInfo != null)
            {
                sImageInfo2 = sImageInfo.Clone() as NanoImageResults;
            }
            NanoImageRef imgRef = ImageBufferHelper.GetImageRef16(image);
               ScanImageScoredEventArgs args = new ScanImageScoredEventArgs(imgRef, sImageInfo2);
            if (m_AsyncOp != null)
            {
                m_AsyncOp.Post(this.m_OnReportImageChanged, args);
            }
        }
        public void PostFailure(NanoStatusInfo info)
        {
            info.Type = NanoStatusType.Failure;
            PostInfo(info, true);
        }
        public void PostInfo(NanoStatusInfo info)
        {
            PostInfo(info, true);
        }
        /// <summary>
        /// Cloning by default lets callers reuse and change one status object, as the helper does
        /// with m_TempInfo, without altering what was already posted. Exceptions from Post are
        /// stored in Error instead of reaching the worker.
        /// </summary>
        public void PostInfo(NanoStatusInfo info, bool bClone)
        {
            NanoStatusInfo info2 = info;
            if (bClone == true)
            {
                info2 = info.Clone();
            }

            ProgressChangedEventArgs args = new ProgressChangedEventArgs(0, info2);
            if (m_AsyncOp != null)
            {
                try
                {
                    m_AsyncOp.Post(m_ReportMessage, args);
                }
                catch (Exception ex)
                {
                    m_Error = ex.Message;
                }
            }
        }
        public void PostMessage(NanoStatusInfo info)
        {
            info.Type = NanoStatusType.Message;
            PostInfo(info, true);      
        }
        public void PostMessage(string message)
        {
            NanoStatusInfo info = new NanoStatusInfo("MSG", message);
            info.Type = NanoStatusType.Message;
            // No clone is needed, because info was created just above.
            PostInfo(info, false);     
        }
        public void PostProgress(ScanProgressChangedEventArgs args)
        {
            if (m_AsyncOp != null)
            {
                m_AsyncOp.Post(this.m_OnReportProgress, args);
            }
        }
        public void PostProgress(int pctComplete, string message, int cartridgeIndex)
        {
            NanoScanStatusInfo nssInfo = new NanoScanStatusInfo(cartridgeIndex, message);
            PostProgress(nssInfo, pctComplete);
        }
        public void PostProgress(NanoScanStatusInfo nssInfo, int nPctComplete)
        {
            ScanProgressChangedEventArgs args = new ScanProgressChangedEventArgs(nPctComplete, null);
            args.ScanStatusInfo = nssInfo;
            if (m_AsyncOp != null)
            {
                m_AsyncOp.Post(this.m_OnReportProgress, args);
            }
        }
        /// <summary>
        /// Percent uses integer division: cnt 3 of total 8 gives 37, and with cntType Image the
        /// message is "5 Images Remaining". total must be nonzero.
        /// </summary>
        public void PostProgress(int cnt, int total, string cntType)
        {
            int pctComplete = 100 * cnt / total;
            int remaining = total - cnt;
            string message = string.Format("{0} {1}s Remaining", remaining, cntType);
            PostProgress(pctComplete, message, 0);
        }
        public void PostRequest(InputRequestedEventArgs request)
        {
            if (m_AsyncOp != null)
            {
                this.m_AsyncOp.Post(this.m_OnRequestInput, request);
            }
        }
        /// <summary>
        /// Needs a prior CreateAsyncOperation. The field is cleared and cancellation reset before
        /// completing, so IsBusy reads false and the next run starts with no pending cancel. The
        /// completion callback then gets args through the captured context.
        /// </summary>
        public void PostAsyncOperationComplete(AsyncCompletedEventArgs args)
        {
            AsyncOperation aop = m_AsyncOp;
            m_AsyncOp = null;
            m_CancellationPending = false;
           aop.PostOperationCompleted(this.m_OnReportCompletion, args);
            return;
        }
        public void PostSpecial(NanoStatusInfo info)
        {
            info.Type = NanoStatusType.Special;
            PostInfo(info, true);
        }
    }





}
