using TalviTo.IO;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.nCounter.Pipeline;

namespace TalviTo.Gen3.WC
{
   /// <summary>
   /// Wrapper interface for the Analysis process 
   /// </summary>
   public interface IAnalysisController
   {
      /// <summary>
      /// Queries for error
      /// </summary>
      string Error { get; }

      /// <summary>
      /// Provides access to the logging functions
      /// </summary>
      Logger Logger { get; set; }

      /// <summary>
      /// Placeholder for database access
      /// </summary>
      DatabaseProvider DBProvider { get; set; }

      /// <summary>
      /// Indicator for the analysis process state
      /// </summary>
      bool Started { get; }

      /// <summary>
      /// Initializes the analysis process
      /// </summary>
      /// <param name="sConfig">Scanner configuration class</param>
      /// <param name="sysType">System type;
      /// Reincarnated Falcon = "rFL01"
      /// Gen 3.0 = "MP01"
      /// </param>
      /// <param name="sysVersion">System version</param>
      bool Initialize(NanoScannerConfig sConfig, string sysType, string sysVersion);

      /// <summary>
      /// Starts up the analysis process
      /// </summary>
      /// <returns>A success/fail status</returns>
      bool Start();

      /// <summary>
      /// RemoveEventListeners
      /// </summary>
      void RemoveEventListeners();

      #region events

      /// <summary>
      /// Event fires when a cartridge is finished being processed. It can
      /// signal an aborted scan or a completed scan.
      /// </summary>
      event NanoCartridgeProcessedEventHandler CartridgeProcessed;

      /// <summary>
      /// Event fires when a lane is finished being processed. It can
      /// signal an aborted lane or a completed lane, 
      /// </summary>
      event NanoLaneProcessedEventHandler LaneProcessed;

      #endregion
   }
}
