using System;
using System.ComponentModel;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.Core;
using TalviTo.IO;
using Constants = TalviTo.DigitalAnalyzer.SC2.Constants;

namespace TalviTo.Gen3.WC
{
   /// <summary>
   /// Provides access to the NanoScanController functionality. IScanController is 
   /// the interface used by EvnoLia and the InstrumentController. The IScanController
   /// interface contains "wrapper" methods that insulate the application from changes to
   /// the API if any should occur in the future.
   /// </summary>
   public class ScanController : IScanController
   {
      /// <summary>
      /// This property provides access to the NanoScanController.
      /// </summary>
      private NanoScanController m_NanoScanController;

      /// <summary>
      /// This property provides access to the error reported by
      /// NanoScanController and the EvnoLia methods.
      /// </summary>
      private string m_Error = string.Empty;

      /// <summary>
      /// Provides access to error reports from the system.
      /// </summary>
      public string Error { get { return m_Error; } }

      /// <summary>
      /// Wraps access to the logging mechanism.
      /// </summary>
      private Logger m_Logger;

      /// <summary>
      /// Tells whether the object has been disposed already or not.
      /// </summary>
      private bool m_IsDisposed;

      /// <summary>
      /// ScanController instance
      /// </summary>
      public ScanController()
      {
         // Internal handlers are attached once here. m_Error only ever holds the latest failure,
         // since each failing call overwrites it.
         m_NanoScanController = new NanoScanController();
         AddEventListeners();
      }
      
      #region properties
      /// <summary>
      /// Set the ScanController's logger instance
      /// </summary>
      public Logger Logger
      {
         get
         {
            return m_Logger;
         }
         set
         {
            m_Logger = value;

            // The same logger, including null, is handed to the controller as its RunLogger.
            if(m_NanoScanController != null)
               m_NanoScanController.RunLogger = m_Logger;
         }
      }

      /// <summary>
      /// Tells whether the scanner has been initialized.
      /// </summary>
      public bool IsInitialized
      {
         get
         {
            bool scannerIsReady = false;

            // With no controller the scanner reports not initialized; IsBusy likewise reports not
            // busy.
            if(m_NanoScanController != null)
               scannerIsReady = m_NanoScanController.IsInitialized;

            return scannerIsReady;
         }
      }

      /// <summary>
      /// Tells whether the scanner is busy.
      /// </summary>
      public bool IsBusy
      {
         get
         {
            bool scannerIsBusy = false;

            if(m_NanoScanController != null)
               scannerIsBusy = m_NanoScanController.IsBusy;

            return scannerIsBusy;
         }
      }

      /// <summary>
      /// Get system controller instance
      /// </summary>
      /// <returns></returns>
      public ISystemController GetSystemController()
      {
         return m_NanoScanController.GetSystemController();
      }

      #endregion
      #region delegates
      /// <summary>
      /// Reports progress of the pause command.
      /// </summary>
      public event ProgressChangedEventHandler PauseCompleted;
      #endregion
      #region events
      /// <summary>
      /// Reports startup progress.
      /// </summary>
      public event ProgressChangedEventHandler StartupProgressChanged
      {
         // Subscriptions go straight to the NanoScanController, so handlers see its sender. With
         // no controller a subscription is silently dropped, and so is a removal.
         add
         {
            if(m_NanoScanController != null)
               m_NanoScanController.StartupProgressChanged += value;
         }
         remove
         {
            if(m_NanoScanController != null)
               m_NanoScanController.StartupProgressChanged -= value;
         }
      }

      /// <summary>
      /// Reports startup completion.
      /// </summary>
      public event System.ComponentModel.AsyncCompletedEventHandler StartupCompleted
      {
         add
         {
            if(m_NanoScanController != null)
               m_NanoScanController.StartupCompleted += value;
         }
         remove
         {
            if(m_NanoScanController != null)
               m_NanoScanController.StartupCompleted -= value;
         }
      }

      /// <summary>
      /// Reports scan progress.
      /// </summary>
      public event ScanProgressChangedEventHandler ScanProgressChanged
      {
         add
         {
            if(m_NanoScanController != null)
               m_NanoScanController.ScanProgressChanged += value;
         }
         remove
         {
            if(m_NanoScanController != null)
               m_NanoScanController.ScanProgressChanged -= value;
         }
      }

