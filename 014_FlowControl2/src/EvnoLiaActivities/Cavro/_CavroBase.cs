/*
 * Builds Cavro pump text commands in the shared TextCommandSingleton buffer, and on a terminating
 * step waits for the pump to report idle, sends the buffer and reads the reply. Non-terminating
 * steps only append their CommandText. So a speed of "S40", a dispense of "D1200" and a delay of
 * "M1500" on device 1 leave as the single line "/1S40D1200M1500R\r". The finally block clears the
 * buffer after each terminating step.
 */
using System;
using System.IO.Ports;
using System.Activities;
using System.Threading;
using System.Windows;

namespace EvnoLiaActivities.Cavro
{
    /// <summary>
    /// Descripes the base class for other Cavro specific activities
    /// </summary>
    public class CavroBase : EvnoLiaSerialTextBase
    {
        /// <summary>
        /// Steps for one full syringe: a volume equal to the configured Size maps to 3000 steps.
        /// </summary>
        internal const int MAX_STEPS = 3000;
        /// <summary>
        /// Forces appending even when no command is pending, so no "/" and DeviceIndex prefix is
        /// added; a null buffer then becomes CommandText alone.
        /// </summary>
        internal bool IsGenericCommand = false;
        public CavroBase()
            : base()
        {
            DefaultComCfg = 1;
            this.CommandDelimiter = "R\r";
        }

        /// <summary>
        /// False leaves the command in the shared buffer for a later activity; nothing is written
        /// to the port and the buffer is kept.
        /// </summary>
        private bool _Terminates = true;
        public bool Terminates { get { return _Terminates; } set { _Terminates = value; } }

        /// <summary>
        /// Read only on terminating steps with HandleResponse set; the idle poll then runs before
        /// the command is sent, not after it.
        /// </summary>
        private bool _QueryIdleAfterCommand = true;
        public bool QueryIdleAfterCommand { get { return _QueryIdleAfterCommand; } set { _QueryIdleAfterCommand = value; } }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // A new command starts when the buffer is null or ends in a carriage return;
                // otherwise the text joins the pending one.
                if ((TextCommandSingleton.Instance.Command == null || TextCommandSingleton.Instance.Command.Substring(TextCommandSingleton.Instance.Command.Length - 1) == "\r") && !IsGenericCommand)
                {
                    TextCommandSingleton.Instance.Command = "/" + this.DeviceIndex + this.CommandText;
                }
                else
                    TextCommandSingleton.Instance.Command += this.CommandText;

                if (Terminates)
                {
                    if (this.QueryIdleAfterCommand && SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).HandleResponse)
                    {
                        int TryCount = 0;
                        int CheckCount = 0;
                        SerialPort Port = SerialPortSingleton.Instance.OpenPort(ComCfgId);

                        // Missed replies count as tries, each adding a 1 s wait, and busy replies
                        // count as checks. The loop exits after the sixth miss or the 18001st busy
                        // reply, which is at least an hour of 200 ms rounds.
                        while (TryCount <= 5 && CheckCount <= 18000)
                        {
                            // Clearing both buffers each round keeps a late earlier reply from
                            // being read as this round's bytes.
                            Port.DiscardInBuffer();
                            Port.DiscardOutBuffer();
                            Thread.Sleep(100);

                            string QueryCommand = "/" + this.DeviceIndex + "Q\r";

                            if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).OutputCom)
                            {
                                context.Track(StatusMsg(string.Format("Sending text to Serial Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(this.ComCfgId), QueryCommand)));
                            }

                            Port.Write(QueryCommand);
                            Thread.Sleep(100);
                            //when using RS-232 or RS-485 the Cavro pump will reply with 3 bytes
                            //1st byte: initiator and implicit XPort conversion
                            //2nd byte: Cavro firmware version
                            //3rd byte: Status code
                            if (Port.BytesToRead >= 3)
                            {
                                int StatusCode = 0;

                                // All three reply bytes are consumed, but only the last one, the
                                // status byte, stays in StatusCode.
                                for (var i = 0; i <= 2; ++i)
                                {
                                    StatusCode = SerialPortSingleton.Instance.Ports[ComCfgId].ReadByte();
                                }

                                if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).OutputCom)
                                {
                                    context.Track(StatusMsg("Converting 3rd Byte [" + StatusCode + "]."));
                                    context.Track(StatusMsg(string.Format("5th LSB Value (Idle) from Serial Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(this.ComCfgId), StatusCode & 16)));
                                }

                                // A clear bit 0x10 ends the poll: 0x40 breaks out, while 0x50
                                // counts as busy and polls again.
                                if ((StatusCode & 0x10) == 0)
                                    break;
                                else
                                    CheckCount++;
                            }
                            else
                            {
                                TryCount++;
                                Thread.Sleep(1000);
                            }
                        }

                        if (TryCount >= 5 || CheckCount >= 18000)
                        {
                            throw new Exception("Cavro query status message timed out");
                        }
                    }
                    base.Execute(context);
                    //when using RS-232 or RS-485 the Cavro pump will reply with 3 bytes
                    //1st byte: initiator and address in first nibble and implicit XPort conversion
                    //2nd byte: Cavro firmware version
                    //3rd byte: Response code in first nibble
                    Thread.Sleep(100);
                    if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).HandleResponse && SerialPortSingleton.Instance.Ports[this.ComCfgId].BytesToRead >= 3)
                    {
                        int TotalResponse = 0;
                        for (var i = 0; i <= 2; ++i)
                        {
                            TotalResponse = SerialPortSingleton.Instance.Ports[this.ComCfgId].ReadByte();
                        }

                        if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).OutputCom)
                        {
                            context.Track(StatusMsg(string.Format("Raw Response from Serial Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(this.ComCfgId), TotalResponse)));
                        }

                        // Keeps the low four bits of the last reply byte, so 0x63 gives 3; the
                        // value is only traced.
                        int ResponseCode = TotalResponse & 0x0000000F;

                        if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).OutputCom)
                        {
                            context.Track(StatusMsg(string.Format("Response Code from Serial Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(this.ComCfgId), ResponseCode)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
            finally
            {
                // Clearing only after terminating steps lets non-terminating ones accumulate; it
                // also runs after a failure, so the next chain starts empty.
                if (this.Terminates)
                {
                    TextCommandSingleton.Instance.Command = null;
                }
            }
        }
        /// <summary>
        /// Returns the SyringeConfiguration entry whose Id equals Index, or null for an empty index
        /// or no match; callers read .Size directly, so null throws into their catch.
        /// </summary>
        internal SyringeSizeElement ReadSyringeSize(string Index)
        {
            SyringeSizeElement Size = null;
            if (!string.IsNullOrEmpty(Index))
            {
                ActivityConfiguration Config = ActivityConfiguration.GetSection("SyringeConfiguration");

                foreach (SyringeSizeElement item in Config.syringeSize)
                {
                    if (Index == item.Id)
                    {
                        Size = item;
                        break;
                    }
                }
            }
            return Size;
        }
    }
}
