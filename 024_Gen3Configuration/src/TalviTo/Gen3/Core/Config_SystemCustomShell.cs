/*
 * Holds the CustomShell section, which ValidateSettings requires. It has user and password pairs,
 * shell, command, service and application names, a login retry limit, a launch time and a
 * wallpaper flag. Attribute names here start in lower case, e.g. shellName, and XML names are
 * case-sensitive, so ShellName in the file would not be read. Password texts are kept exactly as
 * read; nothing here encrypts or decrypts them.
 */
using System.Security.Principal;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Win32;

using TalviTo.Utilities;
using System.Security;

namespace TalviTo.Gen3.Core
{
  public class SystemCustomShell
  {
    public SystemCustomShell ()
    {
      // ArchivePwd gets its value here rather than from an attribute, and keeps it unless the file
      // supplies one.
      m_ArchivePwd = "ARCHIVE_PASSWORD_PLACEHOLDER";
    }

    #region _fields_

    private string m_ServiceUsr;
    [XmlAttribute(AttributeName = "serviceUsr", DataType = "string")]
    public string ServiceUsr
    {
      get { return m_ServiceUsr; }
      set { m_ServiceUsr = value; }
    }

    private string m_ServicePwd;
    [XmlAttribute(AttributeName = "servicePwd", DataType = "string")]
    public string ServicePwd
    {
      get { return m_ServicePwd; }
      set { m_ServicePwd = value; }
    }

    private string m_ShellUsr;
    [XmlAttribute(AttributeName = "shellUsr", DataType = "string")]
    public string ShellUsr
    {
      get { return m_ShellUsr; }
      set { m_ShellUsr = value; }
    }

    private string m_ShellPwd;
    [XmlAttribute(AttributeName = "shellPwd", DataType = "string")]
    public string ShellPwd
    {
      get { return m_ShellPwd; }
      set { m_ShellPwd = value; }
    }

    private string m_ShellName;
    [XmlAttribute(AttributeName="shellName", DataType="string")]
    public string ShellName
    {
      get { return m_ShellName; }
      set { m_ShellName = value; }
    }

    private string m_ArchivePwd;

    /// <summary>
    /// With no XmlAttribute, XmlSerializer treats this public property as a child element named
    /// ArchivePwd: it is read from such an element if present and written as one on serialization.
    /// </summary>
    public string ArchivePwd
    {
      get { return m_ArchivePwd; }
      set { m_ArchivePwd = value; }
    }

    private string m_CmdName;
    [XmlAttribute(AttributeName = "cmdName", DataType = "string")]
    public string CmdName
    {
      get { return m_CmdName; }
      set { m_CmdName = value; }
    }

    private string m_ServiceName;
    [XmlAttribute(AttributeName = "serviceName", DataType = "string")]
    public string ServiceName
    {
      get { return m_ServiceName; }
      set { m_ServiceName = value; }
    }

    private int m_CmdLoginRetryLimit;
    /// <summary>
    /// Missing int attributes such as cmdLoginRetryLimit and appLaunchTime read as 0, and a missing
    /// setWallpaper reads as false.
    /// </summary>
    [XmlAttribute(AttributeName = "cmdLoginRetryLimit", DataType = "int")]
    public int CmdLoginRetryLimit
    {
      get { return m_CmdLoginRetryLimit; }
      set { m_CmdLoginRetryLimit = value; }
    }

    private string m_AppName;
    [XmlAttribute(AttributeName = "appName", DataType = "string")]
    public string AppName
    {
      get { return m_AppName; }
      set { m_AppName = value; }
    }

    private string m_UpdateAppName;
    [XmlAttribute(AttributeName = "updateAppName", DataType = "string")]
    public string UpdateAppName
    {
      get { return m_UpdateAppName; }
      set { m_UpdateAppName = value; }
    }

    private int m_AppLaunchTime;
    [XmlAttribute(AttributeName = "appLaunchTime", DataType = "int")]
    public int AppLaunchTime
    {
      get { return m_AppLaunchTime; }
      set { m_AppLaunchTime = value; }
    }

    private bool m_SetWallpaper;
    [XmlAttribute(AttributeName = "setWallpaper", DataType = "boolean")]
    public bool SetWallpaper
    {
      get { return m_SetWallpaper; }
      set { m_SetWallpaper = value; }
    }

    #endregion

  }
}