      /// <summary>
      /// Scan finished event
      /// </summary>
      public event System.ComponentModel.AsyncCompletedEventHandler ScanCompleted
      {
         add
         {
            if (m_NanoScanController != null)
               m_NanoScanController.ScanCompleted += value;
         }
         remove
         {
            if (m_NanoScanController != null)
               m_NanoScanController.ScanCompleted -= value;
         }
      }

      #endregion
      
      #region event handling
      /// <summary>
      /// Receives and handles the startup process progress event.
      /// </summary>
      /// <param name="sender">Required for conformance with the event handler's definition.</param>
      /// <param name="e">Required for conformance with the event handler's definition.</param>
      private void StartupProgressChangedHandler(object sender, ProgressChangedEventArgs e)
      {
         // do nothing 
         // only used by clients of this class
      }

      /// <summary>
      /// Receives and handles the startup process complete event.
      /// </summary>
      /// <param name="sender">Required for conformance with the event handler's definition.</param>
      /// <param name="e">Required for conformance with the event handler's definition.</param>
      private void StartupCompletedHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
      {
         // log a message
         string methodName = "ScanController.StartupCompletedHandler";

         string msg = "Startup successful";
         // Success is logged whenever e.Error is null. On failure m_Error gets a fixed text rather
         // than the exception, and it is never cleared here.
         if (e.Error != null)
         {
            m_Error = "Startup unsuccessful.";
            LogMessage(MessageType.Error, m_Error, methodName);
         }
         else
            LogMessage(MessageType.Information, msg, methodName);
      }

      /// <summary>
      /// Receives and handles the Scan process progress event.
      /// </summary>
      /// <param name="sender">Required for conformance with the event handler's definition.</param>
      /// <param name="e">Required for conformance with the event handler's definition.</param>
      private void ScanProgressChangedHandler(object sender, ScanProgressChangedEventArgs e)
      {
         // check scan status info
         if(e.ScanStatusInfo == null)
            return;

         // look for pause complete event
         NanoScanStatusInfo scanStatus = e.ScanStatusInfo;
         // Only Pause status events reach PauseCompleted. All other scan progress reaches outside
         // subscribers directly through the forwarded ScanProgressChanged event.
         if(scanStatus.EventType != Constants.NanoScanStatusType.Pause)
            return;

         // PauseCompleted is raised with the original sender and scan arguments, so
         // ScanProgressChangedEventArgs must stay assignable to ProgressChangedEventArgs. The null
         // check skips raising when nobody subscribed.
         if (PauseCompleted != null)
            PauseCompleted(sender, e);
      }


      /// <summary>
      /// Receives and handles the Scan process complete event.
      /// </summary>
      /// <param name="sender">Required for conformance with the event handler's definition.</param>
      /// <param name="e">Required for conformance with the event handler's definition.</param>
      private void ScanCompletedHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
      {
         // do nothing 
         // only used by external listeners
      }

      #endregion
      #region methods
      /// <summary>
      /// Initializes the NanoScan Controller and those things that must be handled
      /// at that level like the system controller.
      /// </summary>
      /// <returns></returns>
      public bool Initialize(bool simulate)
      {
         string methodName = "SystemController.Initialize";
         string msg = "Enter";
         LogMessage(MessageType.Information, msg, methodName);

         // On failure the controller's own Error text is copied so callers can read it through
         // Error.
         if(!m_NanoScanController.Setup(true))
         {
            m_Error = m_NanoScanController.Error;
            return false;
         }

         return true;
      }

      /// <summary>
      /// Cartridge reference design state query
      /// </summary>
      /// <param name="slotIndex"></param>
      /// <returns></returns>
      public Constants.CartridgeState GetCartridgeState(int slotIndex)
      {
         // Undefined is returned when there is no controller to ask.
         if(m_NanoScanController != null)
            return m_NanoScanController.GetState(slotIndex);

         // return empty state
         return Constants.CartridgeState.Undefined;
      }
      
