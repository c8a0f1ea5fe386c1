using System;
using System.ComponentModel;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.RC;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;
using TalviTo.nCounter.Pipeline;

namespace TalviTo.Gen3.WC
{
   /// <summary>
   /// Controls the workflow of the instrument: post-hyb fluidics, cartridge handling
   /// and scanning. Operations return success or failure.
   /// </summary>
   public interface IWorkflowController : IDisposable
   {
      #region properties
      /// <summary>
      /// Access the report controller
      /// </summary>
      IReportController ReportController { get; }

      /// <summary>
      /// Access the scan controller
      /// </summary>
      IScanController ScanController { get;  }

      /// <summary>
      /// Access the system controller
      /// </summary>
      ISystemController SystemController { get;  }

      /// <summary>
      /// Last error setting
      /// </summary>
      string Error { get; }

      /// <summary>
      /// File logger
      /// </summary>
      Logger FileLogger { get; set; }

      /// <summary>
      /// Run logger
      /// </summary>
      Logger RunLogger { get; set; }
      
      /// <summary>
      /// Tells the system controller the latest user name.
      /// </summary>
      string CurrentUsername { get; set; }
      #endregion

      #region methods
      /// <summary>
      /// Begins the system run in non-simulation mode.
      /// </summary>
      /// <param name="run"> Run and experiment setup </param>
      /// <returns> Returns zero for success or an non-zero error code otherwise </returns>
      MessageType StartPostHyb(Run run);

      /// <summary>
      /// Cancels the run in progress.
      /// </summary>
      void CancelPostHyb();
      
      /// <summary>
      /// Pause an ongoing Hybridization or Post Hybridization protocol
      /// </summary>
      bool PausePostHyb();

      /// <summary>
      /// Resume a previously paused Hybridization or Post Hybridization protocol
      /// </summary>
      bool ResumePostHyb();

      /// <summary>
      /// Cartridge reference design state query
      /// </summary>
      /// <param name="slotIndex"></param>
      /// <returns></returns>
      CartridgeState GetCartridgeState(int slotIndex);

      /// <summary>
      /// Add a Nanocartridge to a fixed bay
      /// </summary>
      /// <param name="cartridge"> A NanoCartridge instance </param>
      /// <returns> A boolean status </returns>
      bool AddCard(NanoCartridge cartridge);

      /// <summary>
      /// Remove a Nanocartridge from a fixed bay
      /// </summary>
      /// <returns> A boolean status </returns>
      bool RemoveCard();
      
      /// <summary>
      /// Initiates the scan process of all cartridges.
      /// </summary>
      /// <param name="run"></param>
      /// <returns></returns>
      bool StartScan(Run run);
      
      /// <summary>
      /// Cancels the scan process for all cartridges.
      /// </summary>
      void CancelScan();

      /// <summary>
      /// Pause the cartridge scanning process
      /// </summary>
      bool PauseScan();
      
      /// <summary>
      /// Resume the scan after a pause
      /// </summary>
      bool ResumeScan();
      #endregion

      #region events
      /// <summary>
      /// Reports the status of post-hyb fluidics.
      /// </summary>
      event ProgressChangedEventHandler FluidicsProgressChanged;

      /// <summary>
      /// Event to notify the user when the post-hyb fluidics run
      /// has completed.
      /// </summary>
      event System.ComponentModel.AsyncCompletedEventHandler FluidicsCompleted;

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
      event ScanProgressChangedEventHandler ScanProgressChanged;

      /// <summary>
      /// Scan finished event
      /// </summary>
      event System.ComponentModel.AsyncCompletedEventHandler ScanCompleted;
      
      /// <summary>
      /// Event fires when a cartridge is finished being processed. It can
      /// signal an aborted scan or a completed scan.
      /// </summary>
      event NanoCartridgeProcessedEventHandler CartridgeProcessed;

      /// <summary>
      /// Event fires when a lane is finished being processed.
      /// </summary>
      event NanoLaneProcessedEventHandler LaneProcessed;

      /// <summary>
      /// Event fires when a sample report is finished.
      /// </summary>
      event EventHandler<SampleReportCompletedEventArgs> SampleReportCompleted;

      /// <summary>
      /// Event fires when a card report is finished being processed. It can
      /// signal an aborted scan or a completed scan.
      /// </summary>
      event EventHandler<CardReportsCompletedEventArgs> CardReportsCompleted;
      
      #endregion
   }
}
