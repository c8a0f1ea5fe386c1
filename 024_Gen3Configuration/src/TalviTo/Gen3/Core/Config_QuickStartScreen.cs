/*
 * Holds the QuickStartScreen element: three flags for which lists to show, and the DataResolution
 * entries offered, which DataResolution's ByName or ByDefault predicates can search.
 */
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
  public class QuickStartScreen
  {
    public QuickStartScreen ()
    {
      // Created empty so a file without a DataResolutionList element yields no entries rather than
      // null.
      m_FOVList = new List<DataResolution>();
    }

    #region _fields_

    private bool m_ShowProtocolList;
    [XmlAttribute(AttributeName = "ShowProtocolList", DataType = "boolean")]
    public bool ShowProtocolList
    {
      get { return m_ShowProtocolList; }
      set { m_ShowProtocolList = value; }
    }

    private bool m_ShowSamplesList;
    [XmlAttribute(AttributeName = "ShowSamplesList", DataType = "boolean")]
    public bool ShowSamplesList
    {
      get { return m_ShowSamplesList; }
      set { m_ShowSamplesList = value; }
    }

    private bool m_ShowFOVList;
    [XmlAttribute(AttributeName = "ShowFOVList", DataType = "boolean")]
    public bool ShowFOVList
    {
      get { return m_ShowFOVList; }
      set { m_ShowFOVList = value; }
    }

    private List<DataResolution> m_FOVList;
    /// <summary>
    /// No XmlArrayItem is given, so each entry inside DataResolutionList is read from an element
    /// named DataResolution, the type's own name.
    /// </summary>
    [XmlArray("DataResolutionList")]
    public List<DataResolution> FOVList
    {
      get { return m_FOVList; }
      set { m_FOVList = value; }
    }

    #endregion

  }
}
