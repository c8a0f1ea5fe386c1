using System;

using System.Xml;
using System.Xml.Serialization;


//using nCounterUtils;

namespace TalviTo.Gen3.Core
{
  public class ConfigFile
  {
    public ConfigFile()
    {
    }

    #region _fields_

    // The "Type" attribute of the node.
    //
    [XmlAttribute(AttributeName = "Type", DataType = "string")]
    public string Type { get; set; }

    // The "FileType" attribute of the node.
    //
    [XmlAttribute(AttributeName = "FileType", DataType = "string")]
    public string FileType { get; set; }

    // The "File" attribute of the node.
    //
    [XmlAttribute(AttributeName = "File", DataType = "string")]
    public string File { get; set; }

    #endregion

    #region _predicates_

    /// <summary>
    /// Predicate for List&lt;ConfigFile&gt;.Find or FindAll, using ordinal, case-sensitive equality
    /// on Type. A null argument matches only entries that have no Type attribute.
    /// </summary>
    public static Predicate<ConfigFile> ByType (string type)
    {
      return delegate (ConfigFile cf)
      {
        return cf.Type == type;
      };
    }

    #endregion

  }
}
