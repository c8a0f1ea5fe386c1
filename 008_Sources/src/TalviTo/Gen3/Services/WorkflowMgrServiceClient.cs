/*
 * Opens and closes a client connection to the workflow service, recording the last failure text in
 * Error instead of letting exceptions escape from the open paths. OpenSecure takes the host, port,
 * timeouts, reader quotas and security mode from a system configuration that is read once and
 * cached in a static field. It overrides the host, builds a NetTcpBinding, optionally loads a
 * certificate from a PFX file, builds a net.tcp endpoint, and then opens the client. Open reads
 * the same configuration only to fail early when it cannot be loaded. Close and Abort act on
 * whichever client was created last.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.WorkflowMgr;

namespace TalviTo.Gen3.Services
{
    public class WorkflowMgrServiceClient
    {
        private WorkflowMgrClient m_WorkflowServiceClient;
        /// <summary>
        /// Holds the last failure text, set by the open paths and by the certificate loader. It is
        /// never cleared on success, so read it only after a false return.
        /// </summary>
        private string m_Error;
        /// <summary>
        /// Shared by every instance in the process and filled by GetConfiguration on first success.
        /// OpenSecure writes its host override into this same object, so any later reader of the
        /// cache sees that host.
        /// </summary>
        private static SystemConfiguration m_SysConfigInfo = null;

        public WorkflowMgrServiceClient( )
        {            
        }

        public string Error
        {
            get { return m_Error; }
        }

        public WorkflowMgrClient WorkflowServiceClient
        {
            get { return m_WorkflowServiceClient; }
        }     
        
        /// <summary>
        /// Reads settings only while the cache is null. A null result leaves the cache empty, so
        /// the next call tries again, and err is passed through to ReadSettings.
        /// </summary>
        public static SystemConfiguration GetConfiguration( ref string err )
        {
            if( m_SysConfigInfo == null )
            {
                m_SysConfigInfo = SystemConfiguration.ReadSettings(ref err);
            }
            return m_SysConfigInfo;
        }

        /// <summary>
        /// Returns false, with m_Error set, when the certificate file is missing or any step
        /// throws. For a secure service, the same certificate serves as both the endpoint identity
        /// and the client credential.
        /// </summary>
        protected bool CreateServiceClient(WcfService serviceInfo, SystemCertificate certInfo )
        {
            EndpointAddress ep = null;

            try
            { 
                NetTcpBinding netTcp = CreateNetTcpBinding( serviceInfo );
                X509Certificate2 cert = null;

                if( serviceInfo.IsSecure )
                {
                    cert = CreateServiceCertificateFromFile( certInfo );
                    if( cert == null )
                    {
                        return false;
                    }
                }

                ep = CreateEndpointAddress( serviceInfo.Host, serviceInfo.Port, serviceInfo.IsSecure, WorkflowMgrClient.EndpointConfiguration.WorkflowMgr, cert );
                m_WorkflowServiceClient = new WorkflowMgrClient( netTcp, ep );

                if( serviceInfo.IsSecure )
                {
                    m_WorkflowServiceClient.ClientCredentials.ClientCertificate.Certificate = cert;
                    m_WorkflowServiceClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.None;
                }

                // Opening here makes connection and security failures surface now, where the
                // handlers below turn them into a false return.
                m_WorkflowServiceClient.Open();
                return true;
            }
            catch (AddressAccessDeniedException ex)
            {
                m_Error = ex.Message;
                return false;
            }
            catch( Exception ex )
            {
                m_Error = ex.Message;
                return false;
            }                    
        }

        /// <summary>
        /// Replaces the binding's reader quotas entirely with configured limits on nesting depth,
        /// string length, array length, bytes per read and name table size.
        /// </summary>
        protected void CreateNetTcpReadQuotas( NetTcpBinding netTcp, ReadQuotas rq )
        {         
            netTcp.ReaderQuotas = new XmlDictionaryReaderQuotas();  
            netTcp.ReaderQuotas.MaxDepth = rq.MaxDepth;
            netTcp.ReaderQuotas.MaxStringContentLength = rq.MaxStringContentLength;
            netTcp.ReaderQuotas.MaxArrayLength = rq.MaxArrayLength;
            netTcp.ReaderQuotas.MaxBytesPerRead = rq.MaxBytesPerRead;
            netTcp.ReaderQuotas.MaxNameTableCharCount = rq.MaxNameTableCharCount;
        }

        /// <summary>
        /// Configured timeouts are whole minutes, with -1 meaning no limit. An OpenTimeout of 2
        /// gives two minutes, and -1 gives TimeSpan.MaxValue. A secure service gets transport
        /// security with client certificates; otherwise security is turned off.
        /// </summary>
        protected NetTcpBinding CreateNetTcpBinding( WcfService serviceInfo )
        {
            int timeout = 0;
            NetTcpBinding netTcp = new NetTcpBinding();

            netTcp.Name = "nCounterTcpBinding";
            netTcp.MaxBufferSize = serviceInfo.NetTcpBinding.MaxBufferSize;
            netTcp.MaxReceivedMessageSize = serviceInfo.NetTcpBinding.MaxReceivedMessageSize;
            netTcp.MaxBufferPoolSize = serviceInfo.NetTcpBinding.MaxBufferPoolSize;

            timeout = serviceInfo.NetTcpBinding.OpenTimeout;
            if( timeout == -1 )
            {
                netTcp.OpenTimeout = TimeSpan.MaxValue;
            }
            else 
            {
                netTcp.OpenTimeout = TimeSpan.FromMinutes( timeout );
            }

            timeout = serviceInfo.NetTcpBinding.SendTimeout;
            if( timeout == -1 )
            {
                netTcp.SendTimeout = TimeSpan.MaxValue;
            }
            else 
            {
                netTcp.SendTimeout = TimeSpan.FromMinutes( timeout );
            }

            timeout = serviceInfo.NetTcpBinding.ReceiveTimeout;
            if( timeout == -1 )
            {
                netTcp.ReceiveTimeout = TimeSpan.MaxValue;
            }
            else
            {
                netTcp.ReceiveTimeout = TimeSpan.FromMinutes( timeout );
            }

            if( serviceInfo.IsSecure == false )
            {
                netTcp.Security.Mode = SecurityMode.None;
                netTcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            }
            else
            {
                netTcp.Security.Mode = SecurityMode.Transport;
                netTcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
            }

            CreateNetTcpReadQuotas( netTcp, serviceInfo.NetTcpBinding.ReaderQuotas );
            return netTcp;
        }

        protected X509Certificate2 CreateServiceCertificateFromFile( SystemCertificate certInfo )
        {
            // Joins the path and file name with a backslash; for example, PfxPath C:\certs and
            // PfxFile sys.pfx give C:\certs\sys.pfx.
            string certFile = string.Format( @"{0}\{1}", certInfo.PfxPath, certInfo.PfxFile );
            
            if( !File.Exists( certFile ) )
            {
                m_Error = string.Format( "System certificate file '{0}' does not exist", certFile );
                return null;
            }

            // Loads the PFX with the configured private key password. An unreadable file or a
            // wrong password throws here, and CreateServiceClient catches that.
            return new X509Certificate2( certFile, certInfo.PrivateKeyPwd );
        }

        /// <summary>
        /// Searches the local machine's root store by subject name, including certificates that do
        /// not validate, and returns the first match. When nothing matches, indexing the empty
        /// collection throws.
        /// </summary>
        protected X509Certificate2 CreateServiceCertificateFromStore( SystemCertificate certInfo )
        {
            X509Store store = new X509Store( StoreName.Root, StoreLocation.LocalMachine );
            store.Open( OpenFlags.ReadOnly );

            X509Certificate2Collection signingCert = store.Certificates.Find( X509FindType.FindBySubjectName, certInfo.Subject, false ); 
            store.Close();
           
            return signingCert[0];
        }

        protected EndpointAddress CreateEndpointAddress( string dns, int port, bool isSecure,  WorkflowMgrClient.EndpointConfiguration endPoint, X509Certificate2 cert )
       {
            string epAddress = string.Format( "net.tcp://{0}:{1}/{2}", dns, port, endPoint );
            EndpointIdentity epIdentity = null;
            EndpointAddress epAddr = null;
            
            // An X.509 identity is attached only when the service is secure and a certificate was
            // loaded. Otherwise the address carries no identity and no headers.
            if( isSecure && cert != null )
            {
                epIdentity = EndpointIdentity.CreateX509CertificateIdentity( cert );
                epAddr = new EndpointAddress( new Uri( epAddress ), epIdentity, new AddressHeaderCollection() );
            }
            else
            {
                epAddr = new EndpointAddress( new Uri( epAddress ), new AddressHeader[ 0 ] );
            }
            return epAddr;
        }

        /// <summary>
        /// Returns false with m_Error set when configuration cannot be read; otherwise returns the
        /// result of building and opening the client.
        /// </summary>
        public bool OpenSecure( string hostname )
        {   
            m_SysConfigInfo = GetConfiguration( ref m_Error );
            if( m_SysConfigInfo == null )
            {
                return false;
            }

            // Override for hostname
            m_SysConfigInfo.WorkflowServiceInfo.WcfService.Host = hostname;

            // Create the service client now.
            return CreateServiceClient( m_SysConfigInfo.WorkflowServiceInfo.WcfService, m_SysConfigInfo.CertificateInfo );
        }

        /// <summary>
        /// The client comes from WorkflowMgrClient's parameterless constructor, not from the
        /// configuration values read here.
        /// </summary>
        public bool Open()
        {  
            m_SysConfigInfo = GetConfiguration( ref m_Error );
            if( m_SysConfigInfo == null )
            {
                return false;
            }

            try
            {
                m_WorkflowServiceClient = new WorkflowMgrClient();
                m_WorkflowServiceClient.Open();
                return true;
            }
            catch( AddressAccessDeniedException ex )
            {
                m_Error = ex.Message;
                return false;
            }
            catch( Exception ex )
            {
                m_Error = ex.Message;
                return false;
            }            
        }

        /// <summary>
        /// Closes the channel gracefully. Does nothing if no client was ever created.
        /// </summary>
        public void Close()
        {
            if( m_WorkflowServiceClient != null )
            {
                m_WorkflowServiceClient.Close();
            }
        }

        /// <summary>
        /// Drops the channel immediately, without a closing exchange. Does nothing if no client was
        /// ever created.
        /// </summary>
        public void Abort()
        {
            if( m_WorkflowServiceClient != null )
            {
                m_WorkflowServiceClient.Abort();
            }
        }
    }    
}
