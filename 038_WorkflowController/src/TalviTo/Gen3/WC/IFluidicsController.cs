using System;
using System.ComponentModel;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.WC
{
   /// <summary>
   /// Provides access to the fluidics controller functionality. IFluidicsController is 
   /// the interface used by EvnoLia and the InstrumentController. The IFluidicsController
   /// interface contains "wrapper" methods that insulate the application from changes to
   /// the API if any should occur in the future.
   /// </summary>
   public interface IFluidicsController : IDisposable
   {
      /// <summary>
      /// Provides access to startup errors
      /// </summary>
      string Error { get; }

      /// <summary>
      /// Allow a logger to be setup externally
      /// </summary>
      Logger Logger { get; set; }

      /// <summary>
      /// Tells whether the fluidics system is busy or not.
      /// </summary>
      bool IsBusy { get; }

      #region methods

      /// <summary>
      /// Sets the system controller in use in the application.
      /// </summary>
      /// <param name="System">The system controller.</param>
      /// <returns></returns>
      bool Initialize(ISystemController System);

      /// <summary>
      /// Execute a fluidics protocol including pre-hub, hybridization and post-hyb protocols
      /// </summary>
      /// <param name="run"> Current run identifier </param>
      /// <param name="protocol"> Current protocol identifier </param>
      /// <returns> Global status message type </returns>
      MessageType FluidicsAsync(string run, string protocol);

      /// <summary>
      /// Cancels fluidics run
      /// </summary>
      void FluidicsAsyncCancel();

      /// <summary>
      /// Remove event listeners
      /// </summary>
      void RemoveEventListeners();

      /// <summary>
      /// Pause a running Hybridization/Post Hybridization protocol
      /// </summary>
      /// <returns> Status flag, tru if pause initiate </returns>
      bool FluidicsAsyncPause();

      /// <summary>
      /// Resume a previously paused Hybridization/Post Hybridization protocol
      /// </summary>
      /// <returns> Status flag, true if resume initiated </returns>
      bool FluidicsAsyncResume();

      #endregion

      #region events
      /// <summary>
      /// Raised when reservoir status is updated
      /// </summary>
      event ProgressChangedEventHandler FluidicsProgressChanged;

      /// <summary>
      /// Raised when a fluidics run has completed
      /// </summary>
      event AsyncCompletedEventHandler FluidicsCompleted;
      #endregion
   }
}