      /// <summary>
      /// Sets the asynchronous scan controller into motion.
      /// </summary>
      /// <returns>TRUE for success; FALSE for failure.</returns>
      public bool StartupAsync()
      {
         string methodName = "ScanController.StartupAsync";
         string msg = "Started";

         LogMessage(MessageType.Information, msg, methodName);

         bool starting = false;
         // Any exception from the controller becomes a false return with its full text in m_Error.
         // True only means startup began; the result comes through StartupCompleted.
         try
         {
            if (m_NanoScanController == null)
            {
               m_Error = "Invalid nanoscan controller object.";
               LogMessage(MessageType.Error, m_Error, methodName);
               return false;
            }

            starting = m_NanoScanController.StartupAsync();

            if(starting == false)
            {
               m_Error = m_NanoScanController.Error;
               LogMessage(MessageType.Error, m_Error, methodName);
               return false;
            }
         }
         catch(Exception e)
         {
            m_Error = e.ToString();
            LogMessage(MessageType.Exception, m_Error, methodName);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Cancels the startup of the asynchronous scan controller.
      /// </summary>
      public void StartupAsyncCancel()
      {
         string methodName = "ScanController.StartupAsyncCancel";
         string msg = "Started";

         // log a message
         LogMessage(MessageType.Information, msg, methodName);

         if (m_NanoScanController != null)
            m_NanoScanController.StartupAsyncCancel();
      }

      /// <summary>
      /// Add a Nanocartridge to a fixed bay and automatically detect the module position
      /// </summary>
      /// <param name="cartridge"> A NanoCartridge instance </param>
      /// <returns> A boolean status </returns>
      public bool ScanAsyncAdd(NanoCartridge cartridge)
      {
         // A null cartridge is rejected before the controller is touched.
         if(cartridge == null)
         {
            m_Error = "Invalid cartridge object.";
            return false;
         }

         bool cartridgeAdded = false;

         // make sure ready
         if(m_NanoScanController != null)
         {
            try
            {
               cartridgeAdded = m_NanoScanController.ScanAsyncAdd(cartridge);

               if(cartridgeAdded == false)
               {
                  m_Error = m_NanoScanController.Error;
                  return false;
               }
            }
            catch(Exception e)
            {
               m_Error = e.ToString();
               return false;
            }
         }

         // Without a controller this returns false and leaves m_Error unchanged, so Error may
         // still hold an older message.
         return cartridgeAdded;
      }

      /// <summary>
      /// Remove a Nanocartridge from a fixed bay
      /// </summary>
      /// <param name="stageIndex"> The fixed bay position identifier </param>
      /// <returns> A boolean status </returns>
      public bool ScanAsyncRemove(int stageIndex)
      {
         bool cartridgeRemoved = false;

         // make sure ready
         if(m_NanoScanController != null)
         {
            // Unlike ScanAsyncAdd, exceptions from the controller are not caught here and reach
            // the caller.
            cartridgeRemoved = m_NanoScanController.ScanAsyncRemove(stageIndex);
            if(cartridgeRemoved == false)
            {
               m_Error = m_NanoScanController.Error;
            }
         }
         return cartridgeRemoved;
      }

      /// <summary>
      /// Start the cartridge scanning
      /// </summary>
      /// <returns>A boolean status</returns>
      public bool ScanAsync()
      {
         bool scanStarted = false;

         // make sure ready
         if(m_NanoScanController != null)
         {
            scanStarted = m_NanoScanController.ScanAsync();
            if(scanStarted == false)
            {
               m_Error = m_NanoScanController.Error;
            }
         }

         return scanStarted;
      }

      /// <summary>
      /// Stops the cartridge scanning process
      /// </summary>
      public void ScanAsyncCancel()
      {
         string methodName = "ScanController.ScanAsyncCancel";

         // Cancel is forwarded only while the scan task is busy. An idle scanner is just logged,
         // not treated as an error.
         string msg = string.Empty;

         // see if the scan task is running
         if(m_NanoScanController.IsBusy == false)
         {
            msg = string.Format("Scan task is no longer active.");
         }
         else
         {
            msg = string.Format("Scan task is being cancelled.");
            if(m_NanoScanController != null)
            {
               m_NanoScanController.ScanAsyncCancel();
            }
         }

         // log a message
         LogMessage(MessageType.Information, msg, methodName);
      }

      /// <summary>
      /// Pause the cartridge scanning process
      /// </summary>
      public bool ScanAsyncPause()
      {
         // True only means the controller accepted the pause request. Completion arrives later as
         // a Pause status event, which is re-raised as PauseCompleted.
         bool scanPaused = false;
         if(m_NanoScanController != null)
         {
            scanPaused = m_NanoScanController.ScanAsyncPause();
            if (scanPaused == false)
            {
               m_Error = m_NanoScanController.Error;
            }
         }
         return scanPaused;
      }
      
      /// <summary>
      /// Resume the scan after a pause
      /// </summary>
      public bool ScanAsyncResume()
      {
         bool scanResumed = false;
         if(m_NanoScanController != null)
         {
            scanResumed = m_NanoScanController.ScanAsyncResume();
            if (scanResumed == false)
            {
               m_Error = m_NanoScanController.Error;
            }
         }
         return scanResumed;
      }

      /// <summary>
      /// Clears event listeners.
      /// </summary>
      public void RemoveEventListeners()
      {
         // Only the internal handlers are removed; outside subscribers added through the forwarded
         // events stay attached. Fresh delegate instances still match, because delegate equality
         // compares target and method.
         if(m_NanoScanController == null)
            return;

         // remove the delegates
         m_NanoScanController.StartupProgressChanged -= new ProgressChangedEventHandler(StartupProgressChangedHandler);
         m_NanoScanController.StartupCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(StartupCompletedHandler);
         m_NanoScanController.ScanProgressChanged -= new ScanProgressChangedEventHandler(ScanProgressChangedHandler);
         m_NanoScanController.ScanCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(ScanCompletedHandler);
      }

      /// <summary>
      /// Shuts down the asynchronous scan controller.
      /// </summary>
      /// <returns>TRUE for success, FALSE for failure.</returns>
      public bool Shutdown(bool hwShutDown)
      {
      string methodName = "ScanController.Shutdown";
      string msg = "Started";

      // log a message
      LogMessage(MessageType.Information, msg, methodName);

      if (m_NanoScanController == null)
      {
        m_Error = "Invalid scan controller object.";
        LogMessage(MessageType.Error, m_Error, methodName);
        return false;
      }

      bool shutDown = false;

      // start the shutdown process
      shutDown = m_NanoScanController.Shutdown(hwShutDown);
      // The hwShutDown flag is passed through unchanged; a refusal copies the controller's error
      // and logs it.
      if (shutDown == false)
      {
        m_Error = m_NanoScanController.Error;
        LogMessage(MessageType.Error, m_Error, methodName);
        return false;
      }

      return true;
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Handles the core functions of destroying the object.
      /// </summary>
      /// <param name="isDisposing">Tells whether the object is disposing or not.</param>
      protected virtual void Dispose(bool isDisposing)
      {
         // Disposing only sets the flag. The NanoScanController is neither shut down nor unhooked
         // here; that takes Shutdown and RemoveEventListeners.
         if (!m_IsDisposed)
         {
            m_IsDisposed = true;
         }
      }

      /// <summary>
      /// Disposes of this instance of the interface.
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }
      #endregion

      #region utilities
      /// <summary>
      /// The method used by this class to log messages.
      /// </summary>
      /// <param name="type">The type of message.</param>
      /// <param name="message">The body of the message.</param>
      /// <param name="method">The method containing the code.</param>
      private void LogMessage(MessageType type, string message, string method)
    {
      // check for null
      if(m_Logger == null)
        return;

      // Logging failures are swallowed so that a broken logger never makes a controller call fail.
      // A null logger drops messages.
      try
      {
        // log the message
        m_Logger.LogMessage(type, message, method);
      }
      catch(Exception)
      {
        // ignore logging failures
      }
    }

      /// <summary>
      /// Checks whether the scanner is ready or not.
      /// </summary>
      /// <returns>True if ready, false otherwise.</returns>
      private bool IsScannerReady()
      {
         if(m_NanoScanController == null)
            return false;

         bool ready = false;

         var scanner = m_NanoScanController.GetNanoScanner();
         if((scanner != null) && scanner.IsConnected())
         {
            // Ready needs a connected scanner and a system controller reporting IRESULT_SUCCESS.
            // Any other result code counts as not ready.
            ready = m_NanoScanController.GetSystemController().SystemIsReady() == IRESULT_CODE.IRESULT_SUCCESS;
         }
         return ready;
      }


      /// <summary>
      /// Add local event listeners for API asynchronous scan sequence
      /// </summary>
      private void AddEventListeners()
      {
         if(m_NanoScanController == null)
            return;

         // setup the delegates
         m_NanoScanController.StartupProgressChanged += new ProgressChangedEventHandler(StartupProgressChangedHandler);
         m_NanoScanController.StartupCompleted += new System.ComponentModel.AsyncCompletedEventHandler(StartupCompletedHandler);
         m_NanoScanController.ScanProgressChanged += new ScanProgressChangedEventHandler(ScanProgressChangedHandler);
         m_NanoScanController.ScanCompleted += new System.ComponentModel.AsyncCompletedEventHandler(ScanCompletedHandler);
      }

      #endregion
   }
}
