/*
 * Builds and opens a pair of WCF clients, one for system accounts and one for processes, that talk
 * to the same SampleTrackingMgr service. Open creates both with their parameterless constructors.
 * OpenSecure reads the system configuration, replaces the host and passes it to
 * CreateServiceClient. That method builds a net.tcp binding from the settings, loads a certificate
 * from a file or the local machine store when the service is secure, and forms the endpoint
 * address; both clients share that binding and address. Failures are caught, the message goes into
 * Error, and false is returned. The configuration is held in a static field, so every instance
 * shares it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using TalviTo.Gen3;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace TalviTo.Gen3.Services
{
	public partial class nCounterServiceClient {
		//-----------------------------------------------------------------------------
		// Gen3 Services WCF Clients for SampleTrackingMgr
		private SampleTrackingMgr.SystemAccountMgrClient m_SystemAccountServiceClient;
		private SampleTrackingMgr.ProcessMgrClient m_ProcessServiceClient;

		//-----------------------------------------------------------------------------
		// Error handling
		private string m_Error;
		public string Error { get { return m_Error;} }

		//-----------------------------------------------------------------------------
		// System configuration information
		private static SystemConfiguration m_SysConfigInfo;

		//-----------------------------------------------------------------------------
		// Constructors
		public nCounterServiceClient() {

		}


		//-----------------------------------------------------------------------------
		// Get system configuration parameters used to configure server connections
		public static SystemConfiguration GetConfiguration(ref string err, bool refresh=false) {
			// The settings are read on the first call, after a call that returned null, or
			// whenever refresh is true; otherwise the cached object is returned and err is left
			// unchanged.
			if (m_SysConfigInfo==null || refresh==true) {
				m_SysConfigInfo = SystemConfiguration.ReadSettings(ref err);
			}
			return m_SysConfigInfo;
		}
		//-----------------------------------------------------------------------------
		// Service Clients
		public SampleTrackingMgr.SystemAccountMgrClient SystemAccountClient { get{return m_SystemAccountServiceClient;} }
		public SampleTrackingMgr.ProcessMgrClient ProcessServiceClient { get{return m_ProcessServiceClient;} }
	
		

		//-----------------------------------------------------------------------------
		// Create the web service client
		protected bool CreateServiceClient(WcfService serviceInfo, SystemCertificate certInfo) {
			EndpointAddress endpoint = null;
			// Any exception raised while loading the certificate or opening either client ends up
			// in the catch blocks below. The caller then sees false, with the message in Error.
			try {

				// Create Net.Tcp binding
				NetTcpBinding netTcp = CreateNetTcpBinding(serviceInfo);

				// Create Service Certificate
				X509Certificate2 cert = null;
				// A secure service needs a certificate for the client credentials and the endpoint
				// identity. If it cannot be found, the loader has already set m_Error, so the
				// method just returns false.
				if (serviceInfo.IsSecure == true) {
					// Instantiate service certificate, either from a file specified in the
					// system configuration or from the local machine store.
					if (certInfo.CertType == SystemCertificate.CertificateType.File.ToString()) {
						cert = CreateServiceCertificateFromFile(certInfo);
					} else {
						cert = CreateServiceCertificateFromStore(certInfo);
					}
					if (cert == null) return false;
				}

				// Create the endpoint address
				endpoint = CreateEndpointAddress(serviceInfo.Host, serviceInfo.Port, serviceInfo.IsSecure, 
					"SampleTrackingMgr", cert);

				// Create SystemAccount Mgr service client
				m_SystemAccountServiceClient = new SystemAccountMgrClient(
					binding: netTcp, remoteAddress: endpoint);
                if (serviceInfo.IsSecure == true) {
                    m_SystemAccountServiceClient.ClientCredentials.ClientCertificate.Certificate = cert;
                    m_SystemAccountServiceClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = 
                        System.ServiceModel.Security.X509CertificateValidationMode.None;
                    m_SystemAccountServiceClient.ClientCredentials.ServiceCertificate.Authentication.RevocationMode = 
                        System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
				}
				// The account client is opened before the process client is created. If this Open
				// throws, the process client is never built in this call.
				m_SystemAccountServiceClient.Open();

				// Create the Process Mgr service client
				m_ProcessServiceClient = new ProcessMgrClient(
					binding: netTcp, remoteAddress: endpoint);
                if (serviceInfo.IsSecure == true) {
					m_ProcessServiceClient.ClientCredentials.ClientCertificate.Certificate = cert;
					m_ProcessServiceClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = 
						System.ServiceModel.Security.X509CertificateValidationMode.None;
					m_ProcessServiceClient.ClientCredentials.ServiceCertificate.Authentication.RevocationMode = 
						System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
				}
				m_ProcessServiceClient.Open();
				return true;
			} catch(System.ServiceModel.AddressAccessDeniedException e) {
					m_Error = e.Message;
					return false;
			} catch(Exception e) {
					m_Error = e.Message;
					return false;
			}
		}

		//-----------------------------------------------------------------------------
		// Create the read quotas for the net.tcp binding
		protected void CreateNetTcpReadQuotas(NetTcpBinding netTcp, ReadQuotas rq) {
			// A fresh quota object replaces the binding's defaults. Each of the five limits is
			// then copied from the configured ReadQuotas.
			netTcp.ReaderQuotas = new XmlDictionaryReaderQuotas();
			netTcp.ReaderQuotas.MaxDepth = rq.MaxDepth;
			netTcp.ReaderQuotas.MaxStringContentLength = rq.MaxStringContentLength;
			netTcp.ReaderQuotas.MaxArrayLength = rq.MaxArrayLength;
			netTcp.ReaderQuotas.MaxBytesPerRead = rq.MaxBytesPerRead;
			netTcp.ReaderQuotas.MaxNameTableCharCount = rq.MaxNameTableCharCount;
		}

		//-----------------------------------------------------------------------------
		// Create the net.tcp binding
		protected NetTcpBinding CreateNetTcpBinding(WcfService serviceInfo) {
			int numMinutes = 0;
			NetTcpBinding netTcp = new NetTcpBinding();

			// Defaults
			netTcp.Name = "nCounterTcpBinding";
			netTcp.MaxBufferSize = serviceInfo.NetTcpBinding.MaxBufferSize;
			netTcp.MaxReceivedMessageSize = serviceInfo.NetTcpBinding.MaxReceivedMessageSize;
			netTcp.MaxBufferPoolSize = serviceInfo.NetTcpBinding.MaxBufferPoolSize;
	
			// Specify time open operation has to complete successfully before the 
			// service times out. e.g 5 indicates 5 min
			numMinutes = serviceInfo.NetTcpBinding.OpenTimeout;	
			// The value -1 means no limit and maps to TimeSpan.MaxValue. Any other value is taken
			// as minutes, so 0 gives a zero timeout.
			if (numMinutes == -1) {
				netTcp.OpenTimeout = TimeSpan.MaxValue;
			} else {
				netTcp.OpenTimeout = TimeSpan.FromMinutes(numMinutes);
			}

			// Specify time sends operation has to complete successfully before the 
			// service times out. e.g 5 indicates 5 min
			numMinutes = serviceInfo.NetTcpBinding.SendTimeout;	
			if (numMinutes == -1) {
				netTcp.SendTimeout = TimeSpan.MaxValue;
			} else {
				netTcp.SendTimeout = TimeSpan.FromMinutes(numMinutes);
			}

			// Specify time receive operation has to complete before the service times out
			// e.g 5 indicates 5 min
			numMinutes = serviceInfo.NetTcpBinding.ReceiveTimeout;
			if (numMinutes == -1) {
				netTcp.ReceiveTimeout = TimeSpan.MaxValue;
			} else {
				netTcp.ReceiveTimeout = TimeSpan.FromMinutes(numMinutes);;
			}

			// The security mode must match the certificate handling in CreateServiceClient: secure
			// services use transport security with a client certificate, and the others use no
			// security at all.
			if (serviceInfo.IsSecure == false) {
				netTcp.Security.Mode = SecurityMode.None;
				netTcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
			} else {
				netTcp.Security.Mode = SecurityMode.Transport;
				netTcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
			}
			
			// Reader quotas are set last, after the size limits and the security settings.
			CreateNetTcpReadQuotas(netTcp, serviceInfo.NetTcpBinding.ReaderQuotas);
			return netTcp;
		}


		//-----------------------------------------------------------------------------
		// Create the service certificate from the file in the system configuration.
		protected X509Certificate2 CreateServiceCertificateFromFile(SystemCertificate certInfo) {
			// The folder and file name are joined with a backslash; for example, "C:\certs" and
			// "svc.pfx" give "C:\certs\svc.pfx".
			string path = string.Format("{0}\\{1}", certInfo.PfxPath, certInfo.PfxFile);
			if (File.Exists(path)==false) {
				m_Error = String.Format("System certificate file '{0}' does not exist", path);
				return null;
			}
			// The certificate is loaded with the configured private key password. If the file
			// cannot be read, the constructor throws and CreateServiceClient's catch records the
			// message.
			X509Certificate2 cert = new X509Certificate2(path, certInfo.PrivateKeyPwd);
			return cert;
		}

		//-----------------------------------------------------------------------------
		// Create the service certificate from a certificate in a local machine store
		protected X509Certificate2 CreateServiceCertificateFromStore(SystemCertificate certInfo) {
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);

			// FindBySubjectName matches certificates whose subject contains the configured text.
			// Because validOnly is false, expired or otherwise invalid certificates are also
			// returned.
			X509Certificate2Collection certColl = store.Certificates.Find(
				X509FindType.FindBySubjectName, certInfo.Subject, false);
			store.Close();
			// Finding no certificate is reported through m_Error and a null return, and the caller
			// turns that into false.
			if (certColl == null || certColl.Count == 0) {
				m_Error = String.Format("System certificate not found in store.");
				return null;
			}
			// When several certificates match, the first one in the collection is used.
			return certColl[0];
		}

		//-----------------------------------------------------------------------------
		// Create the endpoint address
		protected EndpointAddress CreateEndpointAddress(string dns, int port, 
				bool isSecure, string endPoint, X509Certificate2 cert) {
			string uri = String.Format("net.tcp://{0}:{1}/{2}", dns, port, endPoint);
			EndpointIdentity endpointId = null;
			EndpointAddress endPointAddr = null;
			// The certificate identity is added only when security is on and a certificate exists.
			// It tells the client which certificate the service is expected to present.
			if (isSecure==true && cert!=null) {
				endpointId = EndpointIdentity.CreateX509CertificateIdentity(cert);
				endPointAddr = new EndpointAddress(new Uri(uri), endpointId, new System.ServiceModel.Channels.AddressHeaderCollection());
			} else {
				// Without security, the address carries no identity and an empty header list.
				endPointAddr = new EndpointAddress(new Uri(uri), new System.ServiceModel.Channels.AddressHeader[]{});
			}
			return endPointAddr;
		}

		//-----------------------------------------------------------------------------
		// Open service client.  Use to connect to a remote host
		public bool OpenSecure(string hostname) {
			// With refresh left false, the cached configuration is reused, and a failure message
			// is written straight into m_Error.
			m_SysConfigInfo = GetConfiguration(ref m_Error);
			if (m_SysConfigInfo == null) return false;

			// This changes the shared static configuration, so later calls on any instance will
			// see this host as well.
			m_SysConfigInfo.DatabaseServiceInfo.WcfService.Host = hostname;
			// The database service entry supplies the port, binding limits and security flag, and
			// CertificateInfo supplies the certificate source.
			return CreateServiceClient(m_SysConfigInfo.DatabaseServiceInfo.WcfService, m_SysConfigInfo.CertificateInfo);

		}

		//-----------------------------------------------------------------------------
		// Open service client. Use to connect to local host
		public bool Open() {
			// The configuration is still loaded here, so Open fails early with a message when the
			// settings cannot be read.
			m_SysConfigInfo = GetConfiguration(ref m_Error);
			if (m_SysConfigInfo == null) return false;

			try {
				// The parameterless client constructors are used, so no binding, address or
				// certificate is set up by this class.
				m_SystemAccountServiceClient = new SampleTrackingMgr.SystemAccountMgrClient();
				m_ProcessServiceClient = new SampleTrackingMgr.ProcessMgrClient();
				m_SystemAccountServiceClient.Open();
                m_ProcessServiceClient.Open();
			} catch(System.ServiceModel.AddressAccessDeniedException e) {
					m_Error = e.Message;
					return false;
			} catch(Exception e) {
					m_Error = e.Message;
					return false;
			}
			return true;
		}

		//-----------------------------------------------------------------------------
		// Close the service
		public void Close() {
            // The null checks let Close run safely before any Open or after an Open that failed
            // partway.
            if (m_SystemAccountServiceClient != null)
					m_SystemAccountServiceClient.Close();
            if (m_ProcessServiceClient != null)
					m_ProcessServiceClient.Close();
		}

		//-----------------------------------------------------------------------------
		// Terminate the service
		public void Abort() {

            // Abort tears the channels down at once, without the orderly shutdown that Close
            // performs. It is the way out when Close cannot complete.
            if (m_SystemAccountServiceClient != null)
					m_SystemAccountServiceClient.Abort();
            if (m_ProcessServiceClient != null)
					m_ProcessServiceClient.Abort();
		}

	
	}// End class
} // End namespace TalviTo.Gen3.Services
