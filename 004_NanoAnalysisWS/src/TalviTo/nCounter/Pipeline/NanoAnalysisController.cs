/*
 * Drives an image-analysis pipeline from incoming files. Each image file path handed to
 * ProcessFileSystemQueue is parsed into a tag and classified by its Fov field as a start-lane,
 * end-lane, end-cartridge or FOV image. The file is then filed under a cartridge job and a lane
 * job, each created the first time it is seen. New lane jobs wait in a FIFO queue until
 * ProcessWorkWaitingQueue hands one to an idle worker from a fixed pool built in Initialize.
 * Workers report back through events, and once a cartridge has been signaled ended and every lane
 * is processed, it is optionally archived, then released and removed. Events are posted through an
 * AsyncOperation created in Initialize, so Initialize must run before files are processed, and
 * shared collections are guarded by locking the collection objects themselves.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using TalviTo.IO;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using SampleTrackingMgr = TalviTo.Gen3.Database; // the contracts the client proxy carries

namespace TalviTo.nCounter.Pipeline
{
    public class NanoAnalysisController
    {
        // Private ------------------------------------------------------------
        private String m_Error;
        /// <summary>
        /// Scratch holder for the event-log lines built in InitNewCart and InitNewLane.
        /// </summary>
        private String m_Msg;

        /// <summary>
        /// Created in Initialize; its Post calls run the event-raising methods on the
        /// synchronization context that was current at that moment.
        /// </summary>
        private AsyncOperation m_AsyncOp;
        /// <summary>
        /// Delegates wrapping the OnReport methods, built once in the constructor so every Post
        /// reuses them.
        /// </summary>
        private SendOrPostCallback m_OnReportCartridgeProcessed;
        private SendOrPostCallback m_OnReportLaneProcessed;
        private SendOrPostCallback m_OnReportFovProcessed;

        private NanoPipelineConfig m_Config;
        private NanoPipelineLogger m_Logger;
        /// <summary>
        /// Static, so a single provider is shared by every controller instance and by the static
        /// GetRLFDocument.
        /// </summary>
        private static DatabaseProvider m_DBProvider = null;

        /// <summary>
        /// Active cartridge jobs keyed by cartridge tag; an entry is added in InitNewCart and
        /// removed in OnCartridgeProcessed.
        /// </summary>
        private SortedList<NanoCartridgeTag, NanoCartridgeJob> m_CartridgeJobs;
        /// <summary>
        /// Lane tags in arrival order awaiting a free worker; filled by InitNewLane and drained at
        /// most one per ProcessWorkWaitingQueue call.
        /// </summary>
        private Queue<NanoLaneTag> m_LaneWaitingQueue;
        /// <summary>
        /// Pool of lane workers created in Initialize; a worker counts as free when IsActive is
        /// false.
        /// </summary>
        private List<NanoLaneWorker> m_ThreadPoolManager;
        /// <summary>
        /// Stays null until Initialize reaches its last step; OnCartridgeProcessed uses it only
        /// when AutoArchiveResults is set.
        /// </summary>
        private NanoArchiveJob m_ArchiveManager;
        private NanoFovImageTagParser m_ImageTagParser;

        // constructor --------------------------------------------------------
        public NanoAnalysisController()
        {
            // Only the collections, logger and callbacks are built here; the configuration, worker
            // pool, AsyncOperation and archive job wait for Initialize.
            m_CartridgeJobs = new SortedList<NanoCartridgeTag, NanoCartridgeJob>();
            m_LaneWaitingQueue = new Queue<NanoLaneTag>();
            m_ThreadPoolManager = new List<NanoLaneWorker>();
            m_ImageTagParser = new NanoFovImageTagParser();

            m_Logger = new NanoPipelineLogger();
            m_OnReportCartridgeProcessed = new SendOrPostCallback(this.OnReportCartridgeProcessed);
            m_OnReportLaneProcessed = new SendOrPostCallback(this.OnReportLaneProcessed);
            m_OnReportFovProcessed = new SendOrPostCallback(this.OnReportFovProcessed);

            m_Config = null;
            m_ArchiveManager = null;
            m_AsyncOp = null;
        }

        // properties ---------------------------------------------------------
        public NanoPipelineConfig ConfigInfo
        {
          get { return m_Config; }
        }

        internal NanoPipelineLogger Logger
        {
            get { return m_Logger; }
        }

        // public methods -----------------------------------------------------
        public static DatabaseProvider DBProvider
        {
            get { return m_DBProvider; }
            set { m_DBProvider = value; }
        }
        /// <summary>
        /// Looks up a code set by name through the shared provider and opens the document it
        /// references. Each failing stage returns null with a message in err: no provider, no code
        /// set, or no stream, the last two copying the provider's Error. Exceptions are caught and
        /// their full text is returned in err.
        /// </summary>
        public static System.IO.Stream GetRLFDocument(String name, ref String err)
        {
            Stream sTemplate = null;
            SampleTrackingMgr.CodeSet set = null;
            try
            {
                // validate arguments
                if (m_DBProvider == null)
                {
                    err = "Invalid database provider.";
                    return null;
                }

                // get the code set from database
                set = m_DBProvider.GetCodeSet(name);
                if (set == null)
                {
                    err = m_DBProvider.Error;
                    return null;
                }
                
                // open the template document
                sTemplate = m_DBProvider.OpenDocument(set.DocumentID);
                if (sTemplate == null)
                {
                    err = m_DBProvider.Error;
                    return null;
                }
                return sTemplate;
            }
            catch (Exception e)
            {
                err = e.ToString();
                return null;
            }
        }

        // public methods -----------------------------------------------------
        public Boolean Initialize(NanoPipelineConfig config)
        {
            // m_Config is set first because CreateAnalysisThreadPool constructs each worker with
            // it.
            m_Config = config;
            // The operation captures the caller's synchronization context, so the thread that
            // calls Initialize decides where CartridgeProcessed, LaneProcessed and FovProcessed
            // handlers run.
            m_AsyncOp = AsyncOperationManager.CreateOperation(new Guid());
            
            // Workers exist from this point even if a later check fails and Initialize returns
            // false.
            this.CreateAnalysisThreadPool(m_Config.Settings.AnalysisThreads);

            if (!m_Logger.InitializeAndStartLogs(config))
            {
                m_Error = "Failed to initialize and start logs";
                return false;
            }

            // The APF file name is fixed and resolved under the configured System folder;
            // initialization stops if the file is missing.
            var apfPath = string.Format("{0}\\APF\\n6_vDV1.apf", config.Folders.System);
            
            if (!File.Exists(apfPath))
            {
                m_Error = "System APF does not exist";
                return false;
            }

            // When PurgeAsync returns false, the purger's Error is copied into m_Error and
            // initialization stops.
            var purger = new NanoScanDataPurger(m_Config, m_Logger.SystemLog);
            if (!purger.PurgeAsync())
            {
                m_Error = purger.Error;
                return false;
            }

            // Created last, so any failed check above leaves m_ArchiveManager null.
            m_ArchiveManager = new NanoArchiveJob(this);
           
            return true;
        }

        public void LogEvent(String message)
        {
            m_Logger.LogEvent(message);
        }

        public void LogSystem(String message) 
        {
            m_Logger.LogSystem(message);
        }

        /// <summary>
        /// Entry point for each new image file. Every failure is written to the system log and ends
        /// the call without throwing; the outer catch turns any exception into the same kind of log
        /// line.
        /// </summary>
        public void ProcessFileSystemQueue(String sImageFilePath) 
        {
            try
            {
                // validate the image file
                if (String.IsNullOrEmpty(sImageFilePath))
                {
                    m_Error = String.Format("Specified file path cannot be Null");
                    LogSystem(m_Error);
                    return;
                }
                
                var fileInfo = new FileInfo(sImageFilePath);    
                if (!fileInfo.Exists)
                {
                    m_Error = String.Format("Specified file does not exist: {0}", sImageFilePath);
                    LogSystem(m_Error);
                    return;
                }

                // decode the file name
                var fileParts = m_ImageTagParser.Parse(fileInfo);
                // A null parse result means the file name does not fit the tag layout the parser
                // expects.
                if (fileParts == null)
                {
                    m_Error = String.Format("Invalid image file name {0}", fileInfo.Name);
                    LogSystem(m_Error);
                    return;
                }

                // Classification looks at the Fov field alone; CheckProcessCondition lists the
                // marker values.
                var processStep = this.CheckProcessCondition(fileParts);
                if (processStep == NanoProcessStep.NanoFailed)
                {
                    m_Error = String.Format("Failed to identify file: {0}", fileInfo.Name);
                    LogSystem(m_Error);
                    return;
                }

                // locate the cartridge job or create a new one if doesn't exist
                var cartTag = new NanoCartridgeTag(fileParts);
                NanoCartridgeJob cartJob = null;
                // The cartridge tag is built from the parsed parts, so every image of one
                // cartridge finds the same entry. InitNewCart returns null when its CDF cannot be
                // read, and the file is then left on disk.
                m_CartridgeJobs.TryGetValue(cartTag, out cartJob);
                if (cartJob == null)
                { 
                    // add a new cartridge job entry
                    cartJob = this.InitNewCart(cartTag);
                    if (cartJob == null)
                        return;
                }

                // shortcut out if end of cartridge
                if (processStep == NanoProcessStep.NanoEndCartridge)
                {
                    // An end-cartridge marker only flags the job and deletes the marker image;
                    // completion is checked later by OnLaneProcessed or ProcessWorkComplete.
                    cartJob.EndSignaled = true;
                    m_Config.DeleteImage(fileParts);
                    return;
                }
                
                // locate the lane job 
                var laneTag = new NanoLaneTag(fileParts);
                NanoLaneJob laneJob = null;
                // A lane seen for the first time is created and queued for a worker here, whatever
                // kind of file arrived first. A null result, for a lane missing from the CDF or a
                // setup failure, drops the file.
                cartJob.LaneJobs.TryGetValue(laneTag, out laneJob);
                if (laneJob == null)
                {
                    // add a new lane job on the cartridge job
                    laneJob = this.InitNewLane(laneTag, cartJob);
                    if (laneJob == null)
                        return;     
                }   
            
                // queue the file for processing cannel
                if (processStep == NanoProcessStep.NanoFovProcess)
                {
		            // FOV images are queued for the lane's work and are not deleted here; the
		            // queue lock matches the one DeleteImages holds while draining it.
		            lock(laneJob.ImageTags)
			            laneJob.ImageTags.Enqueue(fileParts);

		            // The timing line is written only when the cartridge's NCP log was enabled in
		            // InitNewCart.
		            if (cartJob.LogFile.Enabled)
                        cartJob.LogFile.LogTime(fileParts, "Add");
                    return;
                }
                else if (processStep == NanoProcessStep.NanoStartLane)
                {
                    // A start-lane marker tries to dispatch the oldest waiting lane, which may be
                    // a different lane from this one.
                    this.ProcessWorkWaitingQueue();					
                }
                else if (processStep == NanoProcessStep.NanoEndLane)
                {
    				// Ending a lane only sets the flag; cartridge completion also waits for the
    				// lane's Processed flag.
    				laneJob.EndSignaled = true;				
                }

                // Reached only by start-lane and end-lane markers, since FOV images returned
                // earlier while still queued.
                m_Config.DeleteImage(fileParts);
            }
            catch(Exception e)
            {
                m_Error = String.Format("Failed to process file {0}: {1}", sImageFilePath, e.Message);
                LogSystem(m_Error);
            }
        }

        /// <summary>
        /// True while any lane waits for a worker or any worker is active. The waiting queue is
        /// locked before the pool, the same order ProcessWorkWaitingQueue follows through
        /// GetNextAvailableThread.
        /// </summary>
        public Boolean IsBusy()
        {
            // first check the waiting queue
		    lock(m_LaneWaitingQueue) 
            {
                if (m_LaneWaitingQueue.Count > 0)
                    return true;

                // now check whether any thread is busy
		        lock(m_ThreadPoolManager) 
                {
                    foreach(NanoLaneWorker analyzer in m_ThreadPoolManager)
                    {
                        if (analyzer.IsActive)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Dispatches at most one waiting lane per call, and only if a worker is idle; otherwise
        /// the lane stays queued for a later call. The worker receives the cartridge log and the
        /// shared logs before StartThread, and a start failure is logged after the lane has left
        /// the queue.
        /// </summary>
        public void ProcessWorkWaitingQueue()
        {
    		lock(m_LaneWaitingQueue) 
            {
                try
                {
			        if (m_LaneWaitingQueue.Count == 0)
        			    return;

                    // deploy the next available thread
                    var threadWorker = this.GetNextAvailableThread();			
                    if (threadWorker != null)
                    {
                        var nextLaneTag = m_LaneWaitingQueue.Dequeue();
                        var laneJob = this.GetLaneJob(nextLaneTag);
                        var cartJob = this.GetCartridgeJob(nextLaneTag);
                        threadWorker.CartLog = cartJob.LogFile;
				        threadWorker.EventLog = m_Logger.EventLog;
				        threadWorker.SystemLog = m_Logger.SystemLog;
        				
                        if (!threadWorker.StartThread(laneJob))
                    	    this.LogSystem(String.Format("Failed to start lane worker for {0}", nextLaneTag.ToLaneKey()));
                    }
                }
                catch (Exception e)
                {
                    this.LogSystem(String.Format("ProcessWorkWaitingQueue: {0}", e.Message));
                }
            }
        }

        /// <summary>
        /// Scans every cartridge under the jobs lock and finishes each complete one. Monitor locks
        /// are reentrant, so OnCartridgeProcessed can take the same lock again on this thread.
        /// </summary>
        public void ProcessWorkComplete()
        {
          IList<NanoCartridgeTag> keys = null;
          NanoCartridgeJob cartJob = null;

		  lock (m_CartridgeJobs)
          {
              // avoid the enumerator overhead of foreach since cartridge might be removed in OnCartridgeProcessed()         
              keys = m_CartridgeJobs.Keys;
              for (var i = 0; i < keys.Count; ++i)
              {
                  cartJob = m_CartridgeJobs[keys[i]];
				  if (this.IsCartridgeComplete(cartJob))
                      this.OnCartridgeProcessed(cartJob);
              }
          }
        }

        /// <summary>
        /// Shutdown order: pending images are deleted and all end flags set, workers are stopped,
        /// then completion is polled every 500 ms for up to 5000 ms, which is at most ten passes.
        /// Logs are disposed whether or not every cartridge finished.
        /// </summary>
        public void StopAnalysis()
        {
            this.ClearImageQueue();
            this.CancelLaneWork();

            int timeout = 0;
            int interval = 500; 

            // wait for the cartridge queue to clear
            while (timeout < 5000)
            {
                // check for completion and potentially remove cartridges from the queue
                this.ProcessWorkComplete();
                if (m_CartridgeJobs.Count <= 0)
                    break;

                Thread.Sleep(interval);
                timeout += interval;
            }

            m_Logger.DisposeLogs();
        }
        
        // private methods ----------------------------------------------------
        private void CancelLaneWork()
        {
            lock(m_ThreadPoolManager) 
            {
                int interval = 0;
                foreach(NanoLaneWorker analyzer in m_ThreadPoolManager)
                {
                    if (analyzer.IsActive)
                    {
                        analyzer.StopThread();
                    
                        // wait a bit to let the thread exit
                        for (interval = 0; interval < 5000; interval += 100)
                        {
                            if (!analyzer.IsActive)
                                break;

                            Thread.Sleep(100);    
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps marker values by exact string match: "0" starts a lane, "00" ends a lane and "000"
        /// ends the cartridge. Any other value, such as "12" or "0000", is a FOV image, and a null
        /// tag fails.
        /// </summary>
        private NanoProcessStep CheckProcessCondition(NanoFovImageTag fileParts)
        {
            if (fileParts == null)
                return NanoProcessStep.NanoFailed;

            if (fileParts.Fov == "0")
                return NanoProcessStep.NanoStartLane;

            if (fileParts.Fov == "00")
                return NanoProcessStep.NanoEndLane;

            if (fileParts.Fov == "000")
                return NanoProcessStep.NanoEndCartridge;

            return NanoProcessStep.NanoFovProcess;
        }

        /// <summary>
        /// Deletes every queued image and sets every lane and cartridge end flag, so cartridges can
        /// complete once their lanes report Processed. Locks nest as cartridge list, then each lane
        /// list, then each image queue inside DeleteImages.
        /// </summary>
        private void ClearImageQueue()
        {
            lock (m_CartridgeJobs)
            {
                foreach (NanoCartridgeJob cartridgeJob in m_CartridgeJobs.Values) 
                {
                    lock (cartridgeJob.LaneJobs)
                    {
                        foreach (NanoLaneJob laneJob in cartridgeJob.LaneJobs.Values)
                        {
                            this.DeleteImages(laneJob);
                            laneJob.EndSignaled = true;
                        }
                    	cartridgeJob.EndSignaled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds workers named LAT1 through LATn, so a count of 3 gives LAT1, LAT2 and LAT3; a
        /// count of zero or less creates none, and no lane is then ever dispatched. Each worker's
        /// lane and FOV events are routed to this controller.
        /// </summary>
        private void CreateAnalysisThreadPool(int nThreadCount)
        {
            for (int i = 1; i <= nThreadCount; ++i)
            {
                var threadID = String.Format("LAT{0}", i);

                var worker = new NanoLaneWorker(m_Config, threadID);
                worker.LaneProcessed += new NanoLaneProcessedEventHandler(this.OnLaneProcessed);
                worker.FovProcessed += new NanoFovProcessedEventHandler(this.OnFovProcessed);
                      
                m_ThreadPoolManager.Add(worker);
            }
        }

        /// <summary>
        /// Logs the pending count once, e.g. "Deleting 12 FOV from" plus the lane key, then
        /// dequeues each tag and deletes its image through the configuration.
        /// </summary>
        private void DeleteImages(NanoLaneJob laneJob)
        {
            lock (laneJob.ImageTags)
            {
                if (laneJob.ImageTags.Count > 0)
                {
                    var line = String.Format("Deleting {0} FOV from {1}", laneJob.ImageTags.Count, laneJob.Tag.ToLaneKey());
                    this.LogSystem(line);
                }

                while (laneJob.ImageTags.Count > 0)
                {
                    var imageTag = laneJob.ImageTags.Dequeue();
                    m_Config.DeleteImage(imageTag);
                }
            }
        }

        /// <summary>
        /// Derives the cartridge tag from the lane tag; returns null when that cartridge is not
        /// registered.
        /// </summary>
        private NanoCartridgeJob GetCartridgeJob(NanoLaneTag laneTag)
        {
            var cartTag = new NanoCartridgeTag(laneTag);

            lock(m_CartridgeJobs)
            {
                NanoCartridgeJob cartJob = null;
                m_CartridgeJobs.TryGetValue(cartTag, out cartJob);
                return cartJob;
            }
        }

        /// <summary>
        /// Finds the lane through its cartridge; returns null when either the cartridge or the lane
        /// is absent.
        /// </summary>
        private NanoLaneJob GetLaneJob(NanoLaneTag laneTag)
        {
            NanoLaneJob laneJob = null; 
            NanoCartridgeJob cartJob = null;

            m_CartridgeJobs.TryGetValue(new NanoCartridgeTag(laneTag), out cartJob);
            if (cartJob != null)
                cartJob.LaneJobs.TryGetValue(laneTag, out laneJob);

            return laneJob;
        }

        /// <summary>
        /// Returns the first idle worker in pool order, or null when all of them are active.
        /// </summary>
        private NanoLaneWorker GetNextAvailableThread()
        {
		    lock(m_ThreadPoolManager) 
            {
                foreach (NanoLaneWorker worker in m_ThreadPoolManager)
                {
                    if(!worker.IsActive)
                        return worker;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds and registers a cartridge job. The CDF is read from the Temp folder as the
        /// cartridge ID plus ".CDF" and deleted after a successful read. A failed read logs,
        /// returns null and registers nothing. The NCP timing log goes into the dated logs folder.
        /// </summary>
        private NanoCartridgeJob InitNewCart(NanoCartridgeTag cartTag)
        {
            var cartJob = new NanoCartridgeJob();

            //------------------
            // create structure
            cartJob.Tag = new NanoCartridgeTag(cartTag);

            // rollover date logs
            if (!m_Config.AssertDateIsCurrent())
                m_Logger.RolloverLogs();

            m_Msg = String.Format("Creating new cartridge job: {0}", cartTag.ToCartridgeKey());
            this.LogEvent(m_Msg);

            //------------------------
            // deserialize CDF object
            cartJob.FilePathCDF = String.Format("{0}\\{1}.CDF", m_Config.Folders.Temp, cartTag.CartridgeID);
            using (var cdfFile = new NanoCDFFile(cartJob.FilePathCDF))
            {
                var bCDF = cdfFile.Read();
                cdfFile.Close();
                
                if (bCDF)
                {
		            cartJob.Cartridge = cdfFile.Cartridge;
		            // The cartridge date is replaced with the tag's date string, the same string
		            // used to pick the dated log folder.
		            cartJob.Cartridge.Date = cartTag.Date.ToString();
                    File.Delete(cartJob.FilePathCDF);
                }
                else
                {
                    m_Error = String.Format("Failed to read CDF: {0}", cdfFile.Error);
                    this.LogSystem(m_Error);
                    return null;
                }
            }

            //--------------------
            // create the FOV log
            var logPath = NanoFileHelper.GetDatedPath(m_Config.Folders.Logs, cartTag.Date.ToString());
            // For a cartridge key K this gives K_NCP.log in the folder for the tag's date.
            var logName = logPath + "\\" + cartTag.ToCartridgeKey() + "_NCP.log";

            cartJob.LogFile = new NanoFovTimeLog(logName);
            // Any positive LogCartNCP enables the log; zero or less leaves it off and skips the
            // header and every later timing line.
            cartJob.LogFile.Enabled = (m_Config.Settings.LogCartNCP > 0);
            if (cartJob.LogFile.Enabled)
                cartJob.LogFile.LogHeader(cartTag);

            //--------------------
            // add to job manifest
            lock (m_CartridgeJobs)
            {
                // SortedList.Add throws on a duplicate tag; the exception reaches the catch in
                // ProcessFileSystemQueue.
                m_CartridgeJobs.Add(cartTag, cartJob);
            }
             
            return cartJob;
        }

        /// <summary>
        /// Builds a lane job from the cartridge's CDF lane entry and prepares its RCC output, then
        /// registers the lane with the cartridge and appends it to the waiting queue. A failure
        /// before registration returns null and leaves both untouched.
        /// </summary>
        private NanoLaneJob InitNewLane(NanoLaneTag laneTag, NanoCartridgeJob cartJob)
        {
            var laneJob = new NanoLaneJob();

            //------------------
            // create structure
            laneJob.Tag = new NanoLaneTag(laneTag);

            // roll over lanes logs
            if (!m_Config.AssertDateIsCurrent())
                m_Logger.RolloverLogs();

            m_Msg = String.Format("Creating new lane job: {0}", laneTag.ToLaneKey());
            this.LogEvent(m_Msg);

            //-------------------------
            // update the lane details
            try
            {
                // update now lane information in the cartridge
                var cartLane = (NanoLane)cartJob.Cartridge.LaneList[laneTag.LaneID];
                // A null entry means the CDF has no lane for this ID.
                if (cartLane == null)
                {
                    m_Error = String.Format("Lane {0} not defined in CDF file", laneTag.LaneID);
                    m_Logger.LogSystem(m_Error);
                    return null;
                }

                cartLane.CartridgeID = laneTag.CartridgeID;
                cartLane.CartridgeBarcode = cartJob.Cartridge.Barcode;
                  
                // update the scanner info
                cartLane.ScannerID = TalviTo.Gen3.Core.SystemConfiguration.QueryInstrumentSerialNumber(ref m_Error);
                // The instrument's serial number is used first; the configured ScannerID is only a
                // fallback when the query returns null or empty. The query can write into m_Error
                // through its ref argument.
                if (String.IsNullOrEmpty(cartLane.ScannerID))
                    cartLane.ScannerID = m_Config.Settings.ScannerID;

                // reserve lane info
                if (String.IsNullOrEmpty(cartLane.Sample.ID))
                    cartLane.Sample.ID = String.Format("{0:00}", laneTag.LaneID);

                // add lane info in RCC structure
                string sRCCName = String.Format("{0}_{1}_{2:00}.RCC", laneTag.ToCartridgeKey(), cartLane.Sample.ID, laneTag.LaneID);
                // The name is cartridge key, sample ID and two-digit lane joined by underscores.
                // For lane 3 with no sample ID, the ID defaults to "03", giving K_03_03.RCC for
                // cartridge key K.
                var sRCCFile = String.Format("{0}\\{1}", m_Config.Folders.Results, sRCCName);

                // The RCC object carries the updated lane along with the software version and
                // system type from the configuration.
                laneJob.RCC = new NanoRCCFile(sRCCFile); 
                laneJob.RCC.Lane = cartLane;
                laneJob.RCC.SoftwareVersion = m_Config.SoftwareVersion;
                laneJob.RCC.SystemType = m_Config.SystemType;
        
            }
            catch (Exception e)
            {
                m_Error = String.Format("Failed to update L{0}: {1}", laneTag.LaneID, e.Message);
                this.LogSystem(m_Error);
                return null;
            }

            //----------------------
            // add lane to manifests
            cartJob.LaneJobs.Add(laneTag, laneJob);

            // A lane is queued even when a worker is free; dispatch happens only on the next
            // ProcessWorkWaitingQueue call, such as the one a start-lane marker triggers.
            lock (m_LaneWaitingQueue)
            {
	    		if (m_LaneWaitingQueue.Count > 0)
	    		{
                    m_Msg = String.Format("Queueing {0} behind {1} waiting lanes", laneTag.ToLaneKey(), m_LaneWaitingQueue.Count);
                    this.LogEvent(m_Msg);
                }

                m_LaneWaitingQueue.Enqueue(laneTag);    
            }        

            return laneJob;
        }

        /// <summary>
        /// Complete only when the end was signaled and every lane reports Processed. A null job is
        /// never complete, and an ended cartridge with no lanes is complete at once.
        /// </summary>
        private Boolean IsCartridgeComplete(NanoCartridgeJob cartJob)
        {
            if (cartJob == null)
                return false;

            if (!cartJob.EndSignaled)
                return false;

            // cartridge is termined if all lane jobs are processed
            lock(cartJob.LaneJobs)
            {
                foreach (NanoLaneJob laneJob in cartJob.LaneJobs.Values) 
                {
                    if (!laneJob.Processed)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the job from the list first, so later scans no longer see it. It then archives
        /// when configured, releases the RCC objects and the log, and posts CartridgeProcessed with
        /// no error.
        /// </summary>
        private void OnCartridgeProcessed(NanoCartridgeJob cartJob)
        {
			lock(m_CartridgeJobs)
            {
                m_CartridgeJobs.Remove(cartJob.Tag);
            }

            // m_ArchiveManager is non-null here only if Initialize ran to its end.
            if(m_Config.AutoArchiveResults)
    			m_ArchiveManager.ArchiveCartridge(cartJob); 

            foreach (NanoLaneJob laneJob in cartJob.LaneJobs.Values)
                if (laneJob.RCC != null)
                    laneJob.RCC.Dispose(); // do this before clearing (there's a forward reference to the AF object)

            cartJob.LaneJobs.Clear();
                
            if (cartJob.LogFile != null)
                cartJob.LogFile.Dispose();
                            
            this.ReporCartridgeProcessed(cartJob.Tag, null);
        }

        // events handlers ----------------------------------------------------
        private void OnLaneProcessed(Object sender, NanoLaneProcessedEventArgs e) 
        {
            String details = null;

            if (e.Tag == null)
            {
                details = String.Format("Lane thread {0} failed: invalid user state returned", e.ThreadID);
                m_Logger.LogSystem(details);
                return;
            }

            if (e.Error != null) {
                details = String.Format("Lane thread {0} failed on {1}: {2}", 
                    e.ThreadID, e.Tag.ToLaneKey(), e.Error.Message);
                m_Logger.LogSystem(details);
            }

            if (e.Cancelled)
            {
                details = String.Format("Lane thread {0} cancelled on {1}", e.ThreadID, e.Tag.ToLaneKey());
                m_Logger.LogSystem(details);
            }

            details = String.Format("Lane thread {0} complete for {1}", e.ThreadID, e.Tag.ToLaneKey());
            this.LogEvent(details);
            this.LogEvent("");

            //---------------------------------------
            // raise lane processed event to report
            this.ReportLaneProcessed(e);

            //-------------------
            // check for outbox             
            lock (m_CartridgeJobs)
            {
                // GetCartridgeJob takes the same lock again, which Monitor allows on one thread; a
                // cartridge already removed yields null, and IsCartridgeComplete then returns
                // false.
                var cartJob = this.GetCartridgeJob(e.Tag);
                if (this.IsCartridgeComplete(cartJob))
                    this.OnCartridgeProcessed(cartJob);
            }
        }

        // events -------------------------------------------------------------
        public event NanoCartridgeProcessedEventHandler CartridgeProcessed;
            
        /// <summary>
        /// Packs the tag and error into args that are never marked cancelled and posts them to the
        /// context captured in Initialize, where OnReportCartridgeProcessed raises the event.
        /// </summary>
        private void ReporCartridgeProcessed(NanoCartridgeTag cartTag, Exception error)
        {
            NanoCartridgeProcessedEventArgs args = new NanoCartridgeProcessedEventArgs();
            args.Error = error;
            args.Cancelled = false;
            args.Tag = cartTag;
            m_AsyncOp.Post(m_OnReportCartridgeProcessed, args);
        }
        /// <summary>
        /// Runs on the posted context; with no subscribers the args are dropped.
        /// </summary>
        private void OnReportCartridgeProcessed(Object state)
        {
          if (CartridgeProcessed != null)
              CartridgeProcessed(this, state as NanoCartridgeProcessedEventArgs);
        }

        public event NanoLaneProcessedEventHandler LaneProcessed;

        /// <summary>
        /// Passes the worker's own args unchanged to LaneProcessed subscribers through the captured
        /// context.
        /// </summary>
        private void ReportLaneProcessed(NanoLaneProcessedEventArgs args)
        {
            m_AsyncOp.Post(this.m_OnReportLaneProcessed, args);
        }

        private void OnReportLaneProcessed(Object state)
        {
            if (LaneProcessed != null)
                LaneProcessed(this, state as NanoLaneProcessedEventArgs);
        }

        // Fov Processed --------------------
        public event NanoFovProcessedEventHandler FovProcessed; 

        /// <summary>
        /// Unlike the other report paths, this one checks m_AsyncOp for null before posting.
        /// </summary>
        private void OnFovProcessed(object sender, NanoFovProcessedEventArgs args) 
        {
            if (m_AsyncOp != null)
                m_AsyncOp.Post(m_OnReportFovProcessed, args);
        }

        /// <summary>
        /// Raised on the captured context with the worker's args passed through unchanged.
        /// </summary>
        private void OnReportFovProcessed(Object state)
        {
            if (FovProcessed != null)
                FovProcessed(this, state as NanoFovProcessedEventArgs);
        }
    }
}
