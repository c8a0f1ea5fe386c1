/*
 * Defines the duplex callback contract that IWorkflowMgr names as its CallbackContract. Through it
 * the service reports progress and completion of drawer, startup, post-hyb, scan, lane, cartridge
 * and service-protocol work to the client session. Every operation is one-way, so the service does
 * not block while the client handles an event.
 */
using System.ServiceModel;

namespace TalviTo.Gen3.Instrument
{
    public interface IWorkflowMgrCallback
    {
        [OperationContract(IsOneWay = true)]
        void OpenDrawerComplete(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void CloseDrawerComplete(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void StartupComplete(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void StartupProgressUpdate(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void PostHybProgressUpdate(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void PostHybComplete(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void ScanProgressUpdate(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void ScanComplete(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void LaneProcessed(EventDataType eventData);
        [OperationContract(IsOneWay = true)]
        void CartridgeProcessed(EventDataType eventData);
        /// <summary>
        /// Unlike the other callbacks, this one receives a batch of events as an array.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceProtocolProgressUpdate(EventDataType[] eventData);
        [OperationContract(IsOneWay = true)]
        void ServiceProtocolComplete(EventDataType eventData);
    }
}
