/*
 * Describes one run event as a serializable record: the run it belongs to, the current process,
 * its result and any user action, plus a RunProcessTime with timing and percent-complete figures.
 * Every constructor gives the event its own RunProcessTime object, either new or built from
 * another event's, so later timing updates on one event do not touch the other. LogMessage and
 * LogProcessTime each produce a single log line, and the timing part is added only for processes
 * that report progress.
 */
using System;
using System.Runtime.Serialization;

namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class EventDataType
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string RunName { get; set; }          // This is the user entered name of the run

        [DataMember]
        public string Barcode { get; set; }

        [DataMember]
        public string EventMessage { get; set; }

        [DataMember]
        public ProcessType CurrentProcess { get; set; }

        [DataMember]
        public ResultType EventResult { get; set; }

        [DataMember]
        public UserActionType UserAction { get; set; }

        [DataMember]
        public RunProcessTime ProcssingTime { get; set; }

        [DataMember]
        public bool Highlight { get; set; }

        [DataMember]
        public string RunLogFilePath { get; set; }

        /// <summary>
        /// ProcssingTime is created here too, with every phase time zero, so a freshly built event
        /// never has a null timing object.
        /// </summary>
        public EventDataType()
        {
            ProcssingTime = new RunProcessTime();
            CurrentProcess = ProcessType.None;
        }


        /// <summary>
        /// phts, sts, srts and tts are the post-hyb, scan, system-reset and total protocol times in
        /// seconds; RunProcessTime works out each phase's share of the total from them.
        /// </summary>
        public EventDataType(string run, ProcessType pt, int phts, int sts, int srts, int tts)
        {
            ProcssingTime = new RunProcessTime(phts, sts, srts, tts);
            CurrentProcess = pt;
            RunName = run;
        }


        /// <summary>
        /// Takes only the run name, process and a new timing object from input; ID, barcode,
        /// result, message and the other members keep their defaults.
        /// </summary>
        public EventDataType(EventDataType input)
        {
            ProcssingTime = new RunProcessTime(input.ProcssingTime);
            RunName = input.RunName;
            CurrentProcess = input.CurrentProcess;
        }


        /// <summary>
        /// The timing comes from input as a separate object, while the name, process, result and
        /// message come from the arguments rather than from input.
        /// </summary>
        public EventDataType(EventDataType input, string runName, ProcessType pt, ResultType rt, string msg)
        {
            ProcssingTime = new RunProcessTime(input.ProcssingTime);
            RunName = runName;
            CurrentProcess = pt;
            EventResult = rt;
            EventMessage = msg;
        }

        public string LogMessage()
        {
            string resultString = "";
            try
            {
                resultString = String.Format("Run={0}, Process={1}, EventResult={2}, UserAction={3}",
                    RunName, CurrentProcess, EventResult, UserAction);
            }
            catch (Exception eException)
            {
                resultString = eException.ToString();
            }
            return (resultString);
        }


        public string LogProcessTime()
        {
            string resultString = "";
            try
            {
                resultString = String.Format("Run={0}, Process={1}, ", this.RunName, this.CurrentProcess);
                // Timing figures are appended only for PostHyb, Scan, Analyze, SystemResetScript
                // and ServiceProtocol; for any other process the line ends after the process name.
                if (ProcssingTime != null)
                {
                    if (CurrentProcess == ProcessType.PostHyb
                        || CurrentProcess == ProcessType.Scan
                        || CurrentProcess == ProcessType.Analyze
                        || CurrentProcess == ProcessType.SystemResetScript
                        || CurrentProcess == ProcessType.ServiceProtocol)
                    {
                        resultString += ProcssingTime.LogMessage();
                    }
                }

            }
            catch (Exception eException)
            {
                resultString = eException.ToString();
            }
            return (resultString);
        }
    }
}
