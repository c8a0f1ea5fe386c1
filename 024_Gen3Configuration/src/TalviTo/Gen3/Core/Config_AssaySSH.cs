/*
 * Holds a user name and password pair as plain string properties; unlike the sibling classes,
 * neither property carries an XML attribute mapping.
 */
using System.Xml.Serialization;

//using nCounterUtils;

namespace TalviTo.Gen3.Core
{
  public class AssaySSH
  {
    public AssaySSH()
    {
    }

    #region _fields_

    private string m_User; 
    public string User 
    {
      get { return m_User; }
      set { m_User = value; }
    }

    private string m_UserPwd;
    public string UserPwd
    {
      get { return m_UserPwd; }
      set { m_UserPwd = value; }
    }

    #endregion

  }
}
