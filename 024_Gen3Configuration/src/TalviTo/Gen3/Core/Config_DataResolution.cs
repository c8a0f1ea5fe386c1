/*
 * Names one data resolution by its Name and FOV attributes, with predicates that match entries by
 * a given name or by the default name.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  public class DataResolution
  {
    public DataResolution ()
    {
    }

    #region _fields_

    /// <summary>
    /// Mutable static rather than const, and read each time a ByDefault predicate runs, so
    /// reassigning it changes which entry that predicate matches.
    /// </summary>
    public static string DefaultName = "Default";

    private int m_FOVCount;
    [XmlAttribute(AttributeName = "FOV", DataType = "int")]
    public int FOVCount
    {
      get { return m_FOVCount; }
      set { m_FOVCount = value; }
    }

    private string m_Name;
    [XmlAttribute(AttributeName = "Name", DataType = "string")]
    public string Name
    {
      get { return m_Name; }
      set { m_Name = value; }
    }

    #endregion

    public override string ToString ()
    {
      // Name "Default" with FOVCount 12 gives "Default (12)".
      return string.Format("{0} ({1})", m_Name, m_FOVCount);
    }

    #region _predicates_

    public static Predicate<DataResolution> ByDefault ()
    {
      return delegate (DataResolution dr)
      {
        return dr.Name == DefaultName;
      };
    }

    public static Predicate<DataResolution> ByName (string name)
    {
      return delegate (DataResolution dr)
      {
        return dr.Name == name;
      };
    }

    #endregion
  }
}
