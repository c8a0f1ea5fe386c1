/*
 * Runs the analysis of one lane job on its own thread. StartThread saves the job, creates an
 * AsyncOperation and starts DoWork. DoWork reads the system files, then hands queued FOV image
 * tags to a pool of FOV workers until the job signals its end and every worker is idle, or until a
 * cancel is requested. Each finished FOV deletes its image, writes a cart-log line, marks the RCC
 * for rewriting and is posted back as FovProcessed. After the loop, lane-level metrics are applied
 * and the RCC is written; LaneProcessed is then posted and the operation cleared, so the worker
 * can start another job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using TalviTo.IO;
using TalviTo.NanoCore;
using TalviTo.NanoScout.StringCalling;

namespace TalviTo.nCounter.Pipeline
{
    /// <summary>
    /// Comma-separated log of per-FOV outcomes for one cartridge; it is enabled on construction and
    /// sets the inherited m_AutoClose flag to false.
    /// </summary>
    public class NanoFovTimeLog : NanoTimeLog
    {
        public bool Enabled { get; set; }
        public NanoFovTimeLog(string filepath) : base(filepath)
        {
            Enabled = true;
            m_AutoClose = false;
        }
        private void AppendEmptyLine()
        {
            m_File.Append("");
        }
        /// <summary>
        /// Writes Date and CartridgeID rows, a blank line, then the column header row; a null tag
        /// writes nothing at all.
        /// </summary>
        public void LogHeader(NanoCartridgeTag cartTag)
        {
            if (cartTag != null)
            {
                Append("Date," + cartTag.Date);
                Append("CartridgeID," + cartTag.CartridgeID);

                AppendEmptyLine();
                Append("TimeStamp,LaneID,FovID,Message");
            }
        }
        /// <summary>
        /// Writes "LaneID,FovID,message" for one FOV, for example "3,12,Pass"; a null tag is
        /// ignored.
        /// </summary>
        public void LogTime(NanoFovTag tag, string message)
        {
            if (tag!=null)
                Append(string.Format("{0},{1},{2}", tag.LaneID, tag.FovID, message));
        }
    }

    public class NanoLaneWorker
    {
        ////////////////////
        //// Properties ////
        ////////////////////
        public NanoTimeLog SystemLog
        {
            get => m_SystemLog;
            set => m_SystemLog = value;
        }
        public NanoTimeLog EventLog
        {
            get => m_EventLog;
            set => m_EventLog = value;
        }
        public NanoFovTimeLog CartLog
        {
            get => m_CartLog;
            set => m_CartLog = value;
        }
        /// <summary>
        /// True from a successful StartThread until ReportLaneProcessed clears m_AsyncOp at the end
        /// of DoWork.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return m_AsyncOp != null;
            }
        }
        ////////////////
        //// Events ////
        ////////////////
        public event NanoLaneProcessedEventHandler LaneProcessed;
        /// <summary>
        /// Posts through the AsyncOperation, so LaneProcessed runs on the context captured in
        /// StartThread. Clearing m_AsyncOp afterwards makes IsActive false and makes
        /// ReportFovProcessed drop any later FOV posts.
        /// </summary>
        private void ReportLaneProcessed(NanoLaneTag laneTag, Exception error)
        {
            NanoLaneProcessedEventArgs args = new NanoLaneProcessedEventArgs();
            args.Error = error;
            args.Cancelled = m_CancellationPending;
            args.Tag = laneTag;

            m_AsyncOp.Post(m_OnLaneProcessed, args);
            m_AsyncOp = null;
        }
        private void OnLaneProcessed(object state)
        {
            LaneProcessed?.Invoke(this, state as NanoLaneProcessedEventArgs);
        }
        public event NanoFovProcessedEventHandler FovProcessed;
        /// <summary>
        /// The null check covers FOV results that arrive after the lane has already been reported.
        /// </summary>
        private void ReportFovProcessed(NanoFovProcessedEventArgs args)
        {
            if (m_AsyncOp != null)
                m_AsyncOp.Post(m_OnFovProcessed, args);
        }
        private void OnFovProcessed(object state)
        {
            FovProcessed?.Invoke(this, state as NanoFovProcessedEventArgs);
        }
        ///////////////
        //// Fields ///
        ///////////////
        private NanoPipelineConfig m_Config;
        private string m_ThreadID;
        private string m_Msg;
        private string m_Error;
        private NanoLaneJob m_LaneJob;
        /// <summary>
        /// Upper bound on the FOV worker pool, taken from config.Settings.FovThreads.
        /// </summary>
        private int m_FovThreadCount;
        private List<NanoFovWorker> m_FovThreads;
        private NanoFovProcessor m_FovProcessor;
        private AsyncOperation m_AsyncOp;
        private SendOrPostCallback m_OnLaneProcessed;
        private SendOrPostCallback m_OnFovProcessed;
        /// <summary>
        /// Set by StopThread from another thread and polled once per pass of the StartLaneAnalysis
        /// loop.
        /// </summary>
        private bool m_CancellationPending;
        /// <summary>
        /// Set by each FOV callback and cleared by the loop after it calls SerializeData, so
        /// several FOVs finishing within one pass cause a single write.
        /// </summary>
        private bool m_SerializationPending;
        private NanoTimeLog m_SystemLog;
        private NanoTimeLog m_EventLog;
        private NanoFovTimeLog m_CartLog;
        /////////////////////
        //// Constructors ///
        /////////////////////
        public NanoLaneWorker(NanoPipelineConfig config, string strThreadID)
        {
            m_ThreadID = strThreadID;
            m_SystemLog = null;
            m_EventLog = null;
            m_CartLog = null;

            m_Config = config;
            m_LaneJob = null;
            m_Msg = "";
            m_Error = "";

            m_FovThreadCount = config.Settings.FovThreads;
            m_FovThreads = new List<NanoFovWorker>();

            m_FovProcessor = null;
            m_Error = null;
            m_AsyncOp = null;
            m_OnLaneProcessed = OnLaneProcessed;
            m_OnFovProcessed = OnFovProcessed;
            m_CancellationPending = false;
            m_SerializationPending = false;
        }
        ///////////////////
        //// Methods //////
        ///////////////////
        public bool StartThread(NanoLaneJob laneJob)
        {
            try
            {
                if (IsActive)
                {
                    m_Error = "Thread already active";
                    return false;
                }

                string msg = string.Format("Start analysis thread {0} - {1}", m_ThreadID, laneJob.Tag.ToLaneKey());
                LogEventInfo(msg);
                
                // fire off worker process
                m_LaneJob = laneJob;
                // Created on the calling thread, so later Posts reach that thread's
                // SynchronizationContext, if it has one.
                m_AsyncOp = AsyncOperationManager.CreateOperation(Guid.NewGuid());

                Thread thread = new Thread(DoWork) { Name = "NanoLaneWorker" };
                thread.Start();
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only raises the flag; the loop sees it on its next pass, after at most one 50 ms sleep
        /// or one serialization.
        /// </summary>
        public void StopThread()
        {
            m_CancellationPending = true;
        }
        /// <summary>
        /// Always returns true: a failed or partial ICCC is logged but never fails the lane.
        /// Nothing is done when CorrectionMode is Disabled.
        /// </summary>
        private bool ApplyICCC()
        {
            // do nothing if ICCC not enabled
            if (m_FovProcessor.AlgOptions.ICCC.CorrectionMode == TalviTo.IO.Constants.InvCorrectionMode.Disabled)
                return true;

            NanoLaneProcessor laneProcessor = new NanoLaneProcessor();
            ICCCReturnState returnState = laneProcessor.ApplyICCC(m_LaneJob.RCC.Lane, m_FovProcessor.AlgOptions.ICCC);
            if (returnState == ICCCReturnState.ICCC_Applied)
            {
                m_Msg = string.Format("ICCC applied to: {0}", m_LaneJob.Tag.ToLaneKey());
                LogEventInfo(m_Msg);
            }
            else if (returnState == ICCCReturnState.ICCC_Failed)
            {
                m_Msg = string.Format("ICCC error: {0}", laneProcessor.Error);
                LogSystemError(m_Msg);
            }
            else
            {
                m_Msg = string.Format("ICCC issue: {0}", laneProcessor.Error);
                LogEventInfo(m_Msg);
            }

            return true;
        }
        /// <summary>
        /// Density is computed before ICCC and serialization, so its value and any saturation
        /// message are included in the written RCC. Only SerializeData decides the result.
        /// </summary>
        private bool ApplyLaneLevelMetrics()
        {
            CalcBindingDensity();
            ApplyICCC();
            return SerializeData();
        }
        /// <summary>
        /// Converts the average spots per FOV to a density via m_Config.GetBindingDensity. If that
        /// exceeds SpotDensityLimit, a warning is added to the RCC messages; the density is always
        /// logged.
        /// </summary>
        private void CalcBindingDensity()
        {
            double cutoffBD = m_FovProcessor.AlgOptions.SpotDensityLimit.ValuePerSquareUM;

            NanoLane lane = m_LaneJob.RCC.Lane;
            lane.BindingDensity = m_Config.GetBindingDensity(CalcSpotsPerFov(lane));
            if (lane.BindingDensity > cutoffBD)
            {
                m_Msg = string.Format("Binding exceeds cutoff threshold ({0:0.00})", cutoffBD);
                LogEventInfo(m_Msg);
                
                string strMsg = @"This biological sample appears to be too concentrated and/or to have too many high expressing targets.  You may be losing data due to flow cell saturation.  Try using half the amount of input RNA for this sample.";

                m_LaneJob.RCC.Messages.Add(strMsg);
            }
            m_Msg = string.Format("Binding Density = {0:0.00} (rep/sqr.um)", lane.BindingDensity);
            LogEventInfo(m_Msg);
        }
        /// <summary>
        /// Averages the summed SpotCounts over FOVs with Registered &gt; 0. For example, registered
        /// FOVs with counts {100, 50} and {30}, plus one unregistered FOV, give 180 / 2 = 90. With
        /// no registered FOV the result is 0.
        /// </summary>
        private double CalcSpotsPerFov(NanoLane lane)
        {
            double avgSpotCount = 0;
            int spotCount = 0;
            int validFOVs = 0;

            for (int i = 0; i < lane.FovList.Count; i++)
            {
                NanoFovMetrix fov = (NanoFovMetrix)lane.FovList.GetByIndex(i);
                if (fov != null && fov.Registered > 0)
                {
                    validFOVs++;
                    foreach (int count in fov.SpotCounts)
                        spotCount += count;
                }
            }
            if (validFOVs > 0)
                avgSpotCount = (double)spotCount / (double)validFOVs;

            return avgSpotCount;
        }
        /// <summary>
        /// Thread body. It points the NanoCxCore error log at a folder and file named for today's
        /// date. Any failure or exception becomes the error passed to LaneProcessed.
        /// </summary>
        private void DoWork()
        {
            Exception error = null;
            try
            {
                string today = DateTime.Now.ToString("yyyyMMdd");
                string errorLogFolder = NanoFileHelper.GetDatedPath(m_Config.Folders.Logs, today);
                NanoCxCore.SetErrorLogFolder(errorLogFolder);
                NanoCxCore.SetErrorLogName(today + "_NanoCxCore_Error.log");

                if (!StartLaneAnalysis())
                    error = new Exception(m_Error);
            }
            catch (Exception ex)
            {
                m_Msg = string.Format("PipelineWorkerThread.DoWork: {0}", ex.Message);
                LogSystemError(m_Msg);
                LogSystemError(ex.StackTrace);
                error = new Exception(ex.Message);
            }
            finally
            {
                // Keeps the job in a local because m_LaneJob is set to null below, and its Tag is
                // still needed for the report.
                NanoLaneJob laneJob = m_LaneJob;
                laneJob.Processed = true;

                // we only get here when we are done.
                try
                {
                    StopFovWorkers();
                    m_LaneJob = null;
                    m_FovProcessor = null;
                }
                catch
                {
                    // swallow job exception
                }
                ReportLaneProcessed(laneJob.Tag, error);
            }
        }
        /// <summary>
        /// Reuses the first idle worker, otherwise adds a worker while the pool is below
        /// m_FovThreadCount. With a cap of 4 and four busy workers, it returns null and the caller
        /// waits for a later pass. New workers share m_FovProcessor and are subscribed before
        /// Start.
        /// </summary>
        private NanoFovWorker GetReadyWorker()
        {
            // 1. Find an idle worker and return
            foreach (NanoFovWorker worker in m_FovThreads)
            {
                if (!worker.Busy)
                    return worker;
            }
            // 2. No idle worker, but maybe more can be started
            if (m_FovThreads.Count < m_FovThreadCount)
            {
                // create and start a new thread
                NanoFovWorker worker = new NanoFovWorker(m_FovProcessor);
                m_FovThreads.Add(worker);
                worker.FovProcessed += new NanoFovProcessedEventHandler(OnFovProcessed);
                worker.Start();
                return worker;
            }
            // otherwise we cannot do anything
            return null;
        }
        /// <summary>
        /// The lane is complete only when all three hold: the end was signaled, the image queue is
        /// empty, and no worker is busy. The queue lock is taken before the pool lock.
        /// </summary>
        private bool IsLaneAnalysisComplete()
        {
            if( m_LaneJob.EndSignaled)
            {
                lock (m_LaneJob.ImageTags)
                {
                    if (m_LaneJob.ImageTags.Count <= 0)
                    {
                        lock (m_FovThreads)
                        {
                            foreach (NanoFovWorker worker in m_FovThreads)
                            {
                                if (worker.Busy)
                                    return false;
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        private void LogEventInfo(string msg)
        {
            m_EventLog.Append(msg);
        }
        private void LogSystemError(string msg)
        {
            m_SystemLog.Append(msg);
        }
        /// <summary>
        /// Runs for every FOV result, whether it passed or failed. The image is deleted and
        /// serialization is requested in both cases. m_CartLog is dereferenced without a check, so
        /// CartLog must be set before StartThread.
        /// </summary>
        private void OnFovProcessed(object sender, NanoFovProcessedEventArgs args)
        {
            if (!args.Success)
            {
                LogSystemError(string.Format("Failed to process {0}: {1}", 
                    ((NanoFovTag)args.Tag).ToFovKey(), args.Message));
            }
            m_SerializationPending = true;
            if (!m_Config.DeleteImage(args.Tag))
                LogSystemError(m_Config.Error);

            if(m_CartLog.Enabled)
            {
                string status = args.Success ? "Pass" : "Fail";
                m_CartLog.LogTime(args.Tag, status);
            }

            ReportFovProcessed(args);
        }
        /// <summary>
        /// Builds the RLF path as "&lt;RLF folder&gt;\&lt;gene RLF&gt;.RLF" and the APF folder as
        /// "&lt;System&gt;\APF". It then creates the FOV processor for this lane and initializes
        /// it, with a second initialization from m_Config.Simulation when SimulateIP &gt; 0. Any
        /// failure returns false with m_Error set.
        /// </summary>
        private bool ReadSystemFiles()
        {
            string filenameRLF = string.Format("{0}\\{1}.RLF", m_Config.Folders.RLF, m_LaneJob.GetGeneRLF());
            string folderAPF = string.Format(@"{0}\APF", m_Config.Folders.System);

            //  Create new fov processor
            m_FovProcessor = new NanoFovProcessor(m_LaneJob.RCC.Lane);

            //  Results and log folder are stored in config
            m_FovProcessor.ResultsFolder = m_Config.Folders.Results;

            m_FovProcessor.SimulateIP = (m_Config.Settings.SimulateIP > 0);
            m_FovProcessor.WriteResults = m_Config.Settings.WriteResults;

            m_FovProcessor.SetErrorLog(m_SystemLog);

            //  Initialize files if successful
            if (!m_FovProcessor.Initialize(filenameRLF, folderAPF))
            {
                m_Error = m_FovProcessor.Error;
                LogSystemError(m_Error);
                return false;
            }
            if (m_Config.Settings.SimulateIP > 0)
            {
                if (!m_FovProcessor.Initialize(m_Config.Simulation))
                {
                    m_Error = m_FovProcessor.Error;
                    LogSystemError(m_Error);
                    return false;
                }
            }
            m_LaneJob.FilePathAPF = string.Format(@"{0}\{1}.APF", folderAPF, m_LaneJob.RCC.Lane.Sample.SystemAPF);
            return true;
        }
        /// <summary>
        /// Writes the text lane RCC, in version "2.1" when WriteRCI &gt; 0 and in the default
        /// version otherwise, followed by the binary RCC. It stops at the first failed write, with
        /// m_Error set and logged.
        /// </summary>
        private bool SerializeData()
        {
            if (m_LaneJob.RCC == null)
            {
                m_Error = string.Format("Cannot serialize data, RCC file object is null");
                LogSystemError(m_Error);
                return false;
            }
            try
            {
                //  Write rcc file in chosen format
                if (m_Config.Settings.WriteRCI > 0)
                {
                    if (!m_LaneJob.RCC.Write(TalviTo.IO.Constants.LaneFileType.LaneRCC, "2.1"))
                    {
                        m_Error = m_LaneJob.RCC.Error;
                        LogSystemError(m_Error);
                        return false;
                    }
                }
                else
                {
                    if (!m_LaneJob.RCC.Write(TalviTo.IO.Constants.LaneFileType.LaneRCC))
                    {
                        m_Error = m_LaneJob.RCC.Error;
                        LogSystemError(m_Error);
                        return false;
                    }
                }
                if (!m_LaneJob.RCC.Write(TalviTo.IO.Constants.LaneFileType.BinaryRCC))
                {
                    m_Error = m_LaneJob.RCC.Error;
                    LogSystemError(m_Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("SerializeData: {0}", ex.Message);
                LogSystemError(m_Error);
                LogSystemError(ex.StackTrace);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Completion is checked before cancellation. A pass that finds finished FOVs serializes
        /// immediately; otherwise it sleeps 50 ms. A cancelled lane still gets lane-level metrics
        /// and a final write.
        /// </summary>
        private bool StartLaneAnalysis()
        {
            if (!ReadSystemFiles())
                return false;
            
            while( true )
            {
                if (IsLaneAnalysisComplete())
                {
                    m_Msg = string.Format("Lane processing complete: {0}", m_LaneJob.Tag.ToLaneKey());
                    LogEventInfo(m_Msg);
                    break;
                }
                if( m_CancellationPending)
                {
                    m_Msg = string.Format("Lane processing cancelled: {0}", m_LaneJob.Tag.ToLaneKey());
                    LogEventInfo(m_Msg);
                    break;
                }
                // delegate work to worker threads
                StartNextFovAnalysises();
                if (m_SerializationPending)
                {
                    SerializeData();
                    m_SerializationPending = false;
                }
                else
                    Thread.Sleep(50);    // arbitrary sleep timeout
            }

            // do lane level metrics and serialize to disk
            if (!ApplyLaneLevelMetrics())
                return false;
            
            return true;
        }
        /// <summary>
        /// Dequeues tags while there are tags and a worker is ready, all under the queue lock.
        /// While the image processor waits for memory, Monitor.Wait releases the lock for up to 500
        /// ms, then returns to the main loop without dequeuing.
        /// </summary>
        private void StartNextFovAnalysises()
        {
            lock (m_LaneJob.ImageTags)
            {
                while (m_LaneJob.ImageTags.Count > 0)
                {
                    NanoFovWorker worker = GetReadyWorker();
                    if (worker == null)
                        return;

                    if (NanoImageProcessor.IsWaitingForMemory)
                    {
                        Monitor.Wait(m_LaneJob.ImageTags, 500);
                        return;
                    }

                    NanoFovImageTag imgTag = m_LaneJob.ImageTags.Dequeue();
                    worker.PostWork(imgTag);
                } //while
            } //lock
        }
        /// <summary>
        /// Stops every worker and empties the pool, so the next job starts with fresh workers.
        /// </summary>
        private void StopFovWorkers()
        {
            foreach (NanoFovWorker worker in m_FovThreads)
            {
                worker.Stop();
            }
            m_FovThreads.Clear();
        }
    }
}
