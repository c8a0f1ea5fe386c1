using System;
using System.ComponentModel;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.Core;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;

namespace TalviTo.Gen3.WC
{

   /// <summary>
   /// Wraps the scanner behind a controller that reports through events. The async calls return a
   /// bool only for whether the request was accepted, and results arrive later through the
   /// StartupProgressChanged/StartupCompleted or ScanProgressChanged/ScanCompleted pairs.
   /// Cartridges are placed with ScanAsyncAdd before ScanAsync starts the scan. GetSystemController
   /// returns the ISystemController type that IFluidicsController.Initialize takes, and it may
   /// return null, so callers check it before handing it on.
   /// </summary>
   public interface IScanController : IDisposable
   {
      /// <summary>
      /// Provides access to error reports from the system.
      /// </summary>
      string Error { get; }
      /// <summary>
      /// Wraps access to the logging mechanism.
      /// </summary>
      Logger Logger { get; set; }

      #region properties
      /// <summary>
      /// Tells whether the scanner is busy or not.
      /// </summary>
      bool IsBusy { get; }
      
      /// <summary>
      /// Tells whether the scanner has been initialized or not.
      /// </summary>
      bool IsInitialized { get; }

      #endregion

      #region system controller
      /// <summary>
      /// Get System Control object
      /// </summary>
      /// <returns>System Control object or NULL if error</returns>
      ISystemController GetSystemController();

      #endregion
      
      #region methods
      /// <summary>
      /// Initialize the controller.
      /// </summary>
      /// <param name="simulate"> TRUE in simulation mode </param>
      /// <returns> TRUE for success </returns>
      bool Initialize(bool simulate);

      /// <summary>
      /// Cartridge reference design state query
      /// </summary>
      /// <param name="slotIndex"></param>
      /// <returns></returns>
      CartridgeState GetCartridgeState(int slotIndex);

      /// <summary>
      /// Asynchronously initializes the instrument and returns to the UI.
      /// </summary>
      /// <returns></returns>
      bool StartupAsync();

      /// <summary>
      /// Cancel the Start Up process
      /// </summary>
      void StartupAsyncCancel();

      /// <summary>
      /// Add a Nanocartridge to a fixed bay and automatically detect the module position
      /// </summary>
      /// <param name="cartridge"> A NanoCartridge instance </param>
      /// <returns> A boolean status </returns>
      bool ScanAsyncAdd(NanoCartridge cartridge);

      /// <summary>
      /// Remove a Nanocartridge from a fixed bay
      /// </summary>
      /// <param name="stageIndex"> The fixed bay position identifier </param>
      /// <returns> A boolean status </returns>
      bool ScanAsyncRemove(int stageIndex);

      /// <summary>
      /// Start the cartridge scanning
      /// </summary>
      /// <returns>A boolean status</returns>
      bool ScanAsync();

      /// <summary>
      /// Stop the cartridge scanning process
      /// </summary>
      void ScanAsyncCancel();

      /// <summary>
      /// Pause the cartridge scanning process
      /// </summary>
      bool ScanAsyncPause();
      
      /// <summary>
      /// Resume the scan after a pause
      /// </summary>
      bool ScanAsyncResume();

      /// <summary>
      /// Remove event listeners.
      /// </summary>
      void RemoveEventListeners();

      /// <summary>
      /// Returns a success flag, unlike the Dispose inherited from IDisposable, which returns
      /// nothing. A failed shutdown is therefore reported only through this return value and Error.
      /// </summary>
      bool Shutdown(bool hwShutDown);
      #endregion

      #region events
      /// <summary>
      /// Reports startup progress.
      /// </summary>
      event ProgressChangedEventHandler StartupProgressChanged;

      /// <summary>
      /// Reports startup completion.
      /// </summary>
      event System.ComponentModel.AsyncCompletedEventHandler StartupCompleted;

      /// <summary>
      /// Reports Scan progress.
      /// </summary>
      event TalviTo.DigitalAnalyzer.SC2.ScanProgressChangedEventHandler ScanProgressChanged;

      /// <summary>
      /// Scan finished event
      /// </summary>
      event System.ComponentModel.AsyncCompletedEventHandler ScanCompleted;
      
      #endregion
   }
}
