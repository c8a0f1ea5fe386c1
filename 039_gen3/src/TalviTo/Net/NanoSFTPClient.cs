using System;
using System.IO;
using Renci.SshNet;

namespace TalviTo.Net
{
    // Where ServiceControl uploads a run log archive: the SFTP server of UploadRunLogInfo
    public class NanoSFTPClientConnectionArgs
    {
        public NanoSFTPClientConnectionArgs(string host, string fingerprint, int port, string user, string password)
        {
            Host = host;
            Fingerprint = fingerprint;
            Port = port;
            User = user;
            Password = password;
        }

        public string Host { get; private set; }
        public string Fingerprint { get; private set; }
        public int Port { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
    }

    // Uploads the run log archive over SFTP; the server's host key must match the configured fingerprint
    public class NanoSFTPClient
    {
        /// <summary>
        /// Stays empty until an upload fails; a later successful upload does not clear it.
        /// </summary>
        private string m_Error = string.Empty;

        public string GetError()
        {
            return m_Error;
        }

        public bool UploadRunLogArchive(NanoSFTPClientConnectionArgs args, string archiveName, string remoteRoot, Stream archive)
        {
            try
            {
                using (var client = new SftpClient(args.Host, args.Port, args.User, args.Password))
                {
                    client.HostKeyReceived += (s, e) =>
                    {
                        // With no configured fingerprint every host key is refused and Connect
                        // throws. Either form matches: the SHA256 one with its "SHA256:" prefix
                        // removed, compared case-sensitively, or the byte fingerprint as
                        // colon-separated hex, compared ignoring case.
                        e.CanTrust = !string.IsNullOrEmpty(args.Fingerprint) &&
                            (string.Equals(e.FingerPrintSHA256, args.Fingerprint.Replace("SHA256:", ""), StringComparison.Ordinal) ||
                            string.Equals(BitConverter.ToString(e.FingerPrint).Replace("-", ":"), args.Fingerprint, StringComparison.OrdinalIgnoreCase));
                    };
                    client.Connect();
                    // With no remote root the archive goes into the login directory; backslashes
                    // become '/' so Windows-style paths work on the server.
                    string folder = string.IsNullOrEmpty(remoteRoot) ? "." : remoteRoot.Replace('\\', '/');
                    if (!client.Exists(folder))
                    {
                        client.CreateDirectory(folder);
                    }
                    client.UploadFile(archive, folder + "/" + archiveName);
                    client.Disconnect();
                }
                return true;
            }
            catch (Exception e)
            {
                // Every failure ends here, a refused host key included, and the method returns
                // false instead of throwing.
                m_Error = e.Message;
                return false;
            }
        }
    }
}
