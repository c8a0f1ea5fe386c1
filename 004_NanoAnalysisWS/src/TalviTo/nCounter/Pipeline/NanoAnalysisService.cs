/*
 * Watches a scan folder for newly created raw image files and hands each one to a
 * NanoAnalysisController once the file can be locked. The watcher callback only adds the full path
 * to a BlockingCollection. A dedicated background thread drains that collection, waits through
 * NanoFileWaiter until the file is lockable, then passes the path to the controller's file-system
 * queue. A timer separately drives the controller's waiting and completed work every 15 seconds.
 * OnStart creates the controller, queue and thread before events are enabled, and OnStop completes
 * the queue so the consumer loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TalviTo.Utilities;

namespace TalviTo.nCounter.Pipeline
{
    public class NanoAnalysisService
    {
        private FileSystemWatcher m_FileWatcher;
        private NanoFileWaiter m_Waiter;
        private BlockingCollection<string> m_CreatedFiles;
        private Thread m_WaitOnFilesThread;
        private System.Timers.Timer m_CheckTimer;
        private NanoAnalysisController m_Controller;
        private string m_Error;
        private bool m_Started;
        
        private int m_RetryWaitMaxMS = 5000;             // check whether a file is locked and wait at most this number of milliseconds
        private int m_RetryWaitMS = 25;                  // check this number of milliseconds whether a file is locked
        private int m_CheckWaitMS = 15000;               // check queues this number of milliseconds

        public NanoAnalysisService()
        {
            m_FileWatcher = new FileSystemWatcher();
            m_FileWatcher.Created += OnFileCreated;
            m_FileWatcher.Error += OnFileWatcherError;
            m_FileWatcher.IncludeSubdirectories = false;
            // If more changes arrive than this buffer holds, the watcher raises Error rather than
            // Created, and OnFileWatcherError only logs it, so those files never reach the queue.
            m_FileWatcher.InternalBufferSize = 8192;
            m_FileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;    // directories and file names

            m_CheckTimer = new System.Timers.Timer();
            m_CheckTimer.Interval = m_CheckWaitMS;
            m_CheckTimer.Elapsed += OnCheckTimerElapsed;

            m_Waiter = new NanoFileWaiter();
            // Going by the field notes, a file is polled every 25 ms for up to 5000 ms, which is
            // about 200 checks before giving up.
            m_Waiter.WaitMax = m_RetryWaitMaxMS;
            m_Waiter.WaitPeriod = m_RetryWaitMS;
        }
        
        #region Public Properties

        public bool Started
        {
            get { return m_Started; }
        }

        public NanoPipelineConfig Config
        {
            // Throws NullReferenceException if read before OnStart has created the controller.
            get { return m_Controller.ConfigInfo; }
        }

        public NanoAnalysisController Controller
        {
            get { return m_Controller; }
        }

        #endregion

        #region FileWatcher Events

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so these calls can run at the same time as the
        /// consumer thread's ProcessFileSystemQueue.
        /// </summary>
        private void OnCheckTimerElapsed(object sender, EventArgs e)
        {
            m_Controller.ProcessWorkWaitingQueue();
            m_Controller.ProcessWorkComplete();
        }

        /// <summary>
        /// Runs on the watcher's callback thread and only enqueues the path, so no lock waiting
        /// happens here. Events before the first OnStart are dropped silently, and events after
        /// OnStop are logged. The catch covers Add throwing when CompleteAdding happens between the
        /// check and the Add.
        /// </summary>
        private void OnFileCreated(object sender, FileSystemEventArgs args)
        {
            if (m_CreatedFiles != null) {
                if (!m_CreatedFiles.IsAddingCompleted) {
                    try {
                        m_CreatedFiles.Add(args.FullPath);
                    }
                    catch (Exception ex) {
                        LogErrorAsync("Failed to add newly created file to the working queue: " + ex.Message);
                    }
                }
                else {
                    LogErrorAsync("File creation event ignored: not currently processing files.");
                }
            }
        }

        private void OnFileWatcherError(object sender, ErrorEventArgs e)
        {
            if (e != null) {
                Exception ex = e.GetException();
                if (ex != null) {
                    LogErrorAsync(string.Format("FileWatcher experianced an error: {0}", ex.Message));
                }
            }
        }
        #endregion

        #region Queue Thread

        /// <summary>
        /// Logs on a pool task so a watcher callback never waits on logging. Nothing observes the
        /// task, so an exception thrown by LogSystem is lost.
        /// </summary>
        private void LogErrorAsync(string sErrorMessage)
        {
            Task.Factory.StartNew(() => {
                m_Controller.LogSystem(sErrorMessage);
            });
        }

        /// <summary>
        /// Body of the WaitOnFiles thread. Paths are handled one at a time in arrival order, so one
        /// slow file delays all later ones. Any exception that escapes the loop is logged and ends
        /// this thread.
        /// </summary>
        private void ProcessLockableFiles()
        {
            try {
                // blocks until a file is created in the queue
                foreach (string path in m_CreatedFiles.GetConsumingEnumerable()) {
                    if (WaitForFileComplete(path) == true) {
                        m_Controller.ProcessFileSystemQueue(path);
                    }
                    else {
                        m_Controller.LogSystem(m_Error);
                    }
                }
            }
            catch (Exception ex) {
                m_Controller.LogSystem("ProcessLockableFiles: " + ex.ToString());
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// m_Error is written and read only on the consumer thread, just before it is logged.
        /// </summary>
        private bool WaitForFileComplete(string filepath)
        {
            if (m_Waiter.WaitUntilLockable(filepath) == false) {
                m_Error = m_Waiter.Error;
                return false;
            }
            return true;
        }

        #endregion

        #region Service Startup/Shutdown

        public void OnStart()
        {
            NanoPipelineConfig pConfig = new NanoPipelineConfig();
            // If the default config cannot be read, nothing starts and nothing is logged, because
            // no controller exists yet.
            if (pConfig.Read() == false) {
                return;
            }
            OnStart(pConfig);         // auto start
        }

        public void OnStart(NanoPipelineConfig config)
        {
            // A repeat call while running is ignored. If Initialize fails, m_Started stays false,
            // so a later call builds a new controller.
            if (m_Started) {
                return;
            }
            try {
                m_Controller = new NanoAnalysisController();
                if (m_Controller.Initialize(config) == false) {
                    return;
                }
                m_FileWatcher.Path = Config.Folders.Scan;
                // For example, an extension of "abc" gives the filter "*.abc".
                m_FileWatcher.Filter = "*." + Config.Settings.RawImageFileExt;

                m_CreatedFiles = new BlockingCollection<string>();
                m_WaitOnFilesThread = new Thread(ProcessLockableFiles);
                m_WaitOnFilesThread.IsBackground = true;
                m_WaitOnFilesThread.Name = "WaitOnFiles";
                m_WaitOnFilesThread.Start();

                // The queue and consumer thread already exist, so the first Created events have a
                // consumer.
                m_CheckTimer.Enabled = true;
            
                // enable FileWatcher to pick up any new data files generated by scanning
                m_FileWatcher.EnableRaisingEvents = true;
                
                m_Started = true;
            }
            catch (Exception ex) {
                // Rolls back a partial start. CompleteAdding lets an already started consumer
                // thread leave its loop.
                m_CheckTimer.Enabled = false;
                m_FileWatcher.EnableRaisingEvents = false;
                if (m_CreatedFiles != null) {
                    m_CreatedFiles.CompleteAdding();
                }
                if (m_Controller != null) {
                    m_Controller.LogSystem("OnStart: " + ex.ToString());
                }
            }
            return;
        }

        public void OnStop()
        {
            if (m_Started == false) {
                return;
            }
            try {
                // reset for next start
                m_Started = false;
                m_CheckTimer.Enabled = false;
                m_FileWatcher.EnableRaisingEvents = false;
                // Paths already queued are still drained by the consumer thread after this point.
                m_CreatedFiles.CompleteAdding();
                m_Controller.StopAnalysis();
            }
            catch (Exception) {

            }
        }

        #endregion
    }
}
