/*
 * Maps the KeyboardHook element, reached through SystemConfiguration.KeyboardHookInfo, to four
 * integer attributes for enabling and disabling keys and escape sequences. A missing attribute
 * leaves 0, while text that is not an int makes the whole configuration fail to deserialize;
 * ValidateSettings does not require this section.
 */
using System.Xml;
using System.Xml.Serialization; 

namespace TalviTo.Gen3.Core
{
  public class KeyboardSettings
  {
    public KeyboardSettings ()
    {
    }

    #region _fields_

    private int m_DisableKey;
    [XmlAttribute(AttributeName = "DisableKey", DataType = "int")]
    public int DisableKey
    {
      get { return m_DisableKey; }
      set { m_DisableKey = value; }
    }

    private int m_EnableKey;
    [XmlAttribute(AttributeName = "EnableKey", DataType = "int")]
    public int EnableKey
    {
      get { return m_EnableKey; }
      set { m_EnableKey = value; }
    }

    private int m_EnableEscSequence;
    [XmlAttribute(AttributeName = "EnableEscSequence", DataType = "int")]
    public int EnableEscSequence
    {
      get { return m_EnableEscSequence; }
      set { m_EnableEscSequence = value; }
    }

    private int  m_DisableEscSequence;
    [XmlAttribute(AttributeName = "DisableEscSequence", DataType = "int")]
    public int DisableEscSequence    
    {
      get { return m_DisableEscSequence; }
      set { m_DisableEscSequence = value; }
    }

    #endregion

  }
}
