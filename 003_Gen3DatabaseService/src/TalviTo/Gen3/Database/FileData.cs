/*
 * WCF contracts for file downloads. A FileDownloadMessage request names the file through a
 * FileMetaData header, and a FileDownloadReturnMessage reply carries Result, Error and the
 * metadata as headers with the content as its single streamed body member. FileMetaData holds the
 * local and remote names, a SystemFileType and, depending on the constructor, either a ConfigType
 * or a LogType; whichever is not set keeps its enum default.
 */
using System.ServiceModel;
using System.Runtime.Serialization;
using System.IO;

namespace TalviTo.Gen3.Database
{
    [MessageContract]
    public class FileDownloadMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public FileMetaData FileMetaData;
    }

    [MessageContract]
    public class FileDownloadReturnMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public bool Result { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Error { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public FileMetaData DownloadedFileMetadata;

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        public FileDownloadReturnMessage()
        {
        }

        /// <summary>
        /// Result and Error stay at false and null here; set them separately when reporting a
        /// failure.
        /// </summary>
        public FileDownloadReturnMessage(FileMetaData metaData, Stream stream)
        {
            this.DownloadedFileMetadata = metaData;
            this.FileByteStream = stream;
        }
    }

    [DataContract]
    public partial class FileMetaData
    {
        /// <summary>
        /// SystemFileType and ConfigType share Order 0; the serializer writes members of equal
        /// order alphabetically, so ConfigType comes first on the wire.
        /// </summary>
        [DataMember(
            Name = "SystemFileType",
            Order = 0,
            IsRequired = true)]
        public SystemFileType SystemFileType;

        [DataMember(
            Name = "ConfigType",
            Order = 0,
            IsRequired = false)]
        public ConfigurationType ConfigType;

        [DataMember(
            Name = "LogType",
            Order = 1,
            IsRequired = false)]
        public LogType LogType;

        [DataMember(
            Name = "localFilename",
            Order = 2,
            IsRequired = false)]
        public string LocalFileName;

        [DataMember(
            Name = "remoteFilename",
            Order = 3,
            IsRequired = false)]
        public string RemoteFileName;

        /// <summary>
        /// DataContractSerializer doesn't call constructors when deserializing, so no parameterless
        /// one is needed for it.
        /// </summary>
        public FileMetaData(string localFileName, string remoteFileName, SystemFileType sft)
        {
            this.LocalFileName = localFileName;
            this.RemoteFileName = remoteFileName;
            this.SystemFileType = sft;
        }

        public FileMetaData(string localFileName, string remoteFileName, SystemFileType sft, ConfigurationType ct)
        {
            this.LocalFileName = localFileName;
            this.RemoteFileName = remoteFileName;
            this.SystemFileType = sft;
            this.ConfigType = ct;
        }

        public FileMetaData(string localFileName, string remoteFileName, SystemFileType sft, LogType lt)
        {
            this.LocalFileName = localFileName;
            this.RemoteFileName = remoteFileName;
            this.SystemFileType = sft;
            this.LogType = lt;
        }
    }
}
