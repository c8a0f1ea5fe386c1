/*
 * Maps one ConflictingProcess element to an object whose only value is its ProcessName attribute,
 * read by XmlSerializer.
 */
using System.Xml;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  public class ConflictingProcess
  {
    public ConflictingProcess()
    {
    }

    #region _fields_

    // The "ProcessName" attribute of the node.
    //
    [XmlAttribute(AttributeName = "ProcessName", DataType = "string")]
    public string ProcessName { get; set; }

    #endregion
  }
}
