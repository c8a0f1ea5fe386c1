using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  // FolderInfo.MMBFolder is read by the database service (SystemProcessMgr) and was not held.
  public partial class SystemFolders
  {
    private string m_MMBFolder;

    /// <summary>
    /// Stored as the XML attribute "mmb"; renaming it leaves the value in existing files unread.
    /// </summary>
    [XmlAttribute(AttributeName = "mmb", DataType = "string")]
    public string MMBFolder
    {
      get { return m_MMBFolder; }
      set { m_MMBFolder = value; }
    }
  }
}
