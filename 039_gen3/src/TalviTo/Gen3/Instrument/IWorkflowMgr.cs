using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    /// <summary>
    /// Sessions are required, so the binding must support them. Results of the one-way operations
    /// come back only through IWorkflowMgrCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IWorkflowMgrCallback))]
    public interface IWorkflowMgr
    {
        [OperationContract]
        string GetError();

        [OperationContract]
        bool RebootComputer();

        /// <summary>
        /// One-way: the caller gets no return value and no fault. Completion is reported through
        /// StartupComplete.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Startup();

        [OperationContract]
        bool Shutdown(bool hwShutDown);

        [OperationContract]
        bool ShutdownComputer();

        /// <summary>
        /// Fail is distinct from No. It means the check could not be made, not that the answer was
        /// negative.
        /// </summary>
        [OperationContract]
        StateType ClearCriticalHardware(string overrideCode);

        [OperationContract]
        StateType VerifyOverrideCode(string overrideCode);

        /// <summary>
        /// One-way, so an error in starting the run is not returned to the caller. Progress and
        /// results arrive only as callbacks.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartRun(Run run);

        [OperationContract(IsOneWay = true)]
        void AbortRun(Run run);

        [OperationContract(IsOneWay = true)]
        void ResumeRun();

        [OperationContract(IsOneWay = true)]
        void PauseRun();

        [OperationContract(IsOneWay = true)]
        void OpenDrawer();

        /// <summary>
        /// Completion is reported through CloseDrawerComplete, not through a return value.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CloseDrawer(bool readBarcode);

        /// <summary>
        /// Not one-way although it returns nothing. The caller blocks until the service has
        /// finished.
        /// </summary>
        [OperationContract]
        void SetCriticalJamOnClose();

        [OperationContract]
        bool CancelBottleBarcodeRead();

        /// <summary>
        /// The barcode out parameter travels back in the reply message together with the return
        /// value.
        /// </summary>
        [OperationContract]
        EventDataType ReadBarcode(BottleType type, out String barcode);

        [OperationContract]
        StateType IsDrawerOpen();

        [OperationContract]
        StateType IsDrawerLocked();

        [OperationContract]
        StateType IsBottleLow(BottleType type);

        [OperationContract]
        StateType IsWasteBottleFull();

        [OperationContract]
        StateType IsBottlePresent(BottleType type);

        [OperationContract]
        RunProcessTime GetCurrentProcessingTime();

        [OperationContract(IsOneWay = true)]
        void ServToolWorkflowStart(Run run);

        [OperationContract(IsOneWay = true)]
        void ServToolWorkflowCancel();

        [OperationContract(IsOneWay = true)]
        void ServToolWorkflowPause();

        [OperationContract(IsOneWay = true)]
        void ServToolWorkflowResume();

        [OperationContract]
        Dictionary<string, string> GetSystemInformation();

        /// <summary>
        /// Opens the P&A valves for 10 seconds, and then turns off the pump
        /// 
        /// Only calls the HW service command to do ther work
        /// </summary>
        [OperationContract]
        bool OpenClamp();

        /// <summary>
        /// Closes the P&A valves and applies suction for 60 seconds when opening the 
        /// clamp, so that the clamp closes.
        /// 
        /// This method bypasses all the safety measures (checking that the door is closed, etc)
        /// 
        /// Only calls the HW service command to do ther work
        /// </summary>
        [OperationContract]
        bool CloseClamp();

        /// <summary>
        /// Returns whether the system is ready for a run.
        /// </summary>
        [OperationContract]
        bool IsSystemReady();

		/// <summary>
		/// Gets the current operation status
		/// </summary>
		/// <returns>Returns the current operation status</returns>
		[OperationContract]
		EventDataType GetOperationStatus();

        /// <summary>
        /// Adds a Log Sought Email request to the email queue 
        /// </summary>
        [OperationContract]
        bool EmailRunUpdated(string run);

        [OperationContract]
        bool ConfigureInstrumentMobileService(MobileServiceConfiguration config);

        [OperationContract]
        MobileServiceConfiguration GetInstrumentMobileServiceConfiguration();
    }
}
