using System.IO;
using TalviTo.Gen3.Database;

namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    // The message-contract forms of the streamed operations that DatabaseProvider calls, over the proxy's unwrapped ones.
    public partial class ProcessMgrClient
    {
        /// <summary>
        /// Calls the unwrapped overload and packs its error text and out flag into the reply
        /// message. Nothing here checks them or catches an exception from that call.
        /// </summary>
        public TalviTo.Gen3.Database.DocumentResponse AddCodeSet(TalviTo.Gen3.Database.DocumentSaveMessage request)
        {
            bool result;
            string error = AddCodeSet(request.Assay, request.Name, request.DataStream, out result);
            return new TalviTo.Gen3.Database.DocumentResponse() { Error = error, Result = result };
        }

        public TalviTo.Gen3.Database.DocumentResponse UploadScriptPackage(TalviTo.Gen3.Database.DocumentSaveMessage request)
        {
            bool result;
            string error = UploadScriptPackage(request.Assay, request.Name, request.DataStream, out result);
            return new TalviTo.Gen3.Database.DocumentResponse() { Error = error, Result = result };
        }

        /// <summary>
        /// The out stream goes into the reply unread and unclosed, so whoever receives the reply
        /// owns it and must close it.
        /// </summary>
        public TalviTo.Gen3.Database.FileDownloadReturnMessage DownloadSystemFile(TalviTo.Gen3.Database.FileDownloadMessage request)
        {
            string error;
            bool result;
            Stream stream;
            FileMetaData metaData = DownloadSystemFile(request.FileMetaData, out error, out result, out stream);
            return new TalviTo.Gen3.Database.FileDownloadReturnMessage(metaData, stream) { Error = error, Result = result };
        }
    }
}
