/*
 * A BackgroundWorker for barcode reads that adds an auto-reset event, an override flag and a
 * terminate flag. The work loop can block in WaitOne until another thread calls Set. It then
 * checks IsCancelled and IsOverride, which write the outcome into the ReadBarcodeItem.
 */
using System.ComponentModel;
using System.Threading;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.WorkflowMgr;

namespace Gen3Gui.Windows
{
    public class BarcodeReadBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// The event starts unsignalled, and each Set releases a single WaitOne before resetting.
        /// </summary>
        private AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private bool _terminate = false;

        public bool WaitOverridePending { get; set; }

        public void WaitOne()
        {
            _resetEvent.WaitOne();
        }

        public void Set()
        {
            _resetEvent.Set();
        }

        /// <summary>
        /// Marks the item as cancelled by the user when cancellation was requested.
        /// </summary>
        public bool IsCancelled(ReadBarcodeItem rbi)
        {
            if (CancellationPending)
            {
                rbi.Result = MessageType.Cancel;
                rbi.Error = "User cancelled barcode read.";
                rbi.ErrorID = ErrorID.Gen3GuiBarcodeCancel;

                return true;
            }

            return false;
        }

        public bool IsOverride(ReadBarcodeItem rbi)
        {
            if (WaitOverridePending)
            {
                rbi.Result = MessageType.Override;

                return true;
            }

            return false;
        }

        /// <summary>
        /// CancelAsync throws unless WorkerSupportsCancellation is true.
        /// </summary>
        public void Terminate(bool terminate)
        {
            _terminate = terminate;
            CancelAsync();
        }

        public bool IsTerminated()
        {
            return _terminate;
        }
    }
}
