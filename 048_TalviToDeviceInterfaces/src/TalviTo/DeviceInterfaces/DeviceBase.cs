/*
 * Gives devices a shared status-message channel. Handlers subscribe through the OnStatusMsg event,
 * whose accessors update a private delegate field without locking. DoStatusMsg and DoErrorMsg
 * invoke every subscribed handler with the text, and DoErrorMsg prefixes "Error: ". DeviceIndex is
 * a plain stored string.
 */
namespace TalviTo.DeviceInterfaces
{
    public delegate void StatusMsg(string Msg);

    public class DeviceBase : IDeviceBase
    {

        // Explicit event accessors keep the backing delegate accessible inside this class, see 
        // https://blogs.msdn.microsoft.com/csharpfaq/2011/10/26/can-i-access-event-delegate-fields/
        private StatusMsg OnStatusMsgEvent;
        string _DeviceIndex;

        public event StatusMsg OnStatusMsg
        {
            add
            {
                StatusMsg newHandler, oldHandler;
                // Retries until no other thread replaced the field between the read and
                // CompareExchange, so concurrent subscriptions are never lost.
                do
                {
                    oldHandler = OnStatusMsgEvent;
                    newHandler = (StatusMsg)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<StatusMsg>(ref OnStatusMsgEvent, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                StatusMsg newHandler, oldHandler;
                do
                {
                    oldHandler = OnStatusMsgEvent;
                    newHandler = (StatusMsg)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<StatusMsg>(ref OnStatusMsgEvent, newHandler, oldHandler) != oldHandler);
            }
        } 

        public void DoStatusMsg(string Msg)
        {
            // With no subscribers the field is null, and the message is silently dropped.
            if (OnStatusMsgEvent != null)
                OnStatusMsgEvent(Msg);
        }
        public void DoErrorMsg(string Msg)
        {
            if (OnStatusMsgEvent != null)
                OnStatusMsgEvent("Error: " + Msg);
        }
        public string DeviceIndex
        {
            get
            {
                return _DeviceIndex;
            }
            set
            {
                _DeviceIndex = value;
            }
        }
    }
}
