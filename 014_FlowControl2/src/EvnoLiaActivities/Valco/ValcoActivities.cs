/*
 * Activities that send text commands to a Valco device through the EvnoLiaSerialTextBase serial
 * base. Subclasses set CommandText and call ValcoBase.Execute. That method prefixes the command
 * with DeviceIndex, places it in the shared TextCommandSingleton for the base class to send, and
 * clears it afterwards. Exceptions are passed to UnhandledError here and are not rethrown.
 */
using System;
using System.Activities;
using System.Linq;
using System.IO.Ports;
using System.Threading;


namespace EvnoLiaActivities.Valco
{
    public class ValcoBase : EvnoLiaSerialTextBase
    {
        public ValcoBase()
        {
            this.DefaultComCfg = 4;  // Port cfg id
            // Each command is delimited by a carriage return.
            this.CommandDelimiter = "\r";
        }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // Example: a DeviceIndex of "1" and a CommandText of "GO05" place "1GO05" in the
                // singleton, which base.Execute reads.
                TextCommandSingleton.Instance.Command = DeviceIndex + this.CommandText;
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
            finally
            {
                // The command is cleared even after an error, so a later activity cannot resend a
                // stale command left in the shared singleton.
                TextCommandSingleton.Instance.Command = null;
            }
        }
    }


    public sealed class ValcoSetPositionTotal : ValcoBase
    {
        public Nullable<int> Total { get; set; }

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // Validation rejects a null Total, so Execute can assume a value.
            if(Total == null) { metadata.AddValidationError("Total is required."); }
        }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // D2 pads to at least two digits: a Total of 8 gives "NP08", and 123 gives
                // "NP123".
                this.CommandText = "NP" + Convert.ToInt32(Total).ToString("D2");
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }



    public sealed class ValcoSysInfo : ValcoBase
    {
        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // Read Valco firmware
                this.CommandText = "VR";
                // A failure in sending is handled in ValcoBase.Execute and not rethrown, so this
                // method continues and waits for a reply.
                base.Execute(context);

                Thread.Sleep(100);  // Give the InstrumentController time to read the port.

                // Read back platform response.
                if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).HandleResponse && SerialPortSingleton.Instance.Ports[ComCfgId].BytesToRead > 0)
                {
                    // A response is read only when the port configuration asks for responses to be
                    // handled and bytes are waiting. ReadExisting returns only what has arrived so
                    // far.
                    string response = SerialPortSingleton.Instance.Ports[ComCfgId].ReadExisting();

                    if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).OutputCom)
                    {
                        // The response is tracked only when the port configuration enables output
                        // for it; otherwise it is read and discarded.
                        context.Track(StatusMsg(string.Format("Response from Serial Port {0}: {1}", SerialPortSingleton.Instance.ComPortName(ComCfgId), response)));
                    }
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
    }


    public sealed class ValcoValve : ValcoBase
    {
        #region Properties
        public Nullable<int> Setting { get; set; }
        #endregion  // Properties


        #region Overrides
        /// <summary>
        /// Perform local data validation.
        /// </summary>
        /// <param name="metadata"></param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // Validation rejects a null Setting before Execute builds the command.
            if(Setting == null) { metadata.AddValidationError("Setting is required."); }
        }

        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // Example: a Setting of 3 gives "GO03", which becomes "1GO03" for DeviceIndex "1".
                this.CommandText = "GO" + Convert.ToInt32(Setting).ToString("D2");
                base.Execute(context);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
            }
        }
        #endregion  // Overrides
    }
}
