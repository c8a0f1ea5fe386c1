/*
 * Maps the settings of a system configuration XML document onto plain classes annotated for
 * XmlSerializer, one class for each configuration section. Each mapped property pairs a private
 * field with an XmlAttribute that gives the XML attribute name and its schema type, so editing an
 * AttributeName changes which attribute existing files are read from. Several string getters pass
 * the stored field through NanoCryptograph.Decrypt, so the field keeps the text read from XML
 * while callers receive the decrypted result. AutoPrime sets defaults in its constructor and
 * checks its time ranges in ThrowIfTimesAreInvalid after loading. SystemSettings.ExportEventLog
 * supplies fixed event-log export values that are not read from XML.
 */
using System;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  /// <summary>
  /// Holds the host, port and lockTimeout attributes of a web service element; if an attribute is
  /// absent, Host stays null and the int values stay at 0.
  /// </summary>
  public class SystemWebService
  {
    private string m_Host;

    /// <summary>
    /// The DataType values here and below are XML Schema types, so a non-numeric text in an "int"
    /// attribute makes deserialization fail instead of yielding 0.
    /// </summary>
    [XmlAttribute(AttributeName = "host", DataType = "string")]
    public string Host
    {
      get { return m_Host; }
      set { m_Host = value; }
    }

    private int m_Port;

    [XmlAttribute(AttributeName = "port", DataType = "int")]
    public int Port
    {
      get { return m_Port; }
      set { m_Port = value; }
    }

    private int m_LockTimeout;

    [XmlAttribute(AttributeName = "lockTimeout", DataType = "int")]
    public int LockTimeout
    {
      get { return m_LockTimeout; }
      set { m_LockTimeout = value; }
    }
  }

  /// <summary>
  /// Holds the database connection attributes, and the IntegratedSecurity flag sits beside the user
  /// and password attributes.
  /// </summary>
  public class SystemDatabase
  {
    private string m_Database;

    /// <summary>
    /// The XML attribute is "name" even though the property is Database, so files must use
    /// name="..." for this value.
    /// </summary>
    [XmlAttribute(AttributeName = "name", DataType = "string")]
    public string Database
    {
      get { return m_Database; }
      set { m_Database = value; }
    }

    private string m_DataSource;

    [XmlAttribute(AttributeName = "datasource", DataType = "string")]
    public string DataSource
    {
      get { return m_DataSource; }
      set { m_DataSource = value; }
    }

    private int m_Port;

    [XmlAttribute(AttributeName = "port", DataType = "int")]
    public int Port
    {
      get { return m_Port; }
      set { m_Port = value; }
    }

    private string m_User;

    [XmlAttribute(AttributeName = "user", DataType = "string")]
    public string User
    {
      get { return m_User; }
      set { m_User = value; }
    }

    private string m_Password;

    [XmlAttribute(AttributeName = "password", DataType = "string")]
    public string Password
    {
      // The setter stores the XML text unchanged, and each read passes it through
      // NanoCryptograph.Decrypt, so reading Password does not return the text that was assigned.
      get { return TalviTo.Utilities.NanoCryptograph.Decrypt(m_Password); }
      set { m_Password = value; }
    }

    private int m_ConnectionTimeout;

    [XmlAttribute(AttributeName = "connectionTimeout", DataType = "int")]
    public int ConnectionTimeout
    {
      get { return m_ConnectionTimeout; }
      set { m_ConnectionTimeout = value; }
    }

    private bool m_IntegratedSecurity;

    /// <summary>
    /// An XML "boolean" accepts "true", "false", "1" or "0", and an absent attribute leaves the
    /// value false.
    /// </summary>
    [XmlAttribute(AttributeName = "integratedSecurity", DataType = "boolean")]
    public bool IntegratedSecurity
    {
      get { return m_IntegratedSecurity; }
      set { m_IntegratedSecurity = value; }
    }
  }

  /// <summary>
  /// Describes the certificate to load, which is either a store entry found by Subject or a PFX
  /// file given by PfxPath and PfxFile.
  /// </summary>
  public class SystemCertificate
  {
    /// <summary>
    /// Offers the certificate source kinds as named values, while the serialized CertType itself
    /// stays a plain string.
    /// </summary>
    public enum CertificateType
    {
      None,
      Store,
      File
    }

    /// <summary>
    /// Held as free text, so values are not checked against the CertificateType names during
    /// deserialization.
    /// </summary>
    private string m_CertType;

    [XmlAttribute(AttributeName = "certType", DataType = "string")]
    public string CertType
    {
      get { return m_CertType; }
      set { m_CertType = value; }
    }

    private string m_Subject;

    [XmlAttribute(AttributeName = "subject", DataType = "string")]
    public string Subject
    {
      get { return m_Subject; }
      set { m_Subject = value; }
    }

    private string m_PfxFile;

    [XmlAttribute(AttributeName = "pfxfile", DataType = "string")]
    public string PfxFile
    {
      get { return m_PfxFile; }
      set { m_PfxFile = value; }
    }

    private string m_PfxPath;

    [XmlAttribute(AttributeName = "pfxpath", DataType = "string")]
    public string PfxPath
    {
      get { return m_PfxPath; }
      set { m_PfxPath = value; }
    }

    private string m_PrivateKeyPwd;

    /// <summary>
    /// Maps the "password" attribute and returns it exactly as stored, with no Decrypt step.
    /// </summary>
    [XmlAttribute(AttributeName = "password", DataType = "string")]
    public string PrivateKeyPwd
    {
      get { return m_PrivateKeyPwd; }
      set { m_PrivateKeyPwd = value; }
    }
  }

  public partial class SystemFolders
  {
    /// <summary>
    /// Each folder setting is an optional string attribute, and a folder that is not configured
    /// reads as null rather than an empty path.
    /// </summary>
    private string m_SPFFolder;

    /// <summary>
    /// The attribute name "SPF" is upper case, and because XML attribute names are case-sensitive,
    /// "spf" would not be matched.
    /// </summary>
    [XmlAttribute(AttributeName = "SPF", DataType = "string")]
    public string SPFFolder
    {
      get { return m_SPFFolder; }
      set { m_SPFFolder = value; }
    }

    private string m_LogFolder;

    [XmlAttribute(AttributeName = "logs", DataType = "string")]
    public string LogFolder
    {
      get { return m_LogFolder; }
      set { m_LogFolder = value; }
    }
    
    private string m_ResourcesFolder;

    [XmlAttribute(AttributeName = "resources", DataType = "string")]
    public string ResourcesFolder
    {
      get { return m_ResourcesFolder; }
      set { m_ResourcesFolder = value; }
    }

    private string m_ServiceProtocolsFolder;

    [XmlAttribute(AttributeName = "serviceProtocols", DataType = "string")]
    public string ServiceProtocolsFolder
    {
      get { return m_ServiceProtocolsFolder; }
      set { m_ServiceProtocolsFolder = value; }
    }

    private string m_MediaFolder;

    [XmlAttribute(AttributeName = "media", DataType = "string")]
    public string MediaFolder
    {
      get { return m_MediaFolder; }
      set { m_MediaFolder = value; }
    }

    private string m_TempFolder;

    [XmlAttribute(AttributeName = "temp", DataType = "string")]
    public string TempFolder
    {
      get { return m_TempFolder; }
      set { m_TempFolder = value; }
    }

    /// <summary>
    /// The download and upload entries are stored as strings like the folders above, and nothing in
    /// this class checks their contents.
    /// </summary>
    private string m_DownloadRCCData;

    [XmlAttribute(AttributeName = "downloadRCC", DataType = "string")]
    public string DownloadRCCData
    {
      get { return m_DownloadRCCData; }
      set { m_DownloadRCCData = value; }
    }

    private string m_DownloadLogData;

    [XmlAttribute(AttributeName = "downloadLOG", DataType = "string")]
    public string DownloadLogData
    {
      get { return m_DownloadLogData; }
      set { m_DownloadLogData = value; }
    }

    private string m_UploadRLFData;

    [XmlAttribute(AttributeName = "uploadRLF", DataType = "string")]
    public string UploadRLFData
    {
      get { return m_UploadRLFData; }
      set { m_UploadRLFData = value; }
    }

    private string m_UploadScriptPackages;

    [XmlAttribute(AttributeName = "uploadScriptPackages", DataType = "string")]
    public string UploadScriptPackages
    {
      get { return m_UploadScriptPackages; }
      set { m_UploadScriptPackages = value; }
    }
  }

  /// <summary>
  /// Holds three independent switches that all default to false when their attributes are missing.
  /// </summary>
  public class SystemSimulate
  {
    private bool m_SimulateBarcodeRead;

    [XmlAttribute(AttributeName = "simulateBarcodeRead", DataType = "boolean")]
    public bool SimulateBarcodeRead
    {
      get { return m_SimulateBarcodeRead; }
      set { m_SimulateBarcodeRead = value; }
    }

    private bool m_SimulatePostHyb;

    [XmlAttribute(AttributeName = "simulatePostHyb", DataType = "boolean")]
    public bool SimulatePostHyb
    {
      get { return m_SimulatePostHyb; }
      set { m_SimulatePostHyb = value; }
    }

    private bool m_SimulateScan;

    [XmlAttribute(AttributeName = "simulateScan", DataType = "boolean")]
    public bool SimulateScan
    {
      get { return m_SimulateScan; }
      set { m_SimulateScan = value; }
    }
  }

  /// <summary>
  /// Carries only the DefaultAssay attribute of its element.
  /// </summary>
  public class UploadRLF
  {
    private string m_DefaultAssay;

    [XmlAttribute(AttributeName = "DefaultAssay", DataType = "string")]
    public string DefaultAssay
    {
      get { return m_DefaultAssay; }
      set { m_DefaultAssay = value; }
    }
  }

  /// <summary>
  /// Holds the backup job settings, including where to stage and store files, which kinds of data
  /// to export or back up, and how zipping is applied.
  /// </summary>
  public class BackupData
  {
    #region Data members

    /// <summary>
    /// Unlike the attributes of the earlier classes, the attribute names in this class are
    /// PascalCase and must match that case in the XML.
    /// </summary>
    private bool m_IsEnabled;

    [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
    public bool IsEnabled
    {
      get { return m_IsEnabled; }
      set { m_IsEnabled = value; }
    }

    private string m_TempLocation;

    [XmlAttribute(AttributeName = "TempLocation", DataType = "string")]
    public string TempLocation
    {
      get { return m_TempLocation; }
      set { m_TempLocation = value; }
    }

    private string m_Location;

    [XmlAttribute(AttributeName = "Location", DataType = "string")]
    public string Location
    {
      get { return m_Location; }
      set { m_Location = value; }
    }

    private string m_LogName;

    [XmlAttribute(AttributeName = "LogName", DataType = "string")]
    public string LogName
    {
      get { return m_LogName; }
      set { m_LogName = value; }
    }

    private string m_DatabaseFolder;

    [XmlAttribute(AttributeName = "DatabaseFolder", DataType = "string")]
    public string DatabaseFolder
    {
      get { return m_DatabaseFolder; }
      set { m_DatabaseFolder = value; }
    }

    private string m_FileFolder;

    [XmlAttribute(AttributeName = "FileFolder", DataType = "string")]
    public string FileFolder
    {
      get { return m_FileFolder; }
      set { m_FileFolder = value; }
    }

    private string m_ManifestFile;

    [XmlAttribute(AttributeName = "ManifestFile", DataType = "string")]
    public string ManifestFile
    {
      get { return m_ManifestFile; }
      set { m_ManifestFile = value; }
    }

    private bool m_ExportRCCFiles;

    [XmlAttribute(AttributeName = "ExportRCCFiles", DataType = "boolean")]
    public bool ExportRCCFiles
    {
      get { return m_ExportRCCFiles; }
      set { m_ExportRCCFiles = value; }
    }

    private bool m_ExportMTXFiles;

    [XmlAttribute(AttributeName = "ExportMTXFiles", DataType = "boolean")]
    public bool ExportMTXFiles
    {
      get { return m_ExportMTXFiles; }
      set { m_ExportMTXFiles = value; }
    }

    private bool m_ExportRLFFiles;

    [XmlAttribute(AttributeName = "ExportRLFFiles", DataType = "boolean")]
    public bool ExportRLFFiles
    {
      get { return m_ExportRLFFiles; }
      set { m_ExportRLFFiles = value; }
    }

    private bool m_BackupSettings;

    [XmlAttribute(AttributeName = "BackupSettings", DataType = "boolean")]
    public bool BackupSettings
    {
      get { return m_BackupSettings; }
      set { m_BackupSettings = value; }
    }

    private bool m_BackupLogs;

    [XmlAttribute(AttributeName = "BackupLogs", DataType = "boolean")]
    public bool BackupLogs
    {
      get { return m_BackupLogs; }
      set { m_BackupLogs = value; }
    }

    private bool m_BackupDatabase;

    [XmlAttribute(AttributeName = "BackupDatabase", DataType = "boolean")]
    public bool BackupDatabase
    {
      get { return m_BackupDatabase; }
      set { m_BackupDatabase = value; }
    }

    private bool m_ZipRCCFiles;

    [XmlAttribute(AttributeName = "ZipRCCFiles", DataType = "boolean")]
    public bool ZipRCCFiles
    {
      get { return m_ZipRCCFiles; }
      set { m_ZipRCCFiles = value; }
    }

    private bool m_ZipMTXFiles;

    [XmlAttribute(AttributeName = "ZipMTXFiles", DataType = "boolean")]
    public bool ZipMTXFiles
    {
      get { return m_ZipMTXFiles; }
      set { m_ZipMTXFiles = value; }
    }

    private bool m_ZipDatabase;

    [XmlAttribute(AttributeName = "ZipDatabase", DataType = "boolean")]
    public bool ZipDatabase
    {
      get { return m_ZipDatabase; }
      set { m_ZipDatabase = value; }
    }

    /// <summary>
    /// ZipSecure and ZipStrongEncryption are two separate flags, and nothing here makes one depend
    /// on the other.
    /// </summary>
    private bool m_ZipSecure;

    [XmlAttribute(AttributeName = "ZipSecure", DataType = "boolean")]
    public bool ZipSecure
    {
      get { return m_ZipSecure; }
      set { m_ZipSecure = value; }
    }

    private bool m_ZipStrongEncryption;

    [XmlAttribute(AttributeName = "ZipStrongEncryption", DataType = "boolean")]
    public bool ZipStrongEncryption
    {
      get { return m_ZipStrongEncryption; }
      set { m_ZipStrongEncryption = value; }
    }

    #endregion
  }

  /// <summary>
  /// Holds the SSH server settings, and it mixes XML-mapped attributes with XmlIgnore properties
  /// that are only set and read in code.
  /// </summary>
  public class SSHServer
  {
    #region Data members

    private bool m_IsEnabled;

    [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
    public bool IsEnabled
    {
      get { return m_IsEnabled; }
      set { m_IsEnabled = value; }
    }

    private string m_RemoteHost;

    /// <summary>
    /// Excluded from XML, so no file value can set it.
    /// </summary>
    [XmlIgnore()]
    public string RemoteHost
    {
      // The getter reports Environment.MachineName, the NetBIOS name of the machine the process
      // runs on, whatever has been assigned.
      get { return Environment.MachineName; }
      set { m_RemoteHost = value; }
    }
    
    private string m_LocalHost;

    [XmlAttribute(AttributeName = "LocalHost", DataType = "string")]
    public string LocalHost
    {
      get { return m_LocalHost; }
      set { m_LocalHost = value; }
    }

    private int m_Port;

    [XmlAttribute(AttributeName = "Port", DataType = "int")]
    public int Port
    {
      get { return m_Port; }
      set { m_Port = value; }
    }

    private string m_ServerPwd;

    [XmlAttribute(AttributeName = "ServerPwd", DataType = "string")]
    public string ServerPwd
    {
      // Decrypted on every read in the same way as SystemDatabase.Password, so the stored field
      // keeps the value from the file.
      get { return TalviTo.Utilities.NanoCryptograph.Decrypt(m_ServerPwd); }
      set { m_ServerPwd = value; }
    }

    private string m_ServerPwdHash;

    /// <summary>
    /// This value is not loaded from or written to the XML, so it stays null until code sets it.
    /// </summary>
    [XmlIgnore()]
    public string ServerPwdHash
    {
      get { return m_ServerPwdHash; }
      set { m_ServerPwdHash = value; }
    }

    private string m_ServerConfigFile;

    /// <summary>
    /// This value is also excluded from XML and must be set by code before it is read.
    /// </summary>
    [XmlIgnore()]
    public string ServerConfigFile
    {
      get { return m_ServerConfigFile; }
      set { m_ServerConfigFile = value; }
    }

    private string m_CLI;

    [XmlAttribute(AttributeName = "CLI", DataType = "string")]
    public string CLI
    {
      get { return m_CLI; }
      set { m_CLI = value; }
    }

    private string m_Service;

    [XmlAttribute(AttributeName = "Service", DataType = "string")]
    public string Service
    {
      get { return m_Service; }
      set { m_Service = value; }
    }

    private int m_Timeout;

    /// <summary>
    /// Stored as a bare int with no unit in the attribute, so callers decide how to interpret it.
    /// </summary>
    [XmlAttribute(AttributeName = "Timeout", DataType = "int")]
    public int Timeout
    {
      get { return m_Timeout; }
      set { m_Timeout = value; }
    }

    private string m_HomeDir;

    [XmlAttribute(AttributeName = "HomeDir", DataType = "string")]
    public string HomeDir
    {
      get { return m_HomeDir; }
      set { m_HomeDir = value; }
    }

    private string m_AdminUser;

    [XmlAttribute(AttributeName = "AdminUser", DataType = "string")]
    public string AdminUser
    {
      // The admin user name is decrypted on read in the same way as ServerPwd.
      get { return TalviTo.Utilities.NanoCryptograph.Decrypt(m_AdminUser); }
      set { m_AdminUser = value; }
    }

    private string m_AdminPwd;

    [XmlAttribute(AttributeName = "AdminPwd", DataType = "string")]
    public string AdminPwd
    {
      // AdminPwd is returned as stored, and unlike AdminUser it is not passed through Decrypt.
      get { return m_AdminPwd; }
      set { m_AdminPwd = value; }
    }

    private string m_BackupUser;

    [XmlAttribute(AttributeName = "BackupUser", DataType = "string")]
    public string BackupUser
    {
      get { return m_BackupUser; }
      set { m_BackupUser = value; }
    }

    private string m_BackupVirtualDir;

    [XmlAttribute(AttributeName = "BackupVirtualDir", DataType = "string")]
    public string BackupVirtualDir
    {
      get { return m_BackupVirtualDir; }
      set { m_BackupVirtualDir = value; }
    }

    private string m_BackupActualDir;

    [XmlAttribute(AttributeName = "BackupActualDir", DataType = "string")]
    public string BackupActualDir
    {
      get { return m_BackupActualDir; }
      set { m_BackupActualDir = value; }
    }

    private string m_StartupType;

    /// <summary>
    /// This value is not persisted and is filled in at runtime only.
    /// </summary>
    [XmlIgnore()]
    public string StartupType
    {
      get { return m_StartupType; }
      set { m_StartupType = value; }
    }

    #endregion
  }

  /// <summary>
  /// Holds the connection settings for uploading run-log data to a remote host.
  /// </summary>
  public class UploadRunLogData
  {
    #region Data members

    private bool m_IsEnabled;

    [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
    public bool IsEnabled
    {
      get { return m_IsEnabled; }
      set { m_IsEnabled = value; }
    }

    private string m_RemoteRoot;

    [XmlAttribute(AttributeName = "RemoteRoot", DataType = "string")]
    public string RemoteRoot
    {
      get { return m_RemoteRoot; }
      set { m_RemoteRoot = value; }
    }

    private string m_HostName;

    /// <summary>
    /// The XML attribute is "HostName" while the property is HostAddress, so renaming either one
    /// alone leaves the other unchanged.
    /// </summary>
    [XmlAttribute(AttributeName = "HostName", DataType = "string")]
    public string HostAddress
    {
      get { return m_HostName; }
      set { m_HostName = value; }
    }

    private string m_HostFingerprint;

    [XmlAttribute(AttributeName="HostFingerprint", DataType="string")]
    public string HostFingerprint
    {
      // Each read passes the stored fingerprint through NanoCryptograph.Decrypt, while the setter
      // keeps the file text unchanged.
      get { return TalviTo.Utilities.NanoCryptograph.Decrypt(m_HostFingerprint); }
      set { m_HostFingerprint = value; }
    }

    private int m_Port;

    [XmlAttribute(AttributeName = "Port", DataType = "int")]
    public int Port
    {
      get { return m_Port; }
      set { m_Port = value; }
    }

    private string m_User;

    [XmlAttribute(AttributeName = "User", DataType = "string")]
    public string User
    {
      get { return m_User; }
      set { m_User = value; }
    }

    private string m_Password;

    [XmlAttribute(AttributeName = "Password", DataType = "string")]
    public string Password
    {
      // Decrypted on every read, so repeated reads repeat the Decrypt call.
      get { return TalviTo.Utilities.NanoCryptograph.Decrypt(m_Password); }
      set { m_Password = value; }
    }

    #endregion
  }

  /// <summary>
  /// Holds the mobile service switches, the server password and the poll interval.
  /// </summary>
  public class InstrumentMobileService
  {
    private bool m_isEnabled;

    /// <summary>
    /// The backing fields of this class use lower camel case, but the XML attribute names are
    /// PascalCase.
    /// </summary>
    [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
    public bool IsEnabled
    {
      get { return m_isEnabled; }
      set { m_isEnabled = value; }
    }

    private bool m_publishStatus;

    [XmlAttribute(AttributeName = "PublishStatus", DataType = "boolean")]
    public bool PublishStatus
    {
      get { return m_publishStatus; }
      set { m_publishStatus = value; }
    }

    private bool m_pushNotifications;

    [XmlAttribute(AttributeName = "PushNotifications", DataType = "boolean")]
    public bool PushNotifications
    {
      get { return m_pushNotifications; }
      set { m_pushNotifications = value; }
    }

    private string m_serverPassword;

    [XmlAttribute(AttributeName = "ServerPassword", DataType = "string")]
    public string ServerPassword
    {
      // Returned as stored, with no Decrypt step, unlike the decrypted passwords above.
      get { return m_serverPassword; }
      set { m_serverPassword = value; }
    }

    private int m_pollInterval;

    [XmlAttribute(AttributeName = "PollInterval", DataType = "int")]
    public int PollInterval
    {
      get { return m_pollInterval; }
      set { m_pollInterval = value; }
    }

  }

  /// <summary>
  /// Holds the auto-prime schedule settings, and these are the only values in this document with
  /// non-zero defaults and a range check.
  /// </summary>
  public class AutoPrime
  {
    /// <summary>
    /// XmlSerializer calls this parameterless constructor first and then overwrites only the
    /// attributes present in the XML, so any attribute left out of the file keeps the default set
    /// here.
    /// </summary>
    public AutoPrime()
    {
      IsEnabled = true;
      IgnoreSystemState = false;
      ScriptName = "AutoPrime";
      ScriptType = "BottlePressureCheck";
      // The int literals 2, 14, 1, 15 and 2 are stored in double properties, so they become 2.0,
      // 14.0 and so on, and fractional values from XML such as 1.5 are kept.
      RunAtHours = 2;
      MaxSystemIdleDays = 14; // 2 weeks
      MinGuiIdleHours = 1;
      TestEarlyEnabled = false;
      TestEarlyDelaySeconds = 15;
      TestOftenEnabled = false;
      TestOftenPeriodMinutes = 2;
    }


    /// <summary>
    /// These are auto-properties with no explicit backing field, and their defaults come from the
    /// constructor rather than from field initializers.
    /// </summary>
    [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
    public bool IsEnabled
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "IgnoreSystemState", DataType = "boolean")]
    public bool IgnoreSystemState
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "ScriptName", DataType = "string")]
    public string ScriptName
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "ScriptType", DataType = "string")]
    public string ScriptType
    {
      get;
      set;
    }

    /// <summary>
    /// Declared as a double with DataType "double", so XML may give values such as "2.5", and
    /// ThrowIfTimesAreInvalid limits it to the range 0 to 24.
    /// </summary>
    [XmlAttribute(AttributeName = "RunAtHours", DataType = "double")]
    public double RunAtHours
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "MaxSystemIdleDays", DataType = "double")]
    public double MaxSystemIdleDays
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "MinGuiIdleHours", DataType = "double")]
    public double MinGuiIdleHours
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "TestEarlyEnabled", DataType = "boolean")]
    public bool TestEarlyEnabled
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "TestEarlyDelaySeconds", DataType = "double")]
    public double TestEarlyDelaySeconds
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "TestOftenEnabled", DataType = "boolean")]
    public bool TestOftenEnabled
    {
      get;
      set;
    }

    [XmlAttribute(AttributeName = "TestOftenPeriodMinutes", DataType = "double")]
    public double TestOftenPeriodMinutes
    {
      get;
      set;
    }

    /// <summary>
    /// Checks the time properties one after another and throws ArgumentOutOfRangeException for the
    /// first value out of range, naming that property and stating the limit. Nothing is returned
    /// when all values pass, so it is meant to be called after loading and before the values are
    /// used. Each bound is inclusive because the checks use strict &gt; and &lt;; for example,
    /// RunAtHours of 24 passes while 24.01 throws "Max value is 24 hours."
    /// </summary>
    public void ThrowIfTimesAreInvalid()
    {
      // Check the ranges of the time variables.
      double oneDayInSeconds = 86400;
      // The expression 60 * 24 evaluates to 1440, which is the maximum allowed for
      // TestOftenPeriodMinutes.
      double twelveHoursInMinutes = 60 * 24;
      // This is the lower bound for TestOftenPeriodMinutes, and the message prints it with the
      // format 0.00000, giving "0.00083".
      double oneSecondInMinutes = 0.00083;
      // Equal to 876000 hours, and the cast to int in the message prints it as "876000".
      double hundredYearsMaxInHours = 876000; // 24*365*100
      double hundredYearsMaxInDays = 36500;
      // MaxSystemIdleDays may range from 0 to 36500, so the default of 14 passes.
      if (MaxSystemIdleDays > hundredYearsMaxInDays)
        throw new ArgumentOutOfRangeException("MaxSystemIdleDays", string.Format("Max value is {0} days.", (int)hundredYearsMaxInDays));
      if (MaxSystemIdleDays < 0)
        throw new ArgumentOutOfRangeException("MaxSystemIdleDays", "Min value is 0 days.");

      // MinGuiIdleHours may range from 0 to 876000, so the default of 1 passes.
      if (MinGuiIdleHours > hundredYearsMaxInHours)
        throw new ArgumentOutOfRangeException("MinGuiIdleHours", string.Format("Max value is {0} hours.", (int)hundredYearsMaxInHours));
      if (MinGuiIdleHours < 0)
        throw new ArgumentOutOfRangeException("MinGuiIdleHours", "Min value is 0 hours.");

      if (RunAtHours > 24)
        throw new ArgumentOutOfRangeException("RunAtHours", "Max value is 24 hours.");
      if (RunAtHours < 0)
        throw new ArgumentOutOfRangeException("RunAtHours", "Min value is 0 hours.");
      // TestEarlyDelaySeconds may range from 0 to 86400 seconds, so the default of 15 passes.
      if (TestEarlyDelaySeconds > oneDayInSeconds)
        throw new ArgumentOutOfRangeException("TestEarlyDelaySeconds", string.Format("Max value is {0} seconds.", (int)oneDayInSeconds));

      if (TestEarlyDelaySeconds < 0)
        throw new ArgumentOutOfRangeException("TestEarlyDelaySeconds", "Min value is 0 seconds.");

      // TestOftenPeriodMinutes may not exceed 1440, so a value of 1500 throws "Max value is 1440
      // minutes."
      if (TestOftenPeriodMinutes > twelveHoursInMinutes)
        throw new ArgumentOutOfRangeException("TestOftenPeriodMinutes", string.Format("Max value is {0} minutes.", (int)twelveHoursInMinutes));

      // Zero is rejected here even though 0 is accepted for every other time setting, so the
      // default of 2 minutes passes while 0 throws.
      if (TestOftenPeriodMinutes < (oneSecondInMinutes))
        throw new ArgumentOutOfRangeException("TestOftenPeriodMinutes", string.Format("Min value is {0:0.00000} minutes.", oneSecondInMinutes));

    }
  }

  /// <summary>
  /// Holds fixed settings that are built into the code and not read from the XML file.
  /// </summary>
  public static class SystemSettings
  {
    public static class ExportEventLog
    {
      /// <summary>
      /// The event-log export covers the most recent 30 days.
      /// </summary>
      public static int Days { get { return 30; } }
      /// <summary>
      /// Uses the Eventing.Reader StandardEventLevel enum, where Warning is level 3.
      /// </summary>
      public static System.Diagnostics.Eventing.Reader.StandardEventLevel DetailLevel { get { return System.Diagnostics.Eventing.Reader.StandardEventLevel.Warning; } }
      /// <summary>
      /// Each read builds a new name from DateTime.Now, so two reads made a second apart can return
      /// different names, and a caller that needs one name should read it once.
      /// </summary>
      public static string FileNameApp { get { return GetFileName("App"); } }
      public static string ExportFileNameSys { get { return GetFileName("Sys"); } }
      /// <summary>
      /// Every read returns a new array, so a caller that changes the returned array does not
      /// affect later reads; the excluded IDs are kept as given.
      /// </summary>
      public static int[] ExcludeApplicationIds { get { return new int[] { 0, 1, 255 }; } }
      public static int[] ExcludeSystemIds { get { return new int[] { 46, 7001, 7023, 10005, 14332 }; } }
      private static string GetFileName(string eventLogName)
      {
        // Formats the same DateTime.Now value twice into the pattern
        // yyyyMMdd_HHmmss_Win{name}Events.log, so passing "App" yields a name such as
        // <date>_<time>_WinAppEvents.log, using local time.
        return string.Format("{0:yyyyMMdd}_{0:HHmmss}_Win{1}Events.log", DateTime.Now, eventLogName);
      }
    }
  }
  /// <summary>
  /// Holds the service binding limits as int attributes, with the reader quotas held in a nested
  /// ReaderQuotas element.
  /// </summary>
  public class Binding
  {
    private int m_MaxConnections;

    [XmlAttribute(AttributeName = "maxConnections", DataType = "int")]
    public int MaxConnections
    {
      get { return m_MaxConnections; }
      set { m_MaxConnections = value; }
    }

    private int m_SendTimeout;

    [XmlAttribute(AttributeName = "sendTimeout", DataType = "int")]
    public int SendTimeout
    {
      get { return m_SendTimeout; }
      set { m_SendTimeout = value; }
    }

    private int m_ReceiveTimeout;

    [XmlAttribute(AttributeName = "receiveTimeout", DataType = "int")]
    public int ReceiveTimeout
    {
      get { return m_ReceiveTimeout; }
      set { m_ReceiveTimeout = value; }
    }

    private int m_OpenTimeout;

    [XmlAttribute(AttributeName = "openTimeout", DataType = "int")]
    public int OpenTimeout
    {
      get { return m_OpenTimeout; }
      set { m_OpenTimeout = value; }
    }

    private int m_InactivityTimeout;

    [XmlAttribute(AttributeName = "inactivityTimeout", DataType = "int")]
    public int InactivityTimeout
    {
      get { return m_InactivityTimeout; }
      set { m_InactivityTimeout = value; }
    }

    private int m_MaxReceivedMessageSize;

    /// <summary>
    /// Declared as int, so a value above 2147483647 in the XML fails to parse rather than wrapping.
    /// </summary>
    [XmlAttribute(AttributeName = "maxReceivedMessageSize", DataType = "int")]
    public int MaxReceivedMessageSize
    {
      get { return m_MaxReceivedMessageSize; }
      set { m_MaxReceivedMessageSize = value; }
    }

    private int m_MaxBufferSize;

    [XmlAttribute(AttributeName = "maxBufferSize", DataType = "int")]
    public int MaxBufferSize
    {
      get { return m_MaxBufferSize; }
      set { m_MaxBufferSize = value; }
    }

    private int m_MaxBufferPoolSize;

    [XmlAttribute(AttributeName = "maxBufferPoolSize", DataType = "int")]
    public int MaxBufferPoolSize
    {
      get { return m_MaxBufferPoolSize; }
      set { m_MaxBufferPoolSize = value; }
    }

    private ReadQuotas m_ReaderQuotas;

    /// <summary>
    /// Because IsNullable is false, a null ReaderQuotas is left out of the serialized XML instead
    /// of being written as a nil element, and a missing element deserializes to null.
    /// </summary>
    [XmlElement(ElementName = "ReaderQuotas", IsNullable = false)]
    public ReadQuotas ReaderQuotas
    {
      get { return m_ReaderQuotas; }
      set { m_ReaderQuotas = value; }
    }

    /// <summary>
    /// Joins four of the limits into a comma-separated text with no trailing comma, for example
    /// "MaxConnections=10,MaxReceivedMessageSize=65536,MaxBufferSize=65536,MaxBufferPoolSize=524288",
    /// and the timeouts and ReaderQuotas are left out.
    /// </summary>
    public override string ToString()
    {
      string returnString = string.Format("MaxConnections={0},", m_MaxConnections);
      returnString += string.Format("MaxReceivedMessageSize={0},", m_MaxReceivedMessageSize);
      returnString += string.Format("MaxBufferSize={0},", m_MaxBufferSize);
      returnString += string.Format("MaxBufferPoolSize={0}", m_MaxBufferPoolSize);
      return returnString;
    }
  }

  /// <summary>
  /// Holds the reader quota limits as int attributes, each of which reads as 0 when absent.
  /// </summary>
  public class ReadQuotas
  {
    private int m_MaxDepth;

    [XmlAttribute(AttributeName = "maxDepth", DataType = "int")]
    public int MaxDepth
    {
      get { return m_MaxDepth; }
      set { m_MaxDepth = value; }
    }

    private int m_MaxStringContentLength;

    [XmlAttribute(AttributeName = "maxStringContentLength", DataType = "int")]
    public int MaxStringContentLength
    {
      get { return m_MaxStringContentLength; }
      set { m_MaxStringContentLength = value; }
    }

    private int m_MaxArrayLength;

    [XmlAttribute(AttributeName = "maxArrayLength", DataType = "int")]
    public int MaxArrayLength
    {
      get { return m_MaxArrayLength; }
      set { m_MaxArrayLength = value; }
    }

    private int m_MaxBytesPerRead;

    [XmlAttribute(AttributeName = "maxBytesPerRead", DataType = "int")]
    public int MaxBytesPerRead
    {
      get { return m_MaxBytesPerRead; }
      set { m_MaxBytesPerRead = value; }
    }

    private int m_MaxNameTableCharCount;

    [XmlAttribute(AttributeName = "maxNameTableCharCount", DataType = "int")]
    public int MaxNameTableCharCount
    {
      get { return m_MaxNameTableCharCount; }
      set { m_MaxNameTableCharCount = value; }
    }

    /// <summary>
    /// Joins all five quota values in declaration order, separated by commas with no trailing
    /// comma, so maxDepth 32 starts the text as "MaxDepth=32,".
    /// </summary>
    public override string ToString()
    {
      string returnString = string.Format("MaxDepth={0},", m_MaxDepth);
      returnString += string.Format("MaxStringContentLength={0},", m_MaxStringContentLength);
      returnString += string.Format("MaxArrayLength={0},", m_MaxArrayLength);
      returnString += string.Format("MaxBytesPerRead={0},", m_MaxBytesPerRead);
      returnString += string.Format("MaxNameTableCharCount={0}", m_MaxNameTableCharCount);
      return returnString;
    }
  }
}
