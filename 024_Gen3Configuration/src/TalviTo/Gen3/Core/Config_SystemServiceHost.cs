/*
 * Maps the ServiceHost element's debug and startupWaitTime attributes; ValidateSettings does not
 * require this element, so ServiceHostInfo can be null after a successful read.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  public class SystemServiceHost
  {
    public SystemServiceHost()
    {
    }

    #region _fields_

    private bool m_Debug;
    [XmlAttribute(AttributeName = "debug", DataType = "boolean")]
    public bool Debug
    {
      get { return m_Debug; }
      set { m_Debug = value; }
    }

    private int m_StartupWaitTime;
    [XmlAttribute(AttributeName = "startupWaitTime", DataType = "int")]
    public int StartupWaitTime
    {
      get { return m_StartupWaitTime; }
      set { m_StartupWaitTime = value; }
    }

    #endregion

  }
}
