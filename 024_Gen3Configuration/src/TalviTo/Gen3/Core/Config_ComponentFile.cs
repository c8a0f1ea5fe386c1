using System;

using System.Xml;
using System.Xml.Serialization;


//using nCounterUtils;

namespace TalviTo.Gen3.Core
{
  public class ComponentFile
  {
    public ComponentFile()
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
    /// Builds a match for List&lt;ComponentFile&gt;.Find or FindAll. Type is compared with ordinal,
    /// case-sensitive equality, so a null type matches only entries whose Type attribute was
    /// absent.
    /// </summary>
    public static Predicate<ComponentFile> ByType(string type)
    {
      return delegate (ComponentFile dr)
      {
        return dr.Type == type;
      };
    }

    #endregion
  }
}
