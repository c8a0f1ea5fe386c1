/*
 * Carries backup status from the backup worker to event subscribers and service callbacks.
 * Operation separates progress from completion, and Result classifies each message. The data
 * contract attributes let it cross the service boundary.
 */
using System;

using System.Runtime.Serialization;

namespace TalviTo.Gen3.Services
{
    [DataContract]
    public enum OperationType
    {
        [EnumMember]
        Progress,
        [EnumMember]
        Complete
    }

    [DataContract]
    public enum ResultType
    {
        [EnumMember]
        None,
        [EnumMember]
        Success,
        [EnumMember]
        Error,
        [EnumMember]
        Exception,
        [EnumMember]
        Cancel,
        [EnumMember]
        Message,
        [EnumMember]
        Pause,
        [EnumMember]
        Resume,
        [EnumMember]
        Status
    }
    
    [DataContract]
    public class BackupArgs : EventArgs
    {
        [DataMember]
        public OperationType Operation { get; set; }
        [DataMember]
        public ResultType Result { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// A bare instance starts as an informational progress message, which is the state DoBackup
        /// begins with.
        /// </summary>
        public BackupArgs()
        {
            Result = ResultType.Message;
            Operation = OperationType.Progress;
        }

        /// <summary>
        /// BackupMgr.PostEvent gives each raise its own copy, so DoBackup can keep changing its
        /// single shared args object afterwards.
        /// </summary>
        public BackupArgs( BackupArgs input)
        {
            Result = input.Result;
            Operation = input.Operation;
            Name = input.Name;
            Message = input.Message;
        }

        /// <summary>
        /// Builds one log line without Operation. If formatting throws, the exception text is
        /// returned instead.
        /// </summary>
        public string LogMessage()
        {
            string output = "";
            try 
            {
                output = string.Format("Run={0}, Result={1}, Message={2}", Name, Result, Message);
            }
            catch (Exception ex)
            {
                output = ex.ToString();
            }

            return output;
        }
    }
}
