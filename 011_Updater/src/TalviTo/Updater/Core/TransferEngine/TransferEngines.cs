using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ionic.Zip;
using TalviTo.Updater.Core.Configuration;

namespace TalviTo.Updater.Core.TransferEngine
{
    /// <summary>
    /// Progress of a transfer: bytes of the current file and which file of how many.
    /// </summary>
    public class TransferTaskProgressArgs
    {
        public string Message { get; set; }
        public long BytesTransferred { get; set; }
        public long TotalBytes { get; set; }
        public int fileNumber { get; set; }
        public int totalFiles { get; set; }
    }

    /// <summary>
    /// Creates the transfer engine for the update location.
    /// </summary>
    internal class TransferEngineFactory
    {
        /// <summary>
        /// The prefix check is case-sensitive, and "https" locations also match.
        /// </summary>
        internal static ITransferEngine Create()
        {
            if (UpdaterConfig.Instance.UpdateLocation.StartsWith("http"))
                return new HttpTransferEngine();
            return new LocalTransferEngine();
        }

        internal static ITransferEngine CreateHttp()
        {
            return new HttpTransferEngine();
        }

        internal static ITransferEngine CreateLocal()
        {
            return new LocalTransferEngine();
        }
    }

    /// <summary>
    /// Copies a file, or a file inside a zip ("X:\update.zip" followed by the path inside it), to the local cache.
    /// </summary>
    internal class LocalTransferEngine : ITransferEngine
    {
        public Task TransferAsync(string sourceLocation, string destinationLocation, IProgress<TransferTaskProgressArgs> progressCallback, int patchNum, int totalPatches)
        {
            return TransferAsync(sourceLocation, destinationLocation, null, progressCallback, patchNum, totalPatches);
        }

        public async Task TransferAsync(string source, string localDest, string sha256hash, IProgress<TransferTaskProgressArgs> progressCallback, int taskIndex, int taskCount)
        {
            int zipEnd = source.IndexOf(".zip", StringComparison.OrdinalIgnoreCase);
            if (zipEnd < 0)
            {
                using (var src = File.OpenRead(source))
                    await CopyAsync(src, src.Length, localDest, sha256hash, progressCallback, taskIndex, taskCount);
                return;
            }
            using (var zip = ZipFile.Read(source.Substring(0, zipEnd + 4)))
            {
                // Leading dots and slashes are trimmed, and backslashes are turned into forward
                // slashes, because zip entry names use '/'.
                var entry = zip[source.Substring(zipEnd + 4).TrimStart('.', '\\', '/').Replace('\\', '/')];
                if (entry == null)
                    throw new FileNotFoundException("Update file not found in zip.", source);
                using (var src = entry.OpenReader())
                    await CopyAsync(src, entry.UncompressedSize, localDest, sha256hash, progressCallback, taskIndex, taskCount);
            }
        }

        /// <summary>
        /// Writes the stream to the destination reporting progress, then checks its SHA-256 hash when one is given.
        /// </summary>
        internal static async Task CopyAsync(Stream src, long total, string localDest, string sha256hash, IProgress<TransferTaskProgressArgs> progressCallback, int taskIndex, int taskCount)
        {
            // The destination folder is created if needed, and File.Create overwrites any existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(localDest));
            // This is the buffer size Stream.CopyTo uses by default.
            var buffer = new byte[81920];
            long done = 0;
            int read;
            using (var dest = File.Create(localDest))
            {
                while ((read = await src.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await dest.WriteAsync(buffer, 0, read);
                    done += read;
                    // Progress is reported once per chunk. TotalBytes is -1 for an HTTP response
                    // without a Content-Length.
                    progressCallback?.Report(new TransferTaskProgressArgs { Message = "Transferring " + Path.GetFileName(localDest), BytesTransferred = done, TotalBytes = total, fileNumber = taskIndex, totalFiles = taskCount });
                }
            }
            // A null or empty hash means the file is kept without a check.
            if (string.IsNullOrEmpty(sha256hash))
                return;
            string hash;
            using (var sha = SHA256.Create())
            using (var file = File.OpenRead(localDest))
                hash = BitConverter.ToString(sha.ComputeHash(file)).Replace("-", string.Empty);
            if (!hash.Equals(sha256hash.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // A file that fails the check is deleted so that it is never used from the cache.
                File.Delete(localDest);
                throw new InvalidDataException("SHA-256 hash mismatch for " + Path.GetFileName(localDest));
            }
        }
    }

    /// <summary>
    /// Downloads a file from the update server with the updater's client certificate.
    /// </summary>
    internal class HttpTransferEngine : ITransferEngine
    {
        public Task TransferAsync(string sourceLocation, string destinationLocation, IProgress<TransferTaskProgressArgs> progressCallback, int patchNum, int totalPatches)
        {
            return TransferAsync(sourceLocation, destinationLocation, null, progressCallback, patchNum, totalPatches);
        }

        public async Task TransferAsync(string source, string localDest, string sha256hash, IProgress<TransferTaskProgressArgs> progressCallback, int taskIndex, int taskCount)
        {
            // Sends the default Windows credentials, plus the client certificate when one is
            // available. A non-success status makes GetResponseAsync throw WebException.
            var request = (HttpWebRequest)WebRequest.Create(source);
            request.Credentials = CredentialCache.DefaultCredentials;
            X509Certificate clientCertificate = CommonHelper.GetClientCertificate();
            if (clientCertificate != null)
                request.ClientCertificates.Add(clientCertificate);
            using (var response = await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
                await LocalTransferEngine.CopyAsync(stream, response.ContentLength, localDest, sha256hash, progressCallback, taskIndex, taskCount);
        }
    }
}
