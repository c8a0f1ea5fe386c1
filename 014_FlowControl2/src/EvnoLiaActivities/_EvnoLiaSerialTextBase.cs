/*
 * Writes one line of text to the configured serial port. It opens or reuses the port through
 * SerialPortSingleton and, if configured, discards both buffers. It then sends CommandInitiator,
 * the shared TextCommandSingleton command and CommandDelimiter joined together. Errors go to
 * UnhandledError rather than being thrown.
 */
using System;
using System.Windows;
using System.Activities;
using System.IO.Ports;

namespace EvnoLiaActivities
{
    public class EvnoLiaSerialTextBase : EvnoLiaSerialBase
    {
        /// <summary>
        /// Never sent by this class itself; derived classes copy it into the shared command, which
        /// is what goes out.
        /// </summary>
        public string CommandText;
        public string CommandInitiator;
        public string CommandDelimiter;

        protected override void Execute(CodeActivityContext context)
        {
            SerialPort p_Port = null;
            try
            {
                if (!SerialPortSingleton.Instance.PortIsOpen(this.ComCfgId))
                {
                    context.Track(StatusMsg("Opening COM PORT [" + SerialPortSingleton.Instance.ReadComPortCfg(this.ComCfgId).ComPort + "]"));
                }
                p_Port = SerialPortSingleton.Instance.OpenPort(this.ComCfgId);

                // A null port, when no configuration matches ComCfgId, skips the write without any
                // error.
                if (p_Port != null)
                {
                    if (SerialPortSingleton.Instance.ReadComPortCfg(this.ComCfgId).DiscardBuffers)
                    {
                        p_Port.DiscardInBuffer();
                        p_Port.DiscardOutBuffer();
                    }

                    // Null parts join as empty text, so an unset CommandInitiator adds nothing.
                    string Message = this.CommandInitiator + TextCommandSingleton.Instance.Command + this.CommandDelimiter;

                    if (SerialPortSingleton.Instance.ReadComPortCfg(this.ComCfgId).OutputCom)
                    {
                        context.Track(StatusMsg(string.Format("Sending text to COM Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(this.ComCfgId), Message)));
                    }
                    p_Port.Write(Message);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }
}
