using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections;

namespace TalviTo.Net
{
    /// <summary>
    /// Class to upload/download files to/from an FTP server.
    /// </summary>
    public class NanoFTPClient : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool). Streams are local to each transfer method, so disposing has
        /// no open connection or file to release.
        /// </summary>
        private bool disposed = false;
        private string m_Error;
        private string m_ServerIP;
        private string m_UserID;
        private string m_Password;
        private NetworkCredential m_Credentials;
               
        /// <summary>
        /// With this constructor m_Credentials stays null, so Download, GetFileList and GetFileSize
        /// report "User credentials are not set." until UserID or Password is assigned. Upload
        /// builds its own credentials and does not check this.
        /// </summary>
        public NanoFTPClient()
        {
            m_Credentials = null;
        }

        public NanoFTPClient(string Hostname, string Username, string Password)
        {
            m_ServerIP = Hostname;            
            m_UserID = Username;
            m_Password = Password;
            // The UserID and Password setters rebuild these credentials, so they always mirror the
            // current user and password pair.
            m_Credentials = new NetworkCredential(Username, Password);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Close or Dispose calls run this body only once.
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Close and Dispose are interchangeable, because Dispose only forwards here.
        /// </summary>
        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Close();
        }

        //--------------------------------------------------------------
        //Public properties
        public string Error
        {
            // Holds the message of the most recent failure. Successful calls do not clear it, so
            // read it only after a false, null or -1 result.
            get
            {
                return m_Error;
            }
        }        

        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
                // Setting only one part still creates credentials, possibly with a null user or
                // password. The null check in the download and listing methods only tests whether
                // some setter has run.
                m_Credentials = new NetworkCredential(m_UserID, m_Password);
            }
        }

        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
                m_Credentials = new NetworkCredential(m_UserID, m_Password);
            }
        }
        //--------------------------------------------------------------

        /// <summary>
        /// Upload local file to a target file on an FTP server.
        /// </summary>
        /// <param name="localFilename"></param>
        /// <param name="targetFilename"></param>
        /// <returns></returns>
        public bool Upload(string localFilename, string targetFilename)
        {
            // Argument and file checks report through m_Error and a false result rather than by
            // throwing.
            if (String.IsNullOrEmpty(localFilename))
            {
                m_Error = String.Format("Filename cannot be empty");
                return false;
            }
            FileInfo fileInfo = new FileInfo(localFilename);
            if (!fileInfo.Exists)
            {
                m_Error = String.Format("File {0} not found", fileInfo.FullName);
                return false;
            }
            /* Create FTP Request */
            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + m_ServerIP + "/" + targetFilename));
            /* Log in to the ftp server with the given user and password. */
            ftpRequest.Credentials = new NetworkCredential(m_UserID, m_Password);
            /* When in doubt, use these options */
            ftpRequest.KeepAlive = false;
            // Upload inserts '/' between host and targetFilename, so targetFilename is given
            // without a leading slash. Download, GetFileList and GetFileSize insert no separator,
            // so their paths must start with '/'.
            ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
            ftpRequest.UseBinary = true;
            ftpRequest.ContentLength = fileInfo.Length;
            /* Create Buffer */
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];

            /* Open a File Stream to Read the File for Upload */
            FileStream fileStream = fileInfo.OpenRead();
            try
            {
                /* Get Stream of the File used for upload */
                Stream strm = ftpRequest.GetRequestStream();

                // Read returns 0 only at end of file, and a short read is written exactly as
                // returned. A 5000-byte file goes out as 2048, 2048 and 904 bytes.
                int contentLen = fileStream.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    //Bytes that get written may be more or less than fixed buffer length
                    strm.Write(buff, 0, contentLen);
                    contentLen = fileStream.Read(buff, 0, buffLength);
                }
                strm.Close();
                // The finally block closes fileStream again, and a second Close on a FileStream
                // does nothing.
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // The finally block still runs after this return, so the local file is released on
                // every path.
                m_Error = String.Format("Failed to upload file {0} - {1}", localFilename, ex.Message); return false;
            }
            finally
            {
                fileStream.Close();
            }
            return true;
        }
        
        /// <summary>
        /// Download a remote file to the local file system.
        /// </summary>
        /// <param name="remoteFileName">Full path to the remote file.</param>
        /// <param name="localFileName">Full path to the local file. File will be created.</param>
        /// <returns>true for success, false for failure</returns>
        public bool Download(string remoteFileName, string localFileName)
        {
            // Declared outside the try so that finally can close a partly written local file when
            // the transfer throws.
            FileStream outputStream = null;
            try
            {
                /* Create an FTP Request */
                if (m_Credentials == null)
                {
                    m_Error = String.Format("User credentials are not set.");
                    return false;
                }

                // No '/' is inserted after the host, so remoteFileName must start with '/', for
                // example "/run1/a.zip".
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + m_ServerIP + remoteFileName));
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = m_Credentials;                
                /* Create a Response Object */
                FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Get the Stream returned from the response */
                Stream ftpStream = ftpResponse.GetResponseStream();
                // FileMode.Create truncates an existing local file. It is opened only after the
                // server response arrives, so a request that fails earlier leaves an existing
                // local file untouched.
                outputStream = new FileStream(localFileName, FileMode.Create);

                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {                    
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }
                ftpStream.Close();
                outputStream.Close();
                ftpResponse.Close();
            }
            catch (Exception ex)
            {
                // Unlike Upload and GetFileList, this message carries the stack trace rather than
                // ex.Message.
                m_Error = String.Format("Failed to download file {0} - {1}", remoteFileName, ex.StackTrace);
                return false;
            }
            finally
            {
                if (outputStream != null)
                    outputStream.Close();
            }
            return true;
        }
        
        /// <summary>
        /// Gets list of files.                
        /// </summary>
        /// <param name="remoteLocation">Path to the location containing the files. For example, "/run1".</param>
        /// <param name="fileExt">File extension for the files. For example, ".zip".</param>
        /// <returns>ArrayList - List if files or null for failure.</returns>
        public ArrayList GetFileList(string remoteLocation, string fileExt)
        {
            // The result is null on failure or when credentials are unset, and an empty list when
            // nothing matches, so callers must tell the two apart.
            ArrayList listFiles = new ArrayList();
            try
            {
                /* Create an FTP Request */
                if (m_Credentials == null)
                {
                    m_Error = String.Format("User credentials are not set.");
                    return null;
                }

                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + m_ServerIP + remoteLocation));
                /* When in doubt, use these options */                
                ftpRequest.UseBinary = true;
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = m_Credentials;
                // ListDirectory returns one name per line, and lines are read until ReadLine
                // returns null.
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                /* Create a Response Object */
                WebResponse ftpResponse = ftpRequest.GetResponse();
                /* Create a Streamreader */
                StreamReader streamReader = new StreamReader(ftpResponse.GetResponseStream());
                string file = streamReader.ReadLine();
                while (file != null)
                {
                    // A null or empty fileExt keeps every entry. The match ignores case, so ".zip"
                    // also keeps "A.ZIP".
                    if (String.IsNullOrEmpty(fileExt) || file.EndsWith(fileExt, StringComparison.OrdinalIgnoreCase))
                        listFiles.Add(file);
                    file = streamReader.ReadLine();
                }
                streamReader.Close();
                ftpResponse.Close();
                return listFiles;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to list files - {0}", ex.Message);
                return null;
            }            
        }

        /// <summary>
        /// Get file size.
        /// </summary>
        /// <param name="remoteFileName">full path to remote file. For example, "//run//test.zip".</param>
        /// <returns>size in bytes, -1 for failure.</returns>
        public double GetFileSize(string remoteFileName)
        {
            // -1 marks failure. Any size the server reports is a long widened to double.
            double nFileSize = -1;
            try
            {
                /* Create an FTP Request */
                if (m_Credentials == null)
                {
                    m_Error = String.Format("User credentials are not set.");
                    return nFileSize;
                }
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + m_ServerIP + remoteFileName));
                
                ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = m_Credentials;
                /* Create a Response Object */
                FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* First, get the file size */
                nFileSize = ftpResponse.ContentLength;
                ftpResponse.Close();
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get file size {0} - {1}", remoteFileName, ex.StackTrace);
                nFileSize = -1;
            }
            return nFileSize;
        }
    }
}
