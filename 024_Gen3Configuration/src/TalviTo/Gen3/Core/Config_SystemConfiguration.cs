/*
 * Loads and edits the Gen3.xml settings file. ReadSettings finds the folder from the
 * ConfigurationPath app setting. Deserialize maps the whole file onto a SystemConfiguration tree
 * rooted at System, and ValidateSettings rejects the result if a required section is missing. The
 * attribute helpers bypass that tree: each reloads the file as an XmlDocument, reads or rewrites
 * one attribute found by XPath, and saves in place. Methods taking a ref err report failure by an
 * empty, null or false return plus a message in err rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;

using Microsoft.Win32; 

using TalviTo.Utilities;

namespace TalviTo.Gen3.Core
{
  #region _App Config class_

  /// <summary>
  /// The document root must be a System element; XmlSerializer rejects a file whose root has
  /// another name, and Deserialize reports that as an error.
  /// </summary>
  [XmlRoot(ElementName = "System", IsNullable = false)]
  public class SystemConfiguration
  {
    /// <summary>
    /// These are mutable static fields; Gen3ConfigName is appended to the configuration folder by
    /// every file method below, and TalviToGen3RegKey is the HKEY_LOCAL_MACHINE path
    /// QueryInstrumentSerialNumber opens.
    /// </summary>
    public static string TalviToGen3RegKey = "Software\\TalviTo\\Gen3";
    public static string Gen3RegKey = "Gen3";
    public static string Gen3ConfigName = "Gen3.xml";

    /// <summary>
    /// Only the four lists are created here, so a file that omits a list element still yields an
    /// empty list; each single-element section stays null unless its element is present.
    /// </summary>
    public SystemConfiguration()
    {
      m_ConfigFileList = new List<ConfigFile>();
      m_ComponentFileList = new List<ComponentFile>();
      m_HWLogFileList = new List<ComponentFile>();
      m_ConflictingProcessList = new List<ConflictingProcess>();
    }

    #region _fields_

    private List<ConfigFile> m_ConfigFileList;
    [XmlArray(ElementName = "ConfigFileList", IsNullable = false),
     XmlArrayItem(ElementName = "ConfigFile", Type = typeof(ConfigFile))]
    public List<ConfigFile> ConfigFileList
    {
      get { return m_ConfigFileList; }
      set { m_ConfigFileList = value; }
    }

    private List<ComponentFile> m_ComponentFileList;
    [XmlArray(ElementName = "ComponentFileList", IsNullable = false),
     XmlArrayItem(ElementName = "ComponentFile", Type = typeof(ComponentFile))]
    public List<ComponentFile> ComponentFileList
    {
      get { return m_ComponentFileList; }
      set { m_ComponentFileList = value; }
    }

    private List<ComponentFile> m_HWLogFileList;
    [XmlArray(ElementName = "HWLogFileList", IsNullable = false),
     XmlArrayItem(ElementName = "ComponentFile", Type = typeof(ComponentFile))]
    public List<ComponentFile> HWLogFileList
    {
      get { return m_HWLogFileList; }
      set { m_HWLogFileList = value; }
    }

    private List<ConflictingProcess> m_ConflictingProcessList;
    [XmlArrayItem(ElementName = "ConflictingProcess", Type = typeof(ConflictingProcess)),
     XmlArray(ElementName = "ConflictingProcessList", IsNullable = false)]
    public List<ConflictingProcess> ConflictingProcessList
    {
      get { return m_ConflictingProcessList; }
      set { m_ConflictingProcessList = value; }
    }

    private SystemServiceHost m_ServiceHostInfo;
    [XmlElement(ElementName = "ServiceHost", IsNullable = false)]
    public SystemServiceHost ServiceHostInfo
    {
      get { return m_ServiceHostInfo; }
      set { m_ServiceHostInfo = value; }
    }

    private SystemDatabase m_DatabaseInfo;
    [XmlElement(ElementName = "Database", IsNullable = false)]
    public SystemDatabase DatabaseInfo
    {
      get { return m_DatabaseInfo; }
      set { m_DatabaseInfo = value; }
    }

    private SystemCertificate m_CertificateInfo;
    [XmlElement(ElementName = "Certificate", IsNullable = false)]
    public SystemCertificate CertificateInfo
    {
      get { return m_CertificateInfo; }
      set { m_CertificateInfo = value; }
    }

    private SystemFolders m_FolderInfo;
    [XmlElement(ElementName = "Folders", IsNullable = false)]
    public SystemFolders FolderInfo
    {
      get { return m_FolderInfo; }
      set { m_FolderInfo = value; }
    }

    private SystemCustomShell m_CustomShellInfo;
    [XmlElement(ElementName = "CustomShell", IsNullable = false)]
    public SystemCustomShell CustomShellInfo
    {
      get { return m_CustomShellInfo; }
      set { m_CustomShellInfo = value; }
    }

    private SystemWebService m_WebServiceInfo;
    [XmlElement(ElementName = "WebService", IsNullable = false)]
    public SystemWebService WebServiceInfo
    {
      get { return m_WebServiceInfo; }
      set { m_WebServiceInfo = value; }
    }

    private SystemSimulate m_SimulateInfo;
    [XmlElement(ElementName = "Simulate", IsNullable = false)]
    public SystemSimulate SimulateInfo 
    {
      get { return m_SimulateInfo; }
      set { m_SimulateInfo = value; }
    }

    private WorkflowService m_WorkflowServiceInfo;
    [XmlElement(ElementName = "WorkflowService", IsNullable = false)]
    public WorkflowService WorkflowServiceInfo
    {
      get { return m_WorkflowServiceInfo; }
      set { m_WorkflowServiceInfo = value; }
    }

    private DatabaseService m_DatabaseServiceInfo;
    [XmlElement(ElementName = "DatabaseService", IsNullable = false)]
    public DatabaseService DatabaseServiceInfo
    {
      get { return m_DatabaseServiceInfo; }
      set { m_DatabaseServiceInfo = value; }
    }

    private InstrumentGui m_InstrumentGuiInfo;
    [XmlElement(ElementName = "InstrumentGui", IsNullable = false)]
    public InstrumentGui InstrumentGuiInfo
    {
      get { return m_InstrumentGuiInfo; }
      set { m_InstrumentGuiInfo = value; }
    }

    private KeyboardSettings m_KeyboardHookInfo;
    [XmlElement(ElementName = "KeyboardHook", IsNullable = false)]
    public KeyboardSettings KeyboardHookInfo
    {
      get { return m_KeyboardHookInfo; }
      set { m_KeyboardHookInfo = value; }
    }

    private Security m_SecurityInfo;
    [XmlElement(ElementName = "Security", IsNullable = false)]
    public Security SecurityInfo
    {
        get { return m_SecurityInfo; }
        set { m_SecurityInfo = value; }
    }

    private UploadRLF m_UploadRLF;
    [XmlElement(ElementName = "UploadRLF", IsNullable = false)]
    public UploadRLF UploadRLFInfo
    {
      get { return m_UploadRLF; }
      set { m_UploadRLF = value; }
    }

    private BackupData m_BackupInfo;
    [XmlElement(ElementName = "BackupData", IsNullable = false)]
    public BackupData BackupInfo
    {
      get { return m_BackupInfo; }
      set { m_BackupInfo = value; }
    }

    private SSHServer m_SSHServerInfo;
    [XmlElement(ElementName = "SSHServer", IsNullable = false)]
    public SSHServer SSHServerInfo
    {
      get { return m_SSHServerInfo; }
      set { m_SSHServerInfo = value; }
    }

    private UploadRunLogData m_UploadRunLogInfo;
    [XmlElement(ElementName = "UploadRunLog", IsNullable = false)]
    public UploadRunLogData UploadRunLogInfo
    {
      get { return m_UploadRunLogInfo; }
      set { m_UploadRunLogInfo = value; }
    }

    private InstrumentMobileService m_InstrumentMobileService;
    [XmlElement(ElementName = "InstrumentMobileService", IsNullable = false)]
    public InstrumentMobileService InstrumentMobileService
    {
      get { return m_InstrumentMobileService; }
      set { m_InstrumentMobileService = value; }
    }

    private AutoPrime m_AutoPrime;
    [XmlElement(ElementName = "AutoPrime", IsNullable = false)]
    public AutoPrime AutoPrime
    {
      get { return m_AutoPrime; }
      set { m_AutoPrime = value; }
    }

    #endregion

    #region _static methods_

    /// <summary>
    /// Goes at most two levels into InnerException and returns the deepest message it reaches. For
    /// example, XmlSerializer's outer "error in XML document" wrapper around an XmlException yields
    /// the XmlException text. Deeper nesting is ignored, and a null exception gives "No Exception".
    /// </summary>
    private static string GetInnerException(Exception ex)
    {
      string message = "No Exception";
      if (ex == null)
      {
        return message;
      }

      message = ex.Message;
      if (ex.InnerException == null)
      {
        return message;
      }

      message = ex.InnerException.Message;
      if (ex.InnerException.InnerException == null)
      {
        return message;
      }

      message = ex.InnerException.InnerException.Message;
      return message;

    }

    /// <summary>
    /// Matches the whole ID as four digits, one word character and four more digits, so "1234A5678"
    /// passes and "1234AB5678" fails. Because \w also matches digits and underscore, "123405678"
    /// passes too. A null ID makes Regex.Match throw.
    /// </summary>
    public static bool IsRealInstrument (string instrumentID)
    {
      System.Text.RegularExpressions.Match match =
            System.Text.RegularExpressions.Regex.Match(instrumentID, @"^(\d{4})(\w{1})(\d{4})$");
      return match.Success;
    }

    /// <summary>
    /// Opens the HKLM key read-only. A missing key returns null with an err naming the key path and
    /// value name. A missing value makes GetValue return null so ToString throws, and the inner
    /// catch turns that into err prefixed with the value name. err is written only on failure.
    /// </summary>
    public static string QueryInstrumentSerialNumber (ref string err)
    {
      string value = null;
      RegistryKey lm = Registry.LocalMachine;
      RegistryKey gen3Target = null;
      string targetName = "InstrumentSerialNumber";

      try
      {
        gen3Target = lm.OpenSubKey (TalviToGen3RegKey, false);
        if (gen3Target == null)
        {
          err = string.Format ("Failed to open '{0}\\{1}' registry key.",
                                TalviToGen3RegKey, targetName);
          return null;
        }

        try
        {
          value = gen3Target.GetValue(targetName).ToString();
        }
        catch (Exception ex)
        {
          err = string.Format ("{0}-{1}", targetName, ex.Message);
          return null;
        }

        return value;
      }
      catch (Exception ex)
      {
        err = ex.ToString();
        return null;
      }
    }

    /// <summary>
    /// Reads the ConfigurationPath appSettings entry of the running exe's config. When the entry is
    /// absent or empty, it sets err but still returns that null or empty value, so callers test the
    /// return rather than err; an exception from the configuration system returns null with its
    /// message.
    /// </summary>
    public static string QuerySystemDataPath (ref string err)
    {
      try
      {
        string folder = ConfigurationManager.AppSettings["ConfigurationPath"];
        if (string.IsNullOrEmpty(folder))
        {
          err = "ConfigurationPath setting is missing from the exe app.config.";
        }
        return folder;
      }
      catch (Exception ex)
      {
        err = ex.Message;
        return null;
      }
    }

    /// <summary>
    /// Only parses; it does not check for required sections, so callers wanting a checked object go
    /// through ReadSettings. Any I/O or XML error returns null with err built from
    /// GetInnerException.
    /// </summary>
    public static SystemConfiguration Deserialize (string path, ref string err)
    {
      SystemConfiguration sysInfo = null;

      try
      {
        // Joins folder and file name with a backslash, e.g. C:\Gen3Data gives
        // C:\Gen3Data\Gen3.xml.
        string fileName = string.Format("{0}\\{1}", path, Gen3ConfigName);

        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          XmlSerializer ser = new XmlSerializer(typeof(SystemConfiguration));
          sysInfo = (SystemConfiguration)ser.Deserialize(fs);
        }

        return sysInfo;
      }
      catch (Exception ex)
      {
        err = string.Format ("Failed to deserialize {0}: {1}",
                              Gen3ConfigName, GetInnerException(ex));
        return null;
      }
    }

    /// <summary>
    /// Resolves the folder from app.config and delegates to the path overload. Throwing err here
    /// routes it into the catch, which copies ex.Message back, so err keeps the QuerySystemDataPath
    /// text.
    /// </summary>
    public static SystemConfiguration ReadSettings(ref string err)
    {
      try
      {
        string path = QuerySystemDataPath(ref err);
        if (string.IsNullOrEmpty(path))
        {
          throw new Exception (err);
        }

        return ReadSettings(path, ref err);
      }

      catch (Exception ex)
      {
        err = ex.Message;
        return null;
      }
    }

    /// <summary>
    /// Runs three steps in order and stops at the first failure, each leaving its own err: reject
    /// an empty path, Deserialize, then ValidateSettings. A non-null return has therefore passed
    /// every check ValidateSettings makes.
    /// </summary>
    public static SystemConfiguration ReadSettings(string path, ref string err)
    {
      string tag = "ReadConfiguration";
      SystemConfiguration sysInfo = null;

      try
      {
        if (string.IsNullOrEmpty(path))
        {
          err = string.Format ("{0}: Invalid executing assembly location path.", tag);
          return null;
        }

        sysInfo = Deserialize(path, ref err);
        if (sysInfo == null)
        {
          return null;
        }

        if (!ValidateSettings(sysInfo, ref err))
        {
          return null;
        }

        return sysInfo;
      }

      catch (Exception ex)
      {
        err = string.Format ("Failed to read {0}: {1}", Gen3ConfigName, ex.Message);
        return null;
      }
    }


    /// <summary>
    /// Checks nine sections in a fixed order and reports only the first missing one. ServiceHost,
    /// WebService, KeyboardHook, Security, UploadRLF, BackupData, SSHServer, UploadRunLog and
    /// InstrumentMobileService are not checked, so those properties can still be null on a
    /// validated object.
    /// </summary>
    private static bool ValidateSettings (SystemConfiguration sysInfo, ref string err)
    {
      if (sysInfo == null)
      {
        err = "Invalid system configuration object.";
        return false;
      }

      if (sysInfo.DatabaseInfo == null)
      {
        err = string.Format(@"Invalid system database object.");
        return false;
      }

      if (sysInfo.CertificateInfo == null)
      {
        err = string.Format(@"Invalid system certificate object.");
        return false;
      }

      if (sysInfo.FolderInfo == null)
      {
        err = string.Format(@"Invalid system folder object.");
        return false;
      }

      if (sysInfo.CustomShellInfo == null)
      {
        err = string.Format(@"Invalid system customshell object.");
        return false;
      }

      if (sysInfo.SimulateInfo == null)
      {
        err = string.Format(@"Invalid system simulate object.");
        return false;
      }

      if (sysInfo.DatabaseServiceInfo == null)
      {
        err = string.Format(@"Invalid database service object.");
        return false;
      }

      if (sysInfo.WorkflowServiceInfo == null)
      {
        err = string.Format(@"Invalid workflow service object.");
        return false;
      }

      if (sysInfo.InstrumentGuiInfo == null)
      {
        err = string.Format(@"Invalid instrument GUI object.");
        return false;
      }

      if (sysInfo.AutoPrime == null)
      {
        err = string.Format(@"Invalid AutoPrime object.");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Stores value.ToString() as a REG_SZ string. Non-empty text goes through
    /// NanoCryptograph.Encrypt first, while empty text is written as-is, so an empty password reads
    /// back as empty. A null value throws from ToString, and registry errors are not caught.
    /// </summary>
    public static void SetValueEncrypted (RegistryKey key, string name, object value)
    {
      string password = value.ToString();
      string encrypted = string.Empty;

      if (!string.IsNullOrEmpty(password))
      {
        encrypted = NanoCryptograph.Encrypt(password);
      }
      else
      {
        encrypted = password;
      }

      key.SetValue(name, encrypted, RegistryValueKind.String);
    }

    /// <summary>
    /// Reverse of SetValueEncrypted: a non-empty stored string goes through
    /// NanoCryptograph.Decrypt, and an empty one is returned unchanged. A missing value makes
    /// GetValue return null and ToString throw, which reaches the caller because nothing is caught
    /// here.
    /// </summary>
    public static string ToStringDecrypted (RegistryKey key, string name)
    {
      string encryptedPwd = key.GetValue(name).ToString();

      if (!string.IsNullOrEmpty(encryptedPwd))
      {
        return NanoCryptograph.Decrypt(encryptedPwd);
      }

      return encryptedPwd;
    }

    /// <summary>
    /// Rewrites one attribute on a direct child of the System root, with the path built as System/
    /// plus the enum member's name. Only an existing attribute can change: a missing node or
    /// attribute makes the dereference throw, and the catch returns false with the full exception
    /// text. The value is written verbatim, so it must fit the attribute's type, e.g. true not True
    /// for a boolean, or the next Deserialize fails.
    /// </summary>
    public static bool UpdateElementAttribute (NodeElements element, string attribute, string value, ref string err)
    {
      try
      {
        string path = QuerySystemDataPath(ref err);
        if (string.IsNullOrEmpty(path))
        {
          throw new Exception (err);
        }

        string fileName = string.Format("{0}\\{1}", path, Gen3ConfigName);
        string nodePath = string.Format ("{0}/{1}",
                                         NodeElements.System, element.ToString());
        XmlDocument doc = new XmlDocument();
        // Keeps Load from resolving any external DTD or entity the file refers to.
        doc.XmlResolver = null;
        // opened as Deserialize opens it (Load takes a name as a URI, whose '\' Mono on Linux turns into '/')
        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          doc.Load(fs);

        XmlNode node = doc.SelectSingleNode(nodePath);
        node.Attributes[attribute].Value = value;
        // Rewrites the whole file from the loaded document after the using block has closed the
        // read stream.
        doc.Save(fileName);

        return true;
      }
      catch (Exception ex)
      {
        err = ex.ToString();
        return false;
      }
    }

    /// <summary>
    /// Same as the enum overload, but takes any XPath evaluated from the document node, e.g.
    /// System/InstrumentGui with attribute ShowCursor, so it can reach nested nodes; only the first
    /// match is changed.
    /// </summary>
    public static bool UpdateElementAttribute (string nodePath, string attribute, string value, ref string err)
    {
      try
      {
        string path = QuerySystemDataPath(ref err);
        if (string.IsNullOrEmpty(path))
        {
          throw new Exception (err);
        }

        string fileName = string.Format("{0}\\{1}", path, Gen3ConfigName);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        // opened as Deserialize opens it (Load takes a name as a URI, whose '\' Mono on Linux turns into '/')
        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          doc.Load(fs);

        XmlNode node = doc.SelectSingleNode(nodePath);
        node.Attributes[attribute].Value = value;
        doc.Save(fileName);

        return true;
      }
      catch (Exception ex)
      {
        err = ex.ToString();
        return false;
      }
    }

    /// <summary>
    /// Reads one attribute using the same lookup as UpdateElementAttribute. A missing node or
    /// attribute, or any load error, returns null with the exception text in err, so a null return
    /// does not tell these cases apart.
    /// </summary>
    public static string GetElementAttribute (string nodePath, string attribute, ref string err)
    {
      try
      {
        string path = QuerySystemDataPath(ref err);
        if (string.IsNullOrEmpty(path))
        {
          throw new Exception(err);
        }

        string fileName = string.Format("{0}\\{1}", path, Gen3ConfigName);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        // opened as Deserialize opens it (Load takes a name as a URI, whose '\' Mono on Linux turns into '/')
        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          doc.Load(fs);

        XmlNode node = doc.SelectSingleNode(nodePath);
        return node.Attributes[attribute].Value;
      }
      catch (Exception ex)
      {
        err = ex.ToString();
        return null;
      }
    }

    #endregion
  }

  #endregion
}
